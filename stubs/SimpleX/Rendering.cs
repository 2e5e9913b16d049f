/*
 * Stand-in for the SimpleX engine, which is not part of this project: the scene renderer and the
 * picker. The renderer is plain: it clears the target to its background and draws the edges of
 * each visible shape as 1-pixel lines in the shape's colour, with no shading and no depth test.
 * The picker is real: it casts the view ray through the pixel against each visible shape's bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlelio.DortaRa.GeoX;
using Math = Zenlelio.DortaRa.GeoX.Math;
using V = System.Numerics.Vector3;

namespace Zenlelio.DortaRa.SimpleX
{
    public enum FillMode
    {
        Solid,
        Wireframe
    }

    public sealed class StandardSceneRenderer : IDisposable
    {
        private readonly RenderDevice _Device;

        public StandardSceneRenderer(RenderDevice device)
        {
            _Device = device;
        }

        /// <summary>Plain: every fill mode draws edges.</summary>
        public FillMode FillMode { get; set; }

        public void Run(AnimationState animationState, View view, ViewMap viewMap, PrimaryRenderTarget renderTarget, IEnumerable<SceneNode> sceneNodes)
        {
            renderTarget.Activate();
            try
            {
                renderTarget.Clear();
                PrimarySurfaceRenderTarget surface = _Device.ActiveTarget;
                if (surface == null)
                {
                    return;
                }
                ViewState state = view.GetState();
                using (Graphics graphics = Graphics.FromImage(surface.Bitmap))
                {
                    SceneWalker.Walk(sceneNodes, true, (path, transform, part) => Draw(graphics, state, transform, part));
                }
            }
            finally
            {
                renderTarget.Deactivate();
            }
        }

        private static void Draw(Graphics graphics, ViewState state, Transform3 transform, ShapePart part)
        {
            Color3 color = part.Appearance?.Color ?? Color3.FromRgb(255, 255, 255);
            PointF[] points = part.Geometry.Positions.Select(p => state.ModelToScreen(transform.Apply(p))).Select(p => new PointF(p.X, p.Y)).ToArray();
            using (Pen pen = new Pen(Color.FromArgb(color.R, color.G, color.B), 1f))
            {
                int[] edges = part.Geometry.Edges;
                for (int i = 0; i + 1 < edges.Length; i += 2)
                {
                    PointF a = points[edges[i]], b = points[edges[i + 1]];
                    // GDI+ refuses coordinates far outside any surface.
                    if (new[] { a.X, a.Y, b.X, b.Y }.All(c => System.Math.Abs(c) < 1e6f))
                    {
                        graphics.DrawLine(pen, a, b);
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class ColorCodePickSceneRenderer : IDisposable
    {
        public ColorCodePickSceneRenderer(RenderDevice device)
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class PickResult
    {
        internal PickResult(Position3 screenPosition, Position3 modelPosition, SceneNode[] nodes)
        {
            ScreenPosition = screenPosition;
            ModelPosition = modelPosition;
            Nodes = nodes;
        }

        /// <summary>The pixel and the depth of the hit, 0 at near to 1 at far.</summary>
        public Position3 ScreenPosition { get; }
        public Position3 ModelPosition { get; }

        /// <summary>The path from the top node to the hit shape; empty on a miss.</summary>
        public SceneNode[] Nodes { get; }
    }

    public sealed class ColorCodePicker : IDisposable
    {
        public ColorCodePicker(RenderDevice device)
        {
        }

        /// <summary>
        /// The nearest visible shape whose bounds the view ray through the pixel meets; a miss
        /// gives the pixel at the depth of the camera target and no nodes.
        /// </summary>
        public PickResult PerformPick(ColorCodePickSceneRenderer renderer, Point position, int radius, AnimationState animationState, View view, ViewMap viewMap, IEnumerable<SceneNode> sceneNodes)
        {
            ViewState state = view.GetState();
            V origin = ViewState.ScreenToModel(new Position3(position.X, position.Y, 0f), state).Vector;
            V ray = ViewState.ScreenToModel(new Position3(position.X, position.Y, 1f), state).Vector - origin;
            float nearest = state.ModelToScreen(state.CameraState.Target).Z;
            SceneNode[] nodes = new SceneNode[0];
            SceneWalker.Walk(sceneNodes, true, (path, transform, part) =>
            {
                AlignedBox box = AlignedBox.Of(part.Geometry.Positions.Select(transform.Apply));
                float hit = Intersect(origin, ray, box.Minimum.Vector, box.Minimum.Vector + box.Extent.Vector);
                if (hit <= 1f && (nodes.Length == 0 || hit < nearest))
                {
                    nearest = hit;
                    nodes = path;
                }
            });
            Position3 screen = new Position3(position.X, position.Y, nearest);
            return new PickResult(screen, ViewState.ScreenToModel(screen, state), nodes);
        }

        /// <summary>The first ray parameter from 0 at which the ray meets the box, or infinity.</summary>
        private static float Intersect(V origin, V ray, V min, V max)
        {
            float enter = 0f, leave = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Component(origin, axis), d = Component(ray, axis), low = Component(min, axis), high = Component(max, axis);
                if (System.Math.Abs(d) < Math.FloatEps)
                {
                    if (o < low || o > high)
                    {
                        return float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (low - o) / d, t2 = (high - o) / d;
                enter = System.Math.Max(enter, System.Math.Min(t1, t2));
                leave = System.Math.Min(leave, System.Math.Max(t1, t2));
            }
            return enter <= leave ? enter : float.PositiveInfinity;
        }

        private static float Component(V v, int axis) => axis == 0 ? v.X : axis == 1 ? v.Y : v.Z;

        public void Dispose()
        {
        }
    }
}
