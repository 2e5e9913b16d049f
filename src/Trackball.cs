/*
 * Turns pointer positions into rotations by mapping each onto a virtual sphere of the given radius
 * around center, as seen along the camera's view direction. The constructor maps the start
 * position once. Each Rotate call maps the new position and returns the axis and angle that carry
 * the reference point to it. In Incremental mode the reference moves to each new point, so results
 * are step deltas; in Absolute mode it stays at the start, so results are totals from the press.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System;
    using GeoX;
    using Math = GeoX.Math;

    public sealed class Trackball
    {
        #region Constants and Fields

        private readonly ViewState _ViewState;

        private readonly Position3 _Center;

        private readonly float _Radius;

        private readonly float _Gain;

        private readonly Mode _Mode;

        #endregion

        #region Constructors and Destructors

        public Trackball(Position3 startModelPosition, ViewState viewState, Position3 center, float radius, Mode mode = Mode.Incremental)
        {
            _Center = center;
            _Radius = radius;
            _Mode = mode;
            _Gain = 1f;
            _ViewState = viewState;

            _OldTrackPosition = this.ProjectToTrackball(startModelPosition);
        }

        /// <summary>
        /// Describes a rotation in the scene.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// The rotation applies to the previous rotation.
            /// </summary>
            Incremental,

            /// <summary>
            /// The rotation refers to the start position.
            /// </summary>
            Absolute
        }

        #endregion

        /// <summary>
        /// Reference sphere point for Rotate, set in the constructor and, in Incremental mode only,
        /// replaced on every call.
        /// </summary>
        private Position3 _OldTrackPosition;
        #region Public Methods and Operators

        public Tuple<UnitDirection3, float> Rotate(Position3 modelPosition)
        {
            Position3 trackPosition = this.ProjectToTrackball(modelPosition);

            Direction3 oldDirection = _OldTrackPosition - _Center;
            Direction3 currentDirection = trackPosition - _Center;
            Direction3 rotationAxis = Math.Cross(oldDirection, currentDirection);            
            float rotationAxisLength = Math.Norm2(rotationAxis);

            // The reference advances before the threshold test, so an incremental move too small
            // to count is dropped rather than carried into the next call.
            if (_Mode == Mode.Incremental)
            {
                _OldTrackPosition = trackPosition;
            }

            // At or below this Norm2 of the cross product the two directions count as parallel and
            // give no usable axis; the fallback is a zero turn about Z.
            if (rotationAxisLength > 0.01f)
            {
                return new Tuple<UnitDirection3, float>(Math.Normalize(rotationAxis), _Gain * Math.Angle(oldDirection, currentDirection));
            }

            return new Tuple<UnitDirection3, float>(UnitDirection3.UnitDirectionZ, 0f);
        }

        /// <summary>
        /// Casts a ray from the point on the camera plane along the view direction and returns its
        /// near hit on the sphere. For example, with center at the origin, radius 1 and view
        /// direction (0,0,-1), the point (0.6,0,5) gives a=5, b=25.36, r2=0.64, s=4.2 and the hit
        /// (0.6,0,0.8).
        /// </summary>
        private Position3 ProjectToTrackball(Position3 position)
        { 
            position = ProjectToCameraPlane(position, _ViewState.CameraState);

            UnitDirection3 viewDirection = -_ViewState.CameraState.ViewPlaneNormal;
            Direction3 deltaTrackPosition = _Center - position; 

            float a = Math.Dot(deltaTrackPosition, viewDirection);                // a = (center - position) dot -v
            float b = Math.Dot(deltaTrackPosition, deltaTrackPosition);            // b = (center - position) dot (center - position)
            float r2 = Math.Sqr(a) - b + Math.Sqr(_Radius);                        // r2 = a * a - b + radius * radius
            Position3 trackPosition;
            if (r2 > 0d)
            {
                double s = a - System.Math.Sqrt(r2);                     // s = a - sqrt(r2)
                trackPosition = position + (float)s * viewDirection; // p0 = pos + s * -v
            }
            else
            {
                // The ray misses the sphere, so the ray point nearest the center is pushed out
                // onto the sphere. In the setup above, (2,0,5) gives r2=-3, nearest point (2,0,0)
                // and result (1,0,0).
                trackPosition = position + a * viewDirection;                           // p0 = pos + a * -v
                return _Center + _Radius * Math.Normalize(trackPosition - _Center);         // return center + radius * normalize(p0 - center)
            }

            return trackPosition;
        }

        /// <summary>
        /// Removes the component of (position - camera position) along the view-plane normal, the
        /// same plane projection that AxisOrientationEditor uses.
        /// </summary>
        private static Position3 ProjectToCameraPlane(Position3 position, CameraState cameraState)
        {
            return position + Math.Dot((position - cameraState.Position), -cameraState.ViewPlaneNormal) * cameraState.ViewPlaneNormal;
        }

        #endregion
    }
}
