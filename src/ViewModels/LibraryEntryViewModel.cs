using CommunityToolkit.Mvvm.ComponentModel;
using FluentIcons.Common;
using CommunityToolkit.Mvvm.ComponentModel;
using ULauncher.Models;
using ULauncher.Services;

namespace ULauncher.ViewModels;
