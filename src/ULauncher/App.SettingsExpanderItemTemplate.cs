using System;
using System.IO;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.Styling;
using FluentAvalonia.UI.Controls;
using Velopack;
using Velopack.Locators;
using ULauncher.Theme;
#if WINDOWS
using Windows.ApplicationModel;
using WindowsPackage = Windows.ApplicationModel.Package;
#endif

namespace ULauncher
{
    public partial class App : Avalonia.Application
    {
        /// <summary>
        /// Enables announcement highlighting if we're running in a Velopack version greater than 1.1.9
        /// OR if we're running in a msix package
        /// </summary>
        /// <returns>True if announcements can be enabled, false if not</returns>
        public static bool CanSetAnnouncementHighlight()
        {
            var isVelo = VelopackLocator.IsCurrentSet && VelopackLocator.Current.CurrentlyInstalledVersion != null;
            if (isVelo)
            {
                // In some cases Velo's AppContext.BaseDir can return null, so check for
                // that and set it appropriately
                string? searchPath = VelopackLocator.Current?.UpdateExePath ?? Program.BaseDirectory;
                if (searchPath is not null)
                {
                    var updaterPath = Path.Combine(searchPath, "..", "Update.exe");
                    var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(updaterPath);
                    isVelo = new Version(version.FileMajorPart, version.FileMinorPart, version.FileBuildPart) > new Version(1, 1, 9);
                }
            }
#if WINDOWS
            bool isMsix = false;
            if (!isVelo)
            {
                try
                {
                    _ = WindowsPackage.Current;
                    isMsix = true;
                }
                catch
                { }

            }
            return (isVelo || isMsix);
#else
            return isVelo;
#endif
        }
        
        private static void ReadInstallLocation()
        {
            // Are we running in a bundled environment
            if (VelopackLocator.IsCurrentSet && VelopackLocator.Current.CurrentlyInstalledVersion != null)
            {
                var locator = VelopackLocator.Current;
                var loc = locator.RootAppDir;
                var contentDir = locator.AppContentDir;
            }

#if WINDOWS
            try 
            {
                var package = WindowsPackage.Current;
                if (package != null)
                    System.Diagnostics.Debug.WriteLine($"[App] Running in MSIX context: {package.Id.Name}");
            } 
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[App] Not running in MSIX context or failed to get package identity: {ex.Message}");
            }
#endif
        }

        /// <summary>
        /// Builds the visual tree of a settings expander item.
        /// </summary>
        private static Control BuildSettingsExpanderItemTemplate(SettingsExpanderItem item, INameScope scope)
        {
            var root = new Border { Name = "Root" };
            root.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            root.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            root.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            root.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            root.Bind(Border.BackgroundSizingProperty, new TemplateBinding(TemplatedControl.BackgroundSizingProperty));
            scope.Register("Root", root);
            root.SetValue(Animatable.TransitionsProperty, new Transitions
            {
                new BrushTransition { Duration = TimeSpan.FromTicks(830000L), Property = Border.BackgroundProperty },
                new BrushTransition { Duration = TimeSpan.FromTicks(830000L), Property = Border.BorderBrushProperty }
            }, BindingPriority.Template);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                RowDefinitions = new RowDefinitions("*,Auto")
            };
            root.Child = grid;

            var iconHost = new Viewbox { Name = "IconHost" };
            iconHost.Bind(Layoutable.WidthProperty, new DynamicResourceExtension("SettingsExpanderItemIconSize"));
            iconHost.Bind(Layoutable.HeightProperty, new DynamicResourceExtension("SettingsExpanderItemIconSize"));
            iconHost.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
            iconHost.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            iconHost.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            scope.Register("IconHost", iconHost);

            var iconPresenter = new ContentPresenter { Name = "IconPresenter" };
            scope.Register("IconPresenter", iconPresenter);
            iconPresenter.Bind(ContentPresenter.ContentProperty, new Binding("TemplateSettings.Icon")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Priority = BindingPriority.Template
            });
            iconHost.Child = iconPresenter;
            grid.Children.Add(iconHost);

            var headerRegion = new StackPanel { Name = "HeaderRegion" };
            headerRegion.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            headerRegion.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            scope.Register("HeaderRegion", headerRegion);

            var contentPresenter = new ContentPresenter { Name = "ContentPresenter" };
            contentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            scope.Register("ContentPresenter", contentPresenter);
            contentPresenter.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            headerRegion.Children.Add(contentPresenter);

            var descriptionText = new TextBlock { Name = "DescriptionText" };
            descriptionText.Bind(TextBlock.TextProperty, new TemplateBinding(SettingsExpanderItem.DescriptionProperty));
            descriptionText.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap, BindingPriority.Template);
            descriptionText.SetValue(TextBlock.FontSizeProperty, 12.5, BindingPriority.Template);
            descriptionText.SetValue(Visual.OpacityProperty, 0.76, BindingPriority.Template);
            descriptionText.SetValue(StyledElement.ThemeProperty,
                Avalonia.Application.Current?.FindResource("CaptionTextBlockStyle") as ControlTheme,
                BindingPriority.Template);
            descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorSecondaryBrush"));
            scope.Register("DescriptionText", descriptionText);
            descriptionText.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            headerRegion.Children.Add(descriptionText);
            grid.Children.Add(headerRegion);

            var footerPresenter = new ContentPresenter { Name = "FooterPresenter" };
            footerPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(SettingsExpanderItem.FooterProperty));
            footerPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(SettingsExpanderItem.FooterTemplateProperty));
            footerPresenter.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
            footerPresenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            footerPresenter.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            scope.Register("FooterPresenter", footerPresenter);
            footerPresenter.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            footerPresenter.Bind(Layoutable.MarginProperty, new DynamicResourceExtension("SettingsExpanderItemFooterMargin"));
            footerPresenter.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
            footerPresenter.SetValue(Grid.ColumnSpanProperty, 1, BindingPriority.Template);
            grid.Children.Add(footerPresenter);

            var actionIconHost = new Viewbox { Name = "ActionIconHost" };
            actionIconHost.Bind(Layoutable.WidthProperty, new DynamicResourceExtension("SettingsExpanderItemActionIconSize"));
            actionIconHost.Bind(Layoutable.HeightProperty, new DynamicResourceExtension("SettingsExpanderItemActionIconSize"));
            scope.Register("ActionIconHost", actionIconHost);
            actionIconHost.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            actionIconHost.SetValue(Grid.ColumnProperty, 2, BindingPriority.Template);

            var chevronContainer = new ContentPresenter { Name = "ExpandChevronActionIconContainer" };
            scope.Register("ExpandChevronActionIconContainer", chevronContainer);
            chevronContainer.Bind(ContentPresenter.ContentProperty, new Binding("TemplateSettings.ActionIcon")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Priority = BindingPriority.Template
            });
            actionIconHost.Child = chevronContainer;
            grid.Children.Add(actionIconHost);

            return root;
        }
    }
}
