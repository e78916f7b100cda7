/*
 * Checks that an email and password were entered, then signs in through the shared AuthService and
 * raises LoginSuccessful only when no error message comes back. IsSigningIn stays true while the
 * request is out. Back only raises NavigateBackRequested and leaves the navigation to whoever
 * listens.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ULauncher.Services;

namespace ULauncher.ViewModels;

public partial class LoginViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isSigningIn;

    public event EventHandler? LoginSuccessful;
    public event EventHandler? NavigateBackRequested;

    [RelayCommand]
    private async Task SignInAsync()
    {
        ErrorMessage = null;
        // An email of only spaces is refused, but the password is only checked for being empty, so
        // a password of spaces is sent unchanged.
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password))
        {
            ErrorMessage = "Please enter your email and password.";
            return;
        }

        IsSigningIn = true;
        try
        {
            // AuthService returns null once signed in, so a null ErrorMessage is the success
            // signal that the check below relies on.
            ErrorMessage = await AuthService.Instance.SignInAsync(Email.Trim(), Password);
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Could not reach the sign-in service: {ex.Message}";
        }
        finally
        {
            IsSigningIn = false;
        }

        if (ErrorMessage is null)
            LoginSuccessful?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Back()
    {
        NavigateBackRequested?.Invoke(this, EventArgs.Empty);
    }
}
