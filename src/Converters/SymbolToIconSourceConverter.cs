using System;
using System.Globalization;
using Avalonia.Data.Converters;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace ULauncher.Converters;

/// <summary>
///     Turns a navigation item's FluentIcons <see cref="Icon" /> into an icon source for the navigation view.
/// </summary>
public class SymbolToIconSourceConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is Icon icon ? new FluentIconSource { Icon = icon } : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
