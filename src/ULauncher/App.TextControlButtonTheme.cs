/*
 * Builds in code the control theme for the small buttons placed inside text fields. The theme sets
 * brushes from dynamic resources and supplies a template factory. That factory creates a named
 * Border that holds a named SymbolIcon. Nested pointer-over, pressed and disabled styles then
 * reach into that template by type and name to change its background, border and glyph colours.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;

namespace ULauncher;

public partial class App
{
    /// <summary>
    /// The glyph shows this symbol on every themed button, set at Template priority in the template
    /// builder.
    /// </summary>
    private const Symbol TextControlButtonSymbol = Symbol.Dismiss;

    /// <summary>
    /// Theme for the small buttons placed inside text fields.
    /// </summary>
    internal static ControlTheme CreateTextControlButtonTheme()
    {
        // DynamicResourceExtension keeps these brushes tied to the resource keys, so they update
        // when the resources change, for example on a theme switch.
        var theme = new ControlTheme(typeof(Button));
        theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForeground")));
        theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("TextControlButtonBorderBrush")));
        theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<Button>(BuildTextControlButtonTemplate)));

        // Template() selectors match on the names "ButtonLayoutGrid" and "Glyph" given in
        // BuildTextControlButtonTemplate; renaming either part silently stops these styles
        // applying.
        var pointerOver = new Style(x => x.Nesting().Class(":pointerover"));
        var pointerOverLayout = new Style(x => x.Nesting().Template().OfType<Border>().Name("ButtonLayoutGrid"));
        pointerOverLayout.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TextControlButtonBackgroundPointerOver")));
        pointerOverLayout.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("TextBoxDeleteButtonBorderBrush")));
        pointerOver.Children.Add(pointerOverLayout);
        var pointerOverGlyph = new Style(x => x.Nesting().Template().OfType<SymbolIcon>().Name("Glyph"));
        pointerOverGlyph.Setters.Add(new Setter(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPointerOver")));
        pointerOver.Children.Add(pointerOverGlyph);
        theme.Children.Add(pointerOver);

        // Pressed is added after pointer-over, so while both pseudo-classes hold, its setters take
        // precedence.
        var pressed = new Style(x => x.Nesting().Class(":pressed"));
        var pressedLayout = new Style(x => x.Nesting().Template().OfType<Border>().Name("ButtonLayoutGrid"));
        pressedLayout.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TextControlButtonBackgroundPressed")));
        pressedLayout.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("TextControlButtonBorderBrushPressed")));
        pressed.Children.Add(pressedLayout);
        var pressedGlyph = new Style(x => x.Nesting().Template().OfType<SymbolIcon>().Name("Glyph"));
        pressedGlyph.Setters.Add(new Setter(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPressed")));
        pressed.Children.Add(pressedGlyph);
        theme.Children.Add(pressed);

        // Opacity 0 hides a disabled button's visuals while the button keeps its place in layout.
        var disabled = new Style(x => x.Nesting().Class(":disabled").Template().OfType<Border>().Name("ButtonLayoutGrid"));
        disabled.Setters.Add(new Setter(Visual.OpacityProperty, 0d));
        theme.Children.Add(disabled);

        return theme;
    }

    /// <summary>
    /// Runs once per templated button; the parts are registered in the template's name scope so
    /// they can be found by name.
    /// </summary>
    private static Control BuildTextControlButtonTemplate(Button button, INameScope scope)
    {
        var layoutGrid = new Border { Name = "ButtonLayoutGrid" };
        layoutGrid.RegisterInNameScope(scope);
        layoutGrid[!Layoutable.MarginProperty] = new DynamicResourceExtension("TextBoxInnerButtonMargin");
        layoutGrid[!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
        layoutGrid[!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty);
        // The brush is fully transparent, yet unlike a null background it keeps the area
        // hit-testable. Template priority lets the pointer-over and pressed style setters override
        // it, which a local value would block.
        layoutGrid.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF), BindingPriority.Template);
        layoutGrid[!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty);

        var glyph = new SymbolIcon();
        layoutGrid.Child = glyph;
        glyph[!FAIconElement.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty);
        glyph.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        glyph.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
        // The resource is read once when the template is built, so later changes are not picked
        // up; if it is missing or not a double, the icon keeps its default size.
        if (button.TryFindResource("TextBoxIconFontSize", out var fontSize) && fontSize is double size)
            glyph.SetValue(SymbolIcon.FontSizeProperty, size, BindingPriority.Template);
        glyph.SetValue(SymbolIcon.SymbolProperty, TextControlButtonSymbol, BindingPriority.Template);
        // The name is set before registration because registration uses it.
        glyph.Name = "Glyph";
        glyph.RegisterInNameScope(scope);

        return layoutGrid;
    }
}
