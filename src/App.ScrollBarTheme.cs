/*
 * Builds Avalonia scroll bar visuals in code. CreateScrollBarTheme returns a ControlTheme whose
 * vertical and horizontal styles each install a template from CreateScrollBarTemplate and
 * transform that template's thumb through a dynamic resource. A disabled style dims the template's
 * Root grid. CreateScrollBarLineButtonTemplate separately yields a rounded arrow-button template
 * whose glyph is the button's content.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher;

public partial class App : Application
{
    /// <summary>
    /// Each time the template is applied, a fresh visual tree is built and its named parts are
    /// registered in that instance's scope; the parent argument is not used.
    /// </summary>
    internal static IControlTemplate CreateScrollBarLineButtonTemplate()
    {
        return new FuncControlTemplate((parent, scope) => CreateLineButtonVisual(scope));
    }

    // The line button's visual: a rounded root holding the arrow glyph given as the button's content
    private static Control CreateLineButtonVisual(INameScope scope)
    {
        var root = new Border { Name = "Root" };
        scope.Register("Root", root);
        root.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ScrollBarButtonBackground"));
        root.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ScrollBarButtonBorderBrush"));
        root.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("ScrollBarCornerRadius"));
        // A padding of -1 on every side lets the glyph reach one unit past the border's inner
        // edge.
        root.SetValue(Decorator.PaddingProperty, new Thickness(-1), BindingPriority.Template);

        var arrowGlyph = new FontIcon();
        root.Child = arrowGlyph;
        // When no application is running or the key is missing, the glyph keeps its default font
        // family.
        if (Current?.TryFindResource("SymbolThemeFontFamily", out var fontFamily) == true)
            arrowGlyph.SetValue(FontIcon.FontFamilyProperty, fontFamily, BindingPriority.Template);
        arrowGlyph.Name = "ArrowGlyph";
        scope.Register("ArrowGlyph", arrowGlyph);
        arrowGlyph.Bind(FontIcon.FontSizeProperty, new DynamicResourceExtension("ScrollBarButtonArrowIconFontSize"));
        arrowGlyph.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("ScrollBarLineButtonForeground"));
        // The arrow character comes from the button's Content, so each button instance picks its
        // own glyph.
        arrowGlyph.Bind(FontIcon.GlyphProperty, new TemplateBinding(ContentControl.ContentProperty));
        // The glyph starts from an explicit identity transform. Any later RenderTransform change
        // is animated by the 16 ms transition below, pivoting on the glyph's centre (0.5, 0.5).
        arrowGlyph.SetValue(Visual.RenderTransformProperty, TransformOperations.Parse("none"), BindingPriority.Template);
        arrowGlyph.SetValue(Visual.RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Relative), BindingPriority.Template);
        arrowGlyph.SetValue(Animatable.TransitionsProperty, new Transitions
        {
            new TransformOperationsTransition
            {
                Duration = TimeSpan.FromMilliseconds(16),
                Property = Visual.RenderTransformProperty
            }
        }, BindingPriority.Template);

        return root;
    }

    internal static ControlTheme CreateScrollBarTheme()
    {
        // Child styles use Nesting, so each selector applies to the ScrollBar this theme is set
        // on.
        var theme = new ControlTheme(typeof(ScrollBar));

        // The :vertical pseudo-class swaps in the reversed-track template, and the nested style
        // reaches into that template to give its Thumb a resource-driven transform.
        var verticalStyle = new Style(x => x.Nesting().Class(":vertical"));
        verticalStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty, CreateVerticalScrollBarTemplate()));
        var verticalThumbStyle = new Style(x => x.Nesting().Template().OfType<Thumb>());
        verticalThumbStyle.Setters.Add(new Setter(Visual.RenderTransformProperty, new DynamicResourceExtension("VerticalSmallScrollThumbScaleTransform")));
        verticalStyle.Children.Add(verticalThumbStyle);
        theme.Children.Add(verticalStyle);

        // Mirrors the vertical branch with the horizontal template and its own thumb transform
        // resource.
        var horizontalStyle = new Style(x => x.Nesting().Class(":horizontal"));
        horizontalStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty, CreateHorizontalScrollBarTemplate()));
        var horizontalThumbStyle = new Style(x => x.Nesting().Template().OfType<Thumb>());
        horizontalThumbStyle.Setters.Add(new Setter(Visual.RenderTransformProperty, new DynamicResourceExtension("HorizontalSmallScrollThumbScaleTransform")));
        horizontalStyle.Children.Add(horizontalThumbStyle);
        theme.Children.Add(horizontalStyle);

        // Matches the Grid named Root that CreateScrollBarTemplate registers, so renaming that
        // part would stop disabled scroll bars from drawing at half opacity.
        var disabledStyle = new Style(x => x.Nesting().Class(":disabled").Template().OfType<Grid>().Name("Root"));
        disabledStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.5));
        theme.Children.Add(disabledStyle);

        return theme;
    }

    // The scroll bar's layout: the Root grid holding the track and its thumb, reversed when vertical
    internal static IControlTemplate CreateVerticalScrollBarTemplate() => CreateScrollBarTemplate(isDirectionReversed: true);

    internal static IControlTemplate CreateHorizontalScrollBarTemplate() => CreateScrollBarTemplate(isDirectionReversed: false);

    private static IControlTemplate CreateScrollBarTemplate(bool isDirectionReversed)
    {
        // Each ScrollBar that applies this template gets its own Track and Thumb.
        return new FuncControlTemplate<ScrollBar>((scrollBar, scope) =>
        {
            var root = new Grid { Name = "Root" };
            scope.Register("Root", root);
            // The flag flips which end of the track maps to Minimum; the vertical template passes
            // true and the horizontal one false.
            var track = new Track { IsDirectionReversed = isDirectionReversed, Thumb = new Thumb() };
            track.Bind(Track.MinimumProperty, new TemplateBinding(RangeBase.MinimumProperty));
            track.Bind(Track.MaximumProperty, new TemplateBinding(RangeBase.MaximumProperty));
            // TwoWay lets dragging the thumb write the new position back to the ScrollBar's Value.
            // The other bindings only flow from the ScrollBar into the track.
            track.Bind(Track.ValueProperty, new TemplateBinding(RangeBase.ValueProperty) { Mode = BindingMode.TwoWay });
            track.Bind(Track.ViewportSizeProperty, new TemplateBinding(ScrollBar.ViewportSizeProperty));
            track.Bind(Track.OrientationProperty, new TemplateBinding(ScrollBar.OrientationProperty));
            root.Children.Add(track);
            return root;
        });
    }
}
