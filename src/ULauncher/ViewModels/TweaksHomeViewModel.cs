/*
 * Home page of the tweaks area; its one command calls the owner-supplied navigation callback with
 * page index 1.
 */
using System;
using CommunityToolkit.Mvvm.Input;

namespace ULauncher.ViewModels
{
    public partial class TweaksHomeViewModel : ViewModelBase
    {
        private readonly Action<int> _navigationAction;

        public TweaksHomeViewModel(Action<int> navigationAction)
        {
            _navigationAction = navigationAction;
        }

        [RelayCommand]
        private void NavigateToWorldOutliner()
        {
            _navigationAction(1);
        }
    }
}
