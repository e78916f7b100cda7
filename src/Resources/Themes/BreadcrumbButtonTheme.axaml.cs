/*
 * Builds, in code, the control theme for breadcrumb buttons: a Button theme whose setters take
 * brushes, font and padding from dynamic resources, plus a template and nested styles for the
 * pointer-over, pressed and disabled states. Setters and styles are created while a shared
 * MarkupExtensionContext tracks the object currently being built, so each DynamicResourceExtension
 * can find its target object and property. Buttons without the ":lastItem" pseudo-class get one
 * set of state styles, and the last item gets the "Current" brushes. Every push onto the context's
 * parent stack is matched by a pop, and the theme is popped last.
 */
namespace ULauncher;

using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

partial class App
{
    /// <summary>
    /// Local class for App.axaml
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private partial class ResourceBuilders
    {
        /// <summary>
        /// What the markup extensions of a theme built in code ask of their XAML context: the parents being built
        /// (innermost first, the App last) and the property being set.
        /// </summary>
        private sealed class MarkupExtensionContext(IServiceProvider services) : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IProvideValueTarget, IRootObjectProvider
        {
            /// <summary>
            /// The innermost object being built sits on top; Parents lists the stack top first and
            /// then appends the application, giving the order innermost to root.
            /// </summary>
            private readonly Stack<object> _parents = new();
            public object? ProvideTargetProperty { get; set; }
            public IEnumerable<object> Parents => _parents.Append(RootObject);
            /// <summary>
            /// Stack.Peek throws when the stack is empty, so this is only valid while at least one
            /// setter, style or theme is pushed.
            /// </summary>
            public object TargetObject => _parents.Peek();
            /// <summary>
            /// Set only for the duration of a ProvideValue call; reading it outside that window
            /// hits the null-forgiving operator with a null value.
            /// </summary>
            public object TargetProperty => ProvideTargetProperty!;
            public object RootObject => Application.Current!;
            public object IntermediateRootObject => RootObject;
            public void PushParent(object parent) => _parents.Push(parent);
            public void PopParent() => _parents.Pop();
            /// <summary>
            /// Any service type this class implements resolves to the context itself (for example
            /// IProvideValueTarget or IRootObjectProvider); every other request falls through to
            /// the outer provider.
            /// </summary>
            public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : services.GetService(serviceType);
        }

        private static MarkupExtensionContext CreateContext(IServiceProvider sp) => new(sp);

        /// <summary>
        /// The breadcrumb button's template: the content presenter its styles target.
        /// </summary>
        public static object BuildBreadcrumbButtonTemplate(IServiceProvider sp) => CreateContentPresenterPanel((INameScope)sp.GetService(typeof(INameScope))!);

        /// <summary>
        /// Local method for #/Resources/Themes/BreadcrumbButtonTheme.axaml
        /// </summary>
        public static unsafe object BuildBreadcrumbButtonTheme(global::System.IServiceProvider sp)
        {
            // One context serves every local function below, so their pushes and pops share a
            // single stack and must nest correctly.
            MarkupExtensionContext context = CreateContext(sp);

            // The setter is pushed before ProvideValue so the extension sees it as TargetObject,
            // and the target property is set only around that call and then cleared. The setter is
            // added to its owner only after its value is filled and it is popped.
            void AddResourceSetter(StyleBase owner, AvaloniaProperty property, string resourceKey)
            {
                Setter setter = new Setter();
                context.PushParent(setter);
                setter.Property = property;
                DynamicResourceExtension dynamicResourceExtension = new DynamicResourceExtension(resourceKey);
                context.ProvideTargetProperty = property;
                global::Avalonia.Data.BindingBase value = dynamicResourceExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                setter.Value = value;
                context.PopParent();
                owner.Add(setter);
            }

            // Pushes the new style so setters created inside it see it as their parent; it must be
            // closed with EndStyle before an enclosing style is closed.
            Style BeginStyle(Selector selector)
            {
                Style style = new Style();
                context.PushParent(style);
                style.Selector = selector;
                return style;
            }

            // Pops before adding, so the parent stack again points at the owner that receives the
            // style.
            void EndStyle(StyleBase owner, Style style)
            {
                context.PopParent();
                owner.Add(style);
            }

            // Builds a selector for the nesting parent with the given pseudo-class, e.g.
            // Nested(":pressed") gives "^:pressed".
            Selector Nested(string pseudoClass) => Selectors.Class(Selectors.Nesting(null), pseudoClass);

            // Narrows the given selector into the button's template to the ContentPresenter named
            // PART_ContentPresenter, so state styles restyle the presenter rather than the Button
            // itself.
            Selector Presenter(Selector parent) =>
                Selectors.Name(Selectors.OfType(Selectors.Template(parent), typeof(ContentPresenter)), "PART_ContentPresenter");

            ControlTheme controlTheme = new ControlTheme();
            // Pushed first and popped last, so it stays at the bottom of the stack beneath every
            // setter and style.
            context.PushParent(controlTheme);
            controlTheme.TargetType = typeof(Button);
            AddResourceSetter(controlTheme, TemplatedControl.ForegroundProperty, "BreadcrumbBarNormalForegroundBrush");
            AddResourceSetter(controlTheme, TemplatedControl.BorderBrushProperty, "BreadcrumbBarBorderBrush");
            AddResourceSetter(controlTheme, TemplatedControl.BackgroundProperty, "BreadcrumbBarBackgroundBrush");
            // Fixed values need no markup extension, so these setters skip the context entirely.
            controlTheme.Add(new Setter
            {
                Property = Layoutable.HorizontalAlignmentProperty,
                Value = HorizontalAlignment.Left
            });
            controlTheme.Add(new Setter
            {
                Property = Layoutable.VerticalAlignmentProperty,
                Value = VerticalAlignment.Center
            });
            AddResourceSetter(controlTheme, TemplatedControl.FontFamilyProperty, "ContentControlThemeFontFamily");
            controlTheme.Add(new Setter
            {
                Property = TemplatedControl.FontWeightProperty,
                Value = FontWeight.Normal
            });
            AddResourceSetter(controlTheme, TemplatedControl.FontSizeProperty, "BreadcrumbBarItemThemeFontSize");
            AddResourceSetter(controlTheme, TemplatedControl.PaddingProperty, "BreadcrumbButtonPadding");
            controlTheme.Add(new Setter
            {
                Property = TemplatedControl.TemplateProperty,
                Value = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate
                {
                    // Passes a function pointer to BuildBreadcrumbButtonTemplate, together with
                    // this context, to the runtime helper, so the template content comes from that
                    // method rather than being built here.
                    Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<global::System.IServiceProvider, object>)(&BuildBreadcrumbButtonTemplate), context)
                }
            });

