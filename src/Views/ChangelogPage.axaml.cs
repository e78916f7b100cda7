/*
 * Declares the ChangelogPage user control with a parameterless constructor.
 */
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Controls;
using System.Net.Http;
using System.Security.Principal;

namespace ULauncher.Views;

public partial class ChangelogPage : UserControl
{
    public ChangelogPage() { }
}
