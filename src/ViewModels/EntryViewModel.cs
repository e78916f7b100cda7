using System.Net.Http;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Windowing;
using FluentIcons.Common;
using FluentIcons.Avalonia.Fluent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using AsyncImageLoader;
using DraftLogo = ULauncher.Models.Logo;
using ULauncher.Models;
using ULauncher.Services;

namespace ULauncher.ViewModels;

public sealed partial class InstallationEntryViewModel : ViewModelBase
{
}
