/*
 * Avalonia user control whose constructor only builds its markup-defined content.
 */
using Avalonia.Controls;
using FluentAvalonia.UI.Windowing;
using ULauncher.Services;

namespace ULauncher.Views;

public partial class TweaksView : UserControl
{
    public TweaksView() => InitializeComponent();
}
