#pragma warning disable 1591

namespace ULauncher {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Data;
    using global::Avalonia.Interactivity;
    using global::Avalonia.Input;
    using global::Avalonia.Markup.Xaml;
    using global::Avalonia.Styling;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Controls.Shapes;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Transformation;
    using global::Avalonia.Layout;
    using Avalonia.Markup.Xaml.Styling;
    using Avalonia.Media.Immutable;
    using FluentAvalonia.Styling;
    using global::Avalonia.Markup.Xaml.Templates;
    using System;
    using global::Avalonia.Animation;
    
    public partial class App : global::Avalonia.Application {
        private partial class ResourceBuilders {
            /// <summary>
            /// Turns a packed color value into a brush, and every builder except Build_110
            /// delegates here. Each call allocates a new SolidColorBrush, so callers never share an
            /// instance through this helper.
            /// </summary>
            private static object Solid(uint color) {
                var rv = new Avalonia.Media.SolidColorBrush();
                // Color.FromUInt32 reads the value as ARGB, with alpha in the top byte, then red,
                // green and blue in the lower three. For example, 0x80FF0000 would give alpha 128,
                // red 255, green 0 and blue 0. Because alpha lives in the integer itself, the
                // brush's transparency comes from this constant and not from the brush's Opacity
                // property.
                rv.Color = global::Avalonia.Media.Color.FromUInt32(color);
                return rv;
            }
            
            /// <summary>
            /// Build_23 and Build_24 pass the same constant but still return two distinct brushes.
            /// A consumer that changes one brush's Color therefore leaves the other untouched, and
            /// editing one literal here changes only that one resource.
            /// </summary>
            public static object Build_23(global::System.IServiceProvider c) => Solid(4279571736u);
            
            public static object Build_24(global::System.IServiceProvider c) => Solid(4279571736u);
            
            public static object Build_25(global::System.IServiceProvider c) => Solid(4280821800u);
            
