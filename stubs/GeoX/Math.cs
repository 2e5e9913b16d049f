/*
 * Stand-in for the GeoX geometry library of the SimpleX engine, which is not part of this
 * project: the maths functions that the extensions call, computed for real.
 */
using System.Numerics;
using V = System.Numerics.Vector3;

namespace Zenlelio.DortaRa.GeoX
{
    public static class Math
    {
        public const float FloatEps = 1.1920929E-07f;

        public static bool Equal(float a, float b)
        {
            return System.Math.Abs(a - b) <= FloatEps * System.Math.Max(1f, System.Math.Max(System.Math.Abs(a), System.Math.Abs(b)));
        }

        public static float Norm2(Direction3 d) => d.Vector.Length();

        public static float Norm2(float x, float y, float z) => new V(x, y, z).Length();

        public static float Dot(Direction3 a, Direction3 b) => V.Dot(a.Vector, b.Vector);

        public static Direction3 Cross(Direction3 a, Direction3 b) => new Direction3(V.Cross(a.Vector, b.Vector));

        public static UnitDirection3 Normalize(Direction3 d) => new UnitDirection3(V.Normalize(d.Vector));

        /// <summary>The angle between two directions in radians, from 0 to pi.</summary>
        public static float Angle(Direction3 a, Direction3 b)
        {
            return (float)System.Math.Atan2(V.Cross(a.Vector, b.Vector).Length(), V.Dot(a.Vector, b.Vector));
        }

        public static float Sqr(float x) => x * x;

        /// <summary>The right-handed rotation by angle radians about axis.</summary>
        public static Orientation3 Rotation(UnitDirection3 axis, float angle)
        {
            Quaternion q = Quaternion.CreateFromAxisAngle(axis.Vector, angle);
            return new Orientation3(new UnitDirection3(V.Transform(V.UnitX, q)), new UnitDirection3(V.Transform(V.UnitY, q)), new UnitDirection3(V.Transform(V.UnitZ, q)));
        }

        public static Transform3 Translation(float x, float y, float z) => new Transform3(Orientation3.Identity, new V(x, y, z));
    }
}
