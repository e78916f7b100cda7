using System.Text.Json;
using Microsoft.Win32;
using Avalonia.Controls;
using Avalonia.Media;
using System.Reflection.Metadata;
using Material.Icons.Avalonia;
using Avalonia.Interactivity;
using Material.Icons;
using Avalonia.Media.Imaging;
using System.Net.Http;
using System.IO.Compression;
using ULauncher.Models;
using FluentAvalonia.UI.Windowing;
using Avalonia.Threading;
using Avalonia.Styling;
using Avalonia;
using FluentAvalonia.UI.Controls;
using Avalonia.Media.Transformation;
using Avalonia.Input;
using Avalonia.Animation;

namespace ULauncher.Views
{
    public partial class MainWindow : Window
    {
    }
}
