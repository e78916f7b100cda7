using Avalonia;
using Avalonia.Data.Core.Plugins;
using System.Linq;
using Avalonia.Markup.Xaml;
using ULauncher.UI.Screen.Main;

namespace ULauncher;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Bind VersionChecker after the app framework has been initialized.
        _ = ULauncher.Utils.ProjectUpdateChecker.Instance;

        // Ensure MainWindow is created and bound
        if (ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
        {
            var main = new MainWindowV2 { DataContext = new MainWindowViewModelV2() };
            desktop.MainWindow = main;
            desktop.Exit += (s, e) => ULauncher.Utils.ProjectUpdateChecker.Instance.Dispose();

            // Named pipe server to receive CLI commands from other processes.
            try
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    var pipeName = "ULauncher_Pipe";
                    while (true)
                    {
                        using (var server = new System.IO.Pipes.NamedPipeServerStream(pipeName, System.IO.Pipes.PipeDirection.In, 1, System.IO.Pipes.PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous))
                        {
                            await server.WaitForConnectionAsync();
                            using (var sr = new System.IO.StreamReader(server))
                            {
                                var line = await sr.ReadLineAsync();
                                if (!string.IsNullOrEmpty(line))
                                {
                                    var parts = line.Split(' ');
                                    if (parts.Length >= 1 && parts[0] == "install" && parts.Length >= 2)
                                    {
                                        var id = parts[1];
                                        Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                                        {
                                            try { await ushell.controls.GlobalNotificationManager.Instance.ShowGlobalFromTask(new ULauncher.Utils.Async.UserbenchmarkPullTask()); } catch { }
                                            ULauncher.Utils.CommandLineInstallHandler.TryInstallAppByIdAsync(id);
                                        });
                                    }
                                }
                            }
                        }
                    }
                });
            }
            catch { }
        }

        base.OnFrameworkInitializationCompleted();
    }
}
