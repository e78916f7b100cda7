/*
 * Sets up the application's look at startup: after the XAML markup loads, Initialize forces the
 * dark theme variant, registers a view locator as a data template, merges a code-built dictionary
 * of sizes, margins, fonts and radii into the application resources, and then adds global styles.
 * Everything here runs once, from Initialize, in a fixed order. The merged resources feed the
 * styles' DynamicResource lookups and any control templates that ask for these keys. Later calls
 * add styles after earlier ones, so where two styles set the same property on the same control,
 * the later one applies.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using System.Linq;
using FluentAvalonia.Styling;
using FluentAvalonia.UI.Controls;
using ULauncher.Views;
using NuGet.Versioning;
using System.IO.Pipes;
using Avalonia.Threading;
using FluentAvalonia.UI.Windowing;
using System.Text.Json;

namespace ULauncher;

public partial class App : Application
{
    /// <summary>
    /// Called once by the framework before any window exists. Later steps add to collections that
    /// the XAML load fills, so the load must come first.
    /// </summary>
    public override void Initialize()
    {
        // Fills Styles and Resources from the matching XAML. Anything added after this line sits
        // after the XAML entries in those collections.
        AvaloniaXamlLoader.Load(this);
        // Fixes the whole application to the dark variant, so theme-dependent resources always
        // resolve to their dark entries.
        RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Dark;

        // Lets content controls show a view model by resolving a matching view through the
        // locator.
        DataTemplates.Add(new ViewLocator());

        // Added as a merged dictionary rather than into Resources directly. Keys defined directly
        // in the application's own Resources are looked up before merged dictionaries, so XAML
        // entries with the same key take precedence over these values.
        Resources.MergedDictionaries.Add(CreateResources());
        // Must run before the next two calls so their styles come after the base theme and these
        // global styles in the Styles collection.
        AddStyles();
        // Called after AddStyles, so any setter it adds for the same property and control
        // overrides the ones set there.
        AddNavigationItemThemesAndButtonStyles();
        AddInfoBarTheme();
    }

    /// <summary>
    /// Builds a fresh dictionary of layout values keyed by name, to be looked up by templates and
    /// styles. Add throws on a duplicate key, so each key may appear only once in this method.
    /// Values are plain numbers, Thickness, CornerRadius, FontWeight or Symbol, and a consumer
    /// expects the type it was given here.
    /// </summary>
    private static ResourceDictionary CreateResources()
    {
        var resources = new ResourceDictionary();

        // TitleBarNegativeTopMargin is the negative of this height, for example 82 and a top
        // margin of -82. It pulls content up under the title bar by exactly its height, so change
        // both values together.
        resources.Add("TitleBarHeight", 82d);
        resources.Add("TitleBarNegativeTopMargin", new Thickness(0, -82, 0, 0));
        resources.Add("ListViewItemDisabledThemeOpacity", 0.425);
        resources.Add("MenuBarItemPadding", new Thickness(0));
        resources.Add("OverlayCornerRadius", new CornerRadius(15));
        resources.Add("NavigationViewBorderThickness", new Thickness(8));
        resources.Add("FlyoutContentThemePadding", new Thickness(10));
        resources.Add("CornerRadius", new Thickness(4));
        resources.Add("ToolTipContentMaxWidth", 5000d);
        resources.Add("ControlCornerRadius", new CornerRadius(8));
        resources.Add("InfoBarDropShadowBackground", Colors.Black);
        resources.Add("FrameBorderThickness", new Thickness(1, 1, 0, 0));
        resources.Add("NavigationViewItemOnLeftIconBoxHeight", 20d);

        resources.Add("EllipsisDropDownItemPadding", new Thickness(11, 7, 11, 9));
        resources.Add("EllipsisDropDownItemMargin", new Thickness(5, 3, 5, 3));
        resources.Add("EllipsisItemButtonPadding", new Thickness(1, 3, 1, 3));
        resources.Add("EllipsisItemPresenterLineHeight", 20d);
        resources.Add("EllipsisTextBlockPadding", new Thickness(3));
        resources.Add("BreadcrumbButtonPadding", new Thickness(0));

        // Size of each window caption button in device-independent pixels. Three buttons at 45
        // wide take 135 pixels of the title bar.
        resources.Add("CaptionButtonWidth", 45d);
        resources.Add("CaptionButtonHeight", 30d);

        resources.Add("ComboBoxArrowThemeFontSize", 21d);
        resources.Add("ComboBoxThemeMinWidth", 64d);
        resources.Add("ComboBoxPopupThemeMinWidth", 80d);
        resources.Add("ComboBoxPopupThemeTouchMinWidth", 240d);
        resources.Add("ComboBoxItemPillHeight", 16d);
        resources.Add("ComboBoxItemPillWidth", 3d);
        resources.Add("ComboBoxMinHeight", 36d);
        // Caps the drop-down list at 15 visible items, and the next key allows 7 on either side of
        // the selected item.
        resources.Add("ComboBoxPopupMaxNumberOfItems", 15);
        resources.Add("ComboBoxPopupMaxNumberOfItemsThatCanBeShownOnOneSide", 7);
        resources.Add("ComboBoxItemScaleAnimationDuration", "00:00:00.167");
        resources.Add("ComboBoxBorderThemeThickness", new Thickness(1));
        resources.Add("ComboBoxDropdownBorderThickness", new Thickness(1));
        resources.Add("ComboBoxHeaderThemeMargin", new Thickness(0, 0, 0, 4));
        resources.Add("ComboBoxPopupBorderThemeThickness", new Thickness(2));
        resources.Add("ComboBoxItemThemePadding", new Thickness(11, 5, 11, 7));
        resources.Add("ComboBoxItemThemeTouchPadding", new Thickness(11, 11, 11, 13));
        resources.Add("ComboBoxItemThemeGameControllerPadding", new Thickness(11, 11, 11, 13));
        resources.Add("ComboBoxBackgroundBorderThicknessFocused", new Thickness(2));
        resources.Add("ComboBoxDropdownBorderPadding", new Thickness(0));
        resources.Add("ComboBoxDropdownContentMargin", new Thickness(0));
        resources.Add("ComboBoxTopHeaderMargin", new Thickness(0, 0, 0, 8));
        resources.Add("ComboBoxPadding", new Thickness(12, 5, 0, 7));
        resources.Add("ComboBoxEditableTextPadding", new Thickness(11, 5, 32, 6));
        resources.Add("ComboBoxHiglightBorderCornerRadius", new CornerRadius(7));
        resources.Add("ComboBoxDropDownButtonBackgroundCornerRadius", new CornerRadius(4));
        resources.Add("ComboBoxItemCornerRadius", new CornerRadius(3));
        resources.Add("ComboBoxItemPillCornerRadius", 1.5);
        resources.Add("ComboBoxHeaderThemeFontWeight", FontWeight.Normal);
        resources.Add("ComboBoxPlaceholderTextThemeFontWeight", FontWeight.SemiLight);

        resources.Add("InfoBarTitleFontSize", 14d);
        resources.Add("InfoBarTitleFontWeight", FontWeight.SemiBold);
        resources.Add("InfoBarMessageFontSize", 14d);
        resources.Add("InfoBarMessageFontWeight", FontWeight.Normal);
        resources.Add("InfoBarMinHeight", 48d);
        resources.Add("InfoBarCloseButtonSize", 38d);
        resources.Add("InfoBarCloseButtonGlyphSize", 16d);
        resources.Add("InfoBarHyperlinkButtonMargin", new Thickness(-12, 0, 0, 0));
        resources.Add("InfoBarContentRootPadding", new Thickness(16, 0, 0, 0));
        resources.Add("InfoBarIconMargin", new Thickness(0, 16, 14, 16));
        resources.Add("InfoBarIconFontSize", 16d);
        resources.Add("InfoBarPanelMargin", new Thickness(0, 0, 16, 0));
        resources.Add("InfoBarPanelHorizontalOrientationPadding", new Thickness(0));
        resources.Add("InfoBarPanelVerticalOrientationPadding", new Thickness(0, 14, 0, 18));
        resources.Add("InfoBarTitleHorizontalOrientationMargin", new Thickness(0, 14, 0, 0));
        resources.Add("InfoBarTitleVerticalOrientationMargin", new Thickness(0, 14, 0, 0));
        resources.Add("InfoBarMessageHorizontalOrientationMargin", new Thickness(12, 14, 0, 0));
        resources.Add("InfoBarMessageVerticalOrientationMargin", new Thickness(0, 4, 0, 0));
        resources.Add("InfoBarActionHorizontalOrientationMargin", new Thickness(16, 8, 0, 0));
        resources.Add("InfoBarActionVerticalOrientationMargin", new Thickness(0, 12, 0, 0));
        // Stores the enum value itself. The close-button template reads it as a symbol and not as
        // text.
        resources.Add("InfoBarCloseButtonSymbol", Symbol.Dismiss);

        resources.Add("ScrollBarThumbOffset", 2d);
        resources.Add("ScrollBarSize", 12d);
        resources.Add("ScrollBarMargin", new Thickness(1));
        resources.Add("ScrollBarVerticalThumbMinHeight", 35d);
        resources.Add("ScrollBarVerticalThumbMinWidth", 20d);
        resources.Add("ScrollBarHorizontalThumbMinWidth", 0d);
        resources.Add("ScrollBarHorizontalThumbMinHeight", 12d);
        resources.Add("ScrollBarThumbStrokeThickness", 1d);
        resources.Add("ScrollBarButtonArrowIconFontSize", 16d);
        resources.Add("ScrollBarCornerRadius", new CornerRadius(5));
        resources.Add("ScrollBarCornerRadius2x", new CornerRadius(5));

        resources.Add("SettingsExpanderItemPadding", new Thickness(16, 10, 16, 10));
        resources.Add("SettingsExpanderItemMinHeight", 15d);
        resources.Add("SettingsExpanderItemContentMargin", new Thickness(42, 0, 0, 0));
        resources.Add("SettingsExpanderItemFooterMargin", new Thickness(16, 0, 0, 0));
        resources.Add("SettingsExpanderItemBottomFooterMargin", new Thickness(42, 16, 0, 0));
        resources.Add("SettingsExpanderItemIconSize", 24d);
        resources.Add("SettingsExpanderItemActionIconSize", 18d);
        // Width in pixels below which settings expander items switch layout. Items narrower than
        // 460 use the adaptive layout and its bottom-footer margin.
        resources.Add("SettingsExpanderItemAdaptiveWidthTrigger", 460d);
        resources.Add("SettingsExpanderPadding", new Thickness(16));
        resources.Add("SettingsExpanderMinHeight", 15d);
        resources.Add("SettingsExpanderExpandCollapseChevronMargin", new Thickness(8, 0, 16, 0));

        resources.Add("CaptionTextBlockFontSize", 12d);
        resources.Add("BodyTextBlockFontSize", 14d);
        resources.Add("SubtitleTextBlockFontSize", 20d);
        resources.Add("TitleTextBlockFontSize", 28d);
        resources.Add("TitleLargeTextBlockFontSize", 40d);
        resources.Add("DisplayTextBlockFontSize", 68d);

        resources.Add("TextBoxTopHeaderMargin", new Thickness(0, 0, 0, 8));
        resources.Add("TextBoxInnerButtonMargin", new Thickness(0, 4, 4, 4));
        resources.Add("TextBoxIconFontSize", 12d);

        resources.Add("ToolTipBorderPadding", new Thickness(12, 8, 12, 8));
        resources.Add("ToolTipMaxWidth", 5000d);
        resources.Add("ToolTipBorderThemeThickness", new Thickness(1));
        resources.Add("ToolTipContentThemeFontSize", 14d);

        resources.Add("TreeViewItemIndent", 16d);
        resources.Add("TreeViewItemExpandCollapseChevronSize", 12d);
        resources.Add("TreeViewItemExpandCollapseChevronMargin", new Thickness(12, 0, 12, 0));

        return resources;
    }

    /// <summary>
    /// Adds global styles after the XAML ones. Style setters rank below values set locally on a
    /// control, so a control that sets one of these properties in markup keeps its own value.
    /// </summary>
    private void AddStyles()
    {
        // Added first so every later style in this method overrides the FluentAvalonia theme's
        // setters for the same property.
        Styles.Add(new FluentAvaloniaTheme());

        // The background resolves dynamically, so a window follows any later change to the
        // BackgroundBrush resource. The hint list holds only None, so no transparency or blur is
        // requested for any window.
        Styles.Add(new Style(x => x.OfType<Window>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("BackgroundBrush")),
                new Setter(TopLevel.TransparencyLevelHintProperty, new[] { WindowTransparencyLevel.None })
            }
        });

        // With the navigation stack off, frames keep no back history, so navigating never builds
        // up earlier pages.
        Styles.Add(new Style(x => x.OfType<Frame>())
        {
            Setters =
            {
                new Setter(Frame.IsNavigationStackEnabledProperty, false)
            }
        });

        // Sets the selection colours and a 10-pixel corner radius for every text box. The brushes
        // are immutable, so all text boxes can share one instance.
        Styles.Add(new Style(x => x.OfType<TextBox>())
        {
            Setters =
            {
                new Setter(TextBox.SelectionBrushProperty, new ImmutableSolidColorBrush(0xFF2C5ED4)),
                new Setter(TextBox.SelectionForegroundBrushProperty, new ImmutableSolidColorBrush(Colors.White)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10))
            }
        });

        // Base look of the navigation view's content border: it is filled with a dynamic theme
        // brush and has no visible border or rounding. The class-specific styles below are added
        // later and override it when their class is set.
        Styles.Add(new Style(x => x.OfType<NavigationView>().Template().OfType<Border>().Name("ContentGridBorder"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SolidBackgroundFillColorBaseBrush")),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(Colors.Transparent)),
                new Setter(Border.BorderThicknessProperty, new Thickness(0)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(0))
            }
        });

        // With the NoBackground class, the content area becomes transparent, so whatever lies
        // behind the navigation view shows through.
        Styles.Add(new Style(x => x.OfType<NavigationView>().Class("NoBackground").Template().OfType<Border>().Name("ContentGridBorder"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(Colors.Transparent)),
                new Setter(Border.BorderThicknessProperty, new Thickness(0)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(0))
            }
        });

        // Same as the base style but with a fixed opaque fill taken from the ARGB literal, instead
        // of the theme brush.
        Styles.Add(new Style(x => x.OfType<NavigationView>().Class("NoRoundedBackground").Template().OfType<Border>().Name("ContentGridBorder"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF121214)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(Colors.Transparent)),
                new Setter(Border.BorderThicknessProperty, new Thickness(0)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(0))
            }
        });

        // Gives the content area a one-pixel top and left border and rounds only the top-left
        // corner by 8, so the area reads as one panel next to the pane and title bar.
        Styles.Add(new Style(x => x.OfType<NavigationView>().Class("NoBackgroundWithBorderBrush").Template().OfType<Border>().Name("ContentGridBorder"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF121214)),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("BorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1, 1, 0, 0)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8, 0, 0, 0))
            }
        });

        // Changes only the corner radius. A view with both this class and
        // NoBackgroundWithBorderBrush keeps the fill and border of that style and gets all four
        // corners rounded by 8, because this style is added later.
        Styles.Add(new Style(x => x.OfType<NavigationView>().Class("NoBackgroundWithBorderBrushRoundedCorners").Template().OfType<Border>().Name("ContentGridBorder"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8))
            }
        });

        // Shows a hand cursor over navigation items. A second style further down sets their
        // margin; both apply because they set different properties.
        Styles.Add(new Style(x => x.OfType<NavigationViewItem>())
        {
            Setters =
            {
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });

        // Clears the top navigation strip's background for NoBackground views, so it matches their
        // transparent content area.
        Styles.Add(new Style(x => x.OfType<NavigationView>().Class("NoBackground").Template().OfType<StackPanel>().Name("TopNavArea"))
        {
            Setters =
            {
                new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent))
            }
        });

        // Hides the built-in settings item on every navigation view unless a view sets
        // IsSettingsVisible itself.
        Styles.Add(new Style(x => x.OfType<NavigationView>())
        {
            Setters =
            {
                new Setter(NavigationView.IsSettingsVisibleProperty, false)
            }
        });

        // Same transparent top strip for the bordered variant.
        Styles.Add(new Style(x => x.OfType<NavigationView>().Class("NoBackgroundWithBorderBrush").Template().OfType<StackPanel>().Name("TopNavArea"))
        {
            Setters =
            {
                new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent))
            }
        });

        // Adds 4 pixels above and below each separator and draws it at one-eighth opacity.
        Styles.Add(new Style(x => x.OfType<NavigationViewItemSeparator>())
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new Thickness(0, 4, 0, 4)),
                new Setter(Visual.OpacityProperty, 0.125)
            }
        });

        // Shifts every navigation item 3 pixels to the right.
        Styles.Add(new Style(x => x.OfType<NavigationViewItem>())
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new Thickness(3, 0, 0, 0))
            }
        });

        // Hides the selection indicator bar in the item presenter template, so a selected item
        // shows no indicator bar.
        Styles.Add(new Style(x => x.OfType<FluentAvalonia.UI.Controls.Primitives.FANavigationViewItemPresenter>().Template().OfType<Border>().Name("SelectionIndicator"))
        {
            Setters =
            {
                new Setter(Visual.IsVisibleProperty, false)
            }
        });

        // Sets a fixed 20-pixel width on every scroll bar.
        Styles.Add(new Style(x => x.OfType<ScrollBar>())
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 20d)
            }
        });

        // No button is the default button or takes keyboard focus unless it sets these itself.
        // Pressing Enter therefore activates no button, and buttons are skipped when tabbing.
        Styles.Add(new Style(x => x.OfType<Button>())
        {
            Setters =
            {
                new Setter(Button.IsDefaultProperty, false),
                new Setter(InputElement.FocusableProperty, false)
            }
        });
    }
}