            // Matches buttons that do not carry ":lastItem"; its three child styles are added
            // before it is closed.
            Style notLastItem = BeginStyle(Selectors.Not(Selectors.Nesting(null), Selectors.Class(null, ":lastItem")));

            // Hover swaps only the foreground to the hover brush, while background and border keep
            // the bar's normal brushes.
            Style pointerOver = BeginStyle(Presenter(Nested(":pointerover")));
            AddResourceSetter(pointerOver, ContentPresenter.ForegroundProperty, "BreadcrumbBarHoverForegroundBrush");
            AddResourceSetter(pointerOver, ContentPresenter.BackgroundProperty, "BreadcrumbBarBackgroundBrush");
            AddResourceSetter(pointerOver, ContentPresenter.BorderBrushProperty, "BreadcrumbBarBorderBrush");
            EndStyle(notLastItem, pointerOver);

            Style pressed = BeginStyle(Presenter(Nested(":pressed")));
            AddResourceSetter(pressed, ContentPresenter.ForegroundProperty, "BreadcrumbBarPressedForegroundBrush");
            AddResourceSetter(pressed, ContentPresenter.BackgroundProperty, "BreadcrumbBarBackgroundBrush");
            AddResourceSetter(pressed, ContentPresenter.BorderBrushProperty, "BreadcrumbBarBorderBrush");
            EndStyle(notLastItem, pressed);

            // Disabled changes only the foreground, leaving background and border as inherited
            // from the theme.
            Style disabled = BeginStyle(Presenter(Nested(":disabled")));
            AddResourceSetter(disabled, ContentPresenter.ForegroundProperty, "BreadcrumbBarDisabledForegroundBrush");
            EndStyle(notLastItem, disabled);

            // Closed only after all of its children, so notLastItem is popped and the theme is
            // back on top.
            EndStyle(controlTheme, notLastItem);

            // The last breadcrumb uses the "Current" brush keys in every state, including its
            // normal state.
            Style lastItem = BeginStyle(Nested(":lastItem"));

            // No pseudo-class here, so this sets the last item's presenter foreground whatever its
            // state, and the more specific styles below override it.
            Style currentNormal = BeginStyle(Presenter(Selectors.Nesting(null)));
            AddResourceSetter(currentNormal, ContentPresenter.ForegroundProperty, "BreadcrumbBarCurrentNormalForegroundBrush");
            EndStyle(lastItem, currentNormal);

            Style currentPointerOver = BeginStyle(Presenter(Nested(":pointerover")));
            AddResourceSetter(currentPointerOver, ContentPresenter.ForegroundProperty, "BreadcrumbBarCurrentHoverForegroundBrush");
            AddResourceSetter(currentPointerOver, ContentPresenter.BackgroundProperty, "BreadcrumbBarBackgroundBrush");
            AddResourceSetter(currentPointerOver, ContentPresenter.BorderBrushProperty, "BreadcrumbBarBorderBrush");
            EndStyle(lastItem, currentPointerOver);

            Style currentPressed = BeginStyle(Presenter(Nested(":pressed")));
            AddResourceSetter(currentPressed, ContentPresenter.ForegroundProperty, "BreadcrumbBarCurrentPressedForegroundBrush");
            // Pressed on the last item uses fixed transparent brushes instead of resource keys, so
            // resource changes do not affect them.
            currentPressed.Add(new Setter
            {
                Property = ContentPresenter.BackgroundProperty,
                Value = new ImmutableSolidColorBrush(Colors.Transparent)
            });
            currentPressed.Add(new Setter
            {
                Property = ContentPresenter.BorderBrushProperty,
                Value = new ImmutableSolidColorBrush(Colors.Transparent)
            });
            EndStyle(lastItem, currentPressed);

            Style currentDisabled = BeginStyle(Presenter(Nested(":disabled")));
            AddResourceSetter(currentDisabled, ContentPresenter.ForegroundProperty, "BreadcrumbBarCurrentDisabledForegroundBrush");
            EndStyle(lastItem, currentDisabled);

            EndStyle(controlTheme, lastItem);

            // Pops the theme itself, leaving the parent stack empty before the finished theme is
            // returned.
            context.PopParent();
            return controlTheme;
        }
    }
}
