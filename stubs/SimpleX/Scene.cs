/*
 * Stand-in for the SimpleX engine, which is not part of this project: the scene graph. Nodes
 * hold real geometry, so that bounds, picking and the plain renderer see it. A node's IsVisible
 * of null inherits its parent's visibility; null nodes in a list are passed over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.DortaRa.GeoX;

namespace Zenlelio.DortaRa.SimpleX
{
    public abstract class SceneNode : IDisposable
    {
        public bool? IsVisible { get; set; }

        public Transformer Transformer { get; set; }

        internal virtual IEnumerable<SceneNode> Children => Enumerable.Empty<SceneNode>();

        internal virtual IEnumerable<ShapePart> Parts => Enumerable.Empty<ShapePart>();

        /// <summary>The bounds of this node and its children, its transformer applied.</summary>
        public AlignedBox ComputeBounds() => SceneWalker.Bounds(new[] { this }, false);

        public virtual void Dispose()
        {
        }
    }

    public class SceneBranch : SceneNode
    {
        private readonly List<SceneNode> _Children = new List<SceneNode>();

        public SceneBranch(bool isStatic)
        {
        }

        internal override IEnumerable<SceneNode> Children => _Children;

        public void AddChild(SceneNode node) => _Children.Add(node);
        public void AddChildren(IEnumerable<SceneNode> nodes) => _Children.AddRange(nodes);
        public void RemoveChild(SceneNode node) => _Children.Remove(node);
        public void ClearChildren() => _Children.Clear();
    }

    /// <summary>The branch of nodes that move with the camera, such as lights.</summary>
    public sealed class ViewMount : SceneBranch
    {
        public ViewMount()
            : base(false)
        {
        }
    }

    public sealed class DynamicShapeGroup : SceneBranch
    {
        public DynamicShapeGroup()
            : base(false)
        {
        }
    }

    public enum LightType
    {
        Directional
    }

    public sealed class LightSource : SceneNode
    {
        public LightSource(LightType type)
        {
        }
    }

    /// <summary>Plain: holds its nodes and settings; the stand-in renderer draws no layers.</summary>
    public sealed class SceneLayer : IDisposable
    {
        private readonly List<SceneNode> _Nodes = new List<SceneNode>();

        public SceneLayer(int priority)
        {
        }

        public bool? IsVisible { get; set; }
        public Appearance Appearance { get; set; }

        public void AddNodes(IEnumerable<SceneNode> nodes) => _Nodes.AddRange(nodes);

        public void Dispose() => _Nodes.Clear();
    }

    public sealed class BoundingBoxBuilder
    {
        private readonly bool _VisibleOnly;
        private readonly List<SceneNode> _Nodes = new List<SceneNode>();

        public BoundingBoxBuilder(bool visibleOnly)
        {
            _VisibleOnly = visibleOnly;
        }

        public BoundingBoxBuilder Add(IEnumerable<SceneBranch> branches)
        {
            _Nodes.AddRange(branches);
            return this;
        }

        public AlignedBox ToBounds() => SceneWalker.Bounds(_Nodes, _VisibleOnly);
    }

    /// <summary>Lines between positions: index pairs.</summary>
    internal sealed class Geometry
    {
        internal Geometry(Position3[] positions, int[] edges)
        {
            Positions = positions;
            Edges = edges;
        }

        internal Position3[] Positions { get; }
        internal int[] Edges { get; }

        internal Geometry Transform(Transform3 transform) => new Geometry(Positions.Select(transform.Apply).ToArray(), Edges);
    }

    internal sealed class ShapePart
    {
        internal ShapePart(Appearance appearance, Geometry geometry)
        {
            Appearance = appearance;
            Geometry = geometry;
        }

        internal Appearance Appearance { get; }
        internal Geometry Geometry { get; }
    }

    internal static class SceneWalker
    {
        /// <summary>Hands each part to visit with the path to its node and the node's model transform.</summary>
        internal static void Walk(IEnumerable<SceneNode> nodes, bool visibleOnly, Action<SceneNode[], Transform3, ShapePart> visit)
        {
            Walk(nodes, visibleOnly, true, Transform3.Identity, new SceneNode[0], visit);
        }

        private static void Walk(IEnumerable<SceneNode> nodes, bool visibleOnly, bool parentVisible, Transform3 parent, SceneNode[] parentPath, Action<SceneNode[], Transform3, ShapePart> visit)
        {
            foreach (SceneNode node in nodes.Where(n => n != null))
            {
                bool visible = node.IsVisible ?? parentVisible;
                if (visibleOnly && !visible)
                {
                    continue;
                }
                Transform3 transform = node.Transformer == null ? parent : parent.Combine(node.Transformer.Transform);
                SceneNode[] path = parentPath.Concat(new[] { node }).ToArray();
                foreach (ShapePart part in node.Parts)
                {
                    visit(path, transform, part);
                }
                Walk(node.Children, visibleOnly, visible, transform, path, visit);
            }
        }

        internal static AlignedBox Bounds(IEnumerable<SceneNode> nodes, bool visibleOnly)
        {
            List<Position3> positions = new List<Position3>();
            Walk(nodes, visibleOnly, (path, transform, part) => positions.AddRange(part.Geometry.Positions.Select(transform.Apply)));
            return AlignedBox.Of(positions);
        }
    }
}
