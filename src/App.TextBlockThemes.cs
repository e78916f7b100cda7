/*
 * Builds Avalonia control themes for TextBlock and SelectableTextBlock in code. A base text theme
 * sets semi-bold weight, wrapping, ellipsis trimming and the body font size. Caption, body,
 * body-strong and the sized themes point at it through BasedOn and override only size or weight.
 * Font sizes and the context flyout are read from application resources when each Create method
 * runs, so those keys must already be loaded. The parent theme is fetched from the
 * "BaseTextBlockStyle" resource rather than from CreateBaseTextBlockTheme.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Windowing;
using Velopack;
using ULauncher.Services;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher
{
    public partial class App : Application
    {
        private CancellationTokenSource? _discordUpdateCts;

        /// <summary>
        /// The selection brush uses a DynamicResourceExtension, so it keeps following the
        /// "TextControlSelectionHighlightColor" resource if that resource changes later.
        /// </summary>
        private ControlTheme CreateSelectableTextBlockTheme()
        {
            return new ControlTheme(typeof(SelectableTextBlock))
            {
                Setters =
                {
                    new Setter(SelectableTextBlock.SelectionBrushProperty, new DynamicResourceExtension("TextControlSelectionHighlightColor"))
                },
                Children =
                {
                    new Style(x => x.Nesting().PropertyEquals(InputElement.IsEnabledProperty, true))
                    {
                        // The I-beam cursor and the context flyout sit in a nested style keyed on
                        // IsEnabled being true, so disabled text shows neither. The flyout
                        // resource is looked up once, here, unlike the selection brush.
                        Setters =
                        {
                            new Setter(InputElement.CursorProperty, Cursor.Parse("IBeam")),
                            new Setter(Control.ContextFlyoutProperty, this.FindResource("DefaultTextBoxContextFlyout"))
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Every derived theme inherits these four setters unless it overrides them. Trimming only
        /// shows an ellipsis when the wrapped text runs out of height.
        /// </summary>
        private ControlTheme CreateBaseTextBlockTheme()
        {
            return new ControlTheme(typeof(TextBlock))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, this.FindResource("BodyTextBlockFontSize")),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                    new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)
                }
            };
        }

        /// <summary>
        /// Overrides both size and weight, so only trimming and wrapping come from the base.
        /// </summary>
        private ControlTheme CreateCaptionTextBlockTheme()
        {
            return new ControlTheme(typeof(TextBlock))
            {
                BasedOn = GetBaseTextBlockTheme(),
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, this.FindResource("CaptionTextBlockFontSize")),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.Normal)
                }
            };
        }

        private ControlTheme CreateBodyTextBlockTheme()
        {
            return new ControlTheme(typeof(TextBlock))
            {
                BasedOn = GetBaseTextBlockTheme(),
                Setters =
                {
                    new Setter(TextBlock.FontWeightProperty, FontWeight.Normal)
                }
            };
        }

        /// <summary>
        /// Adds no setters, so it behaves exactly like its parent: body size, semi-bold.
        /// </summary>
        private ControlTheme CreateBodyStrongTextBlockTheme()
        {
            return new ControlTheme(typeof(TextBlock))
            {
                BasedOn = GetBaseTextBlockTheme()
            };
        }

        private ControlTheme CreateSubtitleTextBlockTheme()
        {
            return CreateSizedTextBlockTheme("SubtitleTextBlockFontSize");
        }

        private ControlTheme CreateTitleTextBlockTheme()
        {
            return CreateSizedTextBlockTheme("TitleTextBlockFontSize");
        }

        private ControlTheme CreateTitleLargeTextBlockTheme()
        {
            return CreateSizedTextBlockTheme("TitleLargeTextBlockFontSize");
        }

        private ControlTheme CreateDisplayTextBlockTheme()
        {
            return CreateSizedTextBlockTheme("DisplayTextBlockFontSize");
        }

        /// <summary>
        /// Returns a new flyout on every call; nothing is cached or shared.
        /// </summary>
        private static TextCommandBarFlyout CreateTextCommandBarFlyout()
        {
            return new TextCommandBarFlyout();
        }

        /// <summary>
        /// Only the font size is replaced. For example, "TitleTextBlockFontSize" gives a title that
        /// is still semi-bold, wrapped and ellipsis-trimmed from the base.
        /// </summary>
        private ControlTheme CreateSizedTextBlockTheme(string fontSizeKey)
        {
            return new ControlTheme(typeof(TextBlock))
            {
                BasedOn = GetBaseTextBlockTheme(),
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, this.FindResource(fontSizeKey))
                }
            };
        }

        /// <summary>
        /// The `as` cast yields null when the key resolves to something other than a ControlTheme.
        /// Derived themes then have no parent and lose the base setters.
        /// </summary>
        private ControlTheme? GetBaseTextBlockTheme()
        {
            return this.FindResource("BaseTextBlockStyle") as ControlTheme;
        }
    }
}
