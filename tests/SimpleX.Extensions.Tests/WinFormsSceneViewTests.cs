/*
 * Puts a SceneView docked in a 200 by 150 form at a fixed screen spot, with its model's background
 * set to a known red. It pumps the message loop and then copies single pixels off the screen to
 * see what the control painted. Show sets up each test in order: the form is shown, the model is
 * attached, and the loop is pumped before the test body runs. The tests cover the first paint, a
 * resize, a repaint after the background changes, the render test, and disposing the model.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    /// <summary>Shows the WinForms SceneView in a real window (under Xvfb) and reads the screen back.</summary>
    public class WinFormsSceneViewTests
    {
        private static readonly Color4 Red = Color4.FromRgba(200, 10, 20, 255);

        private static void Pump()
        {
            // Ten rounds of handling queued messages with 20 ms pauses give about 200 ms for paint
            // and resize messages to be processed before the screen is read.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static Color ScreenPixel(Control control, int x, int y)
        {
            using (Bitmap shot = new Bitmap(1, 1))
            {
                using (Graphics graphics = Graphics.FromImage(shot))
                {
                    // The control-relative point is mapped to screen coordinates and copied from
                    // the screen itself, so the pixel is whatever window is on top at that spot.
                    graphics.CopyFromScreen(control.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
                }
                return shot.GetPixel(0, 0);
            }
        }

        private static void AssertShows(Color4 expected, Control control, int x, int y)
        {
            // Color4 is rebuilt as an ARGB Color for an exact comparison, so any blending or
            // colour conversion in painting fails the assert.
            Assert.Equal(Color.FromArgb(expected.A, expected.R, expected.G, expected.B), ScreenPixel(control, x, y));
        }

        private static void Show(Action<Form, WF.SceneView, SceneViewModel> test)
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            model.Background = Red;
            // A manual start position fixes the window at (20, 20). A client size of 200 by 150 is
            // the viewport the first test expects.
            using (Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(20, 20), ClientSize = new Size(200, 150) })
            {
                WF.SceneView view = new WF.SceneView { Dock = DockStyle.Fill };
                form.Controls.Add(view);
                form.Show();
                // The model is attached only after the form is on screen, and the following Pump
                // lets the first paint finish before any pixel is read.
                view.ViewModel = model;
                Pump();
                test(form, view, model);
            }
        }

        [Fact]
        public void SettingViewModelPresentsTheModelInTheControlsWindowAtItsSize()
        {
            Show((form, view, model) =>
            {
                Assert.Equal(new ViewPort(200, 150), model.ViewPort);
                // The two pixels sit 5 pixels inside opposite corners, so the background must fill
                // the whole control.
                AssertShows(Red, view, 5, 5);
                AssertShows(Red, view, 195, 145);
            });
        }

        [Fact]
        public void AResizeUpdatesTheViewPortAndTheRenderTarget()
        {
            Show((form, view, model) =>
            {
                // The view is docked with Fill, so changing the form's client area resizes the
                // view too, and the model's viewport should follow.
                form.ClientSize = new Size(300, 220);
                Pump();

                Assert.Equal(new ViewPort(300, 220), model.ViewPort);
                AssertShows(Red, view, 295, 215);
            });
        }

        [Fact]
        public void InvalidatedRepaintsWithTheBackgroundTheModelWasGiven()
        {
            Show((form, view, model) =>
            {
                Color4 green = Color4.FromRgba(10, 200, 20, 255);

                model.Background = green;
                // After the background changes, Invalidate is expected to make the view repaint in
                // the new colour once messages are pumped.
                model.Invalidate();
                Pump();

                AssertShows(green, view, 5, 5);
            });
        }

        [Fact]
        public void PerformRenderTestRendersTheGivenNumberOfFrames()
        {
            Show((form, view, model) =>
            {
                int frames = 0;
                // Each Invalidated event is counted, and the test expects PerformRenderTest(5) to
                // raise exactly five.
                model.Invalidated += (sender, args) => frames++;

                TimeSpan time = view.PerformRenderTest(5);

                Assert.Equal(5, frames);
                Assert.True(time >= TimeSpan.Zero);
            });
        }

        [Fact]
        public void DisposingTheModelDetachesTheControl()
        {
            Show((form, view, model) =>
            {
                model.Dispose();
                // Refresh paints at once. After that, the disposed model is expected to have
                // cleared the view's ViewModel.
                view.Refresh();

                Assert.Null(view.ViewModel);
            });
        }
    }
}
