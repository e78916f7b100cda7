/*
 * Builds in code the control template for a FluentAvalonia ContentDialog and returns the root of
 * its visual tree. The tree is a full-size overlay panel that holds a centred, bordered, shadowed
 * box. Inside the box, a scrolling area holds the title and body, and a bottom row holds three
 * buttons. Each named part is registered in the INameScope taken from the service provider, so the
 * templated dialog can find it by name. Template bindings feed the dialog's own properties into
 * the parts. The title's inner template comes from BuildContentDialogTitleTemplate and is built
 * lazily, with the same service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;

namespace ULauncher
{
    partial class App
    {
        private partial class ResourceBuilders
        {
            /// <summary>
            /// The dialog title's template: the content presenter of a content control.
            /// </summary>
            public static object BuildContentDialogTitleTemplate(IServiceProvider serviceProvider) => CreateContentPresenterPanel((INameScope)serviceProvider.GetService(typeof(INameScope))!);

            public static object BuildContentDialogTemplate(IServiceProvider serviceProvider)
            {
                // Both lookups can yield null. A null nameScope makes every Register call below a
                // no-op, so the tree is still built but no part can be found by name. A null
                // baseUri is passed on unchanged to the title's FontFamily.
                var nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;
                var baseUri = (serviceProvider.GetService(typeof(IUriContext)) as IUriContext)?.BaseUri;

                // The container is the value returned to the caller, and every other part hangs
                // below it.
                var container = new Border { Name = "Container" };
                nameScope?.Register("Container", container);

                var layoutRoot = new Panel { Name = "LayoutRoot" };
                container.Child = layoutRoot;
                nameScope?.Register("LayoutRoot", layoutRoot);
                // Binding to the resource observable, rather than reading the resource once, lets
                // the smoke fill follow later resource changes. Template priority lets a
                // higher-priority value, such as a local value, override it.
                layoutRoot.Bind(Panel.BackgroundProperty, layoutRoot.GetResourceObservable("ContentDialogSmokeFill"), BindingPriority.Template);

                var backgroundElement = new Border { Name = "BackgroundElement" };
                layoutRoot.Children.Add(backgroundElement);
                nameScope?.Register("BackgroundElement", backgroundElement);
                // A TemplateBinding reads from the templated parent, so the Background,
                // BorderBrush, CornerRadius and BackgroundSizing set on the dialog itself show on
                // this box.
                backgroundElement[!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
                backgroundElement.SetValue(Border.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d), BindingPriority.Template);
                backgroundElement[!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
                backgroundElement[!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty);
                // The minimum width is fixed at 400, while the maximum width and both height
                // limits come from resources and update when those resources change.
                backgroundElement.SetValue(Layoutable.MinWidthProperty, 400d, BindingPriority.Template);
                backgroundElement.Bind(Layoutable.MaxWidthProperty, backgroundElement.GetResourceObservable("ContentDialogMaxWidth"), BindingPriority.Template);
                backgroundElement.Bind(Layoutable.MinHeightProperty, backgroundElement.GetResourceObservable("ContentDialogMinHeight"), BindingPriority.Template);
                backgroundElement.Bind(Layoutable.MaxHeightProperty, backgroundElement.GetResourceObservable("ContentDialogMaxHeight"), BindingPriority.Template);
                backgroundElement.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                backgroundElement.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                // With centre alignment on both axes, the box takes its content's size within its
                // min/max limits. The 100-unit margin keeps it at least that far from each edge of
                // the overlay.
                backgroundElement.SetValue(Layoutable.MarginProperty, new Thickness(100d, 100d, 100d, 100d), BindingPriority.Template);
                backgroundElement.SetValue(Visual.EffectProperty, Effect.Parse("drop-shadow(0 8 32 #66000000)"), BindingPriority.Template);
                backgroundElement[!Border.BackgroundSizingProperty] = new TemplateBinding(TemplatedControl.BackgroundSizingProperty);

                // This inner border carries the same corner radius and clips to its bounds, so the
                // scrolling content and the command row cannot paint past the rounded corners of
                // the box behind them.
                var clipBorder = new Border();
                backgroundElement.Child = clipBorder;
                clipBorder.SetValue(Visual.ClipToBoundsProperty, true, BindingPriority.Template);
                clipBorder[!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty);

                var dialogSpace = new Grid { Name = "DialogSpace" };
                clipBorder.Child = dialogSpace;
                nameScope?.Register("DialogSpace", dialogSpace);
                dialogSpace.SetValue(Visual.ClipToBoundsProperty, true, BindingPriority.Template);
                // The scroll viewer sets no Grid.Row, so it sits in row 0 and takes the star
                // height. The command border sits in row 1 and is sized by its own content.
                dialogSpace.RowDefinitions = new RowDefinitions("*,Auto");

                var contentScrollViewer = new ScrollViewer { Name = "ContentScrollViewer" };
                dialogSpace.Children.Add(contentScrollViewer);
                nameScope?.Register("ContentScrollViewer", contentScrollViewer);
                // With horizontal scrolling disabled, the content width is bounded by the viewer,
                // which is what lets the wrapping style below take effect. Vertical Auto shows a
                // scrollbar only when the content is taller than the space left under the box's
                // maximum height.
                contentScrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled, BindingPriority.Template);
                contentScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto, BindingPriority.Template);

                var contentBorder = new Border();
                contentScrollViewer.Content = contentBorder;
                contentBorder.SetValue(Decorator.PaddingProperty, new Thickness(35d, 35d, 35d, 35d), BindingPriority.Template);
                // A StaticResourceExtension resolves once, through the service provider, while the
                // template is built. Unlike the observable-bound brush on the next line, this
                // thickness does not follow later resource changes.
                var separatorThickness = new StaticResourceExtension("ContentDialogSeparatorThickness").ProvideValue(serviceProvider);
                contentBorder.SetValue(Border.BorderThicknessProperty, separatorThickness, BindingPriority.Template);
                contentBorder.Bind(Border.BorderBrushProperty, contentBorder.GetResourceObservable("ContentDialogSeparatorBorderBrush"), BindingPriority.Template);

                var contentGrid = new Grid();
                contentBorder.Child = contentGrid;
                contentGrid.RowDefinitions = new RowDefinitions("Auto,*");
                // The style is added to this grid's own Styles collection, so it reaches the
                // TextBlocks inside the grid and makes their text wrap instead of overflowing.
                contentGrid.Styles.Add(new Style(x => x.OfType<TextBlock>())
                {
                    Setters = { new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap) }
                });

                // The title sets no Grid.Row, so it lands in row 0 of the Auto/star grid. Its
                // 13-unit bottom margin separates it from the body in row 1.
                var title = new ContentControl { Name = "Title" };
                contentGrid.Children.Add(title);
                nameScope?.Register("Title", title);
                title.SetValue(Layoutable.MarginProperty, new Thickness(0d, 0d, 0d, 13d), BindingPriority.Template);
                // The title's content and its content template both come from the dialog's Title
                // and TitleTemplate properties.
                title[!ContentControl.ContentProperty] = new TemplateBinding(ContentDialog.TitleProperty);
                title[!ContentControl.ContentTemplateProperty] = new TemplateBinding(ContentDialog.TitleTemplateProperty);
                title.SetValue(TemplatedControl.FontSizeProperty, 23d, BindingPriority.Template);
                title.SetValue(TemplatedControl.FontFamilyProperty, new FontFamily(baseUri, "Default"), BindingPriority.Template);
                title.SetValue(TemplatedControl.FontWeightProperty, FontWeight.Bold, BindingPriority.Template);
                title[!TemplatedControl.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty);
                title.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                title.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
                // The DeferredTransformationFactoryV2 wrapper delays running
                // BuildContentDialogTitleTemplate until the template is applied, and passes it the
                // same service provider and name scope source.
                title.SetValue(TemplatedControl.TemplateProperty, new ControlTemplate
                {
                    Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(BuildContentDialogTitleTemplate, serviceProvider)
                }, BindingPriority.Template);

                // The body presenter shows the dialog's own Content and ContentTemplate. It uses a
                // fixed font size of 18 and the theme font family resource, resolved once.
                var content = new ContentPresenter { Name = "Content" };
                contentGrid.Children.Add(content);
                nameScope?.Register("Content", content);
                content[!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty);
                content[!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty);
                content.SetValue(ContentPresenter.FontSizeProperty, 18d, BindingPriority.Template);
                // Opacity 0.5 renders the body at half strength, so it reads as lighter than the
                // title.
                content.SetValue(Visual.OpacityProperty, 0.5, BindingPriority.Template);
                var themeFontFamily = new StaticResourceExtension("ContentControlThemeFontFamily").ProvideValue(serviceProvider);
                content.SetValue(ContentPresenter.FontFamilyProperty, themeFontFamily, BindingPriority.Template);
                content[!ContentPresenter.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty);
                content.SetValue(Grid.RowProperty, 1, BindingPriority.Template);

                // The command border fills row 1 of the dialog space. Its top-only border
                // thickness of 1 draws a separator above the buttons, and its brush is left to
                // other values.
                var commandBorder = new Border();
                dialogSpace.Children.Add(commandBorder);
                commandBorder.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
                commandBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                commandBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Bottom, BindingPriority.Template);
                commandBorder.SetValue(Border.BorderThicknessProperty, new Thickness(0d, 1d, 0d, 0d), BindingPriority.Template);
                commandBorder.SetValue(Decorator.PaddingProperty, new Thickness(0d, 15d, 0d, 25d), BindingPriority.Template);

                // The buttons form a horizontal, right-aligned stack spaced 10 apart. Children are
                // added in the order secondary, close, primary, which is their left-to-right order
                // on screen.
                var commandSpace = new StackPanel { Name = "CommandSpace" };
                commandBorder.Child = commandSpace;
                nameScope?.Register("CommandSpace", commandSpace);
                commandSpace.SetValue(StackPanel.SpacingProperty, 10d, BindingPriority.Template);
                commandSpace.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                commandSpace.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
                commandSpace.SetValue(Layoutable.MarginProperty, new Thickness(0d, 0d, 15d, 0d), BindingPriority.Template);

                var secondaryButton = new Button { Name = "SecondaryButton" };
                commandSpace.Children.Add(secondaryButton);
                nameScope?.Register("SecondaryButton", secondaryButton);
                secondaryButton.Classes.Add("ContentSecondary");
                secondaryButton.Classes.Add("HoverLift");
                secondaryButton[!ContentControl.ContentProperty] = new TemplateBinding(ContentDialog.SecondaryButtonTextProperty);
                // The secondary button's enabled state follows IsSecondaryButtonEnabled. It is
                // fixed as not default, so Enter is never routed to it by this template.
                secondaryButton[!InputElement.IsEnabledProperty] = new TemplateBinding(ContentDialog.IsSecondaryButtonEnabledProperty);
                secondaryButton.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                secondaryButton.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
                secondaryButton.SetValue(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                secondaryButton.SetValue(Button.IsDefaultProperty, false, BindingPriority.Template);
                secondaryButton.SetValue(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                // Each of the three buttons starts hidden at Template priority. A button appears
                // only when a value of higher priority sets IsVisible to true.
                secondaryButton.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

                var closeButton = new Button { Name = "CloseButton" };
                commandSpace.Children.Add(closeButton);
                nameScope?.Register("CloseButton", closeButton);
                // The close button has no IsEnabled binding, so it stays enabled unless something
                // else disables it.
                closeButton[!ContentControl.ContentProperty] = new TemplateBinding(ContentDialog.CloseButtonTextProperty);
                closeButton.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                closeButton.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
                closeButton.Classes.Add("ContentSecondary");
                closeButton.Classes.Add("HoverLift");
                closeButton.SetValue(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                // A compiled binding on the templated parent's IsPrimaryButtonEnabled is passed
                // through the InverseBoolConverter resource, which is resolved once. The primary
                // button's IsDefault is bound directly to that same flag, so the close button's
                // IsDefault is always the converted value of whatever drives the primary.
                var isDefaultBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .TemplatedParent()
                    .Property(ContentDialog.IsPrimaryButtonEnabledProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .Build())
                {
                    Converter = (IValueConverter?)new StaticResourceExtension("InverseBoolConverter").ProvideValue(serviceProvider)
                };
                closeButton[!Button.IsDefaultProperty] = isDefaultBinding;
                closeButton.SetValue(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                closeButton.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

                var primaryButton = new Button { Name = "PrimaryButton" };
                commandSpace.Children.Add(primaryButton);
                nameScope?.Register("PrimaryButton", primaryButton);
                primaryButton.Classes.Add("ContentPrimary");
                primaryButton.Classes.Add("HoverLift");
                primaryButton[!ContentControl.ContentProperty] = new TemplateBinding(ContentDialog.PrimaryButtonTextProperty);
                primaryButton[!InputElement.IsEnabledProperty] = new TemplateBinding(ContentDialog.IsPrimaryButtonEnabledProperty);
                primaryButton.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                primaryButton.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
                primaryButton.SetValue(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                // The primary button is default whenever it is enabled, because both IsEnabled and
                // IsDefault are bound to IsPrimaryButtonEnabled.
                primaryButton[!Button.IsDefaultProperty] = new TemplateBinding(ContentDialog.IsPrimaryButtonEnabledProperty);
                primaryButton.SetValue(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                primaryButton.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

                // Only the root is returned. Every named part has already been attached below it
                // and registered, when a name scope was available.
                return container;
            }
        }
    }
}
