/*
 * Turns mouse drags into camera changes on the attached SceneViewModel: one button rotates, one
 * pans and one zooms, and the wheel zooms about the cursor when no button is held. MouseDown
 * records the view state and the press position. Each MouseMove rotates, pans or zooms from that
 * recorded camera using the total drag since the press. In the trackball rotation modes, a temporary
 * TrackballOrientationEditor is created at MouseDown, fed the move events and torn down at
 * MouseUp.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public sealed class ViewTransformEditor : SceneEditor
    {
        /// <summary>
        /// Scales the trackball angle only; normal rotation, panning and zooming ignore it.
        /// </summary>
        public float Gain { get; set; } = 1.0f;

        private readonly MouseButton _RotateButton;

        private readonly MouseButton _PanButton;

        private readonly MouseButton _ZoomButton;

        private Point _StartMousePosition;

        private Point _PreviousMousePosition;

        private TrackballOrientationEditor _Trackball;

        private ViewState _ViewState;
        
        /// <summary>
        /// Default mapping: the left button rotates, the middle button pans and the right button
        /// zooms.
        /// </summary>
        public ViewTransformEditor(RenderService renderService)
            : this(renderService, MouseButton.Left, MouseButton.Middle, MouseButton.Right)
        {
        }

        public ViewTransformEditor(RenderService renderService, MouseButton rotateButton, MouseButton panButton, MouseButton zoomButton)
            : base(renderService)
        {
            _RotateButton = rotateButton;
            _PanButton = panButton;
            _ZoomButton = zoomButton;
        }

        public RotationMode RotationMode { get; set; }

        public override void MouseDown(SceneEditorMouseButtonEventArgs args)
        {
            _ViewState = SceneViewModel.ViewState;
            _StartMousePosition = args.WindowPosition;
            _PreviousMousePosition = args.WindowPosition;
            if(this.RotationMode == RotationMode.Trackball || this.RotationMode == RotationMode.TrackballWithFeedback)
            {
                // A fresh editor for each drag; one left from a press still held is detached
                // first. Turning off the axis lines and setting the shape
                // radius each rebuild its shapes, while keeping it hidden leaves them out of the
                // scene until a move in TrackballWithFeedback mode.
                _Trackball?.Detach();
                _Trackball = new TrackballOrientationEditor(this.RenderService);
                _Trackball.IsActive = true;
                _Trackball.AxisShapesVisible = false;
                _Trackball.TrackballVisible = false;
                _Trackball.Center = this.SceneViewModel.RotationCenter;
                // The trackball radius is half of Norm2 over the view volume's X and Y widths at
                // press time.
                _Trackball.Radius = 0.5f * Zenlelio.DortaRa.GeoX.Math.Norm2(_ViewState.ViewVolume.WidthX, _ViewState.ViewVolume.WidthY, 0);
                _Trackball.ShapeRadius = 50.0f;
                _Trackball.Attach(this.SceneViewModel);
                // Forwarding the press starts the trackball at the same point.
                _Trackball.MouseDown(args);
            }
            args.Handled = true;
        }

        public override void MouseUp(SceneEditorMouseButtonEventArgs args)
        {
            // A release within 1 pixel (Euclidean distance) of the press counts as a click and
            // stays unhandled; a release 3 px to the right gives a length of 3, so that event is
            // handled.
            args.Handled = (_StartMousePosition - args.WindowPosition).Length > 1;

            _StartMousePosition = new Point(0, 0);
            _PreviousMousePosition = new Point(0, 0);

            // Only trackball drags create one; it is hidden, ended, detached and dropped, in that
            // order.
            if(_Trackball != null)
            {
                _Trackball.TrackballVisible = false;
                _Trackball.MouseUp(args);
                _Trackball.Detach();
                _Trackball = null;
            }
            _ViewState = null;
        }

        public override void MouseMove(SceneEditorMouseMoveEventArgs args)
        {
            if(_ViewState != null)
            {
                CameraState cameraState = null;
                Point position = args.WindowPosition;
                // difference is the total drag since the press and drives the new camera;
                // currentDifference only checks that the cursor moved since the last event.
                Vector difference = position - _StartMousePosition;
                Vector currentDifference = position - _PreviousMousePosition;
                if(Math.Abs(currentDifference.X) > 0 || Math.Abs(currentDifference.Y) > 0)
                {
                    _PreviousMousePosition = position;
                    
                    if(GetMouseButtonState(_RotateButton, args) == MouseButtonState.Pressed)
                    {
                        if(RotationMode == RotationMode.ScreenAxes)
                        {
                            // Angles are -0.005 per pixel of total drag, applied to the press-time
                            // camera; a 100 px drag to the right gives -0.5 for the second angle.
                            cameraState = CameraStateBuilder.Rotate(_ViewState.CameraState, -0.005f * (float)difference.Y, -0.005f * (float)difference.X, 0.0f, SceneViewModel.RotationCenter);
                        }
                        else
                        {
                            _Trackball.MouseMove(args);
                            _Trackball.TrackballVisible = RotationMode == RotationMode.TrackballWithFeedback;
                            Tuple<GeoX.UnitDirection3, float> rotation = _Trackball.Rotation;
                            // The trackball angle is negated and scaled by Gain, then used to
                            // rotate the press-time camera about RotationCenter.
                            cameraState = CameraStateBuilder.Rotate(_ViewState.CameraState, rotation.Item1, -1.0f * Gain * rotation.Item2, this.SceneViewModel.RotationCenter);
                        }
                    }
                    else if(GetMouseButtonState(_PanButton, args) == MouseButtonState.Pressed)
                    {
                        // Converts pixels to distances with the press-time UnitsPerPixel; the X
                        // drag is negated and the Y drag is not.
                        cameraState = CameraStateBuilder.Pan(_ViewState.CameraState, -(float)difference.X * _ViewState.UnitsPerPixel, (float)difference.Y * _ViewState.UnitsPerPixel);
                    }
                    else if(GetMouseButtonState(_ZoomButton, args) == MouseButtonState.Pressed)
                    {
                        // Vertical drags within FloatEps are ignored. The factor is 0.9^(dy/6): a
                        // 60 px drag down gives 0.9^10, about 0.35, and a 60 px drag up gives
                        // about 2.87.
                        if(Math.Abs((float)difference.Y) > GeoX.Math.FloatEps)
                        {
                            cameraState = CameraStateBuilder.Zoom(_ViewState, _ViewState.ViewPort.Center, (float)CalculateZoomFactor(difference.Y / 6), _ViewState.CameraState);
                        }
                    }
                }
                if(cameraState != null)
                {
                    SceneViewModel.CameraState = cameraState;
                }
            }
            // Moves are marked handled even when no drag is in progress.
            args.Handled = true;
        }

        public override void MouseWheel(SceneEditorMouseWheelEventArgs args)
        {
            // The wheel zooms only when no button is held, so it never mixes with a drag.
            if(args.LeftButtonState == MouseButtonState.Released && 
                args.MiddleButtonState == MouseButtonState.Released && 
                args.RightButtonState == MouseButtonState.Released)
            {
                args.Handled = true;
                // One standard notch of 120 is one increment; one notch forward gives 1/0.9, about
                // 1.11, one notch back gives 0.9, and the zoom centers on the cursor.
                float increments = args.Delta / (float)Mouse.MouseWheelDeltaForOneLine;
                double zoomFactorApparent = 1.0 / CalculateZoomFactor(increments);
                this.SceneViewModel.CameraState = CameraStateBuilder.Zoom(SceneViewModel.ViewState, args.ScreenPosition, (float)zoomFactorApparent, SceneViewModel.CameraState);
            }
        }

        private static double CalculateZoomFactor(double increments)
        {
            // 0.9 raised to increments: 0 gives 1, and each further positive increment takes
            // another 10 percent off.
            return System.Math.Pow(0.9, increments);
        }

        private static MouseButtonState GetMouseButtonState(MouseButton mouseButton, SceneEditorMouseEventArgs args)
        {
            switch(mouseButton)
            {
                case MouseButton.Left:
                    return args.LeftButtonState;
                case MouseButton.Right:
                    return args.RightButtonState;
                case MouseButton.Middle:
                    return args.MiddleButtonState;
                default:
                    // Only left, middle and right are supported; XButton1 and XButton2 throw.
                    throw new InvalidOperationException("Unknown mouse button.");
            }
        }

    }
}
