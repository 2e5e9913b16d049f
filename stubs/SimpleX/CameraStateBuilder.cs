/*
 * Stand-in for the SimpleX engine, which is not part of this project: the camera operations
 * (fit, correct, rotate, pan, zoom), with real maths.
 */
using System.Linq;
using Zenlelio.DortaRa.GeoX;
using Math = Zenlelio.DortaRa.GeoX.Math;
using V = System.Numerics.Vector3;

namespace Zenlelio.DortaRa.SimpleX
{
    public static class CameraStateBuilder
    {
        /// <summary>An isometric view onto the origin, Z up.</summary>
        public static CameraState DefaultCameraState { get; } = new CameraState(new Position3(100f, 100f, 100f), Position3.Zeros, UnitDirection3.UnitDirectionZ, new ViewVolume(-100f, 100f, -100f, 100f, 1f, 1000f));

        public static CameraState Fit(CameraState camera, AlignedBox box, bool preserveViewDirection, CameraState reference)
        {
            return Fit(camera, box, false, preserveViewDirection, reference);
        }

        /// <summary>
        /// Targets the box centre and sets near and far, and unless preserveViewWindow the view
        /// window, so that the box's bounding sphere fits. The view direction and vertical
        /// direction come from reference, or from DefaultCameraState unless
        /// preserveViewDirection. An empty box leaves the camera as it is.
        /// </summary>
        public static CameraState Fit(CameraState camera, AlignedBox box, bool preserveViewWindow, bool preserveViewDirection, CameraState reference)
        {
            if (box.IsEmpty)
            {
                return camera;
            }
            CameraState direction = preserveViewDirection ? reference : DefaultCameraState;
            float radius = box.Radius > Math.FloatEps ? box.Radius : 1f;
            ViewVolume window = preserveViewWindow ? camera.ViewVolume : new ViewVolume(-radius, radius, -radius, radius, 0f, 0f);
            Position3 center = box.Center;
            return new CameraState(center + 2f * radius * direction.ViewPlaneNormal, center, direction.VerticalDirection, window.SetDepth(radius, 3f * radius));
        }

        /// <summary>Widens near and far so that the box and the rotation centre lie between them.</summary>
        public static CameraState Correct(CameraState camera, Position3 rotationCenter, AlignedBox box)
        {
            float[] depths = (box.IsEmpty ? new Position3[0] : box.Corners).Concat(new[] { rotationCenter }).Select(p => camera.ToCamera(p).Z).ToArray();
            ViewVolume v = camera.ViewVolume;
            return camera.SetViewVolume(v.SetDepth(System.Math.Min(v.Near, depths.Min()), System.Math.Max(v.Far, depths.Max())));
        }

        /// <summary>Rotates about the camera's own right, up and back axes through center.</summary>
        public static CameraState Rotate(CameraState camera, float angleX, float angleY, float angleZ, Position3 center)
        {
            Orientation3 rotation = Math.Rotation(new UnitDirection3(camera.Right), angleX) * Math.Rotation(new UnitDirection3(camera.Up), angleY) * Math.Rotation(new UnitDirection3(camera.Back), angleZ);
            return Rotate(camera, rotation, center);
        }

        public static CameraState Rotate(CameraState camera, UnitDirection3 axis, float angle, Position3 center)
        {
            return Rotate(camera, Math.Rotation(axis, angle), center);
        }

        private static CameraState Rotate(CameraState camera, Orientation3 rotation, Position3 center)
        {
            Position3 position = new Position3(center.Vector + rotation.Apply(camera.Position.Vector - center.Vector));
            Position3 target = new Position3(center.Vector + rotation.Apply(camera.Target.Vector - center.Vector));
            return new CameraState(position, target, new UnitDirection3(rotation.Apply(camera.VerticalDirection.Vector)), camera.ViewVolume);
        }

        /// <summary>Moves camera and target by dx along the right axis and dy along the up axis.</summary>
        public static CameraState Pan(CameraState camera, float dx, float dy)
        {
            Direction3 delta = new Direction3(dx * camera.Right + dy * camera.Up);
            return new CameraState(camera.Position + delta, camera.Target + delta, camera.VerticalDirection, camera.ViewVolume);
        }

        /// <summary>
        /// Divides the view window of viewState's camera by factor about the point under
        /// screenPosition, which stays under it, and gives it to current.
        /// </summary>
        public static CameraState Zoom(ViewState viewState, Position3 screenPosition, float factor, CameraState current)
        {
            V c = viewState.ScreenToCamera(screenPosition);
            ViewVolume v = viewState.CameraState.ViewVolume;
            ViewVolume zoomed = new ViewVolume(c.X + (v.Left - c.X) / factor, c.X + (v.Right - c.X) / factor, c.Y + (v.Bottom - c.Y) / factor, c.Y + (v.Top - c.Y) / factor, 0f, 0f);
            return current.SetViewVolume(zoomed.SetDepth(current.ViewVolume.Near, current.ViewVolume.Far));
        }
    }
}
