/*
 * Code-behind for an Avalonia control whose button handler opens a single-file picker for .exe
 * files, passes the chosen file's local path to the bound InstallViewModel, and reports any
 * exception through that view model's StatusMessage.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ULauncher.ViewModels;

namespace ULauncher.Views;

public partial class InstallView : UserControl
{
    public InstallView()
    {
        InitializeComponent();
    }

    private async void AddGameFromDisk_Click(object? sender, RoutedEventArgs e)
    {
        try {
            var topLevel = TopLevel.GetTopLevel(this);
            // With no top-level or storage provider, for example before the control is attached to
            // a window, no picker can open, so the click does nothing.
            if (topLevel?.StorageProvider == null) return;

            var options = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Select Game Executable (in Game Root Folder)",
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new Avalonia.Platform.Storage.FilePickerFileType("Executable Files")
                    {
                        Patterns = new[] { "*.exe" }
                    }
                }
            };

            var files = await topLevel.StorageProvider.OpenFilePickerAsync(options);

            // Cancelling the picker returns an empty list, so nothing is added.
            if (files.Count >= 1)
            {
                var file = files[0];
                // If DataContext is not an InstallViewModel, the selected path is dropped without
                // any message.
                if (DataContext is InstallViewModel viewModel)
                {
                    var localPath = file.Path.LocalPath;
                    await viewModel.AddManualGameAsync(localPath);
                }
            }
        } catch (System.Exception ex) {
            if (DataContext is ULauncher.ViewModels.InstallViewModel vm) {
                vm.StatusMessage = "Error picking folder: " + ex.Message;
            }
        }
    }
}
