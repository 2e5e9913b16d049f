/*
 * Static conversions between WPF, System.Drawing and Windows Forms types and the scene library's
 * colour, size, viewport, geometry and mouse event types. Most are field-by-field copies; casts to
 * Int32 or Single truncate or narrow. The mouse helpers build SceneViewModel event args from
 * either Windows Forms or WPF arguments. The WPF overloads take the position from the caller, so
 * SceneView can pass render-target pixels. The last two methods convert between Quaternion and
 * Orientation3 through a rotation matrix.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Zenlelio.DortaRa.GeoX;
using Size = System.Drawing.Size;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public static class SimpleXTools
    {
        public static Color Convert(Color4 color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Null maps to null. Alpha is set to 0xFF because Color3 carries no alpha.
        /// </summary>
        public static Color? Convert(Color3? color)
        {
            return color != null ? (Color?) Color.FromArgb(0xFF, color.Value.R, color.Value.G, color.Value.B) : null;
        }

        /// <summary>
        /// Null maps to null, and the alpha channel is discarded.
        /// </summary>
        public static Color3? Convert(Color? color)
        {
            return color != null ? (Color3?) Color3.FromRgb(color.Value.R, color.Value.G, color.Value.B) : null;
        }

        public static Color3 ConvertToColor3(Color color)
        {
            return Color3.FromRgb(color.R, color.G, color.B);
        }

        public static Color4 Convert(Color color)
        {
            return Color4.FromRgba(color.R, color.G, color.B, color.A);
        }

        public static System.Drawing.Color ConvertColor(Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static Color ConvertColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// A null array yields null. Each colour is packed into a 32-bit ARGB value through
        /// System.Drawing.Color.
        /// </summary>
        public static Int32[] ConvertColors(Color[] colors)
        {
            return colors?.Select(color => ConvertColor(color).ToArgb()).ToArray();
        }

        public static Color[] ConvertColors(Int32[] colorValues)
        {
            return colorValues?.Select(colorValue => ConvertColor(System.Drawing.Color.FromArgb(colorValue))).ToArray();
        }

        /// <summary>
        /// Truncates toward zero, so 511.9 becomes 511. UpdateRenderSize clamps after this
        /// conversion.
        /// </summary>
        public static Size Convert(System.Windows.Size size)
        {
            return new Size((Int32)size.Width, (Int32)size.Height);
        }

        public static System.Windows.Size Convert(Size size)
        {
            return new System.Windows.Size(size.Width, size.Height);
        }

        /// <summary>
        /// Viewport dimensions are truncated to Int32.
        /// </summary>
        public static Size Size(this ViewPort viewPort)
        {
            return new Size((Int32) viewPort.Width, (Int32) viewPort.Height);
        }

        /// <summary>
        /// Casts to unsigned; UpdateRenderSize passes only positive sizes.
        /// </summary>
        public static ViewPort ToViewPort(this Size size)
        {
            return new ViewPort((UInt32) size.Width, (UInt32) size.Height);
        }

        public static System.Drawing.Point Convert(this Point point)
        {
            return new System.Drawing.Point((Int32)point.X, (Int32)point.Y);
        }

        public static Point Convert(System.Drawing.Point point)
        {
            return new Point(point.X, point.Y);
        }

        public static Position3 Convert(Point3D point)
        {
            return new Position3((Single)point.X, (Single)point.Y, (Single)point.Z);
        }

        public static Point3D Convert(Position3 position)
        {
            return new Point3D(position.X, position.Y, position.Z);
        }

        public static Direction3 Convert(Vector3D vector)
        {
            return new Direction3((Single) vector.X, (Single) vector.Y, (Single) vector.Z);
        }

        /// <summary>
        /// Only the exact values listed match. Control and ControlKey both map to Control, as do
        /// Shift and ShiftKey. Any other value, including one with extra key bits, gives None.
        /// </summary>
        public static ModifierKeys Convert(System.Windows.Forms.Keys modifierKeys)
        {
            switch (modifierKeys)
            {
                case System.Windows.Forms.Keys.Alt      : return ModifierKeys.Alt;
                case System.Windows.Forms.Keys.Control  :
                case System.Windows.Forms.Keys.ControlKey : return ModifierKeys.Control;
                case System.Windows.Forms.Keys.Shift    :
                case System.Windows.Forms.Keys.ShiftKey : return ModifierKeys.Shift;
                case System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift : return ModifierKeys.Control | ModifierKeys.Shift;
                case System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt   : return ModifierKeys.Control | ModifierKeys.Alt;
                case System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Alt     : return ModifierKeys.Shift | ModifierKeys.Alt;
                case System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Alt : return ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Alt;
            }

            return ModifierKeys.None;
        }

        /// <summary>
        /// For a release, pressedButtons is None, so every button state reads Released, while the
        /// changed button still comes from args.Button.
        /// </summary>
        public static SceneViewModelMouseButtonEventArgs ToMouseButtonEventArgs(System.Windows.Forms.MouseEventArgs args, System.Windows.Forms.Keys modifierKeys, MouseButtonState buttonState)
        {
            System.Windows.Forms.MouseButtons pressedButtons = buttonState == MouseButtonState.Pressed ? args.Button : System.Windows.Forms.MouseButtons.None;
            return new SceneViewModelMouseButtonEventArgs(buttonState, ToMouseButton(args.Button), Convert(args.Location), ToMouseButtonStates(pressedButtons), Convert(modifierKeys));
        }

        /// <summary>
        /// Button states are read directly from the WPF args; the position comes from the caller,
        /// not from args.
        /// </summary>
        public static SceneViewModelMouseButtonEventArgs ToMouseButtonEventArgs(MouseButtonEventArgs args, Point windowPosition, ModifierKeys modifierKeys)
        {
            return new SceneViewModelMouseButtonEventArgs(args.ButtonState, args.ChangedButton, windowPosition, new MouseButtonStates(args.LeftButton, args.MiddleButton, args.RightButton), modifierKeys);
        }

        public static SceneViewModelMouseMoveEventArgs ToMouseMoveEventArgs(System.Windows.Forms.MouseEventArgs args, System.Windows.Forms.Keys modifierKeys)
        {
            return new SceneViewModelMouseMoveEventArgs(Convert(args.Location), ToMouseButtonStates(args.Button), Convert(modifierKeys));
        }

        public static SceneViewModelMouseMoveEventArgs ToMouseMoveEventArgs(MouseEventArgs args, Point windowPosition, ModifierKeys modifierKeys)
        {
            return new SceneViewModelMouseMoveEventArgs(windowPosition, new MouseButtonStates(args.LeftButton, args.MiddleButton, args.RightButton), modifierKeys);
        }

        public static SceneViewModelMouseWheelEventArgs ToMouseWheelEventArgs(System.Windows.Forms.MouseEventArgs args, System.Windows.Forms.Keys modifierKeys)
        {
            return new SceneViewModelMouseWheelEventArgs(args.Delta, Convert(args.Location), ToMouseButtonStates(args.Button), Convert(modifierKeys));
        }

        public static SceneViewModelMouseWheelEventArgs ToMouseWheelEventArgs(MouseWheelEventArgs args, Point windowPosition, ModifierKeys modifierKeys)
        {
            return new SceneViewModelMouseWheelEventArgs(args.Delta, windowPosition, new MouseButtonStates(args.LeftButton, args.MiddleButton, args.RightButton), modifierKeys);
        }

        /// <summary>
        /// Each button flag is tested separately, so combinations are kept. XButton1 and XButton2
        /// are not represented.
        /// </summary>
        public static MouseButtonStates ToMouseButtonStates(System.Windows.Forms.MouseButtons mouseButtons)
        {
            MouseButtonState leftMouseButtonState   = ToMouseButtonState(mouseButtons, System.Windows.Forms.MouseButtons.Left);
            MouseButtonState middleMouseButtonState = ToMouseButtonState(mouseButtons, System.Windows.Forms.MouseButtons.Middle);
            MouseButtonState rightMouseButtonState  = ToMouseButtonState(mouseButtons, System.Windows.Forms.MouseButtons.Right);

            return new MouseButtonStates(leftMouseButtonState, middleMouseButtonState, rightMouseButtonState);
        }

        /// <summary>
        /// Any button at all, or any combination, counts as Pressed.
        /// </summary>
        public static MouseButtonState ToMouseButtonState(System.Windows.Forms.MouseButtons mouseButtons)
        {
            return mouseButtons == System.Windows.Forms.MouseButtons.None ? MouseButtonState.Released : MouseButtonState.Pressed;
        }

        public static MouseButtonState ToMouseButtonState(System.Windows.Forms.MouseButtons mouseButtons, System.Windows.Forms.MouseButtons flag)
        {
            return mouseButtons.HasFlag(flag) ? MouseButtonState.Pressed : MouseButtonState.Released;
        }

        /// <summary>
        /// Only the four single-flag values listed match. None, XButton2 and any combination all
        /// fall through to XButton2.
        /// </summary>
        public static MouseButton ToMouseButton(System.Windows.Forms.MouseButtons mouseButtons)
        {
            switch (mouseButtons)
            {
                case System.Windows.Forms.MouseButtons.Left    : return MouseButton.Left;
                case System.Windows.Forms.MouseButtons.Middle  : return MouseButton.Middle;
                case System.Windows.Forms.MouseButtons.Right   : return MouseButton.Right;
                case System.Windows.Forms.MouseButtons.XButton1: return MouseButton.XButton1;
            }

            return MouseButton.XButton2;
        }

        /// <summary>
        /// Builds the columns of the rotation matrix, assuming a unit quaternion, since W*W is not
        /// used. dX is the image of the x axis, and so on. Normalizing corrects the length of each
        /// axis for quaternions that are slightly off unit length. Example: (0,0,0,1) gives the
        /// axes (1,0,0), (0,1,0) and (0,0,1).
        /// </summary>
        public static Orientation3 Convert(Quaternion Q)
        {
            Double xx      = Q.X * Q.X;
            Double xy      = Q.X * Q.Y;
            Double xz      = Q.X * Q.Z;
            Double xw      = Q.X * Q.W;
            Double yy      = Q.Y * Q.Y;
            Double yz      = Q.Y * Q.Z;
            Double yw      = Q.Y * Q.W;
            Double zz      = Q.Z * Q.Z;
            Double zw      = Q.Z * Q.W;

            Direction3 dX = new Direction3(
                (Single)(1f - 2f * (yy + zz)),
                (Single)(2f * (xy + zw)),
                (Single)(2f * (xz - yw)));
            Direction3 dY = new Direction3(
                (Single)(2f * (xy - zw)),
                (Single)(1f - 2f * (xx + zz)),
                (Single)(2f * (yz + xw)));
            Direction3 dZ = new Direction3(
                (Single)(2f * (xz + yw)),
                (Single)(2f * (yz - xw)),
                (Single)(1f - 2f * (xx + yy)));

            return new Orientation3(dX.Normalize(), dY.Normalize(), dZ.Normalize());
        }

        /// <summary>
        /// Chooses the formula by the largest of the trace and the diagonal entries, so s never
        /// comes from the square root of a small number. Example: identity has trace 3, s = 0.25
        /// and qw = 1. A 180° turn about x has trace -1 and M00 = 1; the second branch gives s = 4
        /// and qx = 1.
        /// </summary>
        public static Quaternion Convert(Orientation3 orientation)
        {
            Matrix3 m = (Matrix3)orientation;

            Single trace = m.M00 + m.M11 + m.M22;

            Double qw;
            Double qx;
            Double qy;
            Double qz;

            if (trace > 0) // |w| > 1/2, may as well choose w > 1/2
            {
                Double s = 0.5 / System.Math.Sqrt(trace + 1);

                qw = 0.25 / s;
                qx = (m.M21 - m.M12) * s;
                qy = (m.M02 - m.M20) * s;
                qz = (m.M10 - m.M01) * s;
            }
            else if ((m.M00 > m.M11) && (m.M00 > m.M22))
            {
                Double s = 2.0 * System.Math.Sqrt(1 + m.M00 - m.M11 - m.M22); // s=4*qx

                qw = (m.M21 - m.M12) / s;
                qx = 0.25 * s;
                qy = (m.M01 + m.M10) / s;
                qz = (m.M02 + m.M20) / s;
            }
            else if (m.M11 > m.M22)
            {
                Double s = 2.0 * System.Math.Sqrt(1 + m.M11 - m.M00 - m.M22); // s=4*qy

                qw = (m.M02 - m.M20) / s;
                qx = (m.M01 + m.M10) / s;
                qy = 0.25 * s;
                qz = (m.M12 + m.M21) / s;
            }
            else
            {
                Double s = 2.0 * System.Math.Sqrt(1 + m.M22 - m.M00 - m.M11); // s=4*qz

                qw = (m.M10 - m.M01) / s;
                qx = (m.M02 + m.M20) / s;
                qy = (m.M12 + m.M21) / s;
                qz = 0.25 * s;
            }

            return new Quaternion(qx, qy, qz, qw);
        }
    }
}
