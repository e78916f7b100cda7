/*
 * Builds, in code, an Avalonia ControlTheme for FluentAvalonia's SettingsExpanderItem. Base
 * setters bind background, padding and minimum height to dynamic resources and install the
 * template produced by BuildSettingsExpanderItemTemplate. Nested styles then react to the item's
 * pseudo-classes by showing, moving or recoloring named parts of that template. They match by both
 * type and name, so ItemsHost, Root, FooterPresenter, ActionIconHost, ContentPresenter,
 * DescriptionText, IconHost and HeaderRegion must exist in the template with exactly those types.
 * DynamicSetter is shared by every resource-bound setter.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using FluentAvalonia.UI.Controls;

namespace ULauncher
{
    public partial class App : Application
    {
        /// <summary>
        /// Wraps the key in a DynamicResourceExtension, so the value is looked up from the styled
        /// control's resources and re-resolved whenever those resources change, for example on a
        /// theme switch, instead of being fixed once.
        /// </summary>
        private static Setter DynamicSetter(AvaloniaProperty property, string resourceKey)
        {
            return new Setter(property, new DynamicResourceExtension(resourceKey));
        }

        private static ControlTheme CreateSettingsExpanderItemTheme()
        {
            // Every child style below starts its selector with Nesting(), so each one is anchored
            // on the SettingsExpanderItem being themed.
            var theme = new ControlTheme(typeof(SettingsExpanderItem));

            theme.Setters.Add(DynamicSetter(TemplatedControl.BackgroundProperty, "ExpanderHeaderBackground"));
            theme.Setters.Add(DynamicSetter(TemplatedControl.PaddingProperty, "SettingsExpanderItemPadding"));
            theme.Setters.Add(DynamicSetter(Layoutable.MinHeightProperty, "SettingsExpanderItemMinHeight"));
            // InnerBorderEdge keeps the background inside the border's inner edge rather than
            // drawing it underneath the border stroke.
            theme.Setters.Add(new Setter(TemplatedControl.BackgroundSizingProperty, BackgroundSizing.InnerBorderEdge));
            // The template is a factory, so each item instance builds its own copy of the visual
            // tree.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
                new FuncControlTemplate<SettingsExpanderItem>(BuildSettingsExpanderItemTemplate)));

            // When the item is :empty, its ItemsHost is hidden entirely.
            theme.Children.Add(new Style(x => x.Nesting().Class(":empty").Template().OfType<ItemsPresenter>().Name("ItemsHost"))
            {
                Setters = { new Setter(Visual.IsVisibleProperty, false) }
            });

            // NthLastChild(0, 1) matches only the item that is last among its siblings, so only
            // that one takes ControlCornerRadius on Root.
            theme.Children.Add(new Style(x => x.Nesting().NthLastChild(0, 1).Template().OfType<Border>().Name("Root"))
            {
                Setters = { DynamicSetter(Border.CornerRadiusProperty, "ControlCornerRadius") }
            });

            // These visibility styles only ever set IsVisible to true; what a part shows without
            // its pseudo-class comes from the template's own value.
            theme.Children.Add(new Style(x => x.Nesting().Class(":footer").Template().OfType<ContentPresenter>().Name("FooterPresenter"))
            {
                Setters = { new Setter(Visual.IsVisibleProperty, true) }
            });

            // With :footerBottom, the footer moves to grid row 1, column 0, spanning 3 columns and
            // aligned top-left. Its visibility still comes only from the :footer style, because
            // this style sets layout properties alone.
            theme.Children.Add(new Style(x => x.Nesting().Class(":footerBottom").Template().OfType<ContentPresenter>().Name("FooterPresenter"))
            {
                Setters =
                {
                    new Setter(Grid.RowProperty, 1),
                    new Setter(Grid.ColumnProperty, 0),
                    new Setter(Grid.ColumnSpanProperty, 3),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top),
                    DynamicSetter(Layoutable.MarginProperty, "SettingsExpanderItemBottomFooterMargin")
                }
            });

            theme.Children.Add(new Style(x => x.Nesting().Class(":actionIcon").Template().OfType<Viewbox>().Name("ActionIconHost"))
            {
                Setters = { new Setter(Visual.IsVisibleProperty, true) }
            });

            theme.Children.Add(new Style(x => x.Nesting().Class(":content").Template().OfType<ContentPresenter>().Name("ContentPresenter"))
            {
                Setters = { new Setter(Visual.IsVisibleProperty, true) }
            });

            theme.Children.Add(new Style(x => x.Nesting().Class(":description").Template().OfType<TextBlock>().Name("DescriptionText"))
            {
                Setters = { new Setter(Visual.IsVisibleProperty, true) }
            });

            // :icon both shows IconHost and shifts HeaderRegion by
            // SettingsExpanderItemContentMargin.
            theme.Children.Add(new Style(x => x.Nesting().Class(":icon"))
            {
                Children =
                {
                    new Style(x => x.Nesting().Template().OfType<Viewbox>().Name("IconHost"))
                    {
                        Setters = { new Setter(Visual.IsVisibleProperty, true) }
                    },
                    new Style(x => x.Nesting().Template().OfType<StackPanel>().Name("HeaderRegion"))
                    {
                        Setters = { DynamicSetter(Layoutable.MarginProperty, "SettingsExpanderItemContentMargin") }
                    }
                }
            });

            // :iconPlaceholder applies the same HeaderRegion margin without showing an icon, so
            // the text lines up with sibling items that do have one.
            theme.Children.Add(new Style(x => x.Nesting().Class(":iconPlaceholder"))
            {
                Children =
                {
                    new Style(x => x.Nesting().Template().OfType<StackPanel>().Name("HeaderRegion"))
                    {
                        Setters = { DynamicSetter(Layoutable.MarginProperty, "SettingsExpanderItemContentMargin") }
                    }
                }
            });

            // Hover and press brushes apply only while :allowClick is set. The :pressed style
            // comes after :pointerover, so when both match, its Background and BorderBrush take
            // precedence.
            theme.Children.Add(new Style(x => x.Nesting().Class(":allowClick"))
            {
                Children =
                {
                    new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Root"))
                    {
                        Setters =
                        {
                            DynamicSetter(Border.BackgroundProperty, "ControlFillColorSecondaryBrush"),
                            DynamicSetter(Border.BorderBrushProperty, "ControlFillColorSecondaryBrush")
                        }
                    },
                    new Style(x => x.Nesting().Class(":pressed").Template().OfType<Border>().Name("Root"))
                    {
                        Setters =
                        {
                            DynamicSetter(Border.BackgroundProperty, "ControlFillColorTertiaryBrush"),
                            DynamicSetter(Border.BorderBrushProperty, "ControlStrokeColorDefaultBrush"),
                            DynamicSetter(TextElement.ForegroundProperty, "TextFillColorSecondaryBrush")
                        }
                    }
                }
            });

            // :disabled comes last among the theme's styles, so its brushes take precedence over
            // the hover and press ones. DescriptionText is given the disabled foreground directly,
            // not only through Root.
            theme.Children.Add(new Style(x => x.Nesting().Class(":disabled"))
            {
                Children =
                {
                    new Style(x => x.Nesting().Template().OfType<Border>().Name("Root"))
                    {
                        Setters =
                        {
                            DynamicSetter(Border.BackgroundProperty, "ControlFillColorDisabledBrush"),
                            DynamicSetter(Border.BorderBrushProperty, "ControlStrokeColorDefaultBrush"),
                            DynamicSetter(TextElement.ForegroundProperty, "TextFillColorDisabledBrush")
                        }
                    },
                    new Style(x => x.Nesting().Template().OfType<TextBlock>().Name("DescriptionText"))
                    {
                        Setters = { DynamicSetter(TextElement.ForegroundProperty, "TextFillColorDisabledBrush") }
                    }
                }
            });

            return theme;
        }
    }
}
