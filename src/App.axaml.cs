/*
 * Decides at startup which first window the app shows, and applies an accent colour read from a
 * theme file. Velopack hooks and the update handler reapply that theme on first run, on restart
 * and when the update handler raises UpdatedOrRegular. The process must pass two checks in order:
 * it must run with administrator or root rights, then it must not be started from the user's home
 * folder. Failing either shows a dedicated window and returns early. Only when both pass are the
 * toggle-button theme, main window and command server set up.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using FluentAvalonia.Styling;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Avalonia.Media;
using Velopack;
using Velopack.Sources;
using Avalonia.Input;
using ULauncher.Services.Downloads;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher;

public partial class App : Application
{
    public override void OnFrameworkInitializationCompleted()
    {
        // Raised once the first window is up, whichever window that is (Program.Main waits for it).
        Avalonia.Threading.Dispatcher.UIThread.Post(() => LoadFinished?.Invoke(this, EventArgs.Empty));

        // Lets the updater also install a release older than the running one.
        UpdateOptions updOptions = new()
        {
            AllowVersionDowngrade = true,
        };
        // Run handles Velopack's install and update hooks for this launch; the callbacks reapply
        // the theme after first install or after an update restart.
        VelopackApp.Build().SetArgs(Environment.GetCommandLineArgs())
                           .OnFirstRun(v => {
                               ApplyEmbeddedTheme();
                           })
                           .OnRestarted(v => {
                               ApplyEmbeddedTheme();
                           })
                           .Run();

        UpdateHandler.InitAsync(new GithubSource("https://github.com/example-dev/ULauncher", accessToken: null, prerelease: false), updOptions);
        UpdateHandler.UpdatedOrRegular += (_) =>
        {
            ApplyEmbeddedTheme();
        };



        // On any OS other than Windows or Linux this stays false, so the unauthorized window is
        // shown there.
        bool isAdmin = false;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                isAdmin = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // Only the exact user name "root" counts, compared in lower case.
            isAdmin = Environment.UserName.ToLower() == "root";
        }

        if (!isAdmin)
        {
            ULauncher.Windows.UnauthorizedWindow unauthorizedWindow = new();
            switch (ApplicationLifetime)
            {
                case IClassicDesktopStyleApplicationLifetime classicLifetime:
                    classicLifetime.MainWindow = unauthorizedWindow;
                    break;
                case ISingleViewApplicationLifetime viewLifetime:
                    viewLifetime.MainView = unauthorizedWindow;
                    break;
            }
            // The base call still runs on this early path, so the lifetime shows the window just
            // assigned.
            base.OnFrameworkInitializationCompleted();
            return;
        }

        bool isHomeDir = false;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string homeDrive = Environment.GetEnvironmentVariable("HOMEDRIVE");
            string homePath = Environment.GetEnvironmentVariable("HOMEPATH");

            // Matches either the profile folder or HOMEDRIVE plus HOMEPATH, case-insensitively;
            // the second form is tried only when both variables are set.
            isHomeDir = Environment.CurrentDirectory.Equals(userProfile, StringComparison.OrdinalIgnoreCase)
                        || (!string.IsNullOrEmpty(homeDrive) && !string.IsNullOrEmpty(homePath)
                            && Environment.CurrentDirectory.Equals(homeDrive + homePath, StringComparison.OrdinalIgnoreCase));
        }
        else
        {
            // Outside Windows the comparison is also case-insensitive.
            isHomeDir = Environment.CurrentDirectory.Equals(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                StringComparison.OrdinalIgnoreCase
            );
        }

        if (isHomeDir)
        {
            ULauncher.Windows.WrongDirectoryWindow wrongDirectoryWindow = new();
            switch (ApplicationLifetime)
            {
                case IClassicDesktopStyleApplicationLifetime classicLifetime:
                    classicLifetime.MainWindow = wrongDirectoryWindow;
                    break;
                case ISingleViewApplicationLifetime viewLifetime:
                    viewLifetime.MainView = wrongDirectoryWindow;
                    break;
            }
            base.OnFrameworkInitializationCompleted();
            return;
        }

        // Reached only when the process has the needed rights and is not in the home folder.
        AddToggleButtonTheme();
        OpenMainWindow();
        StartCommandServer();

        base.OnFrameworkInitializationCompleted();
    }

    public static void SetAccentBrush(Avalonia.Media.Color accent)
    {
        if (Application.Current is null)
        {
            return;
        }
        // The alpha channel is forced to 255, so any transparency in the parsed colour is dropped.
        Application.Current.Resources["SukiPrimaryColor"] = new Avalonia.Media.Color(255, accent.R, accent.G, accent.B);
        // Rebuilds SukiLowText from its current RGB at 50% opacity; the resource must already hold
        // a Color or the cast fails.
        AdaptColor("SukiLowText", 50, out Avalonia.Media.Color lowTextColor);
        Application.Current.Resources["SukiLowText"] = lowTextColor;
    }

    private static void AdaptColor(string colorName, int alpha, out Avalonia.Media.Color adaptedColor)
    {
        if (Application.Current is null)
        {
            adaptedColor = Avalonia.Media.Colors.Transparent;
            return;
        }
        var c = (Avalonia.Media.Color)Application.Current.Resources[colorName]!;
        // Alpha is a percentage mapped to 0 to 255: for 50, 0.5 × 255 = 127.5, and Math.Round's
        // default round-half-to-even gives 128.
        adaptedColor = new Avalonia.Media.Color((byte)Math.Round(((float)alpha / 100f) * 255), c.R, c.G, c.B);
    }

    private static void ApplyEmbeddedTheme()
    {
        string appDir = AppContext.BaseDirectory;
        string themePath = Path.Combine(appDir, "Assets/Themes/DeepThemes.txt");

        // A missing theme file leaves the current colours unchanged.
        if (!File.Exists(themePath))
        {
            Debug.WriteLine($"[ApplyEmbeddedTheme] Theme file not found: {themePath}");
            return;
        }

        string contents = File.ReadAllText(themePath);
        string? accentStr = null;

        // Text starting with "<" is split only at the "--NONXAML--" marker, so each piece can span
        // several lines; any other text is split into non-empty lines.
        var lines = contents.StartsWith("<")
                ? contents.Split(new[] { "--NONXAML--" }, StringSplitOptions.None)
                : contents.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (var raw in lines)
        {
            var line = raw.Trim();
            // Blank pieces, lines starting with ";" and XAML pieces starting with "<" are ignored.
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith(";") || line.StartsWith("<"))
                continue;
            // If several lines match, the last one wins. Only the text between the first and
            // second "=" is kept, so "SukiPrimaryColor=#FF8800" yields "#FF8800".
            if (line.StartsWith("SukiPrimaryColor="))
                accentStr = line.Split('=')[1].Trim();
        }

        if (accentStr is not null)
        {
            // Color.Parse throws when the value is not a recognised colour string.
            var color = Avalonia.Media.Color.Parse(accentStr);
            SetAccentBrush(color);
        }
        else
        {
            Debug.WriteLine("[ApplyEmbeddedTheme] Accent color not found in file.");
        }
    }

    /// <summary>
    /// Builds a template made of one ContentPresenter that shows a hand cursor and forwards the
    /// templated control's background, border, content, padding and alignment through template
    /// bindings.
    /// </summary>
    private static FuncControlTemplate CreateHandCursorPresenterTemplate()
    {
        return new FuncControlTemplate((_, scope) =>
        {
            var presenter = new ContentPresenter
            {
                Name = "PART_ContentPresenter",
            };
            // Registering the presenter in the name scope under PART_ContentPresenter lets the
            // templated control find it by that name.
            scope.Register("PART_ContentPresenter", presenter);

            presenter.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            presenter.Bind(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            presenter.Bind(ContentPresenter.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            presenter.Bind(ContentPresenter.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            presenter.Cursor = new Cursor(StandardCursorType.Hand);
            presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            // Lets an underscore in text content mark an access key.
            presenter.RecognizesAccessKey = true;
            presenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            presenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));

            return presenter;
        });
    }
}
