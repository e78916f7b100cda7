/*
 * Declares the ApplicationDetails user control. The control exposes a LogGenerated event that
 * hands LogEntry values to its subscribers.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Windowing;
using Material.Icons;
using Material.Icons.Avalonia;
using Microsoft.Win32;
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using ULauncher.Models;

namespace ULauncher.Views;

public partial class ApplicationDetails : UserControl
{
    /// <summary>
    /// Subscribers receive each LogEntry as it is passed to this Action delegate.
    /// </summary>
    public event Action<LogEntry> LogGenerated;

    public ApplicationDetails()
    {
    }
}
