/*
 * Tests that SceneViewModelBuilder carries each setting into the SceneViewModel it builds, and
 * that it refuses to build without a render service, or with child nodes but no root.
 */
using System;
using System.Linq;
using Xunit;
using Zenlelio.DortaRa.GeoX;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    public class SceneViewModelBuilderTests
    {
        [Fact]
        public void ToSceneViewModelSetsUpTheModelFromWhatWasGiven()
        {
            RenderService service = new RenderService(RenderDeviceType.Hal, false);
            SceneBranch registered = new SceneBranch(false);
            SceneBranch root = new SceneBranch(false);
            DynamicShape child = TestScene.Sphere(service, new Position3(5f, 0f, 0f), 1f);
            SceneViewModelBuilder builder = new SceneViewModelBuilder();
            builder.SetRenderService(service);
            builder.RegisterSceneBranches(registered);
            builder.SetRoot(root);
            // The child goes under the root; the later bounds check shows this.
            builder.AddChilds(new SceneNode[] { child });
            builder.SetBackground(Color4.White);
            builder.SetAntialiasingActivated(true);
            builder.SetViewPort(320, 200);

            SceneViewModel model = builder.ToSceneViewModel();

            Assert.Same(service, model.RenderService);
            // Branches registered on the builder come before the root in SceneBranches.
            Assert.Equal(new SceneBranch[] { registered, root }, model.SceneBranches);
            // Equal bounds show that the child was added under the root.
            Assert.Equal(child.ComputeBounds(), root.ComputeBounds());
            Assert.Equal(Color4.White, model.Background);
            Assert.True(model.AntialiasingActivated);
            Assert.Equal(new ViewPort(320, 200), model.ViewPort);
            // These three flags were never set on the builder, so the model is expected to show
            // all of them by default.
            Assert.True(model.IsCoordinateSystemVisible);
            Assert.True(model.IsViewCoordinateSystemVisible);
            Assert.True(model.IsRotationCenterVisible);
        }

        [Fact]
        public void ToSceneViewModelNeedsARenderService()
        {
            InvalidOperationException exception = Assert.Throws<InvalidOperationException>(() => new SceneViewModelBuilder().ToSceneViewModel());

            Assert.Equal("RenderService not set.", exception.Message);
        }

        [Fact]
        public void ToSceneViewModelNeedsARootForChildNodesButNotWithout()
        {
            SceneViewModelBuilder builder = new SceneViewModelBuilder();
            builder.SetRenderService(new RenderService(RenderDeviceType.Hal, false));

            // With no root set, SceneBranches holds a single null entry.
            Assert.Null(builder.ToSceneViewModel().SceneBranches.Single());

            // Even an empty child array requires a root, although the same builder built a model
            // just before this call.
            builder.AddChilds(new SceneNode[0]);
            InvalidOperationException exception = Assert.Throws<InvalidOperationException>(() => builder.ToSceneViewModel());
            Assert.Equal("Root scene node not set.", exception.Message);
        }
    }
}
