/*
 * Builds Avalonia scroll bar part themes in code: a thumb drawn as a rounded rectangle,
 * transparent track repeat buttons, and line buttons whose FontIcon reacts to pointer states. Each
 * Create*Theme method returns a new ControlTheme whose Template setter wraps a Create*Visual call
 * in a FuncControlTemplate, so every templated instance gets its own freshly built visual tree.
 * Named parts are registered in the name scope the template passes in. Brushes come mostly from
 * dynamic resources resolved at runtime, so colours follow resource changes without rebuilding the
 * themes.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;

namespace ULauncher
{
    public partial class App : Application
    {
        /// <summary>
        /// Returns a Panel whose only child is a ContentPresenter, forwarding the host control's
        /// background, border, padding, corner radius, content, content template and content
        /// alignments through template bindings.
        /// </summary>
        private static Control CreateContentPresenterPanel(INameScope scope)
        {
            var panel = new Panel();
            var presenter = new ContentPresenter();
            panel.Children.Add(presenter);
            presenter.Name = "PART_ContentPresenter";
            // The registered name must match the Name set above; template part lookup searches the
            // scope, not the Name property alone.
            scope.Register("PART_ContentPresenter", presenter);
            presenter[!ContentPresenter.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
            presenter[!ContentPresenter.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
            presenter[!ContentPresenter.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty);
            presenter[!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty);
            presenter[!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty);
            presenter[!ContentPresenter.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty);
            presenter[!ContentPresenter.VerticalContentAlignmentProperty] = new TemplateBinding(ContentControl.VerticalContentAlignmentProperty);
            presenter[!ContentPresenter.HorizontalContentAlignmentProperty] = new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty);
            presenter[!ContentPresenter.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty);
            return panel;
        }

        /// <summary>
        /// Shrinks the thumb horizontally to 35 percent of its size and shifts it 2 pixels in the
        /// negative X direction; the vertical variant below does the same on the Y axis.
        /// </summary>
        private static TransformOperations CreateHorizontalThumbTransform()
        {
            return TransformOperations.Parse("scaleX(0.35) translateX(-2px)");
        }

        private static TransformOperations CreateVerticalThumbTransform()
        {
            return TransformOperations.Parse("scaleY(0.35) translateY(-2px)");
        }

        /// <summary>
        /// Extracts only the top-left corner of a CornerRadius as a double, so CornerRadius(4, 2,
        /// 2, 2) converts to 4.
        /// </summary>
        private static CornerRadiusToDoubleConverter CreateTopLeftCornerConverter()
        {
            return new CornerRadiusToDoubleConverter { Corner = Corners.TopLeft };
        }

        /// <summary>
        /// The 100 ms transitions make changes to CornerRadius and RenderTransform animate instead
        /// of jumping.
        /// </summary>
        private static ControlTheme CreateThumbTheme()
        {
            var theme = new ControlTheme(typeof(Thumb));
            theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(Colors.White)));
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, scope) => CreateThumbVisual(scope))));
            theme.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
            {
                new CornerRadiusTransition { Property = TemplatedControl.CornerRadiusProperty, Duration = TimeSpan.FromMilliseconds(100) },
                new TransformOperationsTransition { Property = Visual.RenderTransformProperty, Duration = TimeSpan.FromMilliseconds(100) }
            }));

            // The nested selectors reach into the thumb's template and restyle the Rectangle built
            // by CreateThumbVisual.
            theme.Children.Add(new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Rectangle>())
            {
                Setters = { new Setter(Shape.FillProperty, new DynamicResourceExtension("ScrollBarPointerOverBackground")) }
            });

            theme.Children.Add(new Style(x => x.Nesting().Class(":pressed").Template().OfType<Rectangle>())
            {
                Setters = { new Setter(Shape.FillProperty, new DynamicResourceExtension("ScrollBarPressedBackground")) }
            });

            // The disabled state reuses the pressed fill resource.
            theme.Children.Add(new Style(x => x.Nesting().Class(":disabled").Template().OfType<Rectangle>())
            {
                Setters = { new Setter(Shape.FillProperty, new DynamicResourceExtension("ScrollBarPressedBackground")) }
            });

            return theme;
        }

        private static Control CreateThumbVisual(INameScope scope)
        {
            var rectangle = new Rectangle();
            rectangle.Name = "ThumbVisual";
            scope.Register("ThumbVisual", rectangle);
            rectangle[!Shape.FillProperty] = new DynamicResourceExtension("ScrollBarBackground");
            // Stroke follows the thumb's BorderBrush, which the thumb theme sets to white, while
            // fill and stroke thickness track dynamic resources.
            rectangle[!Shape.StrokeProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
            rectangle[!Shape.StrokeThicknessProperty] = new DynamicResourceExtension("ScrollBarThumbStrokeThickness");
            // Template priority lets style setters, which rank higher, override these 8-pixel
            // radii.
            rectangle.SetValue(Rectangle.RadiusXProperty, 8d, BindingPriority.Template);
            rectangle.SetValue(Rectangle.RadiusYProperty, 8d, BindingPriority.Template);
            return rectangle;
        }

        /// <summary>
        /// Track buttons stretch in both directions to fill the space beside the thumb, with a
        /// transparent background and zero opacity.
        /// </summary>
        private static ControlTheme CreateTrackButtonTheme()
        {
            var theme = new ControlTheme(typeof(RepeatButton));
            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent)));
            theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch));
            theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            theme.Setters.Add(new Setter(Visual.OpacityProperty, 0d));
            // The template ignores its name scope, so the Trough border is named but not
            // registered and cannot be found through scope lookup.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, _) => CreateTrackButtonVisual())));
            return theme;
        }

        private static Control CreateTrackButtonVisual()
        {
            var border = new Border();
            border.Name = "Trough";
            border[!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
            return border;
        }

        private static ControlTheme CreateLineButtonTheme()
        {
            var theme = new ControlTheme(typeof(RepeatButton));
            // Unlike the track button template, this one passes the name scope on to
            // CreateLineButtonVisual.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, scope) => CreateLineButtonVisual(scope))));
            // scale(1) gives the transform transition a defined starting value.
            theme.Setters.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(1)")));
            // Only opacity is animated; the icon's scale change on press is not covered by this
            // transition.
            theme.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
            {
                new DoubleTransition { Property = Visual.OpacityProperty, Duration = TimeSpan.FromMilliseconds(100) }
            }));

            theme.Children.Add(new Style(x => x.Nesting().Class(":pointerover").Template().OfType<FontIcon>())
            {
                Setters = { new Setter(FAIconElement.ForegroundProperty, new DynamicResourceExtension("ScrollBarLineButtonIconForeground")) }
            });

            // Pressing shrinks the FontIcon to 87.5 percent and paints it white; the transform
            // applies to the icon, not the whole button.
            theme.Children.Add(new Style(x => x.Nesting().Class(":pressed").Template().OfType<FontIcon>())
            {
                Setters =
                {
                    new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(0.875)")),
                    new Setter(FAIconElement.ForegroundProperty, new ImmutableSolidColorBrush(Colors.White))
                }
            });

            // Disabled line buttons use a separate arrow foreground resource rather than the
            // pointer-over one.
            theme.Children.Add(new Style(x => x.Nesting().Class(":disabled").Template().OfType<FontIcon>())
            {
                Setters = { new Setter(FAIconElement.ForegroundProperty, new DynamicResourceExtension("ScrollBarButtonArrowForegroundDisabled")) }
            });

            return theme;
        }
    }
}
