using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.Styling;
using System;

namespace ULauncher
{
    public partial class App : Application
    {
        /// <summary>
        /// Gets the main window of the application. Assumes ApplicationLifeTime is IClassicDesktopStyleApplicationLifeTime
        /// </summary>
        /// <returns>The main window</returns>
        public static Window GetMainWindow()
        {
            // Throws when there is no Current application yet, as well as for other lifetimes.
            if (Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
            {
                return lifetime.MainWindow;
            }
            throw new InvalidOperationException("Expected application lifetype to be IClassicDesktopStyleApplicationLifetime");
        }

        /// <summary>
        /// Returns null for any other lifetime, or before the application exists.
        /// </summary>
        public static TopLevel? GetTopLevel()
        {
            if (Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
            {
                // A desktop Window is itself a TopLevel, so it needs no lookup.
                return lifetime.MainWindow;
            }
            else if (Current?.ApplicationLifetime is ISingleViewApplicationLifetime singleViewLifetime)
            {
                // Null while the main view is not attached to a top-level.
                return TopLevel.GetTopLevel(singleViewLifetime.MainView);
            }
            return null;
        }

        /// <summary>
        /// Gets or sets the theme used by the application.
        /// </summary>
        public FluentAvaloniaTheme CurrentTheme { get; set; }
    }
}
