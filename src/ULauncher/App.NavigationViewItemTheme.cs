/*
 * Builds in code the control theme and template for FluentAvalonia's NavigationViewItem, plus a
 * set of solid-colour brush factories. Most setters pull their values through
 * DynamicResourceExtension, so they follow later resource changes. The template setter defers to
 * BuildNavigationViewItemTemplate, which creates the visual tree for each item: a presenter in the
 * top row, a hidden child-items host below it, and a flyout attached to the root. Nested styles
 * then restyle that presenter according to the item's :topprimary, :topnav or :topoverflow
 * pseudo-classes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Controls.Primitives;

namespace ULauncher
{
    public partial class App : Application
    {
        /// <summary>
        /// Returns a new ControlTheme on each call, so every caller gets its own instance. The
        /// setters give NavigationViewItem its default look. The Children styles reach through the
        /// template into the NavigationViewItemPresenter, so the presenter's Theme and Margin
        /// change without rebuilding the template.
        /// </summary>
        public static ControlTheme CreateNavigationViewItemTheme()
        {
            // Font size 15 and normal weight are fixed values rather than resources, so they don't
            // change with the theme dictionaries. TabNavigation is Contained on the item itself,
            // while the child-items host is set to Continue further down.
            return new ControlTheme(typeof(NavigationViewItem))
            {
                Setters =
                {
                    new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("NavigationViewItemForeground")),
                    new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("NavigationViewItemBackground")),
                    new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("NavigationViewItemBorderBrush")),
                    new Setter(TemplatedControl.BorderThicknessProperty, new DynamicResourceExtension("NavigationViewItemBorderThickness")),
                    new Setter(TemplatedControl.FontFamilyProperty, new DynamicResourceExtension("ContentControlThemeFontFamily")),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.Normal),
                    new Setter(TemplatedControl.FontSizeProperty, 15d),
                    new Setter(Layoutable.MarginProperty, new DynamicResourceExtension("NavigationViewItemMargin")),
                    new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                    new Setter(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Contained),
                    new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<NavigationViewItem>(BuildNavigationViewItemTemplate))
                },
                Children =
                {
                    new Style(x => x.Nesting().Class(":topprimary").Template().OfType<NavigationViewItemPresenter>())
                    {
                        // Applies only while the item has the :topprimary pseudo-class, replacing
                        // the presenter's margin and foreground with the top-pane resources.
                        Setters =
                        {
                            new Setter(Layoutable.MarginProperty, new DynamicResourceExtension("TopNavigationViewItemMargin")),
                            new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TopNavigationViewItemForeground"))
                        }
                    },
                    new Style(x => x.Nesting().Class(":topnav").Template().OfType<NavigationViewItemPresenter>())
                    {
                        Setters =
                        {
                            new Setter(StyledElement.ThemeProperty, new DynamicResourceExtension("NavigationViewItemPresenterWhenOnTopPane"))
                        }
                    },
                    new Style(x => x.Nesting().Class(":topoverflow").Template().OfType<NavigationViewItemPresenter>())
                    {
                        Setters =
                        {
                            new Setter(StyledElement.ThemeProperty, new DynamicResourceExtension("NavigationViewItemPresenterWhenOnTopPaneOverflow"))
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Called once per templated item. Each named part is created, registered in the template
        /// name scope, and wired to the item. The registered names must match the element names,
        /// because the templated control finds its parts by these keys.
        /// </summary>
        private static Control BuildNavigationViewItemTemplate(NavigationViewItem item, INameScope scope)
        {
            var rootGrid = new Grid { Name = "NVIRootGrid" };
            scope.Register("NVIRootGrid", rootGrid);
            // Row 0 ("*") gives the presenter all remaining height. Row 1 ("Auto") sizes to the
            // child-items host, which takes no space while it is hidden.
            rootGrid.RowDefinitions = new RowDefinitions("*,Auto");
            // Styles any FlyoutPresenter opened under this root grid. FindResource runs once, at
            // template build time, so this theme does not follow later resource changes the way
            // the dynamic setters do.
            rootGrid.Styles.Add(new Style(x => x.OfType<FlyoutPresenter>())
            {
                Setters =
                {
                    new Setter(StyledElement.ThemeProperty, item.FindResource("NavViewFlyoutStyle"))
                }
            });

            // The flyout is only created and attached here, never shown. The two nested panels are
            // registered by name so the control can later put content into them.
            var flyout = new Flyout();
            flyout.FlyoutPresenterClasses.Add("NavViewFlyoutStyle");
            var flyoutRootGrid = new Panel { Name = "FlyoutRootGrid" };
            flyout.Content = flyoutRootGrid;
            scope.Register("FlyoutRootGrid", flyoutRootGrid);
            var flyoutContentGrid = new Panel { Name = "FlyoutContentGrid" };
            flyoutRootGrid.Children.Add(flyoutContentGrid);
            scope.Register("FlyoutContentGrid", flyoutContentGrid);
            // Set at Template priority, so styles or local values on the root grid can still
            // replace the attached flyout.
            rootGrid.SetValue(FlyoutBase.AttachedFlyoutProperty, flyout, BindingPriority.Template);

            var presenter = new NavigationViewItemPresenter { Name = "NVIPresenter" };
            rootGrid.Children.Add(presenter);
            scope.Register("NVIPresenter", presenter);
            // Each TemplateBinding mirrors one property of the item onto the presenter. The theme
            // setters above, such as background and foreground, therefore reach the visible
            // presenter rather than only the item.
            presenter.Bind(NavigationViewItemPresenter.IconSourceProperty, new TemplateBinding(NavigationViewItem.IconSourceProperty));
            presenter.Bind(NavigationViewItemPresenter.InfoBadgeProperty, new TemplateBinding(NavigationViewItem.InfoBadgeProperty));
            presenter.Bind(ContentControl.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            presenter.Bind(TemplatedControl.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            presenter.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            presenter.Bind(TemplatedControl.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            presenter.Bind(TemplatedControl.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            presenter.Bind(TemplatedControl.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            presenter.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(Layoutable.VerticalAlignmentProperty));
            presenter.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(Layoutable.HorizontalAlignmentProperty));
            presenter.Bind(ContentControl.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
            presenter.Bind(ContentControl.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            presenter.Bind(ContentControl.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            // Marks the presenter as the element that shows the item's focus visual.
            presenter.SetValue(TemplatedControl.IsTemplateFocusTargetProperty, true, BindingPriority.Template);

            var menuItemsHost = new ItemsRepeater { Name = "NVIMenuItemsHost" };
            rootGrid.Children.Add(menuItemsHost);
            // Placed in the Auto row below the presenter and hidden at Template priority, so the
            // row collapses until something sets IsVisible to true.
            menuItemsHost.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
            menuItemsHost.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            scope.Register("NVIMenuItemsHost", menuItemsHost);
            // Continue lets Tab move on through the nested child items.
            menuItemsHost.SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Continue, BindingPriority.Template);

            return rootGrid;
        }

        /// <summary>
        /// Each factory returns a fresh SolidColorBrush on every call, so callers never share one
        /// brush instance and changing one brush leaves the others as they were.
        /// </summary>
        public static IBrush CreateAccentBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF00D5FF) };

        public static IBrush CreateDarkAccentBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF005C6E) };

        public static IBrush CreateTransparentBrush() => new SolidColorBrush { Color = Colors.Transparent };

        public static IBrush CreateGrayBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF262626) };

        public static IBrush CreateLightGrayBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF3B3C3C) };

        public static IBrush CreateBlackBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF0E0E10) };

        public static IBrush CreateDarkGrayBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF222323) };

        public static IBrush CreateDeepGrayBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF151515) };

        public static IBrush CreateMidGrayBrush() => new SolidColorBrush { Color = Color.FromUInt32(0xFF313131) };
    }
}
