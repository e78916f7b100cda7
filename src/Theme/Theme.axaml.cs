/*
 * Builds the ComboBox control theme in code rather than XAML. Base setters give every ComboBox
 * that uses it its padding, alignment, scrolling and brush defaults, and a template setter
 * supplies the visual tree. That tree is a named Border holding a one-column Grid, and the content
 * presenter, placeholder text, drop-down glyph and popup all share that column. Nested styles for
 * :pointerover, :pressed, :disabled, :focus-visible and :error reach into the template by element
 * type and Name and swap in other resource keys. Colours, borders and corner radius come from
 * resource keys resolved at runtime, so the look follows whichever resources are in scope.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;

namespace ULauncher;

/// <summary>
///     Control theme for the ComboBox, with its template and the pointer-over, pressed, disabled, focus and error
///     states
/// </summary>
public partial class App
{
    // Built on first use, on the UI thread: an Avalonia object made while App's statics initialise would bind the
    // dispatcher to the thread that first touches App (Program.Main, before Avalonia starts).
    public static ControlTheme DefaultComboBox => field ??= new()
    {
        TargetType = typeof(ComboBox),
        Setters =
        {
            new Setter
            {
                // DynamicResourceExtension stores only the key. The value is looked up from the
                // resources in scope of each ComboBox, and looked up again when those resources
                // change (for example on a theme variant switch), so no brush is fixed when the
                // theme is built. These setters apply at style level, so a value set directly on a
                // ComboBox overrides them. The 504 drop-down height below reaches the popup
                // through the template binding on its MaxHeight, and the ScrollViewer inside the
                // popup scrolls any items past that height.
                Property = TemplatedControl.PaddingProperty,
                Value = new DynamicResourceExtension("ComboBoxPadding")
            },
            new Setter
            {
                Property = ComboBox.MaxDropDownHeightProperty,
                Value = 504d,
            },
            new Setter
            {
                Property = Visual.ClipToBoundsProperty,
                Value = true,
            },
            new Setter
            {
                Property = TemplatedControl.ForegroundProperty,
                Value = new DynamicResourceExtension("ComboBoxForeground")
            },
            new Setter()
            {
                Property = TemplatedControl.BackgroundProperty,
                Value = new DynamicResourceExtension("ComboBoxBackground")
            },
            new Setter()
            {
                Property = TemplatedControl.BorderBrushProperty,
                Value = new DynamicResourceExtension("ComboBoxBorderBrush")
            },
            new Setter
            {
                Property = TemplatedControl.BorderThicknessProperty,
                Value = new DynamicResourceExtension("ComboBoxBorderThemeThickness")
            },
            new Setter()
            {
                Property = ScrollViewer.HorizontalScrollBarVisibilityProperty,
                Value = ScrollBarVisibility.Disabled,
            },
            new Setter()
            {
                Property = ScrollViewer.VerticalScrollBarVisibilityProperty,
                Value = ScrollBarVisibility.Auto,
            },
            new Setter()
            {
                Property = ComboBox.HorizontalContentAlignmentProperty,
                Value = HorizontalAlignment.Stretch,
            },
            new Setter()
            {
                Property = Layoutable.HorizontalAlignmentProperty,
                Value = HorizontalAlignment.Left,
            },
            new Setter()
            {
                Property = Layoutable.VerticalAlignmentProperty,
                Value = VerticalAlignment.Top,
            },
            new Setter()
            {
                Property = TemplatedControl.CornerRadiusProperty,
                Value = new DynamicResourceExtension("ControlCornerRadius")
            },
            new Setter()
            {
                Property = ComboBox.PlaceholderForegroundProperty,
                Value = new DynamicResourceExtension("ComboBoxPlaceHolderForeground")
            },
            // ControlTemplate
            new Setter
            {
                Property = TemplatedControl.TemplateProperty,
                Value = new FuncControlTemplate((_, namescope) =>
                {
                    // This lambda runs for every ComboBox the template is applied to, so each
                    // control gets its own tree, and namescope is that control's scope. The Border
                    // binds its background, brush, thickness and corner radius straight to
                    // resources instead of through TemplateBinding, so those values set on a
                    // ComboBox instance do not reach it; change the resources instead. The popup's
                    // IsOpen binding is two-way, so when light dismiss closes the popup, false is
                    // written back to IsDropDownOpen and the control's state stays in step.
                    return
                        new Border
                        {
                            Name = "Background",
                            [~Border.BackgroundProperty] =
                                new DynamicResourceExtension("ComboBoxBackground"),
                            [~Border.BorderBrushProperty] =
                                new DynamicResourceExtension("ComboBoxBorderBrush"),
                            [~Border.BorderThicknessProperty] =
                                new DynamicResourceExtension("ComboBoxBorderThemeThickness"),
                            [~Border.CornerRadiusProperty] =
                                new DynamicResourceExtension("ControlCornerRadius"),
                            Child =
                                new Grid
                                {
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition(GridLength.Star),
                                    },
                                    ColumnSpacing = 0,
                                    Children =
                                    {
                                        new ContentPresenter
                                        {
                                            // The Grid has one star column and no child sets
                                            // Grid.Column, so these children overlap in it. The
                                            // glyph sits at the right edge by its own alignment,
                                            // while content and placeholder start at the left.
                                            // Content comes from SelectionBoxItem, the item shown
                                            // for the current selection, drawn with the control's
                                            // ItemTemplate. Its Foreground comes from a resource
                                            // rather than ComboBox.Foreground. The state styles
                                            // below find elements by these names (Background,
                                            // ContentPresenter, PlaceholderTextBlock,
                                            // DropDownGlyph), so renaming one makes its styles
                                            // stop matching without any error.
                                            Name = "ContentPresenter",
                                            [~ContentPresenter.ForegroundProperty] =
                                                new DynamicResourceExtension("ComboBoxForeground"),
                                            [~ContentPresenter.ContentProperty] =
                                                new TemplateBinding(ComboBox.SelectionBoxItemProperty),
                                            [~ContentPresenter.ContentTemplateProperty] =
                                                new TemplateBinding(ComboBox.ItemTemplateProperty),
                                            [~ContentPresenter.HorizontalAlignmentProperty] =
                                                new TemplateBinding(ComboBox.HorizontalContentAlignmentProperty),
                                            [~ContentPresenter.VerticalAlignmentProperty] =
                                                new TemplateBinding(Layoutable.VerticalAlignmentProperty)
                                        }.RegisterInNameScope(namescope),
                                        new TextBlock
                                        {
                                            Name = "PlaceholderTextBlock",
                                            [~TextBlock.ForegroundProperty] =
                                                new DynamicResourceExtension("ComboBoxPlaceHolderForeground"),
                                            [~TextBlock.TextProperty] =
                                                new TemplateBinding(ComboBox.PlaceholderTextProperty),
                                            VerticalAlignment = VerticalAlignment.Center,
                                            Margin = new Thickness(0, 0, 0, 1),
                                        }.RegisterInNameScope(namescope),
                                        new FluentAvalonia.UI.Controls.FAFontIcon
                                        {
                                            Name = "DropDownGlyph",
                                            [~FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] =
                                                new DynamicResourceExtension("ComboBoxDropDownGlyphForeground"),
                                            [~FluentAvalonia.UI.Controls.FAFontIcon.FontFamilyProperty] =
                                                new TemplateBinding(ComboBox.FontFamilyProperty),
                                            [~FluentAvalonia.UI.Controls.FAFontIcon.FontSizeProperty] =
                                                new TemplateBinding(ComboBox.FontSizeProperty),
                                            IsHitTestVisible =
                                                false,
                                            Glyph = "M15.85 7.65c.2.2.15.5 0 .7l-3.6 3.6c-.2.2-.5.2-.7 0l-3.6-3.6c-.2-.2-.2-.5 0-.7s.5-.2.7 0L12 10.8l3.5-3.5c.2-.2.5-.2.7 0z",
                                            FontSize = 12,
                                            VerticalAlignment = VerticalAlignment.Center,
                                            HorizontalAlignment = HorizontalAlignment.Right
                                        }.RegisterInNameScope(namescope),
                                        // The drop-down: ComboBox opens PART_Popup and lists its items in PART_ItemsPresenter
                                        new Popup
                                        {
                                            Name = "PART_Popup",
                                            [!Popup.IsOpenProperty] =
                                                new TemplateBinding(ComboBox.IsDropDownOpenProperty) { Mode = BindingMode.TwoWay },
                                            [~Popup.MaxHeightProperty] =
                                                new TemplateBinding(ComboBox.MaxDropDownHeightProperty),
                                            IsLightDismissEnabled = true,
                                            Child = new Border
                                            {
                                                [~Border.BackgroundProperty] =
                                                    new DynamicResourceExtension("ComboBoxDropDownBackground"),
                                                [~Border.BorderBrushProperty] =
                                                    new DynamicResourceExtension("ComboBoxDropDownBorderBrush"),
                                                BorderThickness = new Thickness(1),
                                                Child = new ScrollViewer
                                                {
                                                    Content = new ItemsPresenter
                                                    {
                                                        Name = "PART_ItemsPresenter",
                                                        [~ItemsPresenter.ItemsPanelProperty] =
                                                            new TemplateBinding(ComboBox.ItemsPanelProperty),
                                                    }.RegisterInNameScope(namescope)
                                                }
                                            }
                                        }.RegisterInNameScope(namescope)
                                    }
                                }
                        }.RegisterInNameScope(namescope);
                })
            },
        },
        Children =
        {
            // :pointerover
            new Style(x => x.Nesting().Class(":pointerover"))
            {
                // Each state block nests under the control with Nesting(), and Template() lets its
                // selectors reach elements inside the ComboBox's template. The blocks run in the
                // order pointer-over, pressed, disabled, focus, error. When several pseudo-classes
                // hold at once, a later block wins for the same property: a pressed ComboBox under
                // the pointer shows the pressed brushes. Reordering the blocks therefore changes
                // which state shows.
                Children =
                {
                    new Style(x =>
                        x.Nesting().Template().OfType<ContentPresenter>().Name("ContentPresenter"))
                    {
                        // Pointer-over changes only the content and placeholder foregrounds and
                        // the border's background and brush. The drop-down glyph keeps its normal
                        // resource here and on press, and changes only in the disabled and focus
                        // blocks.
                        Setters =
                        {
                            new Setter(
                                ContentPresenter.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxForegroundPointerOver"))
                        },
                    },
                    new Style(x =>
                        x.Nesting().Template().OfType<TextBlock>().Name("PlaceholderTextBlock"))
                    {
                        Setters =
                        {
                            new Setter(
                                TextBlock.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxPlaceHolderForegroundPointerOver"))
                        },
                    },
                    new Style(x => x.Nesting().Template().OfType<Border>().Name("Background"))
                    {
                        Setters =
                        {
                            new Setter(
                                Border.BackgroundProperty,
                                new DynamicResourceExtension("ComboBoxBackgroundPointerOver")),
                            new Setter(
                                Border.BorderBrushProperty,
                                new DynamicResourceExtension("ComboBoxBorderBrushPointerOver"))
                        },
                    },
                },
            },
            // :pressed
            new Style(x => x.Nesting().Class(":pressed"))
            {
                Children =
                {
                    new Style(x =>
                        x.Nesting().Template().OfType<TextBlock>().Name("PlaceholderTextBlock"))
                    {
                        // The pressed border uses the key ComboBoxPressedBorderBrush. Its word
                        // order differs from the other state keys such as
                        // ComboBoxBorderBrushPointerOver, so a resource dictionary must define it
                        // under exactly that name for the pressed border to change.
                        Setters =
                        {
                            new Setter(
                                TextBlock.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxPlaceHolderForegroundPressed"))
                        },
                    },
                    new Style(x =>
                        x.Nesting().Template().OfType<ContentPresenter>().Name("ContentPresenter"))
                    {
                        Setters =
                        {
                            new Setter(
                                ContentPresenter.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxForegroundPressed"))
                        },
                    },
                    new Style(x => x.Nesting().Template().OfType<Border>().Name("Background"))
                    {
                        Setters =
                        {
                            new Setter(
                                Border.BackgroundProperty,
                                new DynamicResourceExtension("ComboBoxBackgroundPressed")),
                            new Setter(
                                Border.BorderBrushProperty,
                                new DynamicResourceExtension("ComboBoxPressedBorderBrush"))
                        },
                    }
                }
            },
            // :disabled
            new Style(x => x.Nesting().Class(":disabled"))
            {
                Children =
                {
                    new Style(x =>
                        x.Nesting().Template().OfType<TextBlock>().Name("PlaceholderTextBlock"))
                    {
                        // When disabled, the placeholder and the selected content share one key,
                        // ComboBoxHeaderForegroundDisabled, so both are dimmed to the same colour.
                        // The glyph, background and border each get their own disabled key.
                        Setters =
                        {
                            new Setter(
                                TextBlock.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxHeaderForegroundDisabled"))
                        }
                    },
                    new Style(x =>
                        x.Nesting().Template().OfType<ContentPresenter>().Name("ContentPresenter"))
                    {
                        Setters =
                        {
                            new Setter(
                                ContentPresenter.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxHeaderForegroundDisabled"))
                        }
                    },
                    new Style(x => x.Nesting().Template().OfType<Border>().Name("Background"))
                    {
                        Setters =
                        {
                            new Setter(
                                Border.BackgroundProperty,
                                new DynamicResourceExtension("ComboBoxBackgroundDisabled")),
                            new Setter(
                                Border.BorderBrushProperty,
                                new DynamicResourceExtension("ComboBoxBorderBrushDisabled")),
                        },
                    },
                    new Style(x =>
                        x.Nesting().Template().OfType<FluentAvalonia.UI.Controls.FAFontIcon>().Name("DropDownGlyph"))
                    {
                        Setters =
                        {
                            new Setter(
                                FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxDropDownGlyphForegroundDisabled")),
                        }
                    },
                }
            },
            // :focus
            new Style(x => x.Nesting().Class(":focus-visible"))
            {
                Children =
                {
                    new Style(x => x.Nesting().Template().OfType<Border>().Name("Pill"))
                    {
                        // Avalonia sets :focus-visible when focus should be shown, typically after
                        // keyboard navigation, so a mouse click that focuses the ComboBox does not
                        // bring in these styles. This block changes opacity and foregrounds only;
                        // background and border keep whatever the other states give them.
                        Setters =
                        {
                            new Setter()
                            {
                                // The d suffix makes the value a double, the type the Opacity
                                // property holds.
                                Property = Visual.OpacityProperty,
                                Value = 1d
                            },
                        },
                    },
                    new Style(x =>
                        x.Nesting().Template().OfType<ContentPresenter>().Name("ContentPresenter"))
                    {
                        Setters =
                        {
                            new Setter(
                                ContentPresenter.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxForegroundFocused"))
                        },
                    },
                    new Style(x =>
                        x.Nesting().Template().OfType<TextBlock>().Name("PlaceholderTextBlock"))
                    {
                        Setters =
                        {
                            new Setter(
                                TextBlock.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxPlaceHolderForegroundFocused"))
                        },
                    },
                    new Style(x =>
                        x.Nesting().Template().OfType<FluentAvalonia.UI.Controls.FAFontIcon>().Name("DropDownGlyph"))
                    {
                        Setters =
                        {
                            new Setter(
                                FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty,
                                new DynamicResourceExtension("ComboBoxDropDownGlyphForegroundFocused"))
                        }
                    },
                },
            },
            // :error
            new Style(x => x.Nesting().Class(":error").Template().OfType<Border>().Name("Background"))
            {
                Setters =
                {
                    new Setter()
                    {
                        // This is one flat selector rather than nested children, and it changes
                        // only the Background border's brush. It comes last, so while :error
                        // holds, its critical brush wins over the pointer-over, pressed and
                        // disabled border brushes. SystemFillColorCriticalBrush is a resource key
                        // like the others, resolved at runtime.
                        Property = Border.BorderBrushProperty,
                        Value = new DynamicResourceExtension("SystemFillColorCriticalBrush")
                    },
                },
            },
        }
    };
}
