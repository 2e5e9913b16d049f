/*
 * Stand-in for the SimpleX engine, which is not part of this project: shapes, their builders and
 * geometry resources with real vertices. A mesh keeps the edges of its triangles, since the plain
 * renderer draws edges only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.DortaRa.GeoX;

namespace Zenlelio.DortaRa.SimpleX
{
    internal interface IGeometryResource
    {
        Geometry Geometry { get; }
    }

    /// <summary>Triangles; each corner gives the edge to the next corner of its triangle.</summary>
    public sealed class MeshResource : IGeometryResource
    {
        private readonly Geometry _Geometry;

        internal MeshResource(Position3[] positions, IList<int> triangles)
        {
            _Geometry = new Geometry(positions, Enumerable.Range(0, triangles.Count).SelectMany(i => new[] { triangles[i], triangles[i / 3 * 3 + (i + 1) % 3] }).ToArray());
        }

        Geometry IGeometryResource.Geometry => _Geometry;
    }

    public sealed class LineResource : IGeometryResource
    {
        private readonly Geometry _Geometry;

        internal LineResource(Position3[] positions, int[] segments)
        {
            _Geometry = new Geometry(positions, segments);
        }

        Geometry IGeometryResource.Geometry => _Geometry;
    }

    public static class GeometryResourceBuilder
    {
        /// <summary>A sphere about the origin: stacks from the -Z to the +Z pole, slices around Z.</summary>
        public static MeshResource CreateSphere(float radius, uint slices, uint stacks)
        {
            return Rings(stacks, slices, k => radius * (float)System.Math.Sin(System.Math.PI * k / stacks), k => -radius * (float)System.Math.Cos(System.Math.PI * k / stacks));
        }

        /// <summary>A cone with its base about the origin in the XY plane and its tip at Z = height.</summary>
        public static MeshResource CreateCone(float radius, float height, uint slices)
        {
            return Rings(1, slices, k => k == 0 ? radius : 0f, k => k * height);
        }

        /// <summary>A truncated cone along Z from radius bottomRadius at 0 to topRadius at length.</summary>
        public static MeshResource CreateCone(float bottomRadius, float topRadius, float length, uint stacks, uint slices)
        {
            return Rings(stacks, slices, k => bottomRadius + (topRadius - bottomRadius) * k / stacks, k => length * k / stacks);
        }

        /// <summary>A circle about the origin in the XY plane.</summary>
        public static LineResource CreateCircle(float radius, uint segments)
        {
            Position3[] positions = Enumerable.Range(0, (int)segments).Select(i => Circle(radius, 0f, i, segments)).ToArray();
            return new LineResource(positions, Enumerable.Range(0, (int)segments).SelectMany(i => new[] { i, (i + 1) % (int)segments }).ToArray());
        }

        public static LineResource CreateLine(Position3 start, Position3 end)
        {
            return new LineResource(new[] { start, end }, new[] { 0, 1 });
        }

        private static Position3 Circle(float radius, float z, int i, uint segments)
        {
            double angle = 2.0 * System.Math.PI * i / segments;
            return new Position3(radius * (float)System.Math.Cos(angle), radius * (float)System.Math.Sin(angle), z);
        }

        /// <summary>Rings 0 to rings about the Z axis, joined by two triangles for each quad.</summary>
        private static MeshResource Rings(uint rings, uint slices, Func<int, float> radius, Func<int, float> z)
        {
            int n = (int)slices;
            Position3[] positions = Enumerable.Range(0, (int)rings + 1).SelectMany(k => Enumerable.Range(0, n).Select(i => Circle(radius(k), z(k), i, slices))).ToArray();
            List<int> triangles = new List<int>();
            for (int k = 0; k < rings; k++)
            {
                for (int i = 0; i < n; i++)
                {
                    int a = k * n + i, b = k * n + (i + 1) % n;
                    triangles.AddRange(new[] { a, b, b + n, a, b + n, a + n });
                }
            }
            return new MeshResource(positions, triangles);
        }
    }

    public sealed class DynamicShape : SceneNode
    {
        private readonly Geometry[] _Geometries;

        internal DynamicShape(Geometry[] geometries, Appearance appearance)
        {
            _Geometries = geometries;
            Appearance = appearance;
        }

        public Appearance Appearance { get; set; }

        internal override IEnumerable<ShapePart> Parts => _Geometries.Select(geometry => new ShapePart(Appearance, geometry));

        public static IDynamicShapeBuilder<T> Create<T>(RenderDevice device, bool isStatic)
        {
            return new DynamicShapeBuilder<T>();
        }
    }

    public interface IDynamicShapeBuilder<T>
    {
        DynamicShapeBuilder<T> Add(T resource);

        DynamicShape ToShape();
    }

    /// <summary>Collects resources; ToShape takes those added since the last ToShape.</summary>
    public sealed class DynamicShapeBuilder<T> : IDynamicShapeBuilder<T>
    {
        private readonly List<Geometry> _Geometries = new List<Geometry>();
        private Appearance _Appearance;

        internal DynamicShapeBuilder()
        {
        }

        public DynamicShapeBuilder<T> Add(T resource)
        {
            _Geometries.Add(((IGeometryResource)resource).Geometry);
            return this;
        }

        public DynamicShapeBuilder<T> SetAppearance(Appearance appearance)
        {
            _Appearance = appearance;
            return this;
        }

        public DynamicShape ToShape()
        {
            DynamicShape shape = new DynamicShape(_Geometries.ToArray(), _Appearance);
            _Geometries.Clear();
            return shape;
        }

        public static explicit operator DynamicShape(DynamicShapeBuilder<T> builder) => builder.ToShape();
    }

    public sealed class StaticShapeGroup : SceneNode
    {
        private readonly ShapePart[] _Parts;

        internal StaticShapeGroup(ShapePart[] parts)
        {
            _Parts = parts;
        }

        internal override IEnumerable<ShapePart> Parts => _Parts;

        public static StaticShapeGroupBuilder<T> Create<T>(RenderDevice device, bool isStatic)
        {
            return new StaticShapeGroupBuilder<T>();
        }
    }

    /// <summary>
    /// Bakes each added resource into the current shape, transformed by the orientation that
    /// SetTransform gave and then by the pushed transforms, innermost first.
    /// </summary>
    public sealed class StaticShapeGroupBuilder<T>
    {
        private readonly List<ShapePart> _Parts = new List<ShapePart>();
        private readonly Stack<Transform3> _Stack = new Stack<Transform3>();
        private Appearance _Appearance;
        private Transform3 _Transform = Transform3.Identity;

        internal StaticShapeGroupBuilder()
        {
        }

        public void NewShape(Appearance appearance)
        {
            _Appearance = appearance;
            _Stack.Clear();
            _Transform = Transform3.Identity;
        }

        public void SetTransform(Orientation3 orientation) => _Transform = new Transform3(orientation, default(System.Numerics.Vector3));

        public void PushApplyTransform(Transform3 transform)
        {
            _Stack.Push(_Transform);
            _Transform = _Transform.Combine(transform);
        }

        public void PopTransform() => _Transform = _Stack.Pop();

        public void Add(T resource) => _Parts.Add(new ShapePart(_Appearance, ((IGeometryResource)resource).Geometry.Transform(_Transform)));

        public StaticShapeGroup ToShapeGroup() => new StaticShapeGroup(_Parts.ToArray());
    }
}
