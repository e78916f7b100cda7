/*
 * Declares the ApplicationGridView user control as a partial class that also implements
 * INotifyPropertyChanged, so bindings can observe change notifications from it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Navigation;
using Material.Icons;
using System.ComponentModel;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Web;
using ULauncher.Models;

namespace ULauncher.Views;

public partial class ApplicationGridView : UserControl, INotifyPropertyChanged
{
    public ApplicationGridView() { }
}
