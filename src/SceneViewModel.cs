/*
 * Manages a 3D scene view for WPF data binding. It owns a camera view, a built-in branch that
 * holds a rotation-center marker and two coordinate-system glyphs, and any number of scene branch
 * collections registered from outside. Rendering and color-code picking both walk AllSceneNodes.
 * Mouse handlers can pick under the cursor, depending on PickingMode, and pass enriched event args
 * to the active editors whenever a stored pick result exists. State changes lead to Invalidate,
 * which advances AnimationState and raises Invalidated so the host redraws; camera changes go
 * through SetCameraStateCore so the rotation center can follow the camera target.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenlelio.DortaRa.GeoX;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public sealed class SceneViewModel : ViewModelBase, IDisposable
    {
        #region Attributes
        /// <summary>
        /// Last pick result. It is kept between mouse events, so a handler whose event is not
        /// enabled in PickingMode forwards the result of the previous pick.
        /// </summary>
        PickResult _PickResult;

        /// <summary>
        /// Picks by rendering the scene with _PickRenderer and reading back the color code under
        /// the window position.
        /// </summary>
        ColorCodePicker _Picker;

        View _View;
        ViewMap _ViewMap;
        SceneBranch _InternalSceneBranch;

        /// <summary>
        /// Model-space point where the rotation-center marker sits. The marker's transformer is
        /// built from this value, so UpdateRotationCenter must run after every change to it.
        /// </summary>
        Position3 _RotationCenterPosition;
        SceneNode _RotationCenter;

        SceneNode _CoordinateSystem;
        SceneNode _ViewCoordinateSystem;

        bool _AntialiasingActivated;
        bool _AntialiasingSupported;

        /// <summary>
        /// Each entry is one registered collection, kept whole so UnregisterSceneBranches can
        /// remove the first entry equal to the enumerable it is given. The collections are
        /// enumerated again on every walk, so later changes to them show up in rendering, picking
        /// and fitting.
        /// </summary>
        readonly List<IEnumerable<SceneBranch>> _ExternalSceneBranches = new List<IEnumerable<SceneBranch>>();

        ColorCodePickSceneRenderer _PickRenderer;
        StandardSceneRenderer _StandardRenderer;
        #endregion

        #region Events
        /// <summary>
        /// Raised by every public Invalidate call, so the host can schedule a redraw.
        /// </summary>
        public event EventHandler Invalidated;
        public event EventHandler Disposing;
        #endregion
        #region Commands
        /// <summary>
        /// FitSceneCommand keeps the view direction and moves the rotation center to the fitted
        /// target; RefitSceneCommand may change the view direction as well.
        /// </summary>
        public ICommand FitSceneCommand => new RelayCommand(() => { FitScene(true, false); });
        public ICommand RefitSceneCommand => new RelayCommand(() => { FitScene(false, false); });
        #endregion
        #region Properties
        /// <summary>
        /// The fill mode lives in the standard renderer rather than in a field here. Writing the
        /// current value again does nothing and does not redraw.
        /// </summary>
        public FillMode FillMode
        {
            get { return _StandardRenderer.FillMode; }
            set
            {
                if (FillMode != value)
                {
                    _StandardRenderer.FillMode = value;
                    Invalidate();
                    RaisePropertyChanged(nameof(FillMode));
                }
            }
        }
        public SceneEditorStack Editors { get; private set; }

        Color4 _Background = Color4.Transparent;

        SceneViewPickingMode _PickingMode = SceneViewPickingMode.OnMouseDown;
        public SceneViewPickingMode PickingMode
        {
            get { return _PickingMode; }
            set { Set(ref _PickingMode, value); }
        }
        public RenderService RenderService { get; private set; }
        /// <summary>
        /// Comes from the active editor; the constructor forwards ActiveEditorChanged as a
        /// PropertyChanged for this property, so bindings follow editor switches.
        /// </summary>
        public Cursor Cursor => Editors?.ActiveEditor?.Cursor;
        public bool AntialiasingSupported
        {
            get { return _AntialiasingSupported; }
            set { Set(ref _AntialiasingSupported, value); }
        }
        public bool AntialiasingActivated
        {
            get { return _AntialiasingActivated; }
            set
            {
                // Set returns true only when the value actually changed, so only a real change
                // triggers a redraw.
                if (Set(ref _AntialiasingActivated, value))
                    Invalidate();
            }
        }

        public bool IsCoordinateSystemVisible
        {
            // IsVisible is a nullable flag, so an unset flag reads as false, and so does a missing
            // node.
            get { return _CoordinateSystem?.IsVisible ?? false; }
            set
            {
                if (_CoordinateSystem.IsVisible != value)
                {
                    _CoordinateSystem.IsVisible = value;
                    Invalidate();
                    RaisePropertyChanged();
                }
            }
        }
        public bool IsViewCoordinateSystemVisible
        {
            get { return _ViewCoordinateSystem.IsVisible ?? false; }
            set
            {
                if (_ViewCoordinateSystem.IsVisible != value)
                {
                    _ViewCoordinateSystem.IsVisible = value;
                    Invalidate();
                    RaisePropertyChanged();
                }
            }
        }
        public bool IsRotationCenterVisible
        {
            get { return _RotationCenter?.IsVisible ?? false; }
            set
            {
                if (_RotationCenter.IsVisible != value)
                {
                    _RotationCenter.IsVisible = value;
                    Invalidate();
                    RaisePropertyChanged();
                }
            }
        } 
        public Transform3 ModelToViewTransform
        {
            get { return _View.ModelToViewTransform; }
        }
        /// <summary>
        /// Moving the center rebuilds the marker's transformer, then reapplies the current camera
        /// with view-volume correction around the new center. It passes true so SetCameraStateCore
        /// does not write RotationCenter again.
        /// </summary>
        public Position3 RotationCenter
        {
            get { return _RotationCenterPosition; }
            set 
            {
                if (_RotationCenterPosition != value)
                {
                    _RotationCenterPosition = value;
                    UpdateRotationCenter();
                    SetCameraState(CameraState, true);
                    Invalidate();
                    RaisePropertyChanged();
                }
            }
        }
        public Color4 Background
        {
            get { return _Background; }
            set { Set(ref _Background, value); }
        }
        public IEnumerable<SceneBranch> SceneBranches
        {
            // Flattens every registered collection into one sequence in registration order; it
            // holds no copy.
            get { return _ExternalSceneBranches.SelectMany(branches => branches); }
        }
        
        /// <summary>
        /// Bounds from the last FitScene. Until then it is a zero-size box at the origin, and
        /// SetCameraState corrects camera states against it.
        /// </summary>
        AlignedBox _SceneBounds = new AlignedBox(Position3.Zeros, Vector3.Zeros);

        public CameraState CameraState 
        {
            get { return _View.CameraState; }
            // Applying an equal state is skipped, so no redraw or change notification follows it.
            set 
            {
                if (_View.CameraState != value)
                {
                    _View.SetCameraState(value);
                    Invalidate();
                    RaisePropertyChanged();
                }
            }
        }
        public ViewState ViewState
        {
            get { return _View.GetState(); }
        }
        public ViewPort ViewPort
        {
            get { return _View.ViewPort; }
            // Ignored once the view has been released by Dispose.
            set
            {
                if (_View != null)
                {
                    _View.SetViewPort(value);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Advanced on every invalidation and handed to both the renderer and the picker, so both
        /// see the same frame state.
        /// </summary>
        internal AnimationState AnimationState { get; private set; } = AnimationState.Zero;
        internal ViewMount ViewMount { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The renderers are created before InitializeScene, and InitializeScene builds its marker
        /// meshes on RenderService.RenderDevice. The editor stack is created last because it
        /// receives this instance.
        /// </summary>
        public SceneViewModel(RenderService renderService)
        {
            RenderService = renderService;

            _StandardRenderer = new StandardSceneRenderer(RenderService.RenderDevice);
            _PickRenderer = new ColorCodePickSceneRenderer(RenderService.RenderDevice);

            // Create the scene
            InitializeScene();

            _Picker = new ColorCodePicker(RenderService.RenderDevice);

            if (RenderService != null)
                RenderService.RenderDevice.DeviceReset += RenderDevice_DeviceReset;

            Editors = new SceneEditorStack(this);
            Editors.ActiveEditorChanged += (sender, args) => RaisePropertyChanged(nameof(Cursor));
        }
        #endregion

        /// <summary>
        /// Order: the view mount with its light, then the built-in marker branch, then every
        /// external branch in registration order.
        /// </summary>
        internal IEnumerable<SceneNode> AllSceneNodes
        {
            get
            {
                yield return ViewMount;
                yield return _InternalSceneBranch;
                foreach (var n in _ExternalSceneBranches.SelectMany(b => b)) yield return n;
            }
        }

        #region Methods
        public void FitScene(bool preserveViewDirection, bool preserveRotationCenter)
        {
            FitScene(false, preserveViewDirection, preserveRotationCenter);
        }
        /// <summary>
        /// Bounds are built from the external branches only; the marker, glyphs and view mount are
        /// left out. The fitted state is applied first, moving the rotation center to its target
        /// unless asked not to. It is then corrected around that possibly new center while the
        /// center stays put. The redraw comes from the CameraState setter, which invalidates only
        /// when a state really changes.
        /// </summary>
        public void FitScene(bool preserveViewWindow, bool preserveViewDirection, bool preserveRotationCenter)
        {
            _SceneBounds = new BoundingBoxBuilder(true).Add(_ExternalSceneBranches.SelectMany(enumerable => enumerable)).ToBounds();
            SetCameraStateCore(CameraStateBuilder.Fit(CameraState, _SceneBounds, preserveViewWindow, preserveViewDirection, CameraState), preserveRotationCenter);
            SetCameraStateCore(CameraStateBuilder.Correct(CameraState, RotationCenter, _SceneBounds), true);
        }
        /// <summary>
        /// By default the state is first corrected against RotationCenter and _SceneBounds, then
        /// applied. It then invalidates even if the state was unchanged.
        /// </summary>
        public void SetCameraState(CameraState cameraState, bool preserveRotationCenter, bool correctViewVolume = true)
        {
            if (correctViewVolume)
                cameraState = CameraStateBuilder.Correct(cameraState, RotationCenter, _SceneBounds);
            SetCameraStateCore(cameraState, preserveRotationCenter);
            Invalidate();
        }
        /// <summary>
        /// When the rotation center is not preserved, the RotationCenter setter runs and calls
        /// SetCameraState with preserveRotationCenter true. That nested call stops after one level.
        /// </summary>
        private void SetCameraStateCore(CameraState cameraState, bool preserveRotationCenter)
        {
            CameraState = cameraState;

            if (!preserveRotationCenter)
                RotationCenter = cameraState.Target;
        }
        public void SetViewPort(ViewPort viewPort)
        {
            ViewPort = viewPort;
        }

        public void Invalidate()
        {
            Invalidate(true);
        }

        /// <summary>
        /// No duplicate check: registering the same collection twice renders, picks and fits its
        /// branches twice.
        /// </summary>
        public void RegisterSceneBranches(IEnumerable<SceneBranch> sceneBranches)
        {
            _ExternalSceneBranches.Add(sceneBranches);
        }

        public void UnregisterSceneBranches(IEnumerable<SceneBranch> sceneBranches)
        {
            _ExternalSceneBranches.Remove(sceneBranches);
        }

        /// <summary>
        /// Draws the view mount, the built-in branch and all external branches with the current
        /// view and animation state.
        /// </summary>
        public void Render(PrimaryRenderTarget renderTarget)
        {
            _StandardRenderer.Run(AnimationState, _View, _ViewMap, renderTarget, AllSceneNodes);
        }
        #endregion

        #region Event Handling
        private void RenderDevice_DeviceReset(RenderDevice device, RenderDeviceResetEventArgs args)
        {
            Invalidate();
        }
        #endregion
        #region Interaction Handling
        public void OnMouseDown(SceneViewModelMouseButtonEventArgs args)
        {
            // PickingMode is a flag set, so a bitwise test lets several events pick at once.
            if ((PickingMode & SceneViewPickingMode.OnMouseDown) == SceneViewPickingMode.OnMouseDown)
                _PickResult = _Picker.PerformPick(_PickRenderer, args.WindowPosition.Convert(), 1, AnimationState, _View, _ViewMap, AllSceneNodes);

            // Editors are reached only while a pick result is stored; GetActiveEditors may return
            // null, and then nothing is forwarded.
            if (_PickResult != null)
                Editors.GetActiveEditors()?.MouseDown(CreateEditorMouseButtonEventArgs(args, _PickResult, false));
        }
        /// <summary>
        /// Move and up events pass reproject as true, so the event position replaces the picked
        /// screen X and Y while keeping the picked depth.
        /// </summary>
        public void OnMouseMove(SceneViewModelMouseMoveEventArgs args)
        {
            if ((PickingMode & SceneViewPickingMode.OnMouseMove) == SceneViewPickingMode.OnMouseMove)
                _PickResult = _Picker.PerformPick(_PickRenderer, args.WindowPosition.Convert(), 1, AnimationState, _View, _ViewMap, AllSceneNodes);

            if (_PickResult != null)
                Editors.GetActiveEditors()?.MouseMove(CreateEditorMouseMoveEventArgs(args, _PickResult, true));
        }
        public void OnMouseUp(SceneViewModelMouseButtonEventArgs args)
        {
            if ((PickingMode & SceneViewPickingMode.OnMouseUp) == SceneViewPickingMode.OnMouseUp)
                _PickResult = _Picker.PerformPick(_PickRenderer, args.WindowPosition.Convert(), 1, AnimationState, _View, _ViewMap, AllSceneNodes);

            if (_PickResult != null)
                Editors.GetActiveEditors()?.MouseUp(CreateEditorMouseButtonEventArgs(args, _PickResult, true));
        }
        /// <summary>
        /// Wheel events never pick and are forwarded even when no pick result exists.
        /// </summary>
        public void OnMouseWheel(SceneViewModelMouseWheelEventArgs args)
        {
            Editors.GetActiveEditors()?.MouseWheel(CreateEditorMouseWheelEventArgs(args));
        }

        private SceneEditorMouseButtonEventArgs CreateEditorMouseButtonEventArgs(SceneViewModelMouseButtonEventArgs args, PickResult pickResult, bool reproject)
        {
            // Down events use the picked screen and model positions unchanged.
            DetermineModelPosition(pickResult, args.WindowPosition, reproject, out Position3 screenPosition, out Position3 modelPosition);

            // Simulate middle Mouse Button
            MouseButtonStates middleButtonStates = MouseButtonStates.MiddleButtonSimulation(args.ButtonStates);

            return new SceneEditorMouseButtonEventArgs(args.ButtonState, args.ChangedButton, args.WindowPosition, screenPosition, modelPosition, pickResult.Nodes, middleButtonStates, args.ModifierKeys);
        }
        private SceneEditorMouseMoveEventArgs CreateEditorMouseMoveEventArgs(SceneViewModelMouseMoveEventArgs args, PickResult pickResult, bool reproject)
        {
            DetermineModelPosition(pickResult, args.WindowPosition, reproject, out Position3 screenPosition, out Position3 modelPosition);
            // Simulate middle Mouse Button
            MouseButtonStates middleButtonStates = MouseButtonStates.MiddleButtonSimulation(args.ButtonStates);

            return new SceneEditorMouseMoveEventArgs(args.WindowPosition, screenPosition, modelPosition, pickResult.Nodes, middleButtonStates, args.ModifierKeys);
        }
        private SceneEditorMouseWheelEventArgs CreateEditorMouseWheelEventArgs(SceneViewModelMouseWheelEventArgs args)
        {
            DetermineModelPosition(args.WindowPosition, out Position3 screenPosition, out Position3 modelPosition);
            MouseButtonStates middleButtonStates = MouseButtonStates.MiddleButtonSimulation(args.ButtonStates);

            return new SceneEditorMouseWheelEventArgs(args.Delta, args.WindowPosition, screenPosition, modelPosition, middleButtonStates, args.ModifierKeys);
        }

        /// <summary>
        /// Example with reproject: a pick at screen (120, 80, 0.4) and a window position of (130,
        /// 90) give screen (130, 90, 0.4), which the view then maps back to model space.
        /// </summary>
        private void DetermineModelPosition(PickResult pickResult, System.Windows.Point windowPosition, bool reproject, out Position3 screenPosition, out Position3 modelPosition)
        {
            screenPosition = pickResult.ScreenPosition;
            modelPosition = pickResult.ModelPosition;
            if (reproject)
            {
                screenPosition = new Position3((float)windowPosition.X, (float)windowPosition.Y, screenPosition.Z);
                modelPosition = _View.ScreenToModel(screenPosition);
            }
        }
        /// <summary>
        /// With no pick there is no depth, so the window point is mapped at screen depth 0.
        /// </summary>
        private void DetermineModelPosition(System.Windows.Point windowPosition, out Position3 screenPosition, out Position3 modelPosition)
        {
            screenPosition = new Position3((float)windowPosition.X, (float)windowPosition.Y, 0f);
            modelPosition = _View.ScreenToModel(screenPosition);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// AnimationState advances even when notify is false or nobody listens, so the next render
        /// or pick sees a new state.
        /// </summary>
        private void Invalidate(bool notify)
        {
            AnimationState = AnimationState.Next(AnimationState);
            if (Invalidated != null && notify)
            {
                Invalidated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Scaled to the screen in VolumeDependent mode with factor 10, so the marker keeps a
        /// steady on-screen size at the stored center.
        /// </summary>
        private void UpdateRotationCenter()
        {
            _RotationCenter.Transformer = new ScreenSizeTransformer(ScalingMode.VolumeDependent, 10, _RotationCenterPosition, Orientation3.Identity);
        }
        /// <summary>
        /// Initial camera at (100, 100, 100) aims at the origin with Z up and a ±300 view volume
        /// from 1 to 1000. The viewport is 1 × 1 until SetViewPort. The world glyph stays at the
        /// origin, scaled with the viewport width; the second glyph is pinned to the bottom-left
        /// screen corner.
        /// </summary>
        private void InitializeScene()
        {
            // Create view
            ViewMount = new ViewMount();
            ViewMount.AddChild(new LightSource(LightType.Directional));

            _View = new View((CameraState)CameraState.Create()
                                  .SetPosition(new Position3(100.0f, 100.0f, 100.0f))
                                  .SetTarget(Position3.Zeros)
                                  .SetVerticalDirection(UnitDirection3.UnitDirectionZ)
                                  .SetViewVolume(new ViewVolume(-300.0f, 300.0f, -300.0f, 300.0f, 1.0f, 1000.0f)),
                             new ViewPort(1, 1));
            // Ties the view mount, and its directional light, to the view for rendering and
            // picking.
            _ViewMap = new ViewMap(ViewMount, _View);

            _InternalSceneBranch = new SceneBranch(false);

            _RotationCenterPosition = _View.CameraState.Target;
            _RotationCenter = SceneViewModelMeshes.CreateRotationCenter(RenderService.RenderDevice);
            _RotationCenter.IsVisible = true;
            UpdateRotationCenter();
            _InternalSceneBranch.AddChild(_RotationCenter);

            _CoordinateSystem = SceneViewModelMeshes.CreateCoordinateSystem(RenderService.RenderDevice);
            _CoordinateSystem.IsVisible = true;
            _CoordinateSystem.Transformer = new ScreenSizeTransformer(ScalingMode.ViewPortWidthDependent, 0.5f, Position3.Zeros, Orientation3.Identity);
            _InternalSceneBranch.AddChild(_CoordinateSystem);

            _ViewCoordinateSystem = SceneViewModelMeshes.CreateCoordinateSystem(RenderService.RenderDevice);
            _ViewCoordinateSystem.IsVisible = true;
            _ViewCoordinateSystem.Transformer = new ScreenPositionTransformer(ScreenCornerSpecification.BottomLeft, 1f, Position3.Zeros, Orientation3.Identity);
            _InternalSceneBranch.AddChild(_ViewCoordinateSystem);
        }
        #endregion
        /// <summary>
        /// Disposing is raised first, while all state is still intact. External branches are only
        /// dropped from the list, not disposed. Unhooking DeviceReset keeps the device from calling
        /// back into this released instance.
        /// </summary>
        public void Dispose()
        {
            Disposing?.Invoke(this, EventArgs.Empty);

            Editors?.Dispose();
            Editors = null;

            _ExternalSceneBranches.Clear();

            ViewMount?.Dispose();
            ViewMount = null;

            if (_View != null)
            {
                _View.Dispose();
                _View = null;
            }
            if (_InternalSceneBranch != null)
            {
                _InternalSceneBranch.Dispose();
                _InternalSceneBranch = null;
            }

            if (_Picker != null)
            {
                _Picker.Dispose();
                _Picker = null;
            }
            if (_PickRenderer != null)
            {
                _PickRenderer.Dispose();
                _PickRenderer = null;
            }
            if (_StandardRenderer != null)
            {
                _StandardRenderer.Dispose();
                _StandardRenderer = null;
            }

            if (RenderService != null)
            {
                RenderService.RenderDevice.DeviceReset -= RenderDevice_DeviceReset;
                RenderService = null;
            }
        }
        /// <summary>
        /// MVVM Light's Cleanup runs first, then all resources are released through Dispose.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            Dispose();
        }
    }
}
