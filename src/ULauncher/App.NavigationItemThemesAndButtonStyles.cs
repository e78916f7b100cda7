/*
 * Registers app-wide styling built in code: FluentAvalonia control themes for navigation header
 * and separator items, and background and foreground styles for buttons with the Secondary class,
 * including their hover and pressed states. AddNavigationItemThemesAndButtonStyles is the entry
 * point. It calls the two theme factories and adds their results to the application's Styles, then
 * builds the three button styles and appends them. A failure while building a theme is logged, and
 * the button styles are still added. Each template registers its named parts in the template name
 * scope, so the nested styles can reach them by name.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using System.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Avalonia.Markup.Xaml;
using ULauncher.Models;
using ULauncher.Services;
using System.Drawing;
using Avalonia.Controls;
using Bitmap = Avalonia.Media.Imaging.Bitmap;
using Color = Avalonia.Media.Color;
using Avalonia.Styling;
using Avalonia.Controls.Primitives;

using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml.MarkupExtensions;
using FluentAvalonia.UI.Controls;
using ULauncher.Controls;

namespace ULauncher;

public partial class App : Application
{
    private void AddNavigationItemThemesAndButtonStyles()
    {
      // The try covers only the two theme registrations. If the header theme throws, the separator
      // theme is skipped too, but execution carries on to the button styles below.
      try
      {
        Styles.Add(CreateNavigationViewItemHeaderTheme());
        Styles.Add(CreateNavigationViewItemSeparatorTheme());
      }
      catch (Exception ex) 
      { 
        Logger.Log("Init Exception: " + ex.Message); 
      }
            
        this.SetValue(Button.CornerRadiusProperty, new CornerRadius(8));
        // Starting from default(Selector), which is null, the chain builds a match for Button
        // elements that carry the Secondary class.
        var buttonSelector = default(Selector)
            .Is<Button>()
            .Class("Secondary");

        var buttonStyle = new Style(x => buttonSelector)
        {
            Setters =
            {
                new Setter(Button.BackgroundProperty, new SolidColorBrush(Color.FromRgb(43, 43, 54))),
                new Setter(Button.ForegroundProperty, new SolidColorBrush(Color.FromRgb(176, 184, 200))),
                new Setter(Button.BorderThicknessProperty, new Avalonia.Thickness(0))
            }
        };

        // This extends the Secondary match with the :pointerover pseudo-class. The lighter
        // background (52, 52, 66 against the base 43, 43, 54) takes effect while the pointer is
        // over the button.
        var buttonSelectorHover = default(Selector)
            .Is<Button>()
            .Class("Secondary")
            .OfType<Button>().Class(":pointerover");

        var buttonStyleHover = new Style(x => buttonSelectorHover)
        {
            Setters =
            {
                new Setter(Button.BackgroundProperty, new SolidColorBrush(Color.FromRgb(52, 52, 66))),
            }
        };

        // This extends the Secondary match with the :pressed pseudo-class, which gives a darker
        // background (36, 36, 46).
        var buttonSelectorPressed = default(Selector)
            .Is<Button>()
            .Class("Secondary")
            .OfType<Button>().Class(":pressed");

        var buttonStylePressed = new Style(x => buttonSelectorPressed)
        {
            Setters =
            {
                new Setter(Button.BackgroundProperty, new SolidColorBrush(Color.FromRgb(36, 36, 46)))
            }
        };

        // The order here matters, because later styles in a collection take precedence over
        // earlier ones for the same property. Hover and pressed therefore override the base
        // background. Pressed comes last, so it wins when a button is both hovered and pressed.
        this.Styles.Add(buttonStyle);
        this.Styles.Add(buttonStyleHover);
        this.Styles.Add(buttonStylePressed);
    }

    /// <summary>
    /// Builds the theme for navigation headers. A header is disabled and is not a tab stop, so it
    /// is skipped by pointer and keyboard interaction. Its text is shown semi-bold inside a
    /// stretched panel with a 15 top and -5 bottom margin.
    /// </summary>
    private ControlTheme CreateNavigationViewItemHeaderTheme()
    {
        var theme = new ControlTheme(typeof(NavigationViewItemHeader));

        theme.Add(new Setter(InputElement.IsEnabledProperty, false));
        theme.Add(new Setter(KeyboardNavigation.IsTabStopProperty, false));
        theme.Add(new Setter(Layoutable.MinHeightProperty, 0d));
        theme.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));

        theme.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        theme.Add(new Setter(Visual.OpacityProperty, 1d));
        theme.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, scope) => new Panel
        {
            Name = "NVIHeaderRootGrid",
            Margin = new Avalonia.Thickness(0, 15, 0, -5),
            Children =
            {
                new Panel
                {
                    // The inner panel starts at height 40. Its height transition animates any
                    // change over 200 ms, such as the drop to 20 under :headertextcollapsed.
                    Name = "InnerHeaderGrid",
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!Layoutable.MarginProperty] = new DynamicResourceExtension("NavigationViewItemInnerHeaderMargin"),
                    Height = 40,
                    Transitions = new Transitions
                    {
                        new DoubleTransition
                        {
                            Duration = new TimeSpan(0, 0, 0, 0, 200),
                            Property = Layoutable.HeightProperty
                        }
                    },
                    Children =
                    {
                        new TextBlock
                        {
                            // The text block shows the templated control's Content as unwrapped
                            // text and takes its Foreground through a template binding. Its name
                            // is what the collapsed style targets.
                            Name = "HeaderText",
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Avalonia.Thickness(0, -1, 0, -1),
                            [!TextBlock.TextProperty] = new TemplateBinding(ContentControl.ContentProperty).ProvideValue(),
                            [!TextBlock.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue(),
                            [Avalonia.Controls.TextBlock.TextWrappingProperty] = Avalonia.Media.TextWrapping.NoWrap,
                            Opacity = 1,
                            Transitions = new Transitions
                            {
                                new DoubleTransition
                                {
                                    // The easing string is parsed as a spline with control points
                                    // (0, 0.35) and (0.15, 1). The 200 ms fade therefore starts
                                    // fast and settles slowly.
                                    Duration = new TimeSpan(0, 0, 0, 0, 200),
                                    Property = Visual.OpacityProperty,
                                    Easing = Easing.Parse("0,0.35 0.15,1")
                                }
                            }
                        }.RegisterInNameScope(scope)
                    }
                }.RegisterInNameScope(scope)
            }
        }.RegisterInNameScope(scope))));

        // When the :headertextcollapsed pseudo-class is set on the header, the text fades to
        // opacity 0 and the inner panel shrinks from 40 to 20. Both changes animate through the
        // transitions defined in the template. Template() selects inside the template, so the
        // names here must stay in step with the names registered above.
        theme.Add(new Style(x => x.Nesting().Class(":headertextcollapsed"))
        {
            Children =
            {
                new Style(x =>
                    x.Nesting().Template().OfType<Avalonia.Controls.TextBlock>().Name("HeaderText"))
                {
                    Setters =
                    {
                        new Setter(Visual.OpacityProperty, 0d)
                    }
                },
                new Style(x =>
                    x.Nesting().Template().OfType<Avalonia.Controls.Panel>().Name("InnerHeaderGrid"))
                {
                    Setters =
                    {
                        new Setter(Layoutable.HeightProperty, 20d)
                    }
                }
            }
        });

        // In :topmode, the inner panel's margin switches from NavigationViewItemInnerHeaderMargin
        // to the TopNavigationViewItemInnerHeaderMargin resource.
        theme.Add(new Style(x =>
            x.Nesting().Class(":topmode").Template().OfType<Avalonia.Controls.Panel>().Name("InnerHeaderGrid"))
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new DynamicResourceExtension("TopNavigationViewItemInnerHeaderMargin"))
            }
        });
        return theme;
    }


    /// <summary>
    /// Builds the theme for separators, which are disabled, not tab stops, and have no minimum
    /// height. The template is a rounded Border, 35 wide, inside a panel offset 5 from the left.
    /// The Border's background, height and margin come from dynamic resources, so they follow
    /// changes to the resource dictionaries.
    /// </summary>
    private ControlTheme CreateNavigationViewItemSeparatorTheme()
    {
        var theme = new ControlTheme(typeof(NavigationViewItemSeparator));

        theme.Add(new Setter(InputElement.IsEnabledProperty, false));
        theme.Add(new Setter(KeyboardNavigation.IsTabStopProperty, false));
        theme.Add(new Setter(Layoutable.MinHeightProperty, 0d));
        theme.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, scope) => new Panel
        {
            Name = "NVISeparatorRootGrid",
            Margin = new Avalonia.Thickness(5, 0, 0, 0),
            Children =
            {
                new Border
                {
                    Name = "SeparatorLine",
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("NavigationViewItemSeparatorForeground"),
                    CornerRadius = new CornerRadius(25, 25, 25, 25),
                    [!Layoutable.HeightProperty] = new DynamicResourceExtension("NavigationViewItemSeparatorHeight"),
                    Width = 35,
                    [!Layoutable.MarginProperty] = new DynamicResourceExtension("NavigationViewItemSeparatorMargin"),
                }.RegisterInNameScope(scope)
            }
        }.RegisterInNameScope(scope))));

        // In :horizontalcompact, the line's margin comes from
        // NavigationViewCompactItemSeparatorMargin instead of the default separator margin.
        theme.Add(new Style(x =>
            x.Nesting().Class(":horizontalcompact").Template()
            .OfType<Border>().Name("SeparatorLine"))
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new DynamicResourceExtension("NavigationViewCompactItemSeparatorMargin"))

            }
        });

        // The :vertical pseudo-class targets the line with a fixed height of 24, vertical
        // centering, and Top-prefixed resources for width, margin and background.
        theme.Add(new Style(x =>
            x.Nesting().Class(":vertical").Template()
            .OfType<Border>().Name("SeparatorLine"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 24d),
                new Setter(Layoutable.WidthProperty, new DynamicResourceExtension("TopNavigationViewItemSeparatorWidth")),
                new Setter(Layoutable.MarginProperty, new DynamicResourceExtension("TopNavigationViewItemSeparatorMargin")),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TopNavigationViewItemSeparatorForeground"))

            }
        });
        return theme;
    }

}
