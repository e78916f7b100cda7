/*
 * Builds App's markup loading and a code-built control theme for BreadcrumbBar. Populate hands the
 * App either to an override action, if one is set, or to Avalonia's XAML loader. The theme makes
 * the bar skip tab stops and gives it a template whose factory returns a rounded, bordered Border
 * wrapping an FAItemsRepeater registered as PART_ItemsRepeater.
 */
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
        static Action<App>? _populateOverride;
        static Action<IServiceProvider, App> _populate = (sp, app) => global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(sp, app);

        static void Populate(App app)
        {
            // An override, when set, replaces the loader call entirely; otherwise a root service
            // provider is created on each call and passed to the loader.
            if(_populateOverride != null)
                _populateOverride(app);
            else _populate(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), app);
        }

        private partial class ResourceBuilders
        {
            public static object BuildBreadcrumbBarTheme(global::System.IServiceProvider c)
            {
                return new ControlTheme()
                {
                    TargetType = typeof(BreadcrumbBar),
                    Setters =
                    {
                        new Setter()
                        {
                            // Keeps the bar itself out of the keyboard tab order.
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
            }

            public static Control BuildBreadcrumbBarTemplate(INameScope scope)
            {
                var root = new global::Avalonia.Controls.Border();
                // Padding, border thickness and corner radius are fixed values, while both brushes
                // come from dynamic resources looked up by key.
                root.SetValue(Decorator.PaddingProperty, new Thickness(10, 0, 10, 0), BindingPriority.Template);
                root.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("SubPanelBorderBrush"));
                root.SetValue(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 1), BindingPriority.Template);
                root.Bind(Border.BackgroundProperty, new DynamicResourceExtension("TextControlBackground"));
                root.SetValue(Border.CornerRadiusProperty, new CornerRadius(5, 5, 5, 5), BindingPriority.Template);

                var itemsRepeater = new global::FluentAvalonia.UI.Controls.FAItemsRepeater();
                root.Child = itemsRepeater;
                itemsRepeater.Name = "PART_ItemsRepeater";
                // The Name and the scope registration use the same string, so a lookup by that
                // name finds the repeater.
                scope.Register("PART_ItemsRepeater", itemsRepeater);

                // The Border is the template root, with the repeater as its only child.
                return root;
            }
        }
    }
}
