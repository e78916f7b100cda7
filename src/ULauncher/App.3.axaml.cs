using Avalonia;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using System.Linq;
using Avalonia.Platform.Storage;
using System;
using FluentAvalonia.UI.Windowing;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using ULauncher.ViewModels;

namespace ULauncher;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        Resources[typeof(InfoBar)] = CreateInfoBarTheme();
    }

    private static ControlTheme CreateInfoBarTheme()
    {
        var theme = new ControlTheme(typeof(InfoBar));
        theme.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("InfoBarABackground")));
        theme.Add(new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("ControlCornerRadius")));
        theme.Add(new Setter(TemplatedControl.BackgroundSizingProperty, BackgroundSizing.InnerBorderEdge));
        theme.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<InfoBar>(BuildInfoBarTemplate)));

        theme.Add(CreateSeverityStyle(":informational", "InfoBarInformationalSeverityBackgroundBrush",
            "InfoBarInformationalSeverityIconBackground", "i", null));
        theme.Add(CreateSeverityStyle(":error", "InfoBarErrorSeverityBackgroundBrush",
            "InfoBarErrorSeverityIconBackground", "\uE10A", new Thickness(0, 19, 14, 0)));
        theme.Add(CreateSeverityStyle(":warning", "InfoBarWarningSeverityBackgroundBrush",
            "InfoBarWarningSeverityIconBackground", "!", null));
        theme.Add(CreateSeverityStyle(":success", "InfoBarSuccessSeverityBackgroundBrush",
            "InfoBarSuccessSeverityIconBackground", "\uE10B", new Thickness(0, 19, 14, 0)));

        var standardIcon = new Style { Selector = Selectors.Nesting(null).Class(":standardIcon") };
        standardIcon.Add(CreatePartStyle(typeof(Panel), "StandardIconArea", Visual.IsVisibleProperty, true));
        standardIcon.Add(CreatePartStyle(typeof(Viewbox), "UserIconBox", Visual.IsVisibleProperty, false));
        theme.Add(standardIcon);

        var userIcon = new Style { Selector = Selectors.Nesting(null).Class(":icon") };
        userIcon.Add(CreatePartStyle(typeof(Panel), "StandardIconArea", Visual.IsVisibleProperty, false));
        userIcon.Add(CreatePartStyle(typeof(Viewbox), "UserIconBox", Visual.IsVisibleProperty, true));
        theme.Add(userIcon);

        var closeHidden = new Style
        {
            Selector = Selectors.Nesting(null).Class(":closehidden").Template().OfType(typeof(Button)).Name("CloseButton")
        };
        closeHidden.Add(new Setter(Visual.IsVisibleProperty, false));
        theme.Add(closeHidden);

        var hidden = new Style
        {
            Selector = Selectors.Nesting(null).Class(":hidden").Template().OfType(typeof(Border)).Name("ContentRoot")
        };
        hidden.Add(new Setter(Visual.IsVisibleProperty, false));
        theme.Add(hidden);

        var foregroundSet = new Style { Selector = Selectors.Nesting(null).Class(":foregroundset") };
        foregroundSet.Add(CreatePartStyle(typeof(TextBlock), "Title", TextBlock.ForegroundProperty,
            new TemplateBinding(TemplatedControl.ForegroundProperty)));
        foregroundSet.Add(CreatePartStyle(typeof(TextBlock), "Message", TextBlock.ForegroundProperty,
            new TemplateBinding(TemplatedControl.ForegroundProperty)));
        theme.Add(foregroundSet);

        return theme;
    }

    private static Style CreateSeverityStyle(string pseudoClass, string backgroundKey, string iconBackgroundKey,
        string glyph, Thickness? iconMargin)
    {
        var severity = new Style { Selector = Selectors.Nesting(null).Class(pseudoClass) };
        severity.Add(CreatePartStyle(typeof(Border), "ContentRoot", Border.BackgroundProperty,
            new DynamicResourceExtension(backgroundKey)));
        severity.Add(CreatePartStyle(typeof(Ellipse), "IconBackground", Shape.FillProperty,
            new DynamicResourceExtension(iconBackgroundKey)));

        var icon = CreatePartStyle(typeof(FontIcon), "StandardIcon", FontIcon.GlyphProperty, glyph);
        icon.Add(new Setter(FontIcon.FontSizeProperty, 10d));
        icon.Add(new Setter(FAIconElement.ForegroundProperty,
            new DynamicResourceExtension("InfoBarInformationalSeverityIconForeground")));
        if (iconMargin.HasValue)
        {
            icon.Add(new Setter(Layoutable.MarginProperty, iconMargin.Value));
        }
        severity.Add(icon);

        return severity;
    }

    private static Style CreatePartStyle(Type partType, string partName, AvaloniaProperty property, object value)
    {
        var style = new Style
        {
            Selector = Selectors.Nesting(null).Template().OfType(partType).Name(partName)
        };
        style.Add(new Setter(property, value));
        return style;
    }
}
