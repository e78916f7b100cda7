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
using ULauncher.Missing;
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

        private static FuncControlTemplate<BreadcrumbBarItem> CreateBreadcrumbBarItemTemplate()
        {
            return new FuncControlTemplate<BreadcrumbBarItem>((item, scope) => BuildBreadcrumbBarItemContent(scope));
        }
    }
}
