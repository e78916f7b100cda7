/*
 * Builds in code the ControlTheme for every ListBoxItem: base setters for font, colours, padding,
 * minimum size and a template from BuildListBoxItemTemplate, then nested styles for the disabled,
 * pointer-over, pressed and selected states. Small helpers build the selectors, so each state
 * style reaches either the templated ContentPresenter named PART_ContentPresenter or the Rectangle
 * named SelectionIndicator. Most brushes are dynamic resource lookups, so they follow resource
 * changes at runtime, while a few are fixed ARGB brushes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Styling;

namespace ULauncher;

public partial class App : Application
{
    /// <summary>
    /// Returns a new theme on each call. State styles are added as children, so their nesting
    /// selector ("^") stands for the ListBoxItem the theme applies to.
    /// </summary>
    internal static ControlTheme CreateListBoxItemTheme()
    {
        var theme = new ControlTheme(typeof(ListBoxItem));
        theme.Setters.Add(new Setter(TemplatedControl.FontFamilyProperty, Resource("ContentControlThemeFontFamily")));
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, Resource("ControlContentThemeFontSize")));
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, Resource("ListViewItemBackground")));
        theme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(1, 1, 1, 1)));
        // A fixed opaque brush rather than a resource lookup, so it does not change with the
        // resource dictionaries.
        theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFF2F2F2)));
        theme.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        // Left 16, top 0, right 12, bottom 0.
        theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(16, 0, 12, 0)));
        theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        theme.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        theme.Setters.Add(new Setter(Layoutable.MinWidthProperty, Resource("ListViewItemMinWidth")));
        // Given as a double literal to match the type of the MinHeight property.
        theme.Setters.Add(new Setter(Layoutable.MinHeightProperty, 23d));
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ListBoxItem>(BuildListBoxItemTemplate)));

        // Disabled items are drawn at half opacity. They still take the other state styles.
        theme.Children.Add(CreateStyle(Nested(":disabled"),
            new Setter(Visual.OpacityProperty, 0.5)));

        // Background and foreground sit in two child styles with the same selector. Together they
        // act like one style with both setters.
        var pointerOver = CreateStyle(Nested(":pointerover"));
        pointerOver.Children.Add(CreateStyle(ContentPresenterPart(Selectors.Nesting(null)),
            new Setter(ContentPresenter.BackgroundProperty, Resource("ListViewItemBackgroundPointerOver"))));
        pointerOver.Children.Add(CreateStyle(ContentPresenterPart(Selectors.Nesting(null)),
            new Setter(ContentPresenter.ForegroundProperty, Resource("ListViewItemForegroundPointerOver"))));
        theme.Children.Add(pointerOver);

        var pressed = CreateStyle(Nested(":pressed"));
        pressed.Children.Add(CreateStyle(ContentPresenterPart(Selectors.Nesting(null)),
            new Setter(ContentPresenter.BackgroundProperty, Resource("ListBoxItemSelectedGradient"))));
        // This selector matches any ContentPresenter in the template, not only the one named
        // PART_ContentPresenter.
        pressed.Children.Add(CreateStyle(Selectors.Nesting(null).Template().OfType(typeof(ContentPresenter)),
            new Setter(ContentPresenter.ForegroundProperty, Resource("ListViewItemForegroundPressed"))));
        theme.Children.Add(pressed);

        var selected = CreateStyle(Nested(":selected"));
        selected.Children.Add(CreateStyle(ContentPresenterPart(Selectors.Nesting(null)),
            new Setter(ContentPresenter.BackgroundProperty, Resource("ListBoxItemSelectedGradient"))));
        selected.Children.Add(CreateStyle(Selectors.Nesting(null).Template().OfType(typeof(ContentPresenter)),
            new Setter(ContentPresenter.ForegroundProperty, Resource("ListViewItemForegroundSelected"))));
        // Shows the selection bar at full height. The selected-and-pressed style below shrinks it
        // to scaleY(0.5).
        selected.Children.Add(CreateStyle(SelectionIndicator(Selectors.Nesting(null)),
            new Setter(Visual.IsVisibleProperty, true),
            new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scaleY(1)"))));

        // Matches the item only while it lacks the :focus pseudo-class. The two styles below
        // repeat the unconditional selected setters for that case.
        var notFocused = Selectors.Nesting(null).Not(Selectors.Class(null, ":focus"));
        selected.Children.Add(CreateStyle(ContentPresenterPart(notFocused),
            new Setter(ContentPresenter.BackgroundProperty, Resource("ListBoxItemSelectedGradient"))));
        selected.Children.Add(CreateStyle(ContentPresenterPart(notFocused),
            new Setter(ContentPresenter.ForegroundProperty, Resource("ListViewItemForegroundSelected"))));

        // Nested inside the selected style, so it only matches items that are both selected and
        // under the pointer. It is added after the plain selected styles so that its setters take
        // precedence over theirs.
        var selectedPointerOver = CreateStyle(Nested(":pointerover"));
        selectedPointerOver.Children.Add(CreateStyle(ContentPresenterPart(Selectors.Nesting(null)),
            new Setter(ContentPresenter.BackgroundProperty, Resource("ListBoxItemSelectedGradient"))));
        selectedPointerOver.Children.Add(CreateStyle(Selectors.Nesting(null).Template().OfType(typeof(ContentPresenter)),
            new Setter(ContentPresenter.ForegroundProperty, Resource("ListViewItemForegroundSelectedPointerOver"))));
        // While a selected item is hovered, the indicator fill becomes a fixed opaque brush
        // instead of its template value.
        selectedPointerOver.Children.Add(CreateStyle(SelectionIndicator(Selectors.Nesting(null)),
            new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(0xFF00FFFF))));
        selected.Children.Add(selectedPointerOver);

        var selectedPressed = CreateStyle(Nested(":pressed"));
        selectedPressed.Children.Add(CreateStyle(ContentPresenterPart(Selectors.Nesting(null)),
            new Setter(ContentPresenter.BackgroundProperty, Resource("ListBoxItemSelectedGradient"))));
        selectedPressed.Children.Add(CreateStyle(ContentPresenterPart(Selectors.Nesting(null)),
            new Setter(ContentPresenter.ForegroundProperty, Resource("ListViewItemForegroundSelectedPressed"))));
        selectedPressed.Children.Add(CreateStyle(SelectionIndicator(Selectors.Nesting(null)),
            new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(0xFF00FFFF)),
            new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scaleY(0.5)"))));
        selected.Children.Add(selectedPressed);

        // Selected items that are disabled keep the same fixed indicator fill.
        selected.Children.Add(CreateStyle(SelectionIndicator(Selectors.Nesting(null).Class(":disabled")),
            new Setter(Shape.FillProperty, new ImmutableSolidColorBrush(0xFF00FFFF))));
        theme.Children.Add(selected);

        return theme;
    }

    /// <summary>
    /// Wraps the key in a dynamic lookup, which is resolved against the styled element's resource
    /// scope when the setter is applied.
    /// </summary>
    private static DynamicResourceExtension Resource(string key) => new DynamicResourceExtension(key);

    /// <summary>
    /// For example, Nested(":pointerover") gives "^:pointerover".
    /// </summary>
    private static Selector Nested(string pseudoClass) => Selectors.Nesting(null).Class(pseudoClass);

    /// <summary>
    /// For example, with the nesting selector this gives "^ /template/
    /// ContentPresenter#PART_ContentPresenter".
    /// </summary>
    private static Selector ContentPresenterPart(Selector owner) =>
        owner.Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter");

    /// <summary>
    /// Reaches the Rectangle named SelectionIndicator inside the owner's template.
    /// </summary>
    private static Selector SelectionIndicator(Selector owner) =>
        owner.Template().OfType(typeof(Rectangle)).Name("SelectionIndicator");

    /// <summary>
    /// Adds the setters in the order given. With no setters it returns an empty style that only
    /// groups child styles, as the state containers above use it.
    /// </summary>
    private static Style CreateStyle(Selector selector, params SetterBase[] setters)
    {
        var style = new Style { Selector = selector };
        foreach (var setter in setters)
        {
            style.Setters.Add(setter);
        }

        return style;
    }
}
