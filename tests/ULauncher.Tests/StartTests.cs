/*
 * Opens the real main window headlessly and checks its start page, title and navigation entries.
 * It also checks that the app's ComboBox theme creates item containers when its drop-down opens.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher.Tests;

[Collection("Process state")]
public class StartTests
{
    [AvaloniaFact]
    public void MainWindow_opens_on_the_games_page_with_its_navigation()
    {
        var window = new MainWindow { DataContext = new MainWindowViewModel() };
        window.Show();

        var viewModel = (MainWindowViewModel)window.DataContext!;
        Assert.IsType<GamesViewModel>(viewModel.CurrentPage);
        Assert.Equal("USuite", window.Title);

        var navigation = window.GetVisualDescendants().OfType<FANavigationView>().Single();
        Assert.True(navigation.IsSettingsVisible);
        var labels = viewModel.Items.Select(i => i.Label).ToArray();
        // Settings is not one of these items; it is shown through the navigation view's
        // IsSettingsVisible, checked above.
        Assert.Equal(["Games", "Add Game", "Tweaks"], labels);
        Assert.NotNull(window.GetVisualDescendants().OfType<GamesView>().SingleOrDefault());

        window.Close();
    }

    [AvaloniaFact]
    public void The_apps_ComboBox_theme_opens_its_list_of_items()
    {
        var combo = new ComboBox { Theme = App.DefaultComboBox, ItemsSource = new[] { "Low", "High" } };
        var window = new Window { Content = combo };
        window.Show();

        combo.IsDropDownOpen = true;
        // Runs the queued layout so the drop-down's item containers exist before they are read.
        Dispatcher.UIThread.RunJobs();

        // Index 1 is the container of the second item, "High".
        Assert.Equal("High", Assert.IsType<ComboBoxItem>(combo.ContainerFromIndex(1)).Content);
        window.Close();
    }
}
