/*
 * Declares LoginWindow as a FluentAvalonia AppWindow subclass with a parameterless constructor.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Windowing;
using System.Security.Cryptography;
using System.Text.Json;
using System.Web;

namespace ULauncher
{
    public partial class LoginWindow : AppWindow
    {
        public LoginWindow()
        {
        }
    }
}
