/*
 * Gathers settings for a SceneViewModel and builds it in one step. Setters only store values;
 * nothing touches the render device until ToSceneViewModel. That method needs a render service,
 * and a root branch whenever child nodes were queued. The root is registered after all other
 * branch collections and then receives the queued child nodes; queued editors are pushed onto the
 * new model's editor stack in the order they were added.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public sealed class SceneViewModelBuilder
    {
        #region Attributes
        RenderService _RenderService;
        SceneBranch _Root;
        bool _AntiAliasingActivated;
        Color4 _Background;

        List<IEnumerable<SceneBranch>> _SceneBranches = new List<IEnumerable<SceneBranch>>();
        List<IEnumerable<SceneNode>> _ChildNodes = new List<IEnumerable<SceneNode>>();
        List<SceneEditor> _Editors = new List<SceneEditor>();
        /// <summary>
        /// A 100 × 100 viewport is used unless SetViewPort is called.
        /// </summary>
        ViewPort _ViewPort = new ViewPort(100, 100);
        #endregion

        #region Constructors
        public SceneViewModelBuilder()
        {
        }
        #endregion

        #region Methods
        public void AddChilds(IEnumerable<SceneNode> childNodes)
        {
            _ChildNodes.Add(childNodes);
        }
        public void AddEditor(SceneEditor instance)
        {
            _Editors.Add(instance);
        }
        
        public void SetRenderService(RenderService renderService)
        {
            _RenderService = renderService;
        }
        public void SetViewPort(uint width, uint height)
        {
            _ViewPort = new ViewPort(width, height);
        }
        public void SetAntialiasingActivated(bool antiAliasingActivated)
        {
            _AntiAliasingActivated = antiAliasingActivated;
        }
        public void SetBackground(Color4 value)
        {
            _Background = value;
        }
        public void SetRoot(SceneBranch root)
        {
            _Root = root;
        }
        /// <summary>
        /// The cast sends the array to the IEnumerable overload; without it, overload resolution
        /// would pick this params method again and recurse.
        /// </summary>
        public void RegisterSceneBranches(params SceneBranch[] sceneBranches)
        {
            RegisterSceneBranches((IEnumerable<SceneBranch>)sceneBranches);
        }
        public void RegisterSceneBranches(IEnumerable<SceneBranch> sceneBranches)
        {
            _SceneBranches.Add(sceneBranches);
        }
        public SceneViewModel ToSceneViewModel()
        {
            // A missing root is allowed only when no child nodes were queued, since those nodes
            // are attached to the root.
            ExceptionHelper.ThrowInvalidOperationExceptionIf(_RenderService == null, "RenderService not set.");
            ExceptionHelper.ThrowInvalidOperationExceptionIf(_Root == null && _ChildNodes.Count != 0, "Root scene node not set.");

            // 1. Create scene view model
            var model = new SceneViewModel(_RenderService);

            // 2. Initialize scene view model
            model.SetViewPort(_ViewPort);
            // Collections are registered in the order they were given, which sets their order in
            // rendering, picking and fitting.
            foreach (var branch in _SceneBranches)
                model.RegisterSceneBranches(branch);

            model.RegisterSceneBranches(new[] { _Root });
            // All three marker overlays are switched on no matter what the builder was told.
            model.IsCoordinateSystemVisible = true;
            model.IsRotationCenterVisible = true;
            model.IsViewCoordinateSystemVisible = true;
            model.AntialiasingActivated = _AntiAliasingActivated;
            model.Background = _Background;

            // Children are added after the root is registered; the model enumerates branches on
            // each walk, so it sees them.
            _ChildNodes.ForEach(childNodes => _Root.AddChildren(childNodes));
            _Editors.ForEach(editor => model.Editors.Push(editor));

            return model;
        }
        #endregion
    }
}
