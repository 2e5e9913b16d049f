/*
 * Camera tests on a model whose root holds a radius-2 sphere at (50, 0, 0). They cover fitting,
 * the fit and refit commands, preserving the rotation centre and view width, including coordinate
 * system shapes in a fit, explicit camera states, moving the rotation centre, and view port
 * changes. Visibility is checked by projecting points into the view volume with
 * TestScene.AssertInView.
 */
using System.Collections.Generic;
using Xunit;
using Zenlelio.DortaRa.GeoX;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    public class SceneViewModelCameraTests
    {
        private static readonly Position3 Center = new Position3(50f, 0f, 0f);

        private static void AssertDirection(UnitDirection3 expected, UnitDirection3 actual)
        {
            // Allows a small angle between the directions to absorb rounding from rotating and
            // refitting.
            Assert.InRange(Math.Angle(expected, actual), 0f, 1e-3f);
        }

        [Fact]
        public void FitSceneBringsTheRegisteredContentIntoView()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);

            model.FitScene(false, false);

            Assert.Equal(Center, model.CameraState.Target);
            Assert.Equal(Center, model.RotationCenter);
            // The six points lie 2 units from the centre along each axis, for example (48, 0, 0)
            // and (52, 0, 0).
            TestScene.AssertInView(model.ViewState, TestScene.Extremes(Center, 2f));
        }

        [Fact]
        public void FitSceneCommandKeepsTheViewDirectionAndRefitSceneCommandResetsIt()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            UnitDirection3 initial = model.CameraState.ViewPlaneNormal;
            // Turns the camera about the rotation centre so that its view direction differs from
            // the initial one.
            model.SetCameraState(CameraStateBuilder.Rotate(model.CameraState, 0.5f, 0.3f, 0f, model.RotationCenter), true);
            UnitDirection3 turned = model.CameraState.ViewPlaneNormal;

            // FitSceneCommand keeps the turned direction, while RefitSceneCommand below returns to
            // the initial one.
            model.FitSceneCommand.Execute(null);

            AssertDirection(turned, model.CameraState.ViewPlaneNormal);
            Assert.Equal(Center, model.CameraState.Target);
            TestScene.AssertInView(model.ViewState, TestScene.Extremes(Center, 2f));

            model.RefitSceneCommand.Execute(null);

            AssertDirection(initial, model.CameraState.ViewPlaneNormal);
            Assert.Equal(Center, model.RotationCenter);
            TestScene.AssertInView(model.ViewState, TestScene.Extremes(Center, 2f));
        }

        [Fact]
        public void FitSceneCanPreserveTheRotationCenterAndTheViewWindow()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            // The width is read before any fit, and the three-flag fit below must leave it
            // unchanged.
            float width = model.ViewState.ViewVolume.WidthX;

            model.FitScene(true, true, true);

            // Before any fit the rotation centre is the origin, and the first true flag keeps it
            // there while the target still moves to the sphere.
            Assert.Equal(Position3.Zeros, model.RotationCenter);
            Assert.Equal(Center, model.CameraState.Target);
            Assert.Equal(width, model.ViewState.ViewVolume.WidthX);
            TestScene.AssertInView(model.ViewState, Position3.Zeros);
        }

        [Fact]
        public void FitSceneShowsCoordinateSystemShapesPlacedAwayFromTheOrigin()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            StaticShapeGroup axes = SceneViewModelMeshes.CreateCoordinateSystem(model.RenderService.RenderDevice);
            axes.Transformer = new StandardTransformer(new Position3(0f, 0f, -40f), Orientation3.Identity);
            // The axes are added to the root after the model was built, so the fit must include
            // shapes added later.
            model.RegisterSceneBranches(new[] { new SceneBranch(false) });
            root.AddChild(axes);

            model.FitScene(false, false);

            // The tips of the three arrows, each 2.5 long.
            TestScene.AssertInView(model.ViewState, Center, new Position3(0f, 0f, -37.5f), new Position3(2.5f, 0f, -40f), new Position3(0f, 2.5f, -40f));
        }

        [Fact]
        public void SetCameraStateCorrectsTheViewVolumeUnlessTold()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            model.FitScene(false, false);
            // The camera is moved 2000 units along +z with Y as up; the target is left at the
            // fitted centre.
            CameraState far = model.CameraState.SetPosition(new Position3(50f, 0f, 2000f)).SetVerticalDirection(UnitDirection3.UnitDirectionY);
            List<object> invalidated = new List<object>();
            model.Invalidated += (sender, args) => invalidated.Add(sender);

            // With the last argument false, the state is stored exactly as given, the rotation
            // centre stays at Center, and Invalidated is still raised.
            model.SetCameraState(far, true, false);

            Assert.Equal(far, model.CameraState);
            Assert.Equal(Center, model.RotationCenter);
            Assert.NotEmpty(invalidated);

            // With the flag false, the new target at z = 1900 becomes the rotation centre, and the
            // view volume still has to reach the sphere 1900 units below it.
            model.SetCameraState(far.SetTarget(new Position3(50f, 0f, 1900f)), false);

            Assert.Equal(new Position3(50f, 0f, 1900f), model.RotationCenter);
            TestScene.AssertInView(model.ViewState, TestScene.Extremes(Center, 2f));
        }

        [Fact]
        public void RotationCenterMovesTheMarkerAndWidensTheViewVolumeToIt()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            model.FitScene(false, false);
            List<string> changed = new List<string>();
            model.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            // A point 10 units from the camera position along the view plane normal, which the
            // view volume must widen to include.
            Position3 behind = model.CameraState.Position + 10f * model.CameraState.ViewPlaneNormal;

            model.RotationCenter = behind;

            Assert.Equal(behind, model.RotationCenter);
            Assert.Contains(nameof(SceneViewModel.RotationCenter), changed);
            TestScene.AssertInView(model.ViewState, behind);
        }

        [Fact]
        public void SetViewPortReachesTheViewState()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            int invalidated = 0;
            model.Invalidated += (sender, args) => invalidated++;

            model.SetViewPort(new ViewPort(400, 100));

            Assert.Equal(new ViewPort(400, 100), model.ViewState.ViewPort);
            Assert.Equal(model.CameraState, model.ViewState.CameraState);
            // Exactly one Invalidated per view port change.
            Assert.Equal(1, invalidated);
        }
    }
}
