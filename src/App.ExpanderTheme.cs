/*
 * Builds an Expander control theme in code rather than XAML. The theme's setters pull brushes,
 * border thickness, corner radius and minimum height from dynamic resources, and they install a
 * template from BuildExpanderTemplate. That template gives its header toggle a second template
 * from BuildExpanderHeaderTemplate. Expansion state flows from Expander.IsExpanded into the
 * toggle's IsChecked through a two-way template binding, and a nested ":expanded" style reveals
 * the content border. Each builder registers its named parts in the name scope it receives.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;

namespace ULauncher
{
    public partial class App : Avalonia.Application
    {
        /// <summary>
        /// Template for the header ToggleButton, where owner is that toggle. It returns a clipping
        /// outer border with the toggle's corner radius, around a grid that layers a 1-pixel
        /// transparent strip at the bottom beneath the "Root" border.
        /// </summary>
        private static Control BuildExpanderHeaderTemplate(TemplatedControl owner, INameScope scope)
        {
            // The chevron sits in the Auto column (column 1), so while hidden it takes no width
            // and the header content fills the star column. Its foreground and margin are dynamic
            // resources, so they follow theme changes.
            var chevron = new SymbolIcon
            {
                Name = "ExpandCollapseChevron",
                Symbol = Symbol.ChevronDown,
                FontSize = 18,
                [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension("ExpanderChevronForeground"),
                RenderTransform = TransformOperations.Parse("none"),
                [!Layoutable.MarginProperty] = new DynamicResourceExtension("SettingsExpanderExpandCollapseChevronMargin"),
                [Grid.ColumnProperty] = 1,
                IsVisible = false,
            };
            // Registered under the same name as its Name, so lookups in the template's name scope
            // find it.
            scope.Register("ExpandCollapseChevron", chevron);

            // Root carries the toggle's background, border, corner radius and padding through
            // template bindings. When those brushes change, the two BrushTransitions animate the
            // change over 83 ms instead of switching at once.
            var root = new Border
            {
                Name = "Root",
                [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
                [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
                [!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
                [!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
                [!Decorator.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
                [!Border.BackgroundSizingProperty] = new TemplateBinding(TemplatedControl.BackgroundSizingProperty),
                Transitions = new Transitions
                {
                    new BrushTransition { Duration = TimeSpan.FromMilliseconds(83), Property = Border.BackgroundProperty },
                    new BrushTransition { Duration = TimeSpan.FromMilliseconds(83), Property = Border.BorderBrushProperty }
                },
                Child = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(1, GridUnitType.Star),
                        new ColumnDefinition(0, GridUnitType.Auto),
                    },
                    Children =
                    {
                        new ContentPresenter
                        {
                            // Shows the toggle's Content, which BuildExpanderTemplate binds to the
                            // expander's Header.
                            [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty)
                        },
                        chevron,
                    }
                }
            };
            scope.Register("Root", root);

            // ClipToBounds on this border and the inner grid keeps Root and its children inside
            // the header's bounds.
            return new Border
            {
                ClipToBounds = true,
                [!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
                Child = new Grid
                {
                    ClipToBounds = true,
                    Children =
                    {
                        new Border
                        {
                            Height = 1,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            Background = Brushes.Transparent,
                        },
                        root,
                    }
                }
            };
        }

        // The expander: its header toggle (drawn by BuildExpanderHeaderTemplate) above the ExpanderContent border,
        // which the theme shows while expanded
        private static Control BuildExpanderTemplate(TemplatedControl owner, INameScope scope)
        {
            // The two-way binding keeps IsChecked and IsExpanded in step. Clicking the header
            // expands or collapses the expander, and setting IsExpanded in code updates the
            // toggle.
            var header = new ToggleButton
            {
                Name = "ExpanderHeader",
                Template = new FuncControlTemplate(BuildExpanderHeaderTemplate),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                [!ContentControl.ContentProperty] = new TemplateBinding(HeaderedContentControl.HeaderProperty),
                [!ToggleButton.IsCheckedProperty] = new TemplateBinding(Expander.IsExpandedProperty) { Mode = BindingMode.TwoWay },
                [DockPanel.DockProperty] = Dock.Top,
            };
            scope.Register("ExpanderHeader", header);

            // The inner presenter shows the expander's Content using its ContentTemplate.
            var content = new Border
            {
                Name = "ExpanderContent",
                Child = new ContentPresenter
                {
                    Name = "PART_ContentPresenter",
                    [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                    [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
                },
            };
            // Hidden at Template priority rather than as a local value. A local value would
            // outrank the ":expanded" style setter and keep the content hidden. At this priority,
            // the style can show the border while active, and the border falls back to hidden when
            // the expander collapses.
            content.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            scope.Register("ExpanderContent", content);

            // The header is docked to the top, and the last child of the DockPanel fills what
            // remains, so the content appears below the header.
            return new DockPanel { Children = { header, content } };
        }

        private static ControlTheme BuildExpanderTheme()
        {
            // MinWidth is forced to 0, while MinHeight, border brush, thickness and corner radius
            // come from dynamic resources looked up at runtime.
            return new ControlTheme(typeof(Expander))
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                    new Setter(Layoutable.MinWidthProperty, 0d),
                    new Setter(Layoutable.MinHeightProperty, new DynamicResourceExtension("SettingsExpanderMinHeight")),
                    new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("ExpanderContentBorderBrush")),
                    new Setter(TemplatedControl.BorderThicknessProperty, new DynamicResourceExtension("ExpanderContentDownBorderThickness")),
                    new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("ControlCornerRadius")),
                    new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate(BuildExpanderTemplate)),
                },
                Children =
                {
                    new Style(x => x.Nesting().Class(":expanded").Template().OfType<Border>().Name("ExpanderContent"))
                    {
                        // The selector matches the Border named ExpanderContent inside this
                        // expander's template, and only while the expander has the :expanded
                        // pseudo-class. When that class goes away, the setter stops applying and
                        // the Template-priority false set in BuildExpanderTemplate takes effect
                        // again.
                        Setters =
                        {
                            new Setter(Visual.IsVisibleProperty, true),
                        }
                    },
                }
            };
        }
    }
}
