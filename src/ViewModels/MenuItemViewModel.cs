namespace ULauncher.ViewModels;

/// <summary>
/// An item of MainViewModel's menu.
/// </summary>
public sealed partial class MenuItemViewModel : ViewModelBase
{
}
