// Namespaces that files import (ULauncher/App.SettingsExpanderItemTemplate, ULauncher/UI/Controls/ButtonTheme) but that hold no types yet.
namespace ULauncher.Theme { }
namespace ULauncher.Internal { }
