/*
 * Checks two things: that constructing a RenderService yields a device and logs system and display
 * diagnostics through log4net, and that TakeScreenShot renders the test model into a render target
 * whose copied pixels show both the background and the shape.
 */
using System.Drawing;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using Xunit;
using Zenlelio.DortaRa.GeoX;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    public class RenderServiceTests
    {
        [Fact]
        public void ConstructingCreatesTheDeviceAndLogsTheSystemDiagnostics()
        {
            MemoryAppender appender = new MemoryAppender();
            // Routes log4net events into the memory appender so the test can read what the
            // constructor logged.
            BasicConfigurator.Configure(appender);

            RenderService service = new RenderService();

            Assert.NotNull(service.RenderDevice);
            string[] lines = appender.GetEvents().Where(e => e.LoggerName == "SimpleX.Core.RenderService").Select(e => e.RenderedMessage).ToArray();
            // Of the section-start lines, only these two must appear, with system info before
            // display info.
            Assert.Equal(new[] { "SystemInfo - start", "DisplayInfo - start" }, lines.Where(line => line.EndsWith("- start")));
            Assert.Contains("\tProcessor: ---", lines);
            Assert.Contains("\tNo Hardware: True", lines);
        }

        [Fact]
        public unsafe void TakeScreenShotRendersTheModelIntoTheTargetAndReturnsItsViewState()
        {
            SceneViewModel model = TestScene.Model(out SceneBranch root);
            // Fitting first places the sphere inside the 64 × 48 view before the shot is taken.
            model.FitScene(false, false);
            Color4 background = Color4.FromRgba(10, 20, 30, 255);
            RenderService service = model.RenderService;
            Size size = new Size(64, 48);

            using (PrimarySurfaceRenderTarget target = new PrimarySurfaceRenderTarget(service.RenderDevice, SurfaceFormat.Default, size, background, MultiSampleMode.None, true))
            using (OffscreenBuffer buffer = new OffscreenBuffer(service.RenderDevice, SurfaceFormat.A8R8G8B8, size))
            {
                // CallOverload chooses the TakeScreenShot overload by the runtime types of the
                // arguments.
                ViewState state = (ViewState)TestScene.CallOverload(typeof(RenderService), service, nameof(RenderService.TakeScreenShot), model, target);

                Assert.Equal(model.CameraState, state.CameraState);
                Assert.Equal(new ViewPort(64, 48), state.ViewPort);
                target.Copy(buffer);
                using (OffscreenBufferLock bufferLock = new OffscreenBufferLock(buffer, new Rectangle(Point.Empty, size)))
                {
                    byte* pixels = (byte*)bufferLock.MemoryPointer;
                    // In memory an A8R8G8B8 pixel is stored B, G, R, A, so the background (10, 20,
                    // 30, 255) reads as 30, 20, 10, 255 at the top-left pixel.
                    Assert.Equal(new byte[] { 30, 20, 10, 255 }, new[] { pixels[0], pixels[1], pixels[2], pixels[3] });
                    // The byte offset of pixel (x, y) is y × Pitch + 4x. Pitch is used because a
                    // row may be longer than 4 × width.
                    int shapePixels = Enumerable.Range(0, size.Height).SelectMany(y => Enumerable.Range(0, size.Width).Select(x => y * bufferLock.Pitch + 4 * x))
                        .Count(offset => pixels[offset] == TestScene.ShapeColor.B && pixels[offset + 1] == TestScene.ShapeColor.G && pixels[offset + 2] == TestScene.ShapeColor.R);
                    // More than 100 of the 64 × 48 = 3072 pixels must match the shape's colour;
                    // alpha is not compared.
                    Assert.True(shapePixels > 100, shapePixels + " pixels in the shape's colour");
                }
            }
        }
    }
}
