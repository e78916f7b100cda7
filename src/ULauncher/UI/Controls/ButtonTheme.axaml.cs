using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.Core;
using FluentAvalonia.UI.Controls;
using ULauncher.Internal;

namespace ULauncher.UI.Controls;

public partial class ButtonTheme : UserControl;
