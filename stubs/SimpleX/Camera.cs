/*
 * Stand-in for the SimpleX engine, which is not part of this project: the camera (parallel
 * projection), view port, view and view state, with real maths. A camera's frame is right, up and
 * back, where back is the view plane normal; the view volume is given in that frame, with depth
 * measured along -back from the camera position.
 */
using System;
using Zenlelio.DortaRa.GeoX;
using Math = Zenlelio.DortaRa.GeoX.Math;
using V = System.Numerics.Vector3;

namespace Zenlelio.DortaRa.SimpleX
{
    public struct ViewVolume
    {
        public ViewVolume(float left, float right, float bottom, float top, float near, float far)
        {
            Left = left;
            Right = right;
            Bottom = bottom;
            Top = top;
            Near = near;
            Far = far;
        }

        internal float Left { get; }
        internal float Right { get; }
        internal float Bottom { get; }
        internal float Top { get; }
        internal float Near { get; }
        internal float Far { get; }

        public float WidthX => Right - Left;
        public float WidthY => Top - Bottom;

        internal ViewVolume SetDepth(float near, float far) => new ViewVolume(Left, Right, Bottom, Top, near, far);
    }

    public struct ViewPort
    {
        public ViewPort(uint width, uint height)
        {
            Width = width;
            Height = height;
        }

        public uint Width { get; }
        public uint Height { get; }

        public Position3 Center => new Position3(0.5f * Width, 0.5f * Height, 0f);
    }

    public sealed class AnimationState
    {
        public static readonly AnimationState Zero = new AnimationState(0);

        private readonly long _Frame;

        private AnimationState(long frame)
        {
            _Frame = frame;
        }

        public static AnimationState Next(AnimationState state) => new AnimationState(state._Frame + 1);
    }

    /// <summary>An immutable camera; each Set method returns a changed copy.</summary>
    public sealed class CameraState
    {
        internal CameraState(Position3 position, Position3 target, UnitDirection3 verticalDirection, ViewVolume viewVolume)
        {
            Position = position;
            Target = target;
            VerticalDirection = verticalDirection;
            ViewVolume = viewVolume;
        }

        public Position3 Position { get; }
        public Position3 Target { get; }
        internal UnitDirection3 VerticalDirection { get; }
        internal ViewVolume ViewVolume { get; }

        public UnitDirection3 ViewPlaneNormal => Math.Normalize(Position - Target);

        internal V Back => ViewPlaneNormal.Vector;
        internal V Right => V.Normalize(V.Cross(VerticalDirection.Vector, Back));
        internal V Up => V.Cross(Back, Right);

        public static CameraState Create() => CameraStateBuilder.DefaultCameraState;

        public CameraState SetPosition(Position3 position) => new CameraState(position, Target, VerticalDirection, ViewVolume);
        public CameraState SetTarget(Position3 target) => new CameraState(Position, target, VerticalDirection, ViewVolume);
        public CameraState SetVerticalDirection(UnitDirection3 direction) => new CameraState(Position, Target, direction, ViewVolume);
        public CameraState SetViewVolume(ViewVolume viewVolume) => new CameraState(Position, Target, VerticalDirection, viewVolume);

        /// <summary>Camera coordinates of a model point: x right, y up, z depth.</summary>
        internal V ToCamera(Position3 p)
        {
            V d = p.Vector - Position.Vector;
            return new V(V.Dot(d, Right), V.Dot(d, Up), -V.Dot(d, Back));
        }

        internal Position3 FromCamera(V c) => new Position3(Position.Vector + c.X * Right + c.Y * Up - c.Z * Back);

        public static bool operator ==(CameraState a, CameraState b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        public static bool operator !=(CameraState a, CameraState b) => !(a == b);

        public override bool Equals(object obj)
        {
            CameraState other = obj as CameraState;
            return !ReferenceEquals(other, null) && Position == other.Position && Target == other.Target
                && VerticalDirection.Vector == other.VerticalDirection.Vector && ViewVolume.Equals(other.ViewVolume);
        }

        public override int GetHashCode() => Position.GetHashCode() ^ Target.GetHashCode();
    }

    public sealed class View : IDisposable
    {
        public View(CameraState cameraState, ViewPort viewPort)
        {
            CameraState = cameraState;
            ViewPort = viewPort;
        }

        public CameraState CameraState { get; private set; }
        public ViewPort ViewPort { get; private set; }

        public Transform3 ModelToViewTransform
        {
            get
            {
                Orientation3 toView = new Orientation3(new UnitDirection3(CameraState.Right), new UnitDirection3(CameraState.Up), new UnitDirection3(CameraState.Back)).Transpose();
                return new Transform3(toView, -toView.Apply(CameraState.Position.Vector));
            }
        }

        public void SetCameraState(CameraState cameraState) => CameraState = cameraState;
        public void SetViewPort(ViewPort viewPort) => ViewPort = viewPort;

        public Position3 ScreenToModel(Position3 screen) => ViewState.ScreenToModel(screen, GetState());

        public ViewState GetState() => new ViewState(CameraState, ViewPort);

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A snapshot of a view. Its ViewVolume is the camera's, widened in X or Y to the view port's
    /// aspect ratio; that volume fills the view port. Screen positions are in pixels, x to the
    /// right, y down, z the depth from 0 at near to 1 at far.
    /// </summary>
    public sealed class ViewState
    {
        internal ViewState(CameraState cameraState, ViewPort viewPort)
        {
            CameraState = cameraState;
            ViewPort = viewPort;
            ViewVolume v = cameraState.ViewVolume;
            float aspect = (float)System.Math.Max(viewPort.Width, 1u) / System.Math.Max(viewPort.Height, 1u);
            float halfX = 0.5f * System.Math.Max(v.WidthX, v.WidthY * aspect);
            float halfY = halfX / aspect;
            float centerX = 0.5f * (v.Left + v.Right), centerY = 0.5f * (v.Bottom + v.Top);
            ViewVolume = new ViewVolume(centerX - halfX, centerX + halfX, centerY - halfY, centerY + halfY, v.Near, v.Far);
            UnitsPerPixel = ViewVolume.WidthX / System.Math.Max(viewPort.Width, 1u);
        }

        public CameraState CameraState { get; }
        public ViewPort ViewPort { get; }
        public ViewVolume ViewVolume { get; }
        public float UnitsPerPixel { get; }

        public static Position3 ScreenToModel(Position3 screen, ViewState viewState)
        {
            return viewState.CameraState.FromCamera(viewState.ScreenToCamera(screen));
        }

        internal V ScreenToCamera(Position3 screen)
        {
            ViewVolume v = ViewVolume;
            return new V(v.Left + screen.X / ViewPort.Width * v.WidthX, v.Top - screen.Y / ViewPort.Height * v.WidthY, v.Near + screen.Z * (v.Far - v.Near));
        }

        internal Position3 ModelToScreen(Position3 model)
        {
            ViewVolume v = ViewVolume;
            V c = CameraState.ToCamera(model);
            return new Position3((c.X - v.Left) / v.WidthX * ViewPort.Width, (v.Top - c.Y) / v.WidthY * ViewPort.Height, (c.Z - v.Near) / (v.Far - v.Near));
        }
    }

    public sealed class ViewMap
    {
        public ViewMap(ViewMount viewMount, View view)
        {
        }
    }
}
