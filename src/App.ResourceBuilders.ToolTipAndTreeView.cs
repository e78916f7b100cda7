/*
 * Builds Avalonia resources in code rather than markup: a tooltip template, a gradient brush, an
 * indentation converter for tree view items, and control themes with templates for a tree view and
 * its expand/collapse chevron button. Each builder gets the service provider passed in when the
 * resource is created. It uses that provider to find a name scope for registering named template
 * parts and to resolve static and dynamic resources by key. Theme builders don't build visual
 * trees themselves; they wrap the template builders in deferred factories, so a fresh tree is made
 * for each control the template is applied to. Every element is opened with BeginInit, and EndInit
 * runs innermost first, so each parent finishes initialising after its children.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
namespace ULauncher {
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
        private partial class ResourceBuilders
        {
            /// <summary>
            /// Returns a Border wrapping a ContentPresenter. Its border, background, padding and
            /// corner values come from the tooltip through template bindings, so they follow
            /// whatever the tooltip's style sets.
            /// </summary>
            public static object BuildToolTipTemplate(IServiceProvider prov)
            {
                // With a null provider, or one offering no name scope, nameScope is null and the
                // Register calls below are skipped.
                var nameScope = prov?.GetService(typeof(INameScope)) as INameScope;
                var layoutRoot = new Border();
                layoutRoot.BeginInit();
                layoutRoot.Name = "PART_LayoutRoot";
                // Registering the name lets the templated control find this part by name when the
                // template is applied.
                nameScope?.Register("PART_LayoutRoot", layoutRoot);
                layoutRoot.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                layoutRoot.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                layoutRoot.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                layoutRoot.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
                layoutRoot.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));

                var contentPresenter = new ContentPresenter();
                contentPresenter.BeginInit();
                layoutRoot.Child = contentPresenter;
                contentPresenter.Name = "PART_ContentPresenter";
                nameScope?.Register("PART_ContentPresenter", contentPresenter);
                contentPresenter.Bind(Layoutable.MaxWidthProperty, new TemplateBinding(Layoutable.MaxWidthProperty));
                contentPresenter.SetValue(ContentPresenter.FontWeightProperty, FontWeight.Normal, BindingPriority.Template);
                // Opacity 0.95 is set on the presenter, so it fades only the presented content;
                // the Border's background stays fully opaque.
                contentPresenter.SetValue(Visual.OpacityProperty, 0.95, BindingPriority.Template);
                contentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
                // Together with the MaxWidth bound from the tooltip, wrapping makes long text
                // break onto more lines instead of growing wider than that limit.
                contentPresenter.SetValue(ContentPresenter.TextWrappingProperty, TextWrapping.Wrap, BindingPriority.Template);
                // The child ends initialisation before its parent, matching the nesting order of
                // the BeginInit calls.
                contentPresenter.EndInit();
                layoutRoot.EndInit();
                return layoutRoot;
            }
            /// <summary>
            /// Start (0,0) and end (1,0) in relative units run the gradient left to right across
            /// the painted bounds. Both stops share one colour at offsets 0 and 1, so the brush
            /// paints a single uniform colour until one stop is changed.
            /// </summary>
            public static object BuildGradientBrush(IServiceProvider prov)
            {
                var brush = new LinearGradientBrush {
                    StartPoint = new RelativePoint(0.0, 0.0, RelativeUnit.Relative),
                    EndPoint = new RelativePoint(1.0, 0.0, RelativeUnit.Relative),
                };
                brush.GradientStops.Add(new GradientStop {
                    Color = Color.FromUInt32(0xFF18191B),
                    Offset = 0,
                });
                brush.GradientStops.Add(new GradientStop {
                    Color = Color.FromUInt32(0xFF18191B),
                    Offset = 1,
                });
                return brush;
            }
            /// <summary>
            /// The converter multiplies an item's depth by Indent to give a Thickness, and Left =
            /// true puts the result only in the left side. For example, with an indent of 16, an
            /// item at depth 3 would get a left margin of 48.
            /// </summary>
            public static object BuildTreeViewItemLeftMarginConverter(IServiceProvider prov)
            {
                var converter = new MarginMultiplierConverter();
                // The static resource is resolved once, when this converter is built, and cast to
                // double. A resource of another type makes the cast throw.
                converter.Indent = (double)new StaticResourceExtension("TreeViewItemIndent").ProvideValue(prov);
                converter.Left = true;
                return converter;
            }
            /// <summary>
            /// Setters here are the TreeView's defaults, and BuildTreeViewTemplate reads them back
            /// through template bindings, so a change made here flows into the rendered tree.
            /// </summary>
            public static object BuildTreeViewTheme(IServiceProvider prov)
            {
                var theme = new ControlTheme {
                    TargetType = typeof(TreeView),
                };
                theme.Add(new Setter {
                    Property = TemplatedControl.BackgroundProperty,
                    Value = new ImmutableSolidColorBrush(Colors.Transparent),
                });
                theme.Add(new Setter {
                    Property = TemplatedControl.BorderBrushProperty,
                    Value = new ImmutableSolidColorBrush(Colors.Transparent),
                });
                theme.Add(new Setter {
                    Property = TemplatedControl.BorderThicknessProperty,
                    Value = new Thickness(0, 0, 0, 0),
                });
                theme.Add(new Setter {
                    Property = TemplatedControl.PaddingProperty,
                    Value = new Thickness(0, 0, 0, 0),
                });
                theme.Add(new Setter {
                    Property = ScrollViewer.HorizontalScrollBarVisibilityProperty,
                    Value = ScrollBarVisibility.Auto,
                });
                theme.Add(new Setter {
                    Property = ScrollViewer.VerticalScrollBarVisibilityProperty,
                    Value = ScrollBarVisibility.Auto,
                });
                // With chaining on, scrolling that reaches the end of the tree's range passes on
                // to an enclosing scrollable parent.
                theme.Add(new Setter {
                    Property = ScrollViewer.IsScrollChainingEnabledProperty,
                    Value = true,
                });
                // The deferred factory captures prov and calls BuildTreeViewTemplate each time the
                // template is applied, giving each TreeView its own Border, ScrollViewer and
                // ItemsPresenter.
                theme.Add(new Setter {
                    Property = TemplatedControl.TemplateProperty,
                    Value = new ControlTemplate {
                        Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(BuildTreeViewTemplate, prov),
                    },
                });
                return theme;
            }
            /// <summary>
            /// Builds a Border around a ScrollViewer around the ItemsPresenter that lays out the
            /// tree items. Background is bound on the ScrollViewer, not the Border, so the Border
            /// only draws the outline.
            /// </summary>
            public static object BuildTreeViewTemplate(IServiceProvider prov)
            {
                var nameScope = prov?.GetService(typeof(INameScope)) as INameScope;
                var border = new Border();
                border.BeginInit();
                border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));

                var scrollViewer = new ScrollViewer();
                scrollViewer.BeginInit();
                border.Child = scrollViewer;
                scrollViewer.Bind(TemplatedControl.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                scrollViewer.Bind(ScrollViewer.HorizontalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty));
                scrollViewer.Bind(ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty));
                scrollViewer.Bind(ScrollViewer.IsScrollChainingEnabledProperty, new TemplateBinding(ScrollViewer.IsScrollChainingEnabledProperty));
                // The theme sets no values for deferred scrolling or auto-hide, so these two
                // bindings carry whatever the TreeView itself has.
                scrollViewer.Bind(ScrollViewer.IsDeferredScrollingEnabledProperty, new TemplateBinding(ScrollViewer.IsDeferredScrollingEnabledProperty));
                scrollViewer.Bind(ScrollViewer.AllowAutoHideProperty, new TemplateBinding(ScrollViewer.AllowAutoHideProperty));

                var itemsPresenter = new ItemsPresenter();
                itemsPresenter.BeginInit();
                scrollViewer.Content = itemsPresenter;
                itemsPresenter.Name = "PART_ItemsPresenter";
                // The part name must stay PART_ItemsPresenter; it is registered so the TreeView
                // can find the presenter by that name.
                nameScope?.Register("PART_ItemsPresenter", itemsPresenter);
                itemsPresenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty));
                // The TreeView's Padding becomes the presenter's Margin. It sits inside the
                // scrolled content, so the padding scrolls along with the items.
                itemsPresenter.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
                itemsPresenter.EndInit();
                scrollViewer.EndInit();
                border.EndInit();
                return border;
            }
            /// <summary>
            /// Themes a ToggleButton as a square chevron. Its size comes from a static resource,
            /// resolved once, and its foreground comes from a dynamic resource, which keeps
            /// tracking later changes to that key.
            /// </summary>
            public static object BuildTreeViewChevronButtonTheme(IServiceProvider prov)
            {
                var theme = new ControlTheme();
                theme.TargetType = typeof(ToggleButton);
                theme.Add(new Setter {
                    Property = Layoutable.MarginProperty,
                    Value = new Thickness(0, 0, 0, 0),
                });
                theme.Add(new Setter {
                    Property = Layoutable.WidthProperty,
                    Value = new StaticResourceExtension("TreeViewItemExpandCollapseChevronSize").ProvideValue(prov),
                });
                // Width and height resolve the same key, so the button stays square whenever that
                // resource is a single number.
                theme.Add(new Setter {
                    Property = Layoutable.HeightProperty,
                    Value = new StaticResourceExtension("TreeViewItemExpandCollapseChevronSize").ProvideValue(prov),
                });
                theme.Add(new Setter {
                    Property = TemplatedControl.ForegroundProperty,
                    Value = new DynamicResourceExtension("TreeViewItemForeground").ProvideValue(prov),
                });
                theme.Add(new Setter {
                    Property = TemplatedControl.TemplateProperty,
                    Value = new ControlTemplate {
                        Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(BuildTreeViewChevronButtonTemplate, prov),
                    },
                });
                // Nesting(null) with ":checked" matches the themed ToggleButton itself while it is
                // checked, turning the right-pointing chevron 90 degrees about its render
                // transform origin.
                theme.Add(new Style {
                    Selector = Selectors.Class(Selectors.Nesting(null), ":checked"),
                    Setters = {
                        new Setter {
                            Property = Visual.RenderTransformProperty,
                            Value = (ITransform)new TransformConverter().ConvertFrom(null, CultureInfo.InvariantCulture, "rotate(90deg)"),
                        },
                    },
                });
                return theme;
            }
            /// <summary>
            /// Builds a centred Border holding a chevron icon, with its width and height bound to
            /// the button's values.
            /// </summary>
            public static object BuildTreeViewChevronButtonTemplate(IServiceProvider prov)
            {
                var border = new Border();
                border.BeginInit();
                // A transparent background, unlike no background, makes the whole square respond
                // to the pointer, not just the glyph.
                border.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent), BindingPriority.Template);
                border.Bind(Layoutable.WidthProperty, new TemplateBinding(Layoutable.WidthProperty));
                border.Bind(Layoutable.HeightProperty, new TemplateBinding(Layoutable.HeightProperty));
                border.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                border.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

                var chevron = new SymbolIcon();
                chevron.BeginInit();
                border.Child = chevron;
                chevron.SetValue(SymbolIcon.SymbolProperty, Symbol.ChevronRight, BindingPriority.Template);
                chevron.Bind(FAIconElement.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
                // The glyph size is fixed at 14 and doesn't follow the chevron size resource; in a
                // larger square the centring alignments keep the glyph in the middle.
                chevron.SetValue(SymbolIcon.FontSizeProperty, 14d, BindingPriority.Template);
                chevron.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                chevron.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                chevron.EndInit();
                border.EndInit();
                return border;
            }
        }
    }
}
