using Avalonia.Headless.XUnit;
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
        Assert.Equal(["Games", "Add Game", "Tweaks"], labels);
        Assert.NotNull(window.GetVisualDescendants().OfType<GamesView>().SingleOrDefault());

        window.Close();
    }
}
