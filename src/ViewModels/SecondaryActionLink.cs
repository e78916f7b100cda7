namespace ULauncher.ViewModels;
