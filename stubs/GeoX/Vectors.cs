/*
 * Stand-in for the GeoX geometry library of the SimpleX engine, which is not part of this
 * project: points, vectors and directions with real maths, System.Numerics underneath.
 */
using V = System.Numerics.Vector3;

namespace Zenlelio.DortaRa.GeoX
{
    public struct Position3
    {
        public static readonly Position3 Zeros = new Position3(0f, 0f, 0f);

        public Position3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        internal Position3(V v)
            : this(v.X, v.Y, v.Z)
        {
        }

        public float X { get; }
        public float Y { get; }
        public float Z { get; }

        internal V Vector => new V(X, Y, Z);

        public static Direction3 operator -(Position3 a, Position3 b) => new Direction3(a.Vector - b.Vector);
        public static Position3 operator +(Position3 p, Direction3 d) => new Position3(p.Vector + d.Vector);
        public static bool operator ==(Position3 a, Position3 b) => a.Vector == b.Vector;
        public static bool operator !=(Position3 a, Position3 b) => !(a == b);

        public override bool Equals(object obj) => obj is Position3 && this == (Position3)obj;
        public override int GetHashCode() => Vector.GetHashCode();
    }

    public struct Vector3
    {
        public static readonly Vector3 Zeros = new Vector3(new V(0f));

        internal Vector3(V v)
        {
            Vector = v;
        }

        internal V Vector { get; }
    }

    public struct Direction3
    {
        public static readonly Direction3 DirectionX = new Direction3(1f, 0f, 0f);
        public static readonly Direction3 DirectionY = new Direction3(0f, 1f, 0f);
        public static readonly Direction3 DirectionZ = new Direction3(0f, 0f, 1f);

        public Direction3(float x, float y, float z)
        {
            Vector = new V(x, y, z);
        }

        internal Direction3(V v)
        {
            Vector = v;
        }

        internal V Vector { get; }

        public UnitDirection3 Normalize() => Math.Normalize(this);
    }

    public struct UnitDirection3
    {
        public static readonly UnitDirection3 UnitDirectionX = new UnitDirection3(V.UnitX);
        public static readonly UnitDirection3 UnitDirectionY = new UnitDirection3(V.UnitY);
        public static readonly UnitDirection3 UnitDirectionZ = new UnitDirection3(V.UnitZ);

        internal UnitDirection3(V v)
        {
            Vector = v;
        }

        internal V Vector { get; }

        public static UnitDirection3 operator -(UnitDirection3 d) => new UnitDirection3(-d.Vector);
        public static implicit operator Direction3(UnitDirection3 d) => new Direction3(d.Vector);
        public static Direction3 operator *(float f, UnitDirection3 d) => new Direction3(f * d.Vector);
    }
}
