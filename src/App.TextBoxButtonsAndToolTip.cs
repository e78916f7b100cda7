/*
 * Builds three pieces of Avalonia UI in code: a password reveal toggle and a clear button for use
 * inside a text box, and a control theme for tooltips. Neither button holds a reference to its
 * text box; each reaches the nearest TextBox ancestor through a FindAncestor binding. Both buttons
 * take several sizes from shared resources, applying them only when the resource resolves to the
 * expected type. The tooltip theme builds its visual tree through
 * ResourceBuilders.BuildToolTipTemplate, handing over the template's name scope in a service
 * container.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using System;

namespace ULauncher
{
    public partial class App : Application
    {
        // Toggle inside a password box that shows or hides the typed text
        public ToggleButton CreatePasswordRevealButton()
        {
            var button = new ToggleButton();
            // If the resource is missing or is not a ControlTheme, the as cast yields null and the
            // theme is set to null.
            button.SetValue(StyledElement.ThemeProperty, this.FindResource("TextBoxPasswordButtonStyle") as ControlTheme, BindingPriority.Template);
            // A TemplateBinding reads from the templated parent, so the border thickness follows
            // the control whose template contains this button.
            button.Bind(TemplatedControl.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            button.Bind(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("ControlCornerRadius"));
            // Padding is applied only when the resource resolves to a Thickness; otherwise the
            // button keeps its default padding.
            if (this.FindResource("HelperButtonThemePadding") is Thickness padding)
                button.SetValue(TemplatedControl.PaddingProperty, padding, BindingPriority.Template);
            // With both tab stop and focus off, the button is skipped by Tab and cannot take
            // keyboard focus.
            button.SetValue(InputElement.IsTabStopProperty, false, BindingPriority.Template);
            button.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
            button.Bind(TemplatedControl.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty));
            button.SetValue(Layoutable.WidthProperty, 30d, BindingPriority.Template);
            button.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
            // TwoWay means checking the toggle sets RevealPassword on the text box, and a change
            // to RevealPassword made elsewhere updates the toggle.
            button.Bind(ToggleButton.IsCheckedProperty, new Binding("RevealPassword")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TextBox) },
                Mode = BindingMode.TwoWay
            });
            return button;
        }

        // Button inside a text box that clears its content
        public Button CreateClearButton(INameScope nameScope)
        {
            var button = new Button();
            // Clicking runs Clear on whichever TextBox contains the button, so one factory serves
            // every text box.
            button.Bind(Button.CommandProperty, new Binding("Clear")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TextBox) }
            });
            button.Bind(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("ControlCornerRadius"));
            if (this.FindResource("HelperButtonThemePadding") is Thickness padding)
                button.SetValue(TemplatedControl.PaddingProperty, padding, BindingPriority.Template);
            button.SetValue(InputElement.IsTabStopProperty, false, BindingPriority.Template);
            button.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
            button.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TextBoxClearForeground"));
            button.SetValue(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand), BindingPriority.Template);
            // With a 5 margin on each side and a width of 30, the button takes 40 units of
            // horizontal space.
            button.SetValue(Layoutable.MarginProperty, new Thickness(5d, 5d, 5d, 5d), BindingPriority.Template);
            button.Bind(TemplatedControl.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty));
            button.SetValue(Layoutable.WidthProperty, 30d, BindingPriority.Template);
            button.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
            // Lookup walks up from the control, so these keys shadow app-wide brushes for this
            // button only, in its pointer-over and pressed states.
            button.Resources = new ResourceDictionary
            {
                ["ButtonBackgroundPointerOver"] = new ImmutableSolidColorBrush(0xFF262626),
                ["ButtonBorderBrushPointerOver"] = new ImmutableSolidColorBrush(0xFF3E3E3E),
                ["ButtonForegroundPointerOver"] = new ImmutableSolidColorBrush(0xFFBDBDBD),
                ["ButtonBackgroundPressed"] = new ImmutableSolidColorBrush(0xFF262626),
                ["ButtonForegroundPressed"] = new ImmutableSolidColorBrush(0xFF00A2FF),
                ["ButtonBorderBrushPressed"] = new ImmutableSolidColorBrush(0xFF3E3E3E)
            };

            var layoutGrid = new Border
            {
                Name = "ButtonLayoutGrid"
            };
            button.Content = layoutGrid;
            // Registering the border in the caller's name scope lets it be found by name.
            nameScope.Register("ButtonLayoutGrid", layoutGrid);
            // Corner radius comes from the templated parent, not from the button.
            layoutGrid.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));

            var glyph = new SymbolIcon();
            layoutGrid.Child = glyph;
            glyph.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            glyph.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            // The glyph size is set only when the resource resolves to a double.
            if (this.FindResource("TextBoxIconFontSize") is double iconFontSize)
                glyph.SetValue(SymbolIcon.FontSizeProperty, iconFontSize, BindingPriority.Template);
            glyph.SetValue(SymbolIcon.SymbolProperty, Symbol.Dismiss, BindingPriority.Template);
            glyph.Name = "Glyph";
            nameScope.Register("Glyph", glyph);
            return button;
        }

        // Rounded tooltip that fades in when opened
        public ControlTheme CreateToolTipTheme()
        {
            var theme = new ControlTheme(typeof(ToolTip));
            theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("ToolTipForegroundBrush")));
            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("ToolTipBackgroundBrush")));
            theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("ToolTipBorderBrush")));
            // Border thickness and corner radius are fixed values, while the colors, font size,
            // padding and maximum width come from dynamic resources.
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)));
            theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, new DynamicResourceExtension("ToolTipContentThemeFontSize")));
            theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension("ToolTipBorderPadding")));
            theme.Setters.Add(new Setter(Layoutable.MaxWidthProperty, new DynamicResourceExtension("ToolTipMaxWidth")));
            theme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(15d, 15d, 15d, 15d)));
            // Every opacity change on a tooltip using this theme, including the one made by the
            // :open style below, animates over 150 ms instead of jumping.
            theme.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
            {
                new DoubleTransition
                {
                    Property = Visual.OpacityProperty,
                    Duration = TimeSpan.FromMilliseconds(150)
                }
            }));
            // The template ignores the ToolTip argument and builds a fresh content tree for each
            // tooltip, using only the name scope.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
                new FuncControlTemplate<ToolTip>((toolTip, nameScope) => CreateToolTipContent(nameScope))));

            // The nesting selector targets the tooltip itself, so opacity is 1 while it has the
            // :open pseudo-class.
            var openStyle = new Style(x => x.Nesting().Class(":open"));
            openStyle.Setters.Add(new Setter(Visual.OpacityProperty, 1d));
            theme.Children.Add(openStyle);
            return theme;
        }

        // The tooltip's layout root and content presenter, built by ResourceBuilders.BuildToolTipTemplate in the given name scope
        private static Control CreateToolTipContent(INameScope nameScope)
        {
            // The service container is the service provider passed to the builder, and the name
            // scope is the only service it supplies.
            var services = new System.ComponentModel.Design.ServiceContainer();
            services.AddService(typeof(INameScope), nameScope);
            // The cast throws InvalidCastException if the builder returns something that is not a
            // Control.
            return (Control)ResourceBuilders.BuildToolTipTemplate(services);
        }
    }
}
