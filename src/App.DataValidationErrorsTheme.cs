/*
 * Builds two Avalonia control themes in code for the App class. The DataValidationErrors theme
 * swaps in a template that docks an error indicator to the right of the wrapped content. It also
 * supplies an error template: an icon whose tooltip lists the errors. The info-bar close-button
 * theme extends the "TransparentButton" theme with fixed sizing and alignment taken from app
 * resources. Both factories call FindResource or DynamicResourceExtension, so the named resources
 * must be available to the application.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Styling;
using Path = Avalonia.Controls.Shapes.Path;

namespace ULauncher;

public partial class App : Application
{
    private static CompiledBindingExtension AttachedPropertyBinding(AvaloniaProperty property) =>
        new(new CompiledBindingPathBuilder()
            .Property(property, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
            .Build());

    /// <summary>
    /// The template keeps the error ContentControl before the presenter. With LastChildFill the
    /// presenter, as last child, takes all space left after the right-docked error area.
    /// </summary>
    private ControlTheme CreateDataValidationErrorsTheme() => new ControlTheme
    {
        TargetType = typeof(DataValidationErrors),
        Setters =
        {
            new Setter
            {
                // The presenter is named PART_ContentPresenter and registered in the template's
                // name scope so the templated control can look it up by that name. Padding,
                // brushes, corner radius and content all flow in through template bindings.
                Property = TemplatedControl.TemplateProperty,
                Value = new FuncControlTemplate<DataValidationErrors>((owner, scope) => new DockPanel
                {
                    LastChildFill = true,
                    Children =
                    {
                        new ContentControl
                        {
                            // The errors collection becomes this control's content and is rendered
                            // by ErrorTemplate. Visibility follows HasErrors, so with no errors
                            // the docked area collapses and the presenter spans the full width.
                            [!ContentControl.ContentProperty] = AttachedPropertyBinding(DataValidationErrors.ErrorsProperty),
                            [!ContentControl.ContentTemplateProperty] = new TemplateBinding(DataValidationErrors.ErrorTemplateProperty),
                            [!StyledElement.DataContextProperty] = new TemplateBinding(DataValidationErrors.OwnerProperty),
                            [DockPanel.DockProperty] = Dock.Right,
                            [!Visual.IsVisibleProperty] = AttachedPropertyBinding(DataValidationErrors.HasErrorsProperty)
                        },
                        new ContentPresenter
                        {
                            Name = "PART_ContentPresenter",
                            [!ContentPresenter.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
                            [!ContentPresenter.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
                            [!ContentPresenter.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
                            [!ContentPresenter.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
                            [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                            [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
                            [!ContentPresenter.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty)
                        }.RegisterInNameScope(scope)
                    }
                })
            },
            new Setter
            {
                Property = DataValidationErrors.ErrorTemplateProperty,
                Value = new FuncDataTemplate(_ => true, (_, scope) => new Panel
                {
                    Name = "PART_InlineErrorTemplatePanel",
                    Background = new SolidColorBrush(Colors.Transparent),
                    Styles =
                    {
                        new Style(x => x.OfType<Panel>().Name("PART_InlineErrorTemplatePanel"))
                        {
                            // The first style targets the panel itself by name and gives it an
                            // 8-unit margin left and right, separating the icon from the content
                            // beside it. The Transparent background set above makes the whole
                            // panel hit-testable, so hovering anywhere on it can raise the
                            // tooltip, not only over the stroked path.
                            Setters =
                            {
                                new Setter(Layoutable.MarginProperty, new Thickness(8, 0, 8, 0))
                            }
                        },
                        new Style(x => x.OfType<Panel>().Name("PART_InlineErrorTemplatePanel").Descendant().OfType<ToolTip>())
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    // The tooltip border takes the critical fill brush through a
                                    // dynamic resource, so it follows theme changes at run time.
                                    Property = TemplatedControl.BorderBrushProperty,
                                    Value = new DynamicResourceExtension("SystemFillColorCriticalBrush")
                                }
                            }
                        },
                        new Style(x => x.OfType<Panel>().Name("PART_InlineErrorTemplatePanel").Descendant().OfType<ToolTip>().Descendant().OfType<TextBlock>())
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    // Wrapping keeps long error messages inside the tooltip width
                                    // instead of one long line.
                                    Property = TextBlock.TextWrappingProperty, Value = TextWrapping.Wrap
                                }
                            }
                        },
                    },
                    [ToolTip.TipProperty] = new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding()
                    },
                    Children =
                    {
                        new Path
                        {
                            // The template's predicate accepts any data, and its DataContext is
                            // the errors collection. The empty Binding above hands that whole
                            // collection to the tooltip's ItemsControl, listing one entry per
                            // error. This 14x14 path is drawn with a 2-unit stroke in the same
                            // dynamic critical brush.
                            Width = 14,
                            Height = 14,
                            Data = Geometry.Parse("M14,7 A7,7 0 0,0 0,7 M0,7 A7,7 0 1,0 14,7 M7,3l0,5 M7,9l0,2"),
                            [!Shape.StrokeProperty] = new DynamicResourceExtension("SystemFillColorCriticalBrush"),
                            StrokeThickness = 2
                        }
                    }
                }.RegisterInNameScope(scope))
            }
        }
    };

    /// <summary>
    /// The "as" cast leaves BasedOn null when the "TransparentButton" resource is missing or is not
    /// a ControlTheme. In that case this theme applies its own setters with no base theme.
    /// </summary>
    private ControlTheme CreateInfoBarCloseButtonTheme() => new ControlTheme
    {
        TargetType = typeof(Button),
        BasedOn = this.FindResource("TransparentButton") as ControlTheme,
        Setters =
        {
            new Setter
            {
                // Width and height read "InfoBarCloseButtonSize" once, when the theme is built.
                // These are static lookups rather than dynamic resources, so later changes to that
                // resource do not update the button.
                Property = Layoutable.WidthProperty,
                Value = this.FindResource("InfoBarCloseButtonSize")
            },
            new Setter
            {
                Property = Layoutable.HeightProperty,
                Value = this.FindResource("InfoBarCloseButtonSize")
            },
            new Setter { Property = Layoutable.VerticalAlignmentProperty, Value = VerticalAlignment.Top },
            new Setter { Property = Layoutable.MarginProperty, Value = new Thickness(5) },
            new Setter { Property = ContentControl.HorizontalContentAlignmentProperty, Value = HorizontalAlignment.Stretch },
            new Setter { Property = ContentControl.VerticalContentAlignmentProperty, Value = VerticalAlignment.Stretch }
        }
    };
}
