/*
 * Stand-in for the GeoX geometry library of the SimpleX engine, which is not part of this
 * project: orientations (rotation matrices kept as their three column directions), their matrix
 * form and rigid transforms, with real maths.
 */
using V = System.Numerics.Vector3;

namespace Zenlelio.DortaRa.GeoX
{
    public struct Orientation3
    {
        public static readonly Orientation3 Identity = new Orientation3(UnitDirection3.UnitDirectionX, UnitDirection3.UnitDirectionY, UnitDirection3.UnitDirectionZ);

        public Orientation3(UnitDirection3 directionX, UnitDirection3 directionY, UnitDirection3 directionZ)
        {
            DirectionX = directionX;
            DirectionY = directionY;
            DirectionZ = directionZ;
        }

        /// <summary>
        /// The frame whose local X and Z axes lie along the given directions; local Y completes
        /// it right-handed, and Z is made perpendicular to X.
        /// </summary>
        public Orientation3(UnitDirection3 directionX, UnitDirection3 directionZ)
        {
            this = FromDirections(directionX, directionZ);
        }

        public UnitDirection3 DirectionX { get; }
        public UnitDirection3 DirectionY { get; }
        public UnitDirection3 DirectionZ { get; }

        public static Orientation3 FromDirections(Direction3 directionX, Direction3 directionZ)
        {
            V x = V.Normalize(directionX.Vector);
            V y = V.Normalize(V.Cross(directionZ.Vector, x));
            return new Orientation3(new UnitDirection3(x), new UnitDirection3(y), new UnitDirection3(V.Cross(x, y)));
        }

        internal V Apply(V v) => v.X * DirectionX.Vector + v.Y * DirectionY.Vector + v.Z * DirectionZ.Vector;

        internal Orientation3 Transpose()
        {
            V x = DirectionX.Vector, y = DirectionY.Vector, z = DirectionZ.Vector;
            return new Orientation3(new UnitDirection3(new V(x.X, y.X, z.X)), new UnitDirection3(new V(x.Y, y.Y, z.Y)), new UnitDirection3(new V(x.Z, y.Z, z.Z)));
        }

        public static Orientation3 operator *(Orientation3 a, Orientation3 b)
        {
            return new Orientation3(new UnitDirection3(a.Apply(b.DirectionX.Vector)), new UnitDirection3(a.Apply(b.DirectionY.Vector)), new UnitDirection3(a.Apply(b.DirectionZ.Vector)));
        }

        public static bool operator ==(Orientation3 a, Orientation3 b)
        {
            return a.DirectionX.Vector == b.DirectionX.Vector && a.DirectionY.Vector == b.DirectionY.Vector && a.DirectionZ.Vector == b.DirectionZ.Vector;
        }

        public static bool operator !=(Orientation3 a, Orientation3 b) => !(a == b);

        public override bool Equals(object obj) => obj is Orientation3 && this == (Orientation3)obj;
        public override int GetHashCode() => DirectionX.Vector.GetHashCode() ^ DirectionZ.Vector.GetHashCode();

        /// <summary>The rotation matrix: its columns are DirectionX, DirectionY and DirectionZ.</summary>
        public static explicit operator Matrix3(Orientation3 o)
        {
            return new Matrix3(o.DirectionX.Vector, o.DirectionY.Vector, o.DirectionZ.Vector);
        }
    }

    public struct Matrix3
    {
        internal Matrix3(V column0, V column1, V column2)
        {
            M00 = column0.X; M10 = column0.Y; M20 = column0.Z;
            M01 = column1.X; M11 = column1.Y; M21 = column1.Z;
            M02 = column2.X; M12 = column2.Y; M22 = column2.Z;
        }

        public float M00 { get; }
        public float M01 { get; }
        public float M02 { get; }
        public float M10 { get; }
        public float M11 { get; }
        public float M12 { get; }
        public float M20 { get; }
        public float M21 { get; }
        public float M22 { get; }
    }

    /// <summary>A rigid transform: rotation first, then translation.</summary>
    public struct Transform3
    {
        internal static readonly Transform3 Identity = new Transform3(Orientation3.Identity, new V(0f));

        internal Transform3(Orientation3 rotation, V translation)
        {
            Rotation = rotation;
            Translation = translation;
        }

        internal Orientation3 Rotation { get; }
        internal V Translation { get; }

        internal Position3 Apply(Position3 p) => new Position3(Rotation.Apply(p.Vector) + Translation);

        /// <summary>This transform applied after the inner one.</summary>
        internal Transform3 Combine(Transform3 inner) => new Transform3(Rotation * inner.Rotation, Rotation.Apply(inner.Translation) + Translation);
    }
}
