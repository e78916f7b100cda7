using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentAvalonia.Styling;
using ULauncher.Services.Filename_Services;
using ULauncher.ViewModels;
using ULauncher.Views;
using System.Linq;

namespace ULauncher;

public partial class App : Application
{
    /// <summary>
    /// Built once; the delegate runs for every TreeViewItem this template is applied to, creating a
    /// fresh set of controls and a fresh name scope each time.
    /// </summary>
    internal static readonly FuncControlTemplate<TreeViewItem> TreeViewItemTemplate = new(BuildTreeViewItemTemplate);

    // The main window and the command line: a .urun file, install://, updateaction:// and solsania:// links.
    private void OpenMainWindow()
    {
        TextBoxValidation textBoxValidation = new TextBoxValidation();

        // Only a classic desktop lifetime gets a window here; under any other lifetime the method
        // does nothing.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            string[]? args = desktop.Args;
            desktop.MainWindow = new MainWindow
            {
                DataContext = new MainWindowViewModel(),
            };

            // With no arguments the window simply opens; none of the branches below run.
            if (args != null && args.Length > 0)
            {
                var cleanedArgs = textBoxValidation.CleanFilePaths(args);

                if (cleanedArgs.Any(f => f.EndsWith(".urun", System.StringComparison.OrdinalIgnoreCase)))
                {    
                    var model = desktop.MainWindow.DataContext as MainWindowViewModel;
                    model?.RunUrunFile(cleanedArgs);
                    // Unlike the link branches, a .urun launch does not leave the window open; the
                    // shutdown is queued on the UI thread.
                    Avalonia.Threading.Dispatcher.UIThread.Post(() => desktop.Shutdown()); // once the lifetime runs
                }
                else if (args.Any(f => f.StartsWith("install://")))
                {
                    var model = desktop.MainWindow.DataContext as MainWindowViewModel;
                    // The whole args array is passed on, not just the matching link.
                    model?.RunProtocol(args);
                }
                else if (args.Any(f => f.StartsWith("updateaction://")))
                {
                    var model = desktop.MainWindow.DataContext as MainWindowViewModel;
                    model?.RunUpdateProtocol(args);
                }
                else if (args.Any(f => f.StartsWith("solsania://")))
                {
                    var model = desktop.MainWindow.DataContext as MainWindowViewModel;
                    model?.OpenCreatorStudioLink(args);
                }
            }
        }
    }

    /// <summary>
    /// The tree is a StackPanel holding a Border (containing a Panel with the selection bar and the
    /// header Grid) and, below it, the ItemsPresenter for the children.
    /// </summary>
    private static Control BuildTreeViewItemTemplate(TreeViewItem item, INameScope scope)
    {
        var layoutRoot = new Border
        {
            Name = "PART_LayoutRoot",
            Focusable = true,
            BorderThickness = new Thickness(0),
            Margin = new Thickness(0),
            [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
            [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
            [!Layoutable.MinHeightProperty] = new TemplateBinding(Layoutable.MinHeightProperty),
            [!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
        };
        layoutRoot.Classes.Add("TreeViewItemLayoutRoot");
        // Marks the border as the focus target, so focus visuals apply to this row rather than to
        // the whole item including its children.
        layoutRoot.SetValue(TemplatedControl.IsTemplateFocusTargetProperty, true);
        scope.Register("PART_LayoutRoot", layoutRoot);

        // A 3×12 bar with 2-pixel corner radius at the left edge, created hidden and half
        // transparent.
        var selectionIndicator = new Rectangle
        {
            Name = "SelectionIndicator",
            Width = 3,
            Height = 12,
            Margin = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            RadiusX = 2,
            RadiusY = 2,
            IsVisible = false,
            Opacity = 0.5,
            Fill = new ImmutableSolidColorBrush(0xFF00FFFF),
        };
        scope.Register("SelectionIndicator", selectionIndicator);

        // The Level binding drives indentation through a converter resource. If that resource is
        // not found, the as-cast gives null and no converter is applied.
        var header = new Grid
        {
            Name = "PART_Header",
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            [!Layoutable.MarginProperty] = new TemplateBinding(TreeViewItem.LevelProperty)
            {
                Mode = BindingMode.OneWay,
                Converter = item.FindResource("TreeViewItemLeftMarginConverter") as IValueConverter,
            },
        };
        scope.Register("PART_Header", header);

        var chevronContainer = new Panel
        {
            Name = "PART_ExpandCollapseChevronContainer",
        };
        // The chevron margin is applied only when the resource exists and is a Thickness;
        // otherwise the panel keeps its default margin.
        if (item.FindResource("TreeViewItemExpandCollapseChevronMargin") is Thickness chevronMargin)
        {
            chevronContainer.Margin = chevronMargin;
        }
        scope.Register("PART_ExpandCollapseChevronContainer", chevronContainer);

        // TwoWay lets a click on the chevron change IsExpanded, and expansion set elsewhere
        // updates the chevron's checked state.
        var chevron = new ToggleButton
        {
            Name = "PART_ExpandCollapseChevron",
            Theme = item.FindResource("TreeViewChevronButton") as ControlTheme,
            Focusable = false,
            Cursor = new Cursor(StandardCursorType.Hand),
            [!ToggleButton.IsCheckedProperty] = new TemplateBinding(TreeViewItem.IsExpandedProperty)
            {
                Mode = BindingMode.TwoWay,
            },
        };
        scope.Register("PART_ExpandCollapseChevron", chevron);
        chevronContainer.Children.Add(chevron);

        // The foreground is fixed to white, not bound. The item's Padding becomes the presenter's
        // Margin.
        var headerPresenter = new ContentPresenter
        {
            Name = "PART_HeaderPresenter",
            Focusable = false,
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            [!ContentPresenter.ContentProperty] = new TemplateBinding(HeaderedItemsControl.HeaderProperty),
            [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(HeaderedItemsControl.HeaderTemplateProperty),
            [!Layoutable.HorizontalAlignmentProperty] = new TemplateBinding(Layoutable.HorizontalAlignmentProperty),
            [!Layoutable.VerticalAlignmentProperty] = new TemplateBinding(Layoutable.VerticalAlignmentProperty),
            [!Layoutable.MarginProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
        };
        // Column 1 is the star column, so the header fills the width left after the auto-sized
        // chevron in column 0.
        Grid.SetColumn(headerPresenter, 1);
        scope.Register("PART_HeaderPresenter", headerPresenter);

        header.Children.Add(chevronContainer);
        header.Children.Add(headerPresenter);

        var layoutPanel = new Panel();
        layoutPanel.Children.Add(selectionIndicator);
        layoutPanel.Children.Add(header);
        layoutRoot.Child = layoutPanel;

        // Child items are shown only while IsExpanded is true.
        var itemsPresenter = new ItemsPresenter
        {
            Name = "PART_ItemsPresenter",
            [!Visual.IsVisibleProperty] = new TemplateBinding(TreeViewItem.IsExpandedProperty),
            [!ItemsPresenter.ItemsPanelProperty] = new TemplateBinding(ItemsControl.ItemsPanelProperty),
        };
        scope.Register("PART_ItemsPresenter", itemsPresenter);

        var root = new StackPanel();
        root.Children.Add(layoutRoot);
        root.Children.Add(itemsPresenter);
        return root;
    }
}
