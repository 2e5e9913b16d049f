/*
 * Lets a mouse drag rotate an orientation with a trackball centered at Center. When
 * TrackballVisible is set, it also draws rings and optional axis lines for the trackball in its
 * own scene branch. MouseDown takes a snapshot of the view state and starts a Trackball at the
 * pressed point. Each MouseMove maps the cursor back into model space through that snapshot and
 * stores the resulting axis and angle in Rotation, and the orientation derived from them. The
 * branch is registered with whichever SceneViewModel is attached, and the shapes are rebuilt from
 * scratch whenever a setting baked into their geometry changes.
 */
using System;
using System.Collections.Generic;
using Zenlelio.DortaRa.GeoX;
using Math = Zenlelio.DortaRa.GeoX.Math;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public sealed class TrackballOrientationEditor : SceneEditor
    {
        private const float Gain = 1.0f;

        /// <summary>
        /// Exists only between MouseDown and MouseUp; MouseMove relies on it being set whenever
        /// _ViewState is set.
        /// </summary>
        private Trackball _Trackball;

        private bool _TrackballVisible;

        /// <summary>
        /// Holds _EditorRootNode while the trackball is visible; it is created empty in the
        /// constructor, and this editor disposes it.
        /// </summary>
        private SceneBranch _EditorSceneBranch;

        /// <summary>
        /// One-element array holding _EditorSceneBranch, which is the form that SceneViewModel
        /// registration and unregistration take.
        /// </summary>
        private SceneBranch[] _SceneBranches;

        /// <summary>
        /// View state captured at MouseDown; a non-null value marks a drag in progress.
        /// </summary>
        private ViewState _ViewState;

        /// <summary>
        /// Radius handed to the Trackball at MouseDown; the drawn shapes use _ShapeRadius instead.
        /// </summary>
        private float _Radius = 1f;

        /// <summary>
        /// Size used for the ring, cone and axis geometry, independent of _Radius.
        /// </summary>
        private float _ShapeRadius = 1f;

        private bool _AxisShapesVisible = true;

        private Orientation3 _Orientation = Orientation3.Identity;

        /// <summary>
        /// Orientation captured at MouseDown; each MouseMove applies the drag's rotation to it.
        /// </summary>
        private Orientation3 _StartOrientation = Orientation3.Identity;

        private Position3 _Center = Position3.Zeros;

        /// <summary>
        /// Every shape that BuildShapes created, kept so that DisposeShapes can release them.
        /// </summary>
        private List<DynamicShape> _Shapes = new List<DynamicShape>();

        /// <summary>
        /// Parent of all editor shapes; the transformer set in UpdateShapes places the whole group
        /// at once.
        /// </summary>
        private DynamicShapeGroup _EditorRootNode = new DynamicShapeGroup();

        public TrackballOrientationEditor(RenderService renderService)
            : base(renderService)
        {
            _EditorSceneBranch = new SceneBranch(false);
            _SceneBranches = new SceneBranch[] { _EditorSceneBranch };
            BuildShapes();
        }

        public float ShapeRadius
        {
            get
            {
                return _ShapeRadius;
            }
            set
            {
                // The radius is baked into the geometry, so a change disposes and rebuilds every
                // shape; a value that Math.Equal treats as equal skips the rebuild.
                if(!Math.Equal(_ShapeRadius, value))
                {
                    this._ShapeRadius = value;
                    DisposeShapes();
                    BuildShapes();
                    UpdateShapes();
                }
            }
        }

        public float Radius
        {
            get
            {
                return _Radius;
            }
            set
            {
                if(!Math.Equal(_Radius, value))
                {
                    // Only the field changes; nothing is redrawn, and a drag already in progress
                    // keeps the old value until the next MouseDown creates a new Trackball.
                    _Radius = value;
                }
            }
        }

        public Position3 Center
        {
            get
            {
                return _Center;
            }
            set
            {
                if(this._Center != value)
                {
                    this._Center = value;
                    // A new center only moves the group through UpdateShapes; no shape is rebuilt.
                    UpdateShapes();
                }
            }
        }

        public Orientation3 Orientation
        {
            get
            {
                return _Orientation;
            }
            set
            {
                if(this._Orientation != value)
                {
                    this._Orientation = value;
                    UpdateShapes();
                }
            }
        }

        /// <summary>
        /// Axis and angle from the latest MouseMove; null until the first move, and it keeps the
        /// previous drag's value until the next move.
        /// </summary>
        public Tuple<UnitDirection3, float> Rotation
        {
            get;
            private set;
        }

        public bool TrackballVisible
        {
            get
            {
                return _TrackballVisible;
            }
            set
            {
                // The early return keeps the root node from being added to or removed from the
                // branch twice.
                if(this._TrackballVisible == value)
                {
                    return;
                }
                _TrackballVisible = value;
                if(value)
                {
                    // Showing the trackball puts the shape group into the registered branch;
                    // hiding only removes it, so the shapes stay alive for reuse.
                    _EditorSceneBranch.AddChild(_EditorRootNode);
                }
                else
                {
                    _EditorSceneBranch.RemoveChild(_EditorRootNode);
                }
                UpdateShapes();
            }
        }

        public bool AxisShapesVisible
        {
            get
            {
                return _AxisShapesVisible;
            }
            set
            {
                if(_AxisShapesVisible != value)
                {
                    // BuildShapes reads this flag to decide whether to add axis lines, so the set
                    // is rebuilt; with shapes already built, switching from true to false goes
                    // from nine shapes to six.
                    _AxisShapesVisible = value;
                    DisposeShapes();
                    BuildShapes();
                    UpdateShapes();
                }

            }
        }

        public override void MouseDown(SceneEditorMouseButtonEventArgs args)
        {
            // The press-time view state is used for the whole drag, so the cursor-to-model mapping
            // stays fixed even when the camera moves during the drag, as ViewTransformEditor makes
            // it do.
            _ViewState = SceneViewModel.ViewState;
            // Anchors the trackball at the pressed model position, with the current center and
            // radius, in Trackball.Mode.Absolute.
            _Trackball = new Trackball(args.ModelPosition, _ViewState, this._Center, this._Radius, Trackball.Mode.Absolute);
            _StartOrientation = this._Orientation;
            UpdateShapes();
            args.Handled = IsActive;
        }

        public override void MouseUp(SceneEditorMouseButtonEventArgs args)
        {
            _ViewState = null;
            _Trackball = null;
            // Clearing both fields ends the drag; the event counts as handled only while the
            // editor is active.
            args.Handled = IsActive;
        }

        public override void MouseMove(SceneEditorMouseMoveEventArgs args)
        {
            if(IsActive && _ViewState != null)
            {
                // Maps the cursor through the press-time view state and keeps the axis and angle
                // the trackball returns for it.
                Rotation = _Trackball.Rotate(ViewState.ScreenToModel(args.ScreenPosition, _ViewState));
                // Written to the field directly, skipping the Orientation setter's comparison, and
                // rebuilt from the press-time orientation on each move, so a new drag continues
                // from where the previous one ended.
                this._Orientation = Math.Rotation(Rotation.Item1, Rotation.Item2) * _StartOrientation;
                UpdateShapes();
                args.Handled = true;
            }
        }

        /// <summary>
        /// Adds three line circles, each paired with a cone mesh, and gives each pair its own
        /// FromDirections orientation (Y/X, Z/Y, X/Z); all use _ShapeRadius. With AxisShapesVisible
        /// set, three lines along local Z from -radius to +radius follow, colored red, green and
        /// blue, each sharing one pair's orientation. Every shape goes both into the group and into
        /// _Shapes.
        /// </summary>
        private void BuildShapes()
        {
            float radius = this._ShapeRadius;
            // Both builders use the render device and are reused for every shape, with one Add
            // followed by one ToShape per shape.
            IDynamicShapeBuilder<LineResource> lineShapeBuilder = DynamicShape.Create<LineResource>(RenderService.RenderDevice, true);
            IDynamicShapeBuilder<MeshResource> meshShapeBuilder = DynamicShape.Create<MeshResource>(RenderService.RenderDevice, true);
            lineShapeBuilder.Add(GeometryResourceBuilder.CreateCircle(radius, 100));
            DynamicShape shape = lineShapeBuilder.ToShape();
            shape.Appearance = new Appearance(Color3.DarkGray);
            shape.IsVisible = true;
            shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionY, Direction3.DirectionX));
            _EditorRootNode.AddChild(shape);
            _Shapes.Add(shape);
            meshShapeBuilder.Add(GeometryResourceBuilder.CreateCone(radius, 0.01f, 100));
            shape = meshShapeBuilder.ToShape();
            shape.Appearance = new Appearance(Color3.DarkGray, 10);
            shape.IsVisible = true;
            shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionY, Direction3.DirectionX));
            _EditorRootNode.AddChild(shape);
            _Shapes.Add(shape);
            lineShapeBuilder.Add(GeometryResourceBuilder.CreateCircle(radius, 100));
            shape = lineShapeBuilder.ToShape();
            shape.Appearance = new Appearance(Color3.DarkGray);
            shape.IsVisible = true;
            shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionZ, Direction3.DirectionY));
            _EditorRootNode.AddChild(shape);
            _Shapes.Add(shape);
            meshShapeBuilder.Add(GeometryResourceBuilder.CreateCone(radius, 0.01f, 100));
            shape = meshShapeBuilder.ToShape();
            shape.Appearance = new Appearance(Color3.DarkGray, 10);
            shape.IsVisible = true;
            shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionZ, Direction3.DirectionY));
            _EditorRootNode.AddChild(shape);
            _Shapes.Add(shape);
            lineShapeBuilder.Add(GeometryResourceBuilder.CreateCircle(radius, 100));
            shape = lineShapeBuilder.ToShape();
            shape.Appearance = new Appearance(Color3.DarkGray);
            shape.IsVisible = true;
            shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionX, Direction3.DirectionZ));
            _EditorRootNode.AddChild(shape);
            _Shapes.Add(shape);
            meshShapeBuilder.Add(GeometryResourceBuilder.CreateCone(radius, 0.01f, 100));
            shape = meshShapeBuilder.ToShape();
            shape.Appearance = new Appearance(Color3.DarkGray, 10);
            shape.IsVisible = true;
            shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionX, Direction3.DirectionZ));
            _EditorRootNode.AddChild(shape);
            _Shapes.Add(shape);
            if(AxisShapesVisible)
            {
                lineShapeBuilder.Add(GeometryResourceBuilder.CreateLine(new Position3(0f, 0f, -radius), new Position3(0f, 0f, radius)));
                shape = lineShapeBuilder.ToShape();
                shape.Appearance = new Appearance(Color3.Red);
                shape.IsVisible = true;
                shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionY, Direction3.DirectionX));
                _EditorRootNode.AddChild(shape);
                _Shapes.Add(shape);
                lineShapeBuilder.Add(GeometryResourceBuilder.CreateLine(new Position3(0f, 0f, -radius), new Position3(0f, 0f, radius)));
                shape = lineShapeBuilder.ToShape();
                shape.Appearance = new Appearance(Color3.Green);
                shape.IsVisible = true;
                shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionZ, Direction3.DirectionY));
                _EditorRootNode.AddChild(shape);
                _Shapes.Add(shape);
                lineShapeBuilder.Add(GeometryResourceBuilder.CreateLine(new Position3(0f, 0f, -radius), new Position3(0f, 0f, radius)));
                shape = lineShapeBuilder.ToShape();
                shape.Appearance = new Appearance(Color3.Blue);
                shape.IsVisible = true;
                shape.Transformer = new StandardTransformer(Position3.Zeros, Orientation3.FromDirections(Direction3.DirectionX, Direction3.DirectionZ));
                _EditorRootNode.AddChild(shape);
                _Shapes.Add(shape);
            }
        }

        /// <summary>
        /// Does nothing while the editor is inactive. Otherwise it places the group at _Center with
        /// identity orientation through a ScreenSizeTransformer in ModelViewMode, and asks the
        /// attached view model, if there is one, to redraw.
        /// </summary>
        private void UpdateShapes()
        {
            if(IsActive)
            {
                _EditorRootNode.Transformer = new ScreenSizeTransformer(ScalingMode.ModelViewMode, 100, this._Center, Orientation3.Identity);
                SceneViewModel?.Invalidate();
            }
        }

        protected override void Activate()
        {
            base.Activate();
            // Activation changes what is drawn, so the view is invalidated; SceneViewModel may
            // still be null at this point.
            SceneViewModel?.Invalidate();
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            SceneViewModel?.Invalidate();
        }

        protected override void OnSceneViewModelChanging()
        {
            // Unregisters from the outgoing view model before it is replaced;
            // OnSceneViewModelChanged then registers with the new one, so the branch follows the
            // editor from one model to the next.
            SceneViewModel?.UnregisterSceneBranches(_SceneBranches);
        }

        protected override void OnSceneViewModelChanged()
        {
            SceneViewModel?.RegisterSceneBranches(_SceneBranches);
        }

        protected override void Dispose(bool disposing)
        {
            // The try/finally makes base.Dispose run even if releasing the scene objects throws.
            try
            {
                if(disposing)
                {
                    if(_EditorRootNode != null)
                    {
                        // The group leaves the branch before its shapes and the group itself are
                        // disposed; each field is nulled once its object is disposed.
                        _EditorSceneBranch?.RemoveChild(_EditorRootNode);
                        DisposeShapes();
                        _EditorRootNode.Dispose();
                        _EditorRootNode = null;
                    }
                    if(_EditorSceneBranch != null)
                    {
                        _EditorSceneBranch.Dispose();
                        _EditorSceneBranch = null;
                    }
                    _SceneBranches = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void DisposeShapes()
        {
            // Disposes each shape, forgets all of them and detaches every child from the root; on
            // an empty list only ClearChildren has any effect.
            _Shapes.ForEach(s => { s.Dispose(); });
            _Shapes.Clear();
            _EditorRootNode.ClearChildren();
        }
    }
}
