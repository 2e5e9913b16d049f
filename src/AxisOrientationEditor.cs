/*
 * Provides a mouse-driven gizmo that rotates an orientation about one chosen local axis. For each
 * of X, Y and Z there is a gray ring and a colored line, and all of them hang under one root node
 * whose transform holds the current center and orientation. The constructor builds the six shapes
 * once. Setting Radius rebuilds them, while Center and Orientation only re-run UpdateShapes, which
 * shows the pair for the selected axis and invalidates the view while the editor is active.
 * MouseDown records the direction from the projected center to the click, and each MouseMove turns
 * the orientation by the angle swept since the previous event. ShowAxis and HideAxis add or remove
 * the root node from the editor's scene branch, which is registered with the view model on attach.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using GeoX;

    public sealed class AxisOrientationEditor : SceneEditor
    {
        #region Constants and Fields

        /// <summary>
        /// Multiplier on the swept angle in MouseMove; at 1 the gizmo turns exactly as far as the
        /// cursor sweeps around the center.
        /// </summary>
        private const float Gain = 1f;

        /// <summary>
        /// Unit direction from the projected center to the last mouse position on the camera plane.
        /// MouseDown sets it and each MouseMove replaces it, so every move adds only the angle
        /// since the previous event.
        /// </summary>
        private UnitDirection3 _OldClickDirection;

        private SceneBranch _EditorSceneBranch;
        private DynamicShape _CircleShapeX;
        private DynamicShape _CircleShapeY;
        private DynamicShape _CircleShapeZ;
        private DynamicShape _AxisShapeX;
        private DynamicShape _AxisShapeY;
        private DynamicShape _AxisShapeZ;
        /// <summary>
        /// Single-element array holding _EditorSceneBranch, passed as-is to RegisterSceneBranches
        /// and UnregisterSceneBranches.
        /// </summary>
        private SceneBranch[] _SceneBranches;
        /// <summary>
        /// Layer that draws the three axis lines with line width 5; BuildShapes adds them to it.
        /// </summary>
        private SceneLayer _EdgeLayer;

        private float _Radius = 1f;

        /// <summary>
        /// Selected axis: only the ring and line for this axis are shown, and MouseMove rotates
        /// about it. Defaults to Z.
        /// </summary>
        private Axis _Axis = Axis.Z;

        private Orientation3 _Orientation = Orientation3.Identity;

        private Position3 _Center = Position3.Zeros;

        /// <summary>
        /// Parent of all six shapes. Its transformer carries center and orientation, so the
        /// children keep fixed local transforms.
        /// </summary>
        private DynamicShapeGroup _EditorRootNode = new DynamicShapeGroup();

        #endregion

        #region Constructors

        public AxisOrientationEditor(RenderService renderService)
            : base(renderService)
        {
            _EdgeLayer = new SceneLayer(4) {
                IsVisible = null,
                Appearance = AppearanceBuilder.Create().SetLineWidth(5)
            };
            _EditorSceneBranch = new SceneBranch(false);
            _SceneBranches = new[] { _EditorSceneBranch };
            // BuildShapes needs _EdgeLayer and _EditorRootNode to exist, so it runs last. The
            // shapes start hidden until UpdateShapes runs while the editor is active.
            this.BuildShapes();
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The root node is removed from the branch before its shapes and the root itself are
            // disposed. base.Dispose runs from finally even if a step throws, and it throws itself
            // while a view model is still attached, so Detach must come first.
            try {
                if (disposing) {
                    if (_EdgeLayer != null) {
                        _EdgeLayer.Dispose();
                        _EdgeLayer = null;
                    }

                    if (_EditorRootNode != null) {
                        _EditorSceneBranch?.RemoveChild(_EditorRootNode);
                        DisposeShapes();
                        _EditorRootNode.Dispose();
                        _EditorRootNode = null;
                    }

                    if (_EditorSceneBranch != null) {
                        _EditorSceneBranch.Dispose();
                        _EditorSceneBranch = null;
                    }

                    _SceneBranches = null;
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Disposes the six shapes, nulls their fields and clears the root's children so
        /// BuildShapes can repopulate the same root; the root and the edge layer stay alive.
        /// </summary>
        private void DisposeShapes()
        {
            _CircleShapeX?.Dispose();
            _CircleShapeX = null;

            _CircleShapeY?.Dispose();
            _CircleShapeY = null;

            _CircleShapeZ?.Dispose();
            _CircleShapeZ = null;

            _AxisShapeX?.Dispose();
            _AxisShapeX = null;

            _AxisShapeY?.Dispose();
            _AxisShapeY = null;

            _AxisShapeZ?.Dispose();
            _AxisShapeZ = null;

            _EditorRootNode.ClearChildren();
        }

        #endregion

        public float Radius
        {
            get { return _Radius; }
            set
            {
                // Radius is baked into the line geometry, so a change rebuilds every shape rather
                // than rescaling. Math.Equal skips the rebuild when the value is equal.
                if (!Math.Equal(_Radius, value))
                {
                    _Radius = value;
                    this.DisposeShapes();
                    this.BuildShapes();
                    this.UpdateShapes();
                }
            }
        }

        public Position3 Center
        {
            get { return _Center; }
            set
            {
                if (_Center != value)
                {
                    _Center = value;
                    this.UpdateShapes();
                }
            }
        }

        public Orientation3 Orientation
        {
            get { return _Orientation; }
            set
            {
                if (_Orientation != value) {
                    _Orientation = value;
                    this.UpdateShapes();
                }
            }
        }

        /// <summary>
        /// Stores the start direction for the drag that follows. The event counts as handled only
        /// while the editor is active, so inactive editors let it pass on.
        /// </summary>
        public override void MouseDown(SceneEditorMouseButtonEventArgs args)
        {
            // Remember point where mouse was clicked.
            Position3 startPosition = ProjectToCameraPlane(args.ModelPosition, this.SceneViewModel.ViewState.CameraState);

            Position3 currentCenter = ProjectToCameraPlane(_Center, this.SceneViewModel.ViewState.CameraState);

            _OldClickDirection = Math.Normalize(startPosition - currentCenter);

            this.UpdateShapes();

            args.Handled = this.IsActive;
        }

        public override void MouseUp(SceneEditorMouseButtonEventArgs args)
        {
            args.Handled = this.IsActive;
        }

        public override void MouseMove(SceneEditorMouseMoveEventArgs args)
        {
            // An inactive editor leaves Handled untouched, so StackedSceneEditor can offer the
            // move to the next editor.
            if (!this.IsActive)
            {
                return;
            }

            UnitDirection3 axisDir;

            // Picks the world direction of the selected local axis from the current orientation.
            // An Axis value outside X, Y and Z ends the method without rotating or handling the
            // event.
            switch (_Axis)
            {
                case Axis.X:
                    axisDir = _Orientation.DirectionX;
                    break;
                case Axis.Y:
                    axisDir = _Orientation.DirectionY;
                    break;
                case Axis.Z:
                    axisDir = _Orientation.DirectionZ;
                    break;
                default:
                    return;
            }

            Position3 currentPosition = ProjectToCameraPlane(args.ModelPosition, this.SceneViewModel.ViewState.CameraState);

            Position3 currentCenter = ProjectToCameraPlane(_Center, this.SceneViewModel.ViewState.CameraState);

            UnitDirection3 currentDirection = Math.Normalize(currentPosition - currentCenter);

            // The cross product of the previous and current directions points along the axis for
            // one turning sense and against it for the other. For example, old (1,0,0), new
            // (0,1,0) and axis Z give cross (0,0,1) and dot 1, so the sign is +1.
            float rotationSign = Math.Dot(Math.Cross(_OldClickDirection, currentDirection), axisDir) < 0f ? -1f : 1f;

            // Math.Angle gives the unsigned angle between the two directions, so the sign above
            // sets the turning sense.
            float angle = rotationSign * Gain * Math.Angle(_OldClickDirection, currentDirection);

            // Storing the new direction makes the rotation incremental: the next move adds only
            // the angle swept after this one.
            _OldClickDirection = currentDirection;

            // The rotation about the axis's world direction is multiplied on the left of the
            // current orientation.
            _Orientation = Math.Rotation(axisDir, angle) * _Orientation;               

            this.UpdateShapes();

            args.Handled = true;
        }

        public override void MouseWheel(SceneEditorMouseWheelEventArgs args)
        {
        }

        private void BuildShapes()
        {
            // Rings and lines are built 0.1% larger than Radius; for example, radius 2 gives
            // 2.002.
            var circleRadius = 1.001f * _Radius;

            // Generate X Circle on X Axis
            var circles = DynamicShape.Create<LineResource>(RenderService.RenderDevice, true);
            circles.Add(GeometryResourceBuilder.CreateCircle(circleRadius, 100));
            _CircleShapeX = circles.ToShape();
            _CircleShapeX.Appearance = new Appearance(Color3.DarkGray);
            _CircleShapeX.IsVisible = false;
            // Each shape gets a fixed local orientation under the root that turns the base
            // geometry onto its own axis; the root's transformer adds center and orientation on
            // top.
            _CircleShapeX.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionY, Direction3.DirectionX));
            _EditorRootNode.AddChild(_CircleShapeX);

            // Generate Y Circle on Y Axis
            circles.Add(GeometryResourceBuilder.CreateCircle(circleRadius, 100));
            _CircleShapeY = circles.ToShape();
            _CircleShapeY.Appearance = new Appearance(Color3.DarkGray);
            _CircleShapeY.IsVisible = false;
            _CircleShapeY.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionZ, Direction3.DirectionY));
            _EditorRootNode.AddChild(_CircleShapeY);

            // Generate Z Circle on Z Axis
            circles.Add(GeometryResourceBuilder.CreateCircle(circleRadius, 100));
            _CircleShapeZ = circles.ToShape();
            _CircleShapeZ.Appearance = new Appearance(Color3.DarkGray);
            _CircleShapeZ.IsVisible = false;
            _CircleShapeZ.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionX, Direction3.DirectionZ));
            _EditorRootNode.AddChild(_CircleShapeZ);



            // Generate X Axis on X            
            circles.Add(GeometryResourceBuilder.CreateLine(new Position3(0, 0, -circleRadius), new Position3(0, 0, circleRadius)));
            // The line is built along local Z from -circleRadius to +circleRadius and turned onto
            // its axis by the same local orientation as the matching ring.
            _AxisShapeX = circles.ToShape();
            _AxisShapeX.Appearance = new Appearance(Color3.Red);
            _AxisShapeX.IsVisible = false;
            _AxisShapeX.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionY, Direction3.DirectionX));
            _EditorRootNode.AddChild(_AxisShapeX);

            // Generate Y Axis on Y            
            circles.Add(GeometryResourceBuilder.CreateLine(new Position3(0, 0, -circleRadius), new Position3(0, 0, circleRadius)));
            _AxisShapeY = circles.ToShape();
            _AxisShapeY.Appearance = new Appearance(Color3.Green);
            _AxisShapeY.IsVisible = false;
            _AxisShapeY.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionZ, Direction3.DirectionY));
            _EditorRootNode.AddChild(_AxisShapeY);

            // Generate Z Axis on Z            
            circles.Add(GeometryResourceBuilder.CreateLine(new Position3(0, 0, -circleRadius), new Position3(0, 0, circleRadius)));
            _AxisShapeZ = circles.ToShape();
            _AxisShapeZ.Appearance = new Appearance(Color3.Blue);
            _AxisShapeZ.IsVisible = false;
            _AxisShapeZ.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionX, Direction3.DirectionZ));
            _EditorRootNode.AddChild(_AxisShapeZ);

            // Only the three axis lines go into the edge layer; the rings are not added to it.
            _EdgeLayer.AddNodes(new DynamicShape[] { _AxisShapeX, _AxisShapeY, _AxisShapeZ });
        }

        /// <summary>
        /// Does nothing while inactive, so changes made then appear at the next call made while
        /// active. Otherwise it shows exactly the ring and line of _Axis and places the root at
        /// _Center with _Orientation.
        /// </summary>
        private void UpdateShapes()
        {
            if (this.IsActive)
            {
                _AxisShapeX.IsVisible = _Axis == Axis.X;
                _CircleShapeX.IsVisible = _Axis == Axis.X;

                _AxisShapeY.IsVisible = _Axis == Axis.Y;
                _CircleShapeY.IsVisible = _Axis == Axis.Y;

                _AxisShapeZ.IsVisible = _Axis == Axis.Z;
                _CircleShapeZ.IsVisible = _Axis == Axis.Z;

                _EditorRootNode.Transformer = new StandardTransformer(_Center, _Orientation);

                this.SceneViewModel.Invalidate();
            }
        }

        protected override void Activate()
        {
            base.Activate();
            this.SceneViewModel?.Invalidate();
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            this.UpdateShapes();
            this.SceneViewModel?.Invalidate();
        }

        /// <summary>
        /// Runs while the old view model is still set, so the branch is unregistered from the model
        /// being left. OnSceneViewModelChanged then registers it with the new one, and a null model
        /// skips either step.
        /// </summary>
        protected override void OnSceneViewModelChanging()
        {
            this.SceneViewModel?.UnregisterSceneBranches(_SceneBranches);
        }

        protected override void OnSceneViewModelChanged()
        {
            this.SceneViewModel?.RegisterSceneBranches(_SceneBranches);
        }

        /// <summary>
        /// Removes the component of (position - camera position) along ViewPlaneNormal, giving the
        /// point on the plane through the camera perpendicular to a unit normal. For example, with
        /// the camera at the origin and normal (0,0,1), the point (2,3,5) maps to (2,3,0).
        /// </summary>
        private static Position3 ProjectToCameraPlane(Position3 position, CameraState cameraState)
        {
            return position + Math.Dot((position - cameraState.Position), -cameraState.ViewPlaneNormal) * cameraState.ViewPlaneNormal;
        }

        /// <summary>
        /// Adding the root to the editor's branch puts the gizmo into the scene; HideAxis removes
        /// it again.
        /// </summary>
        public void ShowAxis()
        {
            _EditorSceneBranch.AddChild(_EditorRootNode);
            this.UpdateShapes();
        }

        public void HideAxis()
        {
            _EditorSceneBranch.RemoveChild(_EditorRootNode);
            this.UpdateShapes();
        }

        /// <summary>
        /// Only stores the axis. MouseMove uses it at once, but visibility follows only at the next
        /// UpdateShapes, such as on MouseDown or a Center or Orientation change.
        /// </summary>
        public void SetAxis(Axis axis)
        {
            _Axis = axis;
        }
    }
}
