/*
 * Builds a ComboBox control template in code. The root is a DataValidationErrors control that
 * hosts a grid with three rows and two columns. Every visible part sits in the middle row, stacked
 * in the order it is added, and a popup lists the items. Each named part is registered in the
 * template's name scope so that it can be looked up by name. Three helpers do all the property
 * work: fixed values and resource lookups are set at Template priority, and TemplateBindings read
 * properties from the ComboBox being templated.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FluentAvalonia.Styling;
using FluentAvalonia.UI.Windowing;
using ULauncher;

namespace ULauncher
{
    public partial class App : Application
    {
        private static FuncControlTemplate<ComboBox> CreateComboBoxTemplate()
        {
            // The lambda runs once for each ComboBox the template is applied to, so every part
            // below is created fresh for that control and not shared.
            return new FuncControlTemplate<ComboBox>((comboBox, scope) =>
            {
                var root = new DataValidationErrors();
                // The rows are Auto, star and Auto, so the middle row takes the remaining height.
                // The second column is fixed at 32 pixels to hold the drop-down glyph.
                var grid = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                    ColumnDefinitions = new ColumnDefinitions("*,32")
                };
                root.Content = grid;

                // Added first, so it draws underneath the parts added after it in the same cell.
                var background = new Border { Name = "Background" };
                scope.Register("Background", background);
                SetTemplateValue(background, Grid.RowProperty, 1);
                SetTemplateValue(background, Grid.ColumnProperty, 0);
                SetTemplateValue(background, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
                // Spanning both columns lets the border and its background cover the 32-pixel
                // glyph column too, so the whole control reads as one box.
                SetTemplateValue(background, Grid.ColumnSpanProperty, 2);
                BindToTemplate(background, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
                BindToTemplate(background, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
                BindToTemplate(background, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
                BindResource(background, Layoutable.MinWidthProperty, "ComboBoxThemeMinWidth");
                BindToTemplate(background, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);
                grid.Children.Add(background);

                // Covers exactly the same area as Background. Its focused brushes come from
                // resources, and it starts fully transparent, so it shows only when something
                // later raises its opacity.
                var highlightBackground = new Border { Name = "HighlightBackground" };
                scope.Register("HighlightBackground", highlightBackground);
                SetTemplateValue(highlightBackground, Grid.RowProperty, 1);
                SetTemplateValue(highlightBackground, Grid.ColumnProperty, 0);
                SetTemplateValue(highlightBackground, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
                SetTemplateValue(highlightBackground, Grid.ColumnSpanProperty, 2);
                BindResource(highlightBackground, Border.BorderThicknessProperty, "ComboBoxBackgroundBorderThicknessFocused");
                SetTemplateValue(highlightBackground, Visual.OpacityProperty, 0d);
                BindResource(highlightBackground, Border.BackgroundProperty, "ComboBoxBackgroundFocused");
                BindResource(highlightBackground, Border.BorderBrushProperty, "ComboBoxBackgroundBorderBrushFocused");
                grid.Children.Add(highlightBackground);

                // Sits in row 1, column 0 by default, inset 1 pixel from the left edge, and is
                // also hidden by zero opacity.
                var pill = new Border { Name = "Pill" };
                scope.Register("Pill", pill);
                SetTemplateValue(pill, Layoutable.MarginProperty, new Thickness(1, 0, 0, 0));
                SetTemplateValue(pill, Grid.RowProperty, 1);
                SetTemplateValue(pill, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
                SetTemplateValue(pill, Visual.OpacityProperty, 0d);
                grid.Children.Add(pill);

                // Its Margin is bound to Padding, the same as ContentPresenter's Margin, so the
                // placeholder text lines up with where the selected content would appear.
                var placeholderTextBlock = new TextBlock { Name = "PlaceholderTextBlock" };
                scope.Register("PlaceholderTextBlock", placeholderTextBlock);
                SetTemplateValue(placeholderTextBlock, Grid.RowProperty, 1);
                SetTemplateValue(placeholderTextBlock, Grid.ColumnProperty, 0);
                BindToTemplate(placeholderTextBlock, Layoutable.HorizontalAlignmentProperty, ComboBox.HorizontalContentAlignmentProperty);
                SetTemplateValue(placeholderTextBlock, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
                BindToTemplate(placeholderTextBlock, Layoutable.MarginProperty, TemplatedControl.PaddingProperty);
                BindToTemplate(placeholderTextBlock, TextBlock.TextProperty, ComboBox.PlaceholderTextProperty);
                SetTemplateValue(placeholderTextBlock, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
                BindToTemplate(placeholderTextBlock, TextBlock.ForegroundProperty, ComboBox.PlaceholderForegroundProperty);
                // The IsNull converter turns SelectionBoxItem into a bool. The placeholder is
                // visible only while nothing is selected and hides once an item fills the
                // presenter.
                BindToTemplate(placeholderTextBlock, Visual.IsVisibleProperty, ComboBox.SelectionBoxItemProperty, converter: ObjectConverters.IsNull);
                grid.Children.Add(placeholderTextBlock);

                var contentPresenter = new ContentPresenter { Name = "ContentPresenter" };
                scope.Register("ContentPresenter", contentPresenter);
                // It shows the selected item through the ComboBox's ItemTemplate, so the closed
                // box renders that item the same way the list does.
                BindToTemplate(contentPresenter, ContentPresenter.ContentProperty, ComboBox.SelectionBoxItemProperty);
                BindToTemplate(contentPresenter, ContentPresenter.ContentTemplateProperty, ItemsControl.ItemTemplateProperty);
                SetTemplateValue(contentPresenter, Grid.RowProperty, 1);
                SetTemplateValue(contentPresenter, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
                SetTemplateValue(contentPresenter, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
                SetTemplateValue(contentPresenter, Grid.ColumnProperty, 0);
                BindToTemplate(contentPresenter, Layoutable.MarginProperty, TemplatedControl.PaddingProperty);
                BindToTemplate(contentPresenter, ContentPresenter.HorizontalContentAlignmentProperty, ComboBox.HorizontalContentAlignmentProperty);
                BindToTemplate(contentPresenter, ContentPresenter.VerticalContentAlignmentProperty, ComboBox.VerticalContentAlignmentProperty);
                grid.Children.Add(contentPresenter);

                // Transparent and hidden by default in the glyph column. Its -4 left margin
                // extends it 4 pixels into column 0, and its 30-pixel width is right-aligned.
                var dropDownOverlay = new Border { Name = "DropDownOverlay" };
                scope.Register("DropDownOverlay", dropDownOverlay);
                SetTemplateValue(dropDownOverlay, Grid.RowProperty, 1);
                SetTemplateValue(dropDownOverlay, Grid.ColumnProperty, 1);
                SetTemplateValue<IBrush?>(dropDownOverlay, Border.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent));
                SetTemplateValue(dropDownOverlay, Layoutable.MarginProperty, new Thickness(-4, 4, 4, 4));
                SetTemplateValue(dropDownOverlay, Layoutable.WidthProperty, 30d);
                SetTemplateValue(dropDownOverlay, Visual.IsVisibleProperty, false);
                SetTemplateValue(dropDownOverlay, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                grid.Children.Add(dropDownOverlay);

                var dropDownGlyph = new FluentAvalonia.UI.Controls.FAFontIcon { Name = "DropDownGlyph" };
                scope.Register("DropDownGlyph", dropDownGlyph);
                BindResource(dropDownGlyph, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, "ComboBoxDropDownGlyphForeground");
                BindResource(dropDownGlyph, Layoutable.MinHeightProperty, "ComboBoxMinHeight");
                SetTemplateValue(dropDownGlyph, Grid.RowProperty, 1);
                SetTemplateValue(dropDownGlyph, Grid.ColumnProperty, 1);
                // Turning off hit testing lets pointer input on the glyph go to the borders
                // beneath it, which carry the hand cursor.
                SetTemplateValue(dropDownGlyph, InputElement.IsHitTestVisibleProperty, false);
                SetTemplateValue(dropDownGlyph, Layoutable.MarginProperty, new Thickness(0, 0, 14, 0));
                BindResource(dropDownGlyph, FluentAvalonia.UI.Controls.FAFontIcon.FontFamilyProperty, "SymbolThemeFontFamily");
                SetTemplateValue(dropDownGlyph, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
                SetTemplateValue(dropDownGlyph, FluentAvalonia.UI.Controls.FAFontIcon.FontSizeProperty, 12d);
                // The glyph code point is drawn with the font from the SymbolThemeFontFamily
                // resource bound above.
                SetTemplateValue(dropDownGlyph, FluentAvalonia.UI.Controls.FAFontIcon.GlyphProperty, "\uE70D");
                SetTemplateValue(dropDownGlyph, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                SetTemplateValue(dropDownGlyph, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
                grid.Children.Add(dropDownGlyph);

                var popup = new Popup { Name = "PART_Popup" };
                scope.Register("PART_Popup", popup);
                SetTemplateValue(popup, Popup.WindowManagerAddShadowHintProperty, false);
                // The two-way binding lets the popup write back to the ComboBox. When a light
                // dismiss closes the popup, IsDropDownOpen becomes false as well.
                BindToTemplate(popup, Popup.IsOpenProperty, ComboBox.IsDropDownOpenProperty, BindingMode.TwoWay);
                // The drop-down is at least as wide as the ComboBox's current bounds. This uses a
                // normal Binding with a Bounds.Width path and a TemplatedParent source rather than
                // the TemplateBinding helper.
                popup.Bind(Layoutable.MinWidthProperty, new Binding("Bounds.Width")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });
                BindToTemplate(popup, Layoutable.MaxHeightProperty, ComboBox.MaxDropDownHeightProperty);
                // The popup is placed relative to the Background border, which spans the full
                // width of the box.
                SetTemplateValue<Control?>(popup, Popup.PlacementTargetProperty, background);
                // With light dismiss on, a click outside the popup closes it, and through the
                // two-way binding that also clears IsDropDownOpen.
                SetTemplateValue(popup, Popup.IsLightDismissEnabledProperty, true);
                SetTemplateValue(popup, Visual.ClipToBoundsProperty, true);
                SetTemplateValue(popup, Popup.InheritsTransformProperty, true);

                var popupBorder = new Border { Name = "PopupBorder" };
                scope.Register("PopupBorder", popupBorder);
                BindResource(popupBorder, Border.BackgroundProperty, "FlyoutPresenterBackground");
                BindResource(popupBorder, Border.BorderBrushProperty, "FlyoutBorderThemeBrush");
                SetTemplateValue(popupBorder, Border.BorderThicknessProperty, new Thickness(1));
                SetTemplateValue(popupBorder, Visual.ClipToBoundsProperty, true);
                SetTemplateValue(popupBorder, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                BindResource(popupBorder, Border.CornerRadiusProperty, "OverlayCornerRadius");
                // InnerBorderEdge keeps the background inside the 1-pixel border instead of
                // drawing under it. ClipToBounds keeps content within the rounded corners.
                SetTemplateValue(popupBorder, Border.BackgroundSizingProperty, BackgroundSizing.InnerBorderEdge);
                popup.Child = popupBorder;

                var scrollViewer = new ScrollViewer();
                // These bind to the ScrollViewer attached properties as they are set on the
                // ComboBox itself, so values given there reach this inner scroll viewer.
                BindToTemplate(scrollViewer, ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollViewer.HorizontalScrollBarVisibilityProperty);
                BindToTemplate(scrollViewer, ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollViewer.VerticalScrollBarVisibilityProperty);
                SetTemplateValue(scrollViewer, Visual.ClipToBoundsProperty, true);
                SetTemplateValue(scrollViewer, Layoutable.MarginProperty, new Thickness(5, 0, 5, 0));
                BindToTemplate(scrollViewer, ScrollViewer.IsDeferredScrollingEnabledProperty, ScrollViewer.IsDeferredScrollingEnabledProperty);
                popupBorder.Child = scrollViewer;

                var itemsPresenter = new ItemsPresenter { Name = "PART_ItemsPresenter" };
                scope.Register("PART_ItemsPresenter", itemsPresenter);
                SetTemplateValue(itemsPresenter, Layoutable.MarginProperty, new Thickness(5, 10, 5, 10));
                // The items come from the ComboBox's ItemsPanel, and the presenter is inset 5
                // pixels at the sides and 10 pixels at the top and bottom inside the scroll
                // viewer.
                BindToTemplate(itemsPresenter, ItemsPresenter.ItemsPanelProperty, ItemsControl.ItemsPanelProperty);
                scrollViewer.Content = itemsPresenter;

                // The popup's child tree is fully built before the popup joins the grid. Its
                // content renders in the popup's own layer, not in the grid cell.
                grid.Children.Add(popup);

                return root;
            });
        }

        /// <summary>
        /// Template priority ranks below local values and style-trigger setters but above plain
        /// style setters. So styles keyed on states such as focus can still change these values,
        /// for example HighlightBackground's opacity.
        /// </summary>
        private static void SetTemplateValue<T>(AvaloniaObject target, StyledProperty<T> property, T value)
        {
            target.SetValue(property, value, BindingPriority.Template);
        }

        /// <summary>
        /// Wraps a TemplateBinding to sourceProperty on the templated ComboBox. The mode and an
        /// optional converter are passed through, and the binding is applied with target.Bind.
        /// </summary>
        private static void BindToTemplate(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty sourceProperty,
            BindingMode mode = BindingMode.Default, IValueConverter? converter = null)
        {
            BindingBase binding = new TemplateBinding(sourceProperty) { Mode = mode, Converter = converter };
            target.Bind(property, binding);
        }

        private static void BindResource(Control target, AvaloniaProperty property, string key)
        {
            // GetResourceObservable emits again whenever the resource under key changes, such as
            // on a theme switch, so the bound property follows it at Template priority.
            target.Bind(property, target.GetResourceObservable(key), BindingPriority.Template);
        }
    }
}
