/*
 * Builds the control template for a vertical scroll bar in code, returning a root Grid that wraps
 * a Border around a three-row layout grid. The top row holds a line-up button, the middle row a
 * Track carrying the page-up and page-down buttons and the thumb, and the bottom row a line-down
 * button, with a track rectangle behind all three rows. Resources come through the service
 * provider c: ApplyTheme resolves control themes once, while BindResource keeps values linked to
 * their resource keys. Each named part is registered in the template's name scope, and the Track
 * is bound to the templated ScrollBar's range, value and viewport.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace ULauncher
{
    public partial class App
    {
        private partial class ResourceBuilders
        {
            public static object BuildVerticalScrollBarTemplate(IServiceProvider c)
            {
                // When the provider offers no name scope, nameScope is null and every Register
                // call below is skipped through the null-conditional operator.
                var nameScope = c?.GetService(typeof(INameScope)) as INameScope;

                var root = new Grid { Name = "Root" };
                // Registering under these names lets the templated control find its parts, such as
                // the PART_ buttons, by name.
                nameScope?.Register("Root", root);

                var verticalRoot = new Border { Name = "VerticalRoot" };
                root.Children.Add(verticalRoot);
                nameScope?.Register("VerticalRoot", verticalRoot);
                // The border takes its brush from the ScrollBar that owns the template.
                verticalRoot.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));

                // The first and last rows are Auto and fit the line buttons, so the Star row gives
                // the Track all of the remaining height.
                var layout = new Grid
                {
                    RowDefinitions = new RowDefinitions
                    {
                        new RowDefinition(new GridLength(0d, GridUnitType.Auto)),
                        new RowDefinition(new GridLength(1d, GridUnitType.Star)),
                        new RowDefinition(new GridLength(0d, GridUnitType.Auto))
                    }
                };
                verticalRoot.Child = layout;

                var trackRect = new Rectangle { Name = "TrackRect" };
                layout.Children.Add(trackRect);
                nameScope?.Register("TrackRect", trackRect);
                // Spanning all three rows puts the rectangle behind both buttons and the Track,
                // with a 5-unit left inset.
                trackRect.SetValue(Grid.RowSpanProperty, 3, BindingPriority.Template);
                trackRect.SetValue(Layoutable.MarginProperty, new Thickness(5d, 0d, 0d, 0d), BindingPriority.Template);
                // Only changes to opacity are animated, each taking 100 ms; the rectangle's
                // opacity is not set here.
                trackRect.SetValue(Animatable.TransitionsProperty, new Transitions
                {
                    new DoubleTransition { Property = Visual.OpacityProperty, Duration = TimeSpan.FromMilliseconds(100) }
                }, BindingPriority.Template);

                var lineUpButton = new RepeatButton { Name = "PART_LineUpButton" };
                layout.Children.Add(lineUpButton);
                nameScope?.Register("PART_LineUpButton", lineUpButton);
                lineUpButton.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                ApplyTheme(lineUpButton, "ScrollBarLineButton", c);
                lineUpButton.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
                // The button starts at opacity 0 but still occupies its row in the layout.
                lineUpButton.SetValue(Visual.OpacityProperty, 0d, BindingPriority.Template);
                lineUpButton.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
                BindResource(lineUpButton, Layoutable.MinWidthProperty, "ScrollBarSize", c);
                // Both size values follow ScrollBarSize dynamically, while the bottom button's
                // height is instead fixed at 15.
                BindResource(lineUpButton, Layoutable.HeightProperty, "ScrollBarSize", c);
                lineUpButton.SetValue(ContentControl.ContentProperty, (object)"\uEDDB", BindingPriority.Template);
                // While the button is held, its click repeats every 50 ms.
                lineUpButton.SetValue(RepeatButton.IntervalProperty, 50, BindingPriority.Template);

                var track = new Track();
                layout.Children.Add(track);
                track.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
                track.Bind(Track.MinimumProperty, new TemplateBinding(RangeBase.MinimumProperty));
                track.Bind(Track.MaximumProperty, new TemplateBinding(RangeBase.MaximumProperty));
                // TwoWay mode lets a thumb drag write the new position back into the ScrollBar's
                // Value.
                track.Bind(Track.ValueProperty, new TemplateBinding(RangeBase.ValueProperty) { Mode = BindingMode.TwoWay });
                track.Bind(Track.DeferThumbDragProperty, new TemplateBinding(ScrollViewer.IsDeferredScrollingEnabledProperty));
                track.Bind(Track.ViewportSizeProperty, new TemplateBinding(ScrollBar.ViewportSizeProperty));
                track.Bind(Track.OrientationProperty, new TemplateBinding(ScrollBar.OrientationProperty));
                // Reversing the direction places the decrease (page-up) button above the thumb and
                // the increase button below it.
                track.SetValue(Track.IsDirectionReversedProperty, true, BindingPriority.Template);

                var pageUpButton = new RepeatButton { Name = "PART_PageUpButton" };
                // The page button becomes the Track's DecreaseButton rather than a grid child, so
                // the Track sizes and places it.
                track.SetValue(Track.DecreaseButtonProperty, pageUpButton, BindingPriority.Template);
                nameScope?.Register("PART_PageUpButton", pageUpButton);
                // The largeChange class gives styles a way to target both page buttons.
                pageUpButton.Classes.Add("largeChange");
                ApplyTheme(pageUpButton, "ScrollBarPageButton", c);
                pageUpButton.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
                pageUpButton.SetValue(Visual.OpacityProperty, 0d, BindingPriority.Template);

                var pageDownButton = new RepeatButton { Name = "PART_PageDownButton" };
                track.SetValue(Track.IncreaseButtonProperty, pageDownButton, BindingPriority.Template);
                nameScope?.Register("PART_PageDownButton", pageDownButton);
                pageDownButton.Classes.Add("largeChange");
                ApplyTheme(pageDownButton, "ScrollBarPageButton", c);
                pageDownButton.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
                pageDownButton.SetValue(Visual.OpacityProperty, 0d, BindingPriority.Template);

                var thumb = new Thumb();
                track.Thumb = thumb;
                ApplyTheme(thumb, "ScrollBarThumb", c);
                thumb.SetValue(Visual.OpacityProperty, 1d, BindingPriority.Template);
                // Set after ApplyTheme, this gives the thumb a fixed white background instead of
                // one from the theme.
                thumb.SetValue(TemplatedControl.BackgroundProperty, (IBrush)new ImmutableSolidColorBrush(Colors.White), BindingPriority.Template);
                BindResource(thumb, TemplatedControl.BorderBrushProperty, "ScrollBarThumbBorderBrush", c);
                // Width and minimum height are read once through static lookup and cast to double,
                // so a resource of another type throws InvalidCastException.
                thumb.SetValue(Layoutable.WidthProperty, (double)new StaticResourceExtension("ScrollBarVerticalThumbMinWidth").ProvideValue(c), BindingPriority.Template);
                thumb.SetValue(Layoutable.MinHeightProperty, (double)new StaticResourceExtension("ScrollBarVerticalThumbMinHeight").ProvideValue(c), BindingPriority.Template);
                thumb.Bind(TemplatedControl.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
                // With the origin at the right edge and at half the height, any render transform
                // on the thumb is anchored there.
                thumb.SetValue(Visual.RenderTransformOriginProperty, new RelativePoint(1d, 0.5, RelativeUnit.Relative), BindingPriority.Template);

                var lineDownButton = new RepeatButton { Name = "PART_LineDownButton" };
                layout.Children.Add(lineDownButton);
                nameScope?.Register("PART_LineDownButton", lineDownButton);
                lineDownButton.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                ApplyTheme(lineDownButton, "ScrollBarLineButton", c);
                lineDownButton.SetValue(Grid.RowProperty, 2, BindingPriority.Template);
                lineDownButton.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
                BindResource(lineDownButton, Layoutable.MinWidthProperty, "ScrollBarSize", c);
                lineDownButton.SetValue(Layoutable.HeightProperty, 15d, BindingPriority.Template);
                lineDownButton.SetValue(RepeatButton.IntervalProperty, 50, BindingPriority.Template);
                lineDownButton.SetValue(Visual.OpacityProperty, 0d, BindingPriority.Template);
                lineDownButton.SetValue(ContentControl.ContentProperty, (object)"\uEDDC", BindingPriority.Template);

                return root;
            }

            /// <summary>
            /// The theme is looked up once. The as-cast yields null for a resource that is not a
            /// ControlTheme, and that null is then stored as the element's theme.
            /// </summary>
            private static void ApplyTheme(StyledElement element, string resourceKey, IServiceProvider c)
            {
                var theme = new StaticResourceExtension(resourceKey).ProvideValue(c) as ControlTheme;
                element.SetValue(StyledElement.ThemeProperty, theme, BindingPriority.Template);
            }

            /// <summary>
            /// A dynamic resource binding updates the property whenever the resource under that key
            /// changes later.
            /// </summary>
            private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey, IServiceProvider c)
            {
                target.Bind(property, new DynamicResourceExtension(resourceKey).ProvideValue(c));
            }
        }
    }
}
