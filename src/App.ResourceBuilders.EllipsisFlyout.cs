/*
 * Builds, in code, the breadcrumb bar's ellipsis flyout and the control template for items shown
 * inside its drop-down. BuildEllipsisFlyout creates a Flyout and gives it a ControlTheme for its
 * FlyoutPresenter. That theme's template is produced by BuildEllipsisFlyoutPresenterTemplate.
 * BuildEllipsisDropDownItemControlTemplate similarly wraps BuildEllipsisDropDownItemTemplate for
 * BreadcrumbBarItem. Both builders are passed as function pointers to a deferred factory, so each
 * builder runs again every time its template is applied. Colours, borders, radius and spacing come
 * from dynamic resources, so they follow resource changes at run time.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;

namespace ULauncher
{
    public partial class App : Application
    {
        private partial class ResourceBuilders
        {
            /// <summary>
            /// The serviceProvider is not used for setters here; it is only forwarded to the
            /// deferred factory that builds the presenter's template.
            /// </summary>
            public static unsafe object BuildEllipsisFlyout(IServiceProvider serviceProvider)
            {
                var flyout = new Flyout();

                var presenterTheme = new ControlTheme(typeof(FlyoutPresenter));
                // DynamicResourceExtension values are resolved by key when the theme is applied
                // and re-resolved if the resource changes.
                presenterTheme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("BreadcrumbBarEllipsisFlyoutPresenterBackground")));
                presenterTheme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("BreadcrumbBarEllipsisFlyoutPresenterBorderBrush")));
                presenterTheme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new DynamicResourceExtension("BreadcrumbBarEllipsisFlyoutPresenterBorderThemeThickness")));
                // Gives 2 px of padding above and below the content and none at the sides.
                presenterTheme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 2, 0, 2)));
                // The presenter template binds its ScrollViewer's visibility to this value, so a
                // vertical scroll bar appears only when the items overflow.
                presenterTheme.Setters.Add(new Setter(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto));
                presenterTheme.Setters.Add(new Setter(Layoutable.MinHeightProperty, 40d));
                presenterTheme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("OverlayCornerRadius")));
                // The function pointer is cast to nint because the deferred factory takes a raw
                // address; it is called with the service provider of each template instantiation.
                presenterTheme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
                {
                    Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                        (nint)(delegate*<IServiceProvider, object>)&BuildEllipsisFlyoutPresenterTemplate, serviceProvider)
                }));

                // Template priority lets a locally set FlyoutPresenterTheme on the flyout still
                // replace this one.
                flyout.SetValue(Flyout.FlyoutPresenterThemeProperty, presenterTheme, BindingPriority.Template);
                return flyout;
            }

            public static object BuildEllipsisFlyoutPresenterTemplate(IServiceProvider serviceProvider)
            {
                // If the provider offers no INameScope, the parts below still get their Name, but
                // registration is skipped through the null-conditional calls.
                var nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;

                var border = new Border();
                border.Name = "FlyoutPresenterBorder";
                nameScope?.Register("FlyoutPresenterBorder", border);
                // TemplateBinding forwards the presenter's themed brush, thickness, background and
                // radius to this border, so the theme setters above reach the visuals.
                border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
                // InnerBorderEdge keeps the background inside the border stroke instead of
                // painting under it.
                border.SetValue(Border.BackgroundSizingProperty, BackgroundSizing.InnerBorderEdge, BindingPriority.Template);

                var grid = new Grid();
                border.Child = grid;

                var scrollViewer = new ScrollViewer();
                grid.Children.Add(scrollViewer);
                scrollViewer.Name = "FlyoutPresenterScrollViewer";
                nameScope?.Register("FlyoutPresenterScrollViewer", scrollViewer);
                // Marks the scroll viewer as a control in the accessibility tree.
                scrollViewer.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Control, BindingPriority.Template);
                scrollViewer.Bind(ScrollViewer.HorizontalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty));
                scrollViewer.Bind(ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty));
                scrollViewer.Bind(ScrollViewer.IsScrollChainingEnabledProperty, new TemplateBinding(ScrollViewer.IsScrollChainingEnabledProperty));
                // The flyout's content reaches the screen through this binding of the presenter's
                // Content.
                scrollViewer.Bind(ContentControl.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));

                return border;
            }

            public static unsafe object BuildEllipsisDropDownItemControlTemplate(IServiceProvider serviceProvider)
            {
                var template = new ControlTemplate();
                template.TargetType = typeof(BreadcrumbBarItem);
                // Like the flyout presenter, the item visuals are built afresh for each
                // BreadcrumbBarItem that uses this template.
                template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&BuildEllipsisDropDownItemTemplate, serviceProvider);
                return template;
            }

            public static object BuildEllipsisDropDownItemTemplate(IServiceProvider serviceProvider)
            {
                var nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;

                var border = new Border();
                border.Name = "LayoutRoot";
                nameScope?.Register("LayoutRoot", border);
                border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
                // Marks this border as the element that shows the templated control's focus
                // visual.
                border.SetValue(TemplatedControl.IsTemplateFocusTargetProperty, true, BindingPriority.Template);
                // Padding and margin are bound to dynamic resources, not to the item's own
                // properties, so setting them on the item has no effect here.
                border.Bind(Decorator.PaddingProperty, new DynamicResourceExtension("EllipsisDropDownItemPadding"));
                border.Bind(Layoutable.MarginProperty, new DynamicResourceExtension("EllipsisDropDownItemMargin"));

                var grid = new Grid();
                border.Child = grid;
                grid.Name = "PART_LayoutRoot";
                nameScope?.Register("PART_LayoutRoot", grid);

                var firstColumn = new ColumnDefinition();
                // With GridUnitType.Auto the numeric 0 is ignored; each column sizes to its
                // content.
                firstColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(0, GridUnitType.Auto), BindingPriority.Template);
                grid.ColumnDefinitions.Add(firstColumn);

                var secondColumn = new ColumnDefinition();
                secondColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(0, GridUnitType.Auto), BindingPriority.Template);
                grid.ColumnDefinitions.Add(secondColumn);

                var contentPresenter = new ContentPresenter();
                // The presenter sets no Grid.Column, so it sits in the first column; the second
                // column stays empty and so measures to zero width.
                grid.Children.Add(contentPresenter);
                contentPresenter.Name = "PART_EllipsisDropDownItemContentPresenter";
                nameScope?.Register("PART_EllipsisDropDownItemContentPresenter", contentPresenter);
                contentPresenter.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Control, BindingPriority.Template);
                // The presenter starts hidden; because this is template priority, a
                // higher-priority value such as a local value can make it visible.
                contentPresenter.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
                contentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
                contentPresenter.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
                // The presenter stretches its content horizontally, while its own alignment in the
                // grid follows the item's HorizontalContentAlignment.
                contentPresenter.SetValue(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                contentPresenter.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));

                return border;
            }
        }
    }
}