            public static object Build_26(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_27(global::System.IServiceProvider c) => Solid(2131693327u);
            
            public static object Build_28(global::System.IServiceProvider c) => Solid(4294967295u);
            
            /// <summary>
            /// Build_29 through Build_32 all use one identical literal. Each holds its own copy of
            /// the number, so recoloring all four means editing four lines.
            /// </summary>
            public static object Build_29(global::System.IServiceProvider c) => Solid(4279864575u);
            
            public static object Build_30(global::System.IServiceProvider c) => Solid(4279864575u);
            
            public static object Build_31(global::System.IServiceProvider c) => Solid(4279864575u);
            
            public static object Build_32(global::System.IServiceProvider c) => Solid(4279864575u);
            
            public static object Build_33(global::System.IServiceProvider c) => Solid(4280508392u);
            
            public static object Build_34(global::System.IServiceProvider c) => Solid(4280508392u);
            
            public static object Build_35(global::System.IServiceProvider c) => Solid(4280032288u);
            
            public static object Build_36(global::System.IServiceProvider c) => Solid(4280032288u);
            
            public static object Build_37(global::System.IServiceProvider c) => Solid(4279637526u);
            
            public static object Build_38(global::System.IServiceProvider c) => Solid(4279637526u);
            
            public static object Build_39(global::System.IServiceProvider c) => Solid(4280508392u);
            
            public static object Build_40(global::System.IServiceProvider c) => Solid(4280508392u);
            
            public static object Build_41(global::System.IServiceProvider c) => Solid(4294967295u);
            
            public static object Build_42(global::System.IServiceProvider c) => Solid(4280887853u);
            
            public static object Build_43(global::System.IServiceProvider c) => Solid(4280361249u);
            
            public static object Build_44(global::System.IServiceProvider c) => Solid(4280953390u);
            
            public static object Build_45(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_46(global::System.IServiceProvider c) => Solid(4280032288u);
            
            public static object Build_47(global::System.IServiceProvider c) => Solid(4280164389u);
            
            /// <summary>
            /// This literal recurs in Build_62, Build_67, Build_70, Build_108 and Build_109. As
            /// with every builder here, the value is repeated and not shared, so the copies can
            /// drift apart if only some are edited.
            /// </summary>
            public static object Build_48(global::System.IServiceProvider c) => Solid(16777215u);
            
            public static object Build_49(global::System.IServiceProvider c) => Solid(150994943u);
            
            public static object Build_50(global::System.IServiceProvider c) => Solid(184549375u);
            
            public static object Build_51(global::System.IServiceProvider c) => Solid(234881023u);
            
            /// <summary>
            /// Build_52 uses the same literal as Build_79 and Build_80, which appear further down
            /// the file.
            /// </summary>
            public static object Build_52(global::System.IServiceProvider c) => Solid(2148667922u);
            
            public static object Build_53(global::System.IServiceProvider c) => Solid(4283322711u);
            
            public static object Build_54(global::System.IServiceProvider c) => Solid(4281693424u);
            
            public static object Build_55(global::System.IServiceProvider c) => Solid(4279900698u);
            
            public static object Build_56(global::System.IServiceProvider c) => Solid(4279900698u);
            
            public static object Build_57(global::System.IServiceProvider c) => Solid(4280229663u);
            
            public static object Build_58(global::System.IServiceProvider c) => Solid(4279066367u);
            
            public static object Build_59(global::System.IServiceProvider c) => Solid(4279066367u);
            
            public static object Build_60(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_61(global::System.IServiceProvider c) => Solid(4280821800u);
            
            public static object Build_62(global::System.IServiceProvider c) => Solid(16777215u);
            
            /// <summary>
            /// Build_113 through Build_119 and Build_121 share this literal with Build_26,
            /// Build_45, Build_60 and Build_91. Each one still yields a separate brush on every
            /// call.
            /// </summary>
            public static object Build_63(global::System.IServiceProvider c) => Solid(4280508392u);
            
            public static object Build_64(global::System.IServiceProvider c) => Solid(4279769120u);
            
            public static object Build_65(global::System.IServiceProvider c) => Solid(4279769120u);
            
            public static object Build_66(global::System.IServiceProvider c) => Solid(4281348144u);
            
            public static object Build_67(global::System.IServiceProvider c) => Solid(16777215u);
            
            public static object Build_68(global::System.IServiceProvider c) => Solid(4280508392u);
            
            public static object Build_69(global::System.IServiceProvider c) => Solid(4280508392u);
            
            public static object Build_70(global::System.IServiceProvider c) => Solid(16777215u);
            
            public static object Build_71(global::System.IServiceProvider c) => Solid(4294967295u);
            
            public static object Build_72(global::System.IServiceProvider c) => Solid(4289243304u);
            
            public static object Build_73(global::System.IServiceProvider c) => Solid(4279308564u);
            
            public static object Build_74(global::System.IServiceProvider c) => Solid(4294967295u);
            
            public static object Build_75(global::System.IServiceProvider c) => Solid(4282071867u);
            
            public static object Build_76(global::System.IServiceProvider c) => Solid(4283322711u);
            
            public static object Build_77(global::System.IServiceProvider c) => Solid(4281693424u);
            
            public static object Build_78(global::System.IServiceProvider c) => Solid(4279703319u);
            
            public static object Build_79(global::System.IServiceProvider c) => Solid(2148667922u);
            
            public static object Build_80(global::System.IServiceProvider c) => Solid(2148667922u);
            
            public static object Build_81(global::System.IServiceProvider c) => Solid(3004371732u);
            
            public static object Build_82(global::System.IServiceProvider c) => Solid(4280493350u);
            
            public static object Build_83(global::System.IServiceProvider c) => Solid(4291414473u);
            
            public static object Build_84(global::System.IServiceProvider c) => Solid(4287466900u);
            
            public static object Build_85(global::System.IServiceProvider c) => Solid(4279505940u);
            
            public static object Build_86(global::System.IServiceProvider c) => Solid(4284243036u);
            
            public static object Build_87(global::System.IServiceProvider c) => Solid(4280032284u);
            
            public static object Build_88(global::System.IServiceProvider c) => Solid(4279571736u);
            
            public static object Build_89(global::System.IServiceProvider c) => Solid(4281611316u);
            
            public static object Build_90(global::System.IServiceProvider c) => Solid(4279440150u);
            
            public static object Build_91(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_92(global::System.IServiceProvider c) => Solid(4280032802u);
            
            public static object Build_93(global::System.IServiceProvider c) => Solid(2152352330u);
            
            public static object Build_94(global::System.IServiceProvider c) => Solid(2555005514u);
            
            public static object Build_95(global::System.IServiceProvider c) => Solid(3013385372u);
            
            public static object Build_96(global::System.IServiceProvider c) => Solid(4288914339u);
            
            public static object Build_97(global::System.IServiceProvider c) => Solid(4286743170u);
            
            public static object Build_98(global::System.IServiceProvider c) => Solid(4284572001u);
            
            public static object Build_99(global::System.IServiceProvider c) => Solid(4289967027u);
            
            public static object Build_100(global::System.IServiceProvider c) => Solid(4286611584u);
            
            public static object Build_101(global::System.IServiceProvider c) => Solid(4280032288u);
            
            public static object Build_102(global::System.IServiceProvider c) => Solid(4294967295u);
            
            public static object Build_103(global::System.IServiceProvider c) => Solid(4279505942u);
            
            public static object Build_104(global::System.IServiceProvider c) => Solid(4281693424u);
            
            public static object Build_105(global::System.IServiceProvider c) => Solid(4281693424u);
            
            public static object Build_106(global::System.IServiceProvider c) => Solid(4281693424u);
            
            public static object Build_107(global::System.IServiceProvider c) => Solid(4294967295u);
            
            public static object Build_108(global::System.IServiceProvider c) => Solid(16777215u);
            
            public static object Build_109(global::System.IServiceProvider c) => Solid(16777215u);
            
            /// <summary>
            /// Builds the only non-solid brush in the file. The gradient axis is horizontal and
            /// measured relative to the painted area, and a single gradient stop is placed along
            /// it. A new LinearGradientBrush is made on each call, so its GradientStops collection
            /// is never shared between callers.
            /// </summary>
            public static object Build_110(global::System.IServiceProvider c) {
                var rv = new Avalonia.Media.LinearGradientBrush();
                // RelativeUnit.Relative makes the coordinates fractions of the target's bounds,
                // not device-independent pixels. The start point (0, 0) is therefore the top-left
                // corner whatever the element's size.
                rv.StartPoint = new Avalonia.RelativePoint(0, 0, Avalonia.RelativeUnit.Relative);
                // The end point (1, 0) is the top-right corner, so the axis runs left to right and
                // the colors vary only horizontally. For a 200-wide element, the axis spans x = 0
                // to x = 200.
                rv.EndPoint = new Avalonia.RelativePoint(1, 0, Avalonia.RelativeUnit.Relative);
                // The stop's offset is a fraction of the start-to-end axis, so 0.1 sits one tenth
                // of the way along. On the 200-wide element above, that is x = 20. The color uses
                // the same ARGB packing as Solid.
                rv.GradientStops.Add(new Avalonia.Media.GradientStop(Avalonia.Media.Color.FromUInt32(4280248063u), 0.1));
                return rv;
            }
            
            /// <summary>
            /// Build_111's literal differs from Build_55 and Build_56 only in its lowest byte. That
            /// byte is the blue channel under FromUInt32's ARGB layout, so these are distinct
            /// colors and not duplicates.
            /// </summary>
            public static object Build_111(global::System.IServiceProvider c) => Solid(4279900702u);
            
            public static object Build_112(global::System.IServiceProvider c) => Solid(4280163874u);
            
            public static object Build_113(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_114(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_115(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_116(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_117(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_118(global::System.IServiceProvider c) => Solid(4279111184u);
            
            public static object Build_119(global::System.IServiceProvider c) => Solid(4279111184u);
            
            /// <summary>
            /// Build_120 uses the same literal as Build_35, Build_36, Build_46, Build_101 and
            /// Build_122. The literal in Build_87 differs in its lowest byte, so Build_87 does not
            /// belong to this group.
            /// </summary>
            public static object Build_120(global::System.IServiceProvider c) => Solid(4280032288u);
            
            public static object Build_121(global::System.IServiceProvider c) => Solid(4279111184u);
            
            /// <summary>
            /// Last builder in the file; it matches Build_120. Because each method carries its own
            /// literal, changing this value affects only the resource built by Build_122.
            /// </summary>
            public static object Build_122(global::System.IServiceProvider c) => Solid(4280032288u);
        }
    }
}

#pragma warning restore 1591
