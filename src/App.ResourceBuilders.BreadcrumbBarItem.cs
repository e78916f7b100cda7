/*
 * Builds, in code, the visual tree for a breadcrumb bar item's control template: an outer Border
 * holding a two-column Grid, with a button over a hidden last-item presenter in the first column
 * and a separator text block in the second. Each named part is registered in the name scope
 * supplied by the service provider so it can be looked up by name. Most properties are tied to the
 * templated control through TemplateBinding, and sizes, paddings, fonts and brushes come from
 * resource observables, so they follow resource changes without rebuilding the tree.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;

namespace ULauncher;

public partial class App : Application
{
    private partial class ResourceBuilders
    {
        public static object BuildBreadcrumbBarItemTemplate(IServiceProvider serviceProvider)
        {
            // The cast gives null when the provider has no INameScope; every Register call below
            // uses ?. so the tree is still built, just without name registration.
            var nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;

            var layoutRoot = new Border { Name = "LayoutRoot" };
            nameScope?.Register("LayoutRoot", layoutRoot);
            // Corner radius is bound both here and on the inner button and last-item presenter, so
            // the outer border and the visible content round the same way.
            layoutRoot.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));

            var partLayoutRoot = new Grid { Name = "PART_LayoutRoot" };
            layoutRoot.Child = partLayoutRoot;
            nameScope?.Register("PART_LayoutRoot", partLayoutRoot);

            var firstColumn = new ColumnDefinition();
            // Both columns are Auto, so each sizes to its widest child; the button and the
            // last-item presenter share column 0 because neither sets Grid.Column.
            firstColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto, BindingPriority.Template);
            partLayoutRoot.ColumnDefinitions.Add(firstColumn);
            var secondColumn = new ColumnDefinition();
            secondColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto, BindingPriority.Template);
            partLayoutRoot.ColumnDefinitions.Add(secondColumn);

            // The pattern match skips adding the flyout if Resources is not a ResourceDictionary.
            if (partLayoutRoot.Resources is ResourceDictionary resources)
            {
                // AddDeferred stores BuildEllipsisFlyout as a factory that runs on first lookup of
                // the key, so no flyout is created for items that never request it.
                resources.AddDeferred("PART_EllipsisFlyout", BuildEllipsisFlyout);
            }

            // Ellipsis button
            var itemButton = new Button { Name = "PART_ItemButton" };
            partLayoutRoot.Children.Add(itemButton);
            nameScope?.Register("PART_ItemButton", itemButton);
            // Raw keeps this part out of the control and content views of the automation tree, so
            // assistive tools expose the item itself rather than its inner parts; the same setting
            // is repeated on the other parts.
            itemButton.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Raw, BindingPriority.Template);
            itemButton.Bind(TemplatedControl.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            itemButton.Bind(TemplatedControl.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            itemButton.Bind(TemplatedControl.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            itemButton.Bind(TemplatedControl.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            itemButton.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            // Marks the button as the part that receives focus in place of the templated item, and
            // turning off its tab stop keeps keyboard tabbing from stopping on it as well as on
            // the item.
            itemButton.SetValue(TemplatedControl.IsTemplateFocusTargetProperty, true, BindingPriority.Template);
            itemButton.SetValue(InputElement.IsTabStopProperty, false, BindingPriority.Template);
            // The static resource is resolved once, while the template is built; if it is not a
            // ControlTheme, the as cast leaves Theme null.
            var buttonTheme = new StaticResourceExtension("BreadcrumbButtonStyle").ProvideValue(serviceProvider);
            itemButton.SetValue(StyledElement.ThemeProperty, buttonTheme as ControlTheme, BindingPriority.Template);
            // Unlike a static lookup, the resource observable pushes a new padding whenever the
            // resource resolved from this button changes.
            itemButton.Bind(TemplatedControl.PaddingProperty, itemButton.GetResourceObservable("EllipsisItemButtonPadding"));

            // This inner grid stacks the content presenter and the text block in one cell, so both
            // take the same space inside the button.
            var itemContentRoot = new Grid();
            itemButton.Content = itemContentRoot;
            itemContentRoot.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Raw, BindingPriority.Template);

            var itemContentPresenter = new ContentPresenter { Name = "PART_ItemContentPresenter" };
            itemContentRoot.Children.Add(itemContentPresenter);
            nameScope?.Register("PART_ItemContentPresenter", itemContentPresenter);
            // Content and its template come from the templated item, so this presenter shows the
            // same content as the last-item presenter below.
            itemContentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            itemContentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            itemContentPresenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            itemContentPresenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
            itemContentPresenter.Bind(ContentPresenter.LineHeightProperty, itemContentPresenter.GetResourceObservable("EllipsisItemPresenterLineHeight"));

            var ellipsisTextBlock = new TextBlock { Name = "PART_EllipsisTextBlock" };
            itemContentRoot.Children.Add(ellipsisTextBlock);
            nameScope?.Register("PART_EllipsisTextBlock", ellipsisTextBlock);
            ellipsisTextBlock.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Raw, BindingPriority.Template);
            ellipsisTextBlock.Bind(TextBlock.FontFamilyProperty, ellipsisTextBlock.GetResourceObservable("SymbolThemeFontFamily"));
            ellipsisTextBlock.Bind(TextBlock.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty));
            ellipsisTextBlock.Bind(TextBlock.PaddingProperty, ellipsisTextBlock.GetResourceObservable("EllipsisTextBlockPadding"));
            ellipsisTextBlock.SetValue(TextBlock.TextProperty, "\uE712", BindingPriority.Template);
            // Starts hidden, so with these template values alone the button shows the bound
            // content rather than this text.
            ellipsisTextBlock.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            ellipsisTextBlock.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);

            // Presenter for the last item
            var lastItemContentPresenter = new ContentPresenter { Name = "PART_LastItemContentPresenter" };
            partLayoutRoot.Children.Add(lastItemContentPresenter);
            nameScope?.Register("PART_LastItemContentPresenter", lastItemContentPresenter);
            // Starts hidden and lies under the button in column 0; unlike the button it takes its
            // foreground from a resource rather than from the item.
            lastItemContentPresenter.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            lastItemContentPresenter.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Raw, BindingPriority.Template);
            lastItemContentPresenter.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            lastItemContentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            lastItemContentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            lastItemContentPresenter.Bind(ContentPresenter.ForegroundProperty, lastItemContentPresenter.GetResourceObservable("BreadcrumbBarCurrentNormalForegroundBrush"));
            lastItemContentPresenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            lastItemContentPresenter.Bind(ContentPresenter.LineHeightProperty, lastItemContentPresenter.GetResourceObservable("EllipsisItemPresenterLineHeight"));
            // Uses the same padding resource as the button, so the content sits in the same place
            // whichever of the two is shown.
            lastItemContentPresenter.Bind(ContentPresenter.PaddingProperty, lastItemContentPresenter.GetResourceObservable("EllipsisItemButtonPadding"));
            lastItemContentPresenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
            lastItemContentPresenter.Bind(ContentPresenter.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));

            // Chevron separator
            var chevronTextBlock = new TextBlock { Name = "PART_ChevronTextBlock" };
            partLayoutRoot.Children.Add(chevronTextBlock);
            nameScope?.Register("PART_ChevronTextBlock", chevronTextBlock);
            chevronTextBlock.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Raw, BindingPriority.Template);
            // Column 1 places the separator after whichever of the button or the last-item
            // presenter is showing in column 0.
            chevronTextBlock.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            chevronTextBlock.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            chevronTextBlock.Bind(TextBlock.FontFamilyProperty, chevronTextBlock.GetResourceObservable("SymbolThemeFontFamily"));
            // Font size comes from its own resource rather than from the item's FontSize, unlike
            // the text block inside the button.
            chevronTextBlock.Bind(TextBlock.FontSizeProperty, chevronTextBlock.GetResourceObservable("BreadcrumbBarChevronFontSize"));
            chevronTextBlock.Bind(TextBlock.ForegroundProperty, chevronTextBlock.GetResourceObservable("BreadcrumbBarNormalForegroundBrush"));
            chevronTextBlock.SetValue(TextBlock.TextProperty, "\uE76C", BindingPriority.Template);
            chevronTextBlock.Bind(TextBlock.PaddingProperty, chevronTextBlock.GetResourceObservable("BreadcrumbBarChevronPadding"));
            chevronTextBlock.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

            // The Border is the root returned to the caller; the named parts stay reachable
            // through the name scope they were registered in.
            return layoutRoot;
        }
    }
}
