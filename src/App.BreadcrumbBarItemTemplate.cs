using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Media.Animation;
using FluentAvalonia.UI.Windowing;
using System.Runtime;

#if !_SUPERDEBUG_
#endif

namespace ULauncher
{
    public partial class App : Application
    {
        private static FuncControlTemplate CreateContentPresenterTemplate()
        {
            return new FuncControlTemplate((owner, scope) =>
            {
                var grid = new Grid();
                grid.Bind(Panel.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));

                var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
                grid.Children.Add(presenter);
                scope.Register("PART_ContentPresenter", presenter);

                presenter.SetValue(AutomationProperties.AccessibilityViewProperty, AccessibilityView.Raw, BindingPriority.Template);
                presenter.Bind(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
                presenter.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
                presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
                presenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
                presenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));

                return grid;
            });
        }

        // A breadcrumb item: its button showing the item's content, the last item's presenter and the chevron after it
        private static Control BuildBreadcrumbBarItemContent(INameScope scope)
        {
            var layoutRoot = new Grid { Name = "PART_LayoutRoot", ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };
            scope.Register("PART_LayoutRoot", layoutRoot);

            var itemButton = new Button
            {
                Name = "PART_ItemButton",
                Content = new ContentPresenter
                {
                    [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                    [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
                },
            };
            scope.Register("PART_ItemButton", itemButton);
            layoutRoot.Children.Add(itemButton);

            var lastItemContentPresenter = new ContentPresenter
            {
                Name = "PART_LastItemContentPresenter",
                [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
            };
            lastItemContentPresenter.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            scope.Register("PART_LastItemContentPresenter", lastItemContentPresenter);
            layoutRoot.Children.Add(lastItemContentPresenter);

            var chevronTextBlock = new TextBlock { Name = "PART_ChevronTextBlock", Text = "\uE76C", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, [Grid.ColumnProperty] = 1 };
            chevronTextBlock.Bind(TextBlock.FontFamilyProperty, chevronTextBlock.GetResourceObservable("SymbolThemeFontFamily"));
            scope.Register("PART_ChevronTextBlock", chevronTextBlock);
            layoutRoot.Children.Add(chevronTextBlock);

            return layoutRoot;
        }

        private static FuncControlTemplate<BreadcrumbBarItem> CreateBreadcrumbBarItemTemplate()
        {
            return new FuncControlTemplate<BreadcrumbBarItem>((item, scope) => BuildBreadcrumbBarItemContent(scope));
        }
    }
}
