/*
 * Common base of the view models, supplying ObservableObject's change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ULauncher.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
