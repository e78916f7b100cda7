// Namespaces that files import (ULauncher/App.5, ULauncher/UI/Controls/ButtonTheme) but that hold no types yet.
namespace ULauncher.Theme { }
namespace ULauncher.Internal { }
