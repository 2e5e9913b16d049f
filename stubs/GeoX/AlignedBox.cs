/*
 * Stand-in for the GeoX geometry library of the SimpleX engine, which is not part of this
 * project: axis-aligned boxes given by their minimum corner and extent; a negative extent marks
 * the empty box.
 */
using System.Collections.Generic;
using System.Linq;
using V = System.Numerics.Vector3;

namespace Zenlelio.DortaRa.GeoX
{
    public struct AlignedBox
    {
        internal static readonly AlignedBox Empty = new AlignedBox(Position3.Zeros, new Vector3(new V(-1f)));

        public AlignedBox(Position3 minimum, Vector3 extent)
        {
            Minimum = minimum;
            Extent = extent;
        }

        internal Position3 Minimum { get; }
        internal Vector3 Extent { get; }

        internal bool IsEmpty => Extent.Vector.X < 0f || Extent.Vector.Y < 0f || Extent.Vector.Z < 0f;
        internal Position3 Center => new Position3(Minimum.Vector + 0.5f * Extent.Vector);
        internal float Radius => 0.5f * Extent.Vector.Length();

        internal IEnumerable<Position3> Corners
        {
            get
            {
                V min = Minimum.Vector, max = Minimum.Vector + Extent.Vector;
                for (int i = 0; i < 8; i++)
                {
                    yield return new Position3((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
                }
            }
        }

        internal static AlignedBox Of(IEnumerable<Position3> points)
        {
            V min = new V(float.MaxValue), max = new V(float.MinValue);
            bool any = false;
            foreach (Position3 p in points)
            {
                min = V.Min(min, p.Vector);
                max = V.Max(max, p.Vector);
                any = true;
            }
            return any ? new AlignedBox(new Position3(min), new Vector3(max - min)) : Empty;
        }
    }

    public static class AlignedBoxBuilder
    {
        /// <summary>The smallest box that holds all given boxes; empty boxes add nothing.</summary>
        public static AlignedBox ComputeAlignedBox(IEnumerable<AlignedBox> boxes)
        {
            return AlignedBox.Of(boxes.Where(box => !box.IsEmpty).SelectMany(box => box.Corners));
        }
    }
}
