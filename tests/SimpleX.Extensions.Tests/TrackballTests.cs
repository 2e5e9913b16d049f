/*
 * Checks that Trackball turns a horizontal screen drag into a rotation about the camera's up
 * direction, with the angle measured from the drag's start in Absolute mode and from the previous
 * drag point in Incremental mode.
 */
using System;
using Xunit;
using Zenlelio.DortaRa.GeoX;
using Math = Zenlelio.DortaRa.GeoX.Math;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    /// <summary>
    /// Drags across the default camera's view, 6 model units a pixel, over a trackball of radius
    /// 200 about the origin, as TrackballOrientationEditor feeds it.
    /// </summary>
    public class TrackballTests
    {
        private static Trackball Start(ViewState state, Trackball.Mode mode)
        {
            // The drag always starts at the screen point (50, 50), converted into model space with
            // the same view state the drags use.
            return new Trackball(ViewState.ScreenToModel(new Position3(50f, 50f, 0f), state), state, Position3.Zeros, 200f, mode);
        }

        private static Tuple<UnitDirection3, float> DragTo(Trackball trackball, ViewState state, float x)
        {
            return trackball.Rotate(ViewState.ScreenToModel(new Position3(x, 50f, 0f), state));
        }

        private static void AssertRotation(ViewState state, float expectedAngle, Tuple<UnitDirection3, float> rotation)
        {
            // A drag to the right turns the ball about the camera's up direction.
            UnitDirection3 up = Math.Normalize(ViewState.ScreenToModel(new Position3(50f, 0f, 0f), state) - ViewState.ScreenToModel(new Position3(50f, 50f, 0f), state));
            // The axis comes out of float screen-to-model conversions, so it only has to lie
            // within 1e-3 radians of up, while the angle must match to 4 decimal places.
            Assert.InRange(Math.Angle(up, rotation.Item1), 0f, 1e-3f);
            Assert.Equal(expectedAngle, rotation.Item2, 4);
        }

        [Theory]
        [InlineData(Trackball.Mode.Absolute, 0.6)]
        [InlineData(Trackball.Mode.Incremental, 0.3)]
        public void RotateGivesTheAxisAndAngleOfTheDrag(Trackball.Mode mode, double secondFrom)
        {
            ViewState state = TestScene.Model(out SceneBranch root).ViewState;
            Trackball trackball = Start(state, mode);

            // Ten pixels right is 60 model units, 0.3 of the radius, so the expected angle is
            // asin(0.3), about 0.305 radians.
            AssertRotation(state, (float)System.Math.Asin(0.3), DragTo(trackball, state, 60f));
            // At x 70 the offset is 120 units, 0.6 of the radius; Absolute subtracts asin(0),
            // measured from the start, and Incremental subtracts asin(0.3), measured from the
            // previous point.
            AssertRotation(state, (float)(System.Math.Asin(0.6) - System.Math.Asin(0.6 - secondFrom)), DragTo(trackball, state, 70f));
        }

        [Fact]
        public void AMoveTooSmallForAnAxisGivesAxisZAndNoAngle()
        {
            ViewState state = TestScene.Model(out SceneBranch root).ViewState;

            // Dragging to x 50 leaves the point where it started, so there is no movement to build
            // an axis from.
            Tuple<UnitDirection3, float> rotation = DragTo(Start(state, Trackball.Mode.Absolute), state, 50f);

            Assert.Equal(UnitDirection3.UnitDirectionZ, rotation.Item1);
            Assert.Equal(0f, rotation.Item2);
        }
    }
}
