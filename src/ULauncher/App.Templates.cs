/*
 * Builds, in code, the visual trees for a focus adorner, a list box item template, a data
 * validation errors template and the error list it shows. The two template builders receive the
 * templated control and a name scope, register their named parts in that scope, and tie part
 * properties to the templated control through BindToTemplate, which wraps a TemplateBinding. Theme
 * brushes and thicknesses come from dynamic resources, so they follow resource changes at run
 * time, while fixed values are set at Template priority.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Material.Icons;
using Material.Icons.Avalonia;

namespace ULauncher
{
    public partial class App : Application
    {
        /// <summary>
        /// Two nested borders drawn around the focused control.
        /// </summary>
        private static Control BuildFocusAdorner()
        {
            var outerBorder = new Border();
            // Dynamic resource bindings re-resolve when the resource dictionary or theme changes,
            // so the adorner does not keep the brush from build time.
            outerBorder.Bind(Border.BorderThicknessProperty, new DynamicResourceExtension("SystemControlFocusVisualPrimaryThickness"));
            outerBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("SystemControlFocusVisualPrimaryBrush"));
            // A negative margin of 3 on every side draws the outer ring 3 pixels outside the
            // focused control's bounds instead of over its content.
            outerBorder.Margin = new Thickness(-3, -3, -3, -3);

            // The inner border sits inside the outer one, giving a two-tone ring: primary colour
            // outside, secondary colour inside.
            var innerBorder = new Border();
            outerBorder.Child = innerBorder;
            innerBorder.Bind(Border.BorderThicknessProperty, new DynamicResourceExtension("SystemControlFocusVisualSecondaryThickness"));
            innerBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("SystemControlFocusVisualSecondaryBrush"));

            return outerBorder;
        }

        /// <summary>
        /// List item layout: the content on the left and a check mark shown while the item is selected.
        /// </summary>
        private static Control BuildListBoxItemTemplate(ListBoxItem item, INameScope scope)
        {
            var layoutRoot = new Border { Name = "LayoutRoot" };
            // Registering the name lets styles and code find this border by name within the item's
            // template scope.
            scope.Register("LayoutRoot", layoutRoot);
            BindToTemplate(layoutRoot, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
            BindToTemplate(layoutRoot, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
            BindToTemplate(layoutRoot, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
            BindToTemplate(layoutRoot, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
            // Marking the root border as the focus target means the focus adorner is drawn around
            // this border rather than the whole item.
            layoutRoot.SetValue(TemplatedControl.IsTemplateFocusTargetProperty, true, BindingPriority.Template);

            var grid = new Grid();
            layoutRoot.Child = grid;

            var contentColumn = new ColumnDefinition();
            // The star column takes all width left after the auto column, so the check mark never
            // squeezes out of view; the content column absorbs any shortage.
            contentColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star), BindingPriority.Template);
            grid.ColumnDefinitions.Add(contentColumn);

            var checkColumn = new ColumnDefinition();
            checkColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(0, GridUnitType.Auto), BindingPriority.Template);
            grid.ColumnDefinitions.Add(checkColumn);

            var contentPresenter = new ContentPresenter();
            grid.Children.Add(contentPresenter);
            contentPresenter.Name = "ContentPresenter";
            scope.Register("ContentPresenter", contentPresenter);
            BindToTemplate(contentPresenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
            BindToTemplate(contentPresenter, ContentPresenter.ContentTemplateProperty, ContentControl.ContentTemplateProperty);
            BindToTemplate(contentPresenter, ContentPresenter.ForegroundProperty, TemplatedControl.ForegroundProperty);
            BindToTemplate(contentPresenter, Layoutable.HorizontalAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
            contentPresenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // The item's Padding becomes the presenter's margin, because the root border, not the
            // presenter, draws background and border.
            BindToTemplate(contentPresenter, Layoutable.MarginProperty, TemplatedControl.PaddingProperty);
            contentPresenter.SetValue(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // Background and border brush are cleared and thickness zeroed so nothing is painted
            // twice over the root border's own background and border.
            contentPresenter.SetValue(ContentPresenter.BackgroundProperty, null, BindingPriority.Template);
            contentPresenter.SetValue(ContentPresenter.BorderBrushProperty, null, BindingPriority.Template);
            BindToTemplate(contentPresenter, ContentPresenter.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
            contentPresenter.SetValue(ContentPresenter.BorderThicknessProperty, new Thickness(0, 0, 0, 0), BindingPriority.Template);

            var checkIcon = new MaterialIcon();
            grid.Children.Add(checkIcon);
            checkIcon.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            checkIcon.SetValue(Visual.OpacityProperty, 0.5, BindingPriority.Template);
            checkIcon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
            // The icon is visible only while the item's IsSelected is true; when hidden it takes
            // no space, so the auto column collapses to zero width.
            BindToTemplate(checkIcon, Visual.IsVisibleProperty, ListBoxItem.IsSelectedProperty);
            checkIcon.SetValue(Layoutable.MarginProperty, new Thickness(5, 0, 7, 0), BindingPriority.Template);
            checkIcon.SetValue(MaterialIcon.KindProperty, MaterialIconKind.Check, BindingPriority.Template);

            return layoutRoot;
        }

        private static Control BuildDataValidationErrorsTemplate(DataValidationErrors owner, INameScope scope)
        {
            var dockPanel = new DockPanel();
            // With LastChildFill true, the content presenter, added last, fills the space left
            // above the error area docked at the bottom.
            dockPanel.SetValue(DockPanel.LastChildFillProperty, true, BindingPriority.Template);

            var inlineErrors = new ContentControl();
            dockPanel.Children.Add(inlineErrors);
            inlineErrors.Name = "InlineDataValidationContentControl";
            scope.Register("InlineDataValidationContentControl", inlineErrors);
            inlineErrors.SetValue(Layoutable.MarginProperty, new Thickness(0, 4, 0, 0), BindingPriority.Template);
            // The parenthesised path reads the attached Errors property; the TypeResolver maps the
            // name in the path to the DataValidationErrors type so it resolves without a XAML
            // namespace.
            inlineErrors.Bind(ContentControl.ContentProperty, new Binding("(DataValidationErrors.Errors)")
            {
                TypeResolver = (_, _) => typeof(DataValidationErrors),
                Priority = BindingPriority.Template
            });
            BindToTemplate(inlineErrors, ContentControl.ContentTemplateProperty, DataValidationErrors.ErrorTemplateProperty);
            // Setting DataContext to the owner makes bindings inside the error template resolve
            // against the control being validated.
            BindToTemplate(inlineErrors, StyledElement.DataContextProperty, DataValidationErrors.OwnerProperty);
            inlineErrors.SetValue(DockPanel.DockProperty, Dock.Bottom, BindingPriority.Template);
            // The error area is shown only while HasErrors is true, so a valid control gets no
            // extra 4-pixel gap from the top margin.
            inlineErrors.Bind(Visual.IsVisibleProperty, new Binding("(DataValidationErrors.HasErrors)")
            {
                TypeResolver = (_, _) => typeof(DataValidationErrors)
            });

            var contentPresenter = new ContentPresenter();
            dockPanel.Children.Add(contentPresenter);
            contentPresenter.Name = "PART_ContentPresenter";
            // The presenter is registered under this name in the template scope so it can be found
            // by name.
            scope.Register("PART_ContentPresenter", contentPresenter);
            BindToTemplate(contentPresenter, ContentPresenter.PaddingProperty, TemplatedControl.PaddingProperty);
            BindToTemplate(contentPresenter, ContentPresenter.BackgroundProperty, TemplatedControl.BackgroundProperty);
            BindToTemplate(contentPresenter, ContentPresenter.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
            BindToTemplate(contentPresenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
            BindToTemplate(contentPresenter, ContentPresenter.ContentTemplateProperty, ContentControl.ContentTemplateProperty);
            BindToTemplate(contentPresenter, ContentPresenter.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);

            return dockPanel;
        }

        /// <summary>
        /// Lists the error objects it receives as its data context, drawing them in the critical
        /// fill brush.
        /// </summary>
        private static Control BuildErrorList()
        {
            var errorList = new ItemsControl();
            errorList.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("SystemFillColorCriticalBrush"));
            // A Binding with no path binds to the DataContext itself, so the error collection
            // handed to the content template becomes the items source.
            errorList.Bind(ItemsControl.ItemsSourceProperty, new Binding());
            // The style applies to every TextBlock inside this list, making long error messages
            // wrap instead of being clipped.
            errorList.Styles.Add(new Style(x => x.OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)
                }
            });

            return errorList;
        }

        private static void BindToTemplate(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty templateProperty)
        {
            // TemplateBinding reads the named property from the templated parent, so a part
            // follows changes to that property on the control it belongs to.
            BindingBase binding = new TemplateBinding(templateProperty);
            target.Bind(property, binding);
        }
    }
}
