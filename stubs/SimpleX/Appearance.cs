/*
 * Stand-in for the SimpleX engine, which is not part of this project: colours, appearances and
 * node transformers. Plain: every transformer places its node at its position with its
 * orientation; the screen size and screen position rules of the engine are not rebuilt.
 */
using Zenlelio.DortaRa.GeoX;

namespace Zenlelio.DortaRa.SimpleX
{
    public struct Color3
    {
        public static readonly Color3 DarkGray = FromRgb(169, 169, 169);
        public static readonly Color3 Red = FromRgb(255, 0, 0);
        public static readonly Color3 Green = FromRgb(0, 255, 0);
        public static readonly Color3 Blue = FromRgb(0, 0, 255);

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color3 FromRgb(byte r, byte g, byte b) => new Color3 { R = r, G = g, B = b };
    }

    public struct Color4
    {
        public static readonly Color4 Transparent = FromRgba(0, 0, 0, 0);
        public static readonly Color4 White = FromRgba(255, 255, 255, 255);

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public byte A { get; private set; }

        public static Color4 FromRgba(byte r, byte g, byte b, byte a) => new Color4 { R = r, G = g, B = b, A = a };
    }

    public sealed class Appearance
    {
        public Appearance(Color3 color)
        {
            Color = color;
        }

        public Appearance(Color3 color, int transparency)
            : this(color)
        {
        }

        internal Color3 Color { get; }
    }

    /// <summary>Plain: the line width is not drawn; the built appearance is white.</summary>
    public sealed class AppearanceBuilder
    {
        private AppearanceBuilder()
        {
        }

        public static AppearanceBuilder Create() => new AppearanceBuilder();

        public AppearanceBuilder SetLineWidth(int lineWidth) => this;

        public static implicit operator Appearance(AppearanceBuilder builder) => new Appearance(Color3.FromRgb(255, 255, 255));
    }

    public enum ScalingMode
    {
        VolumeDependent,
        ViewPortWidthDependent,
        ModelViewMode
    }

    public enum ScreenCornerSpecification
    {
        BottomLeft
    }

    public abstract class Transformer
    {
        internal Transformer(Position3 position, Orientation3 orientation)
        {
            Transform = new Transform3(orientation, position.Vector);
        }

        internal Transform3 Transform { get; }
    }

    public sealed class StandardTransformer : Transformer
    {
        public StandardTransformer(Position3 position, Orientation3 orientation)
            : base(position, orientation)
        {
        }
    }

    public sealed class ScreenSizeTransformer : Transformer
    {
        public ScreenSizeTransformer(ScalingMode mode, float size, Position3 position, Orientation3 orientation)
            : base(position, orientation)
        {
        }
    }

    public sealed class ScreenPositionTransformer : Transformer
    {
        public ScreenPositionTransformer(ScreenCornerSpecification corner, float size, Position3 position, Orientation3 orientation)
            : base(position, orientation)
        {
        }
    }
}
