using System.Net.Http;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using Avalonia;
using Avalonia.Threading;
using ULauncher.Models;
using ULauncher.Services;

namespace ULauncher.ViewModels;

public sealed partial class GlobalSearchViewModel : ViewModelBase
{
}
