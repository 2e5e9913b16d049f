/*
 * Tests how the model reports display changes. Setting a display property to a new value raises
 * exactly one PropertyChanged with its name, and Invalidated only for properties that need a
 * redraw; setting the same value again raises nothing more. Further tests cover the order of
 * registered branches and what Dispose clears.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    public class SceneViewModelDisplayStateTests
    {
        public static IEnumerable<object[]> Changes()
        {
            // Each row holds the property name, a change to a non-default value, and whether
            // Invalidated is expected.
            Func<string, Action<SceneViewModel>, bool, object[]> row = (name, change, invalidates) => new object[] { name, change, invalidates };
            yield return row(nameof(SceneViewModel.IsCoordinateSystemVisible), model => model.IsCoordinateSystemVisible = false, true);
            yield return row(nameof(SceneViewModel.IsViewCoordinateSystemVisible), model => model.IsViewCoordinateSystemVisible = false, true);
            yield return row(nameof(SceneViewModel.IsRotationCenterVisible), model => model.IsRotationCenterVisible = false, true);
            yield return row(nameof(SceneViewModel.FillMode), model => model.FillMode = FillMode.Wireframe, true);
            yield return row(nameof(SceneViewModel.AntialiasingActivated), model => model.AntialiasingActivated = true, true);
            // Background and PickingMode change without raising Invalidated.
            yield return row(nameof(SceneViewModel.Background), model => model.Background = Color4.White, false);
            yield return row(nameof(SceneViewModel.PickingMode), model => model.PickingMode = SceneViewPickingMode.OnMouseMove, false);
        }

        [Theory]
        [MemberData(nameof(Changes))]
        public void AChangeRaisesPropertyChangedAndInvalidatesWhereTheModelRedraws(string name, Action<SceneViewModel> change, bool invalidates)
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            List<string> changed = new List<string>();
            int invalidated = 0;
            model.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            model.Invalidated += (sender, args) => invalidated++;

            change(model);

            Assert.Equal(new[] { name }, changed);
            Assert.Equal(invalidates ? 1 : 0, invalidated);

            // Repeating the same value must raise no further PropertyChanged.
            change(model);

            Assert.Single(changed);
        }

        [Fact]
        public void RegisterAndUnregisterSceneBranchesChangeSceneBranches()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            SceneBranch[] branches = { new SceneBranch(false), new SceneBranch(false) };

            model.RegisterSceneBranches(branches);

            // Branches registered after construction follow the root, in the order given.
            Assert.Equal(new[] { root, branches[0], branches[1] }, model.SceneBranches);

            model.UnregisterSceneBranches(branches);

            // Unregistering removes only the given branches and leaves the root.
            Assert.Equal(new[] { root }, model.SceneBranches);
        }

        [Fact]
        public void DisposeRaisesDisposingAndReleasesTheModel()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            int disposing = 0;
            model.Disposing += (sender, args) => disposing++;

            model.Dispose();

            Assert.Equal(1, disposing);
            // After disposal the model has released its render service and editors and emptied
            // SceneBranches.
            Assert.Null(model.RenderService);
            Assert.Null(model.Editors);
            Assert.Empty(model.SceneBranches);
        }
    }
}
