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
using Avalonia.Controls.Presenters;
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
    /// <summary>
    /// The indexer replaces an existing InfoBar theme, so calling this again does not throw. Keyed
    /// by type, it is the implicit theme for every InfoBar.
    /// </summary>
    private void AddInfoBarTheme()
    {
        Resources[typeof(InfoBar)] = CreateInfoBarTheme();
    }

    private static ControlTheme CreateInfoBarTheme()
    {
        var theme = new ControlTheme(typeof(InfoBar));
        theme.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("InfoBarABackground")));
        theme.Add(new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("ControlCornerRadius")));
        // The background is drawn inside the border rather than under it.
        theme.Add(new Setter(TemplatedControl.BackgroundSizingProperty, BackgroundSizing.InnerBorderEdge));
        theme.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<InfoBar>(BuildInfoBarTemplate)));

        // The InfoBar sets one severity pseudo-class at a time. Error and success move their glyph
        // with a fixed margin; informational and warning keep the template's margin.
        theme.Add(CreateSeverityStyle(":informational", "InfoBarInformationalSeverityBackgroundBrush",
            "InfoBarInformationalSeverityIconBackground", "i", null));
        theme.Add(CreateSeverityStyle(":error", "InfoBarErrorSeverityBackgroundBrush",
            "InfoBarErrorSeverityIconBackground", "\uE10A", new Thickness(0, 19, 14, 0)));
        theme.Add(CreateSeverityStyle(":warning", "InfoBarWarningSeverityBackgroundBrush",
            "InfoBarWarningSeverityIconBackground", "!", null));
        theme.Add(CreateSeverityStyle(":success", "InfoBarSuccessSeverityBackgroundBrush",
            "InfoBarSuccessSeverityIconBackground", "\uE10B", new Thickness(0, 19, 14, 0)));

        // :standardIcon and :icon are opposites: each shows one icon part and hides the other.
        // Without either class, both stay hidden, as set in the template.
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

        // Hiding ContentRoot hides the whole bar, and it then takes no layout space.
        var hidden = new Style
        {
            Selector = Selectors.Nesting(null).Class(":hidden").Template().OfType(typeof(Border)).Name("ContentRoot")
        };
        hidden.Add(new Setter(Visual.IsVisibleProperty, false));
        theme.Add(hidden);

        // Title and Message follow the InfoBar's Foreground only under :foregroundset. Otherwise
        // they keep their inherited foreground.
        var foregroundSet = new Style { Selector = Selectors.Nesting(null).Class(":foregroundset") };
        foregroundSet.Add(CreatePartStyle(typeof(TextBlock), "Title", TextBlock.ForegroundProperty,
            new TemplateBinding(TemplatedControl.ForegroundProperty)));
        foregroundSet.Add(CreatePartStyle(typeof(TextBlock), "Message", TextBlock.ForegroundProperty,
            new TemplateBinding(TemplatedControl.ForegroundProperty)));
        theme.Add(foregroundSet);

        return theme;
    }

    // The InfoBar's parts its theme styles: the ContentRoot border holding the severity icon (StandardIconArea with
    // IconBackground and StandardIcon) or the user's icon (UserIconBox), the Title, the Message, the content and the
    // action button, and the CloseButton
    private static Control BuildInfoBarTemplate(InfoBar infoBar, INameScope scope)
    {
        // Part names registered here must match those the theme's styles select by name. Renaming
        // one on either side silently drops its style.
        var standardIconArea = new Panel
        {
            Name = "StandardIconArea",
            VerticalAlignment = VerticalAlignment.Top,
            [!Layoutable.MarginProperty] = new DynamicResourceExtension("InfoBarIconMargin"),
            Children =
            {
                new Ellipse { Name = "IconBackground", Width = 16, Height = 16 }.RegisterInNameScope(scope),
                new FontIcon
                {
                    Name = "StandardIcon",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!FontIcon.FontFamilyProperty] = new DynamicResourceExtension("SymbolThemeFontFamily"),
                }.RegisterInNameScope(scope),
            },
        }.RegisterInNameScope(scope);
        // Both icon parts start hidden at template priority. The pseudo-class styles in
        // CreateInfoBarTheme decide which one shows.
        standardIconArea.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

        var userIconBox = new Viewbox
        {
            Name = "UserIconBox",
            VerticalAlignment = VerticalAlignment.Top,
            [!Layoutable.WidthProperty] = new DynamicResourceExtension("InfoBarIconFontSize"),
            [!Layoutable.MarginProperty] = new DynamicResourceExtension("InfoBarIconMargin"),
            Child = new FAIconSourceElement { [!FAIconSourceElement.IconSourceProperty] = new TemplateBinding(InfoBar.IconSourceProperty) },
        }.RegisterInNameScope(scope);
        userIconBox.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

        // Column 1 is the star column, so the text takes the remaining width. Both icon parts
        // share column 0 and sit on top of each other.
        var text = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            [!Layoutable.MarginProperty] = new DynamicResourceExtension("InfoBarPanelVerticalOrientationPadding"),
            Children =
            {
                new TextBlock
                {
                    Name = "Title",
                    [!TextBlock.TextProperty] = new TemplateBinding(InfoBar.TitleProperty),
                    [!TextBlock.FontSizeProperty] = new DynamicResourceExtension("InfoBarTitleFontSize"),
                    [!TextBlock.FontWeightProperty] = new DynamicResourceExtension("InfoBarTitleFontWeight"),
                }.RegisterInNameScope(scope),
                new TextBlock
                {
                    Name = "Message",
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.TextProperty] = new TemplateBinding(InfoBar.MessageProperty),
                    [!TextBlock.FontSizeProperty] = new DynamicResourceExtension("InfoBarMessageFontSize"),
                }.RegisterInNameScope(scope),
                new ContentPresenter
                {
                    [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                    [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
                },
                new ContentPresenter { [!ContentPresenter.ContentProperty] = new TemplateBinding(InfoBar.ActionButtonProperty) },
            },
        };

        // Column 2 is Auto, so the close button keeps its own width.
        var closeButton = new Button
        {
            Name = "CloseButton",
            VerticalAlignment = VerticalAlignment.Top,
            Content = new SymbolIcon { Symbol = Symbol.Dismiss },
            [Grid.ColumnProperty] = 2,
            [!StyledElement.ThemeProperty] = new TemplateBinding(InfoBar.CloseButtonThemeProperty),
            [!Button.CommandProperty] = new TemplateBinding(InfoBar.CloseButtonCommandProperty),
            [!Button.CommandParameterProperty] = new TemplateBinding(InfoBar.CloseButtonCommandParameterProperty),
        }.RegisterInNameScope(scope);

        return new Border
        {
            Name = "ContentRoot",
            [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
            [!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
            [!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
            [!Decorator.PaddingProperty] = new DynamicResourceExtension("InfoBarContentRootPadding"),
            [!Layoutable.MinHeightProperty] = new DynamicResourceExtension("InfoBarMinHeight"),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Children = { standardIconArea, userIconBox, text, closeButton },
            },
        }.RegisterInNameScope(scope);
    }

    /// <summary>
    /// glyph is either a plain character or a code point in the symbol font. Every severity uses
    /// the informational icon foreground. A null iconMargin leaves the template's margin.
    /// </summary>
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

    /// <summary>
    /// The selector matches only a part inside this control's template with both this type and this
    /// name. A template part of another type is not styled.
    /// </summary>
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
