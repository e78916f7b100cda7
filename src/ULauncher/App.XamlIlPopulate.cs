using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using System;

namespace ULauncher
{
    public partial class App : global::Avalonia.Application
    {
        // XamlIl's populate override (unset) and populate: the loader's own load of App.axaml.
        static Action<App>? er;
        static Action<IServiceProvider, App> es = (sp, app) => global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(sp, app);

        static void et(App c)
        {
            if(er != null)
                er(c);
            else es(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), c);
        }

        private partial class ResourceBuilders
        {
            public static object BuildBreadcrumbBarTheme(global::System.IServiceProvider c)
            {
                var __root = new ControlTheme()
                {
                    TargetType = typeof(BreadcrumbBar),
                    Setters =
                    {
                        new Setter()
                        {
                            Property = KeyboardNavigation.IsTabStopProperty,
                            Value = false
                        },
                        new Setter()
                        {
                            Property = TemplatedControl.TemplateProperty,
                            Value = new FuncControlTemplate((parent, scope) => BuildBreadcrumbBarTemplate(scope))
                        }
                    }
                };
                return __root;
            }

            public static Control BuildBreadcrumbBarTemplate(INameScope scope)
            {
                var __root = new global::Avalonia.Controls.Border();
                __root.SetValue(Decorator.PaddingProperty, new Thickness(10, 0, 10, 0), BindingPriority.Template);
                __root.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("SubPanelBorderBrush"));
                __root.SetValue(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 1), BindingPriority.Template);
                __root.Bind(Border.BackgroundProperty, new DynamicResourceExtension("TextControlBackground"));
                __root.SetValue(Border.CornerRadiusProperty, new CornerRadius(5, 5, 5, 5), BindingPriority.Template);

                var f = new global::FluentAvalonia.UI.Controls.FAItemsRepeater();
                __root.Child = f;
                f.Name = "PART_ItemsRepeater";
                scope.Register("PART_ItemsRepeater", f);

                return __root;
            }
        }
    }
}
