/*
 * The library's example: loads a G3D file, lists its header and views, and shows the edges of
 * each view's triangles in the WinForms SceneView until the window is closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using log4net.Config;
using Zenlelio.DortaRa.GeoX;
using Zenlelio.DortaRa.SimpleX.Extensions.G3D;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Exit codes are 2 for a wrong argument count, 1 when loading throws
            // G3DDocumentException, and 0 after the window is closed.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: G3DViewer FILE.g3d");
                return 2;
            }

            // log4net writes to the console, so RenderService's diagnostics show at start.
            BasicConfigurator.Configure();

            // The render service is disposed last. The shape builder and the SceneView's render
            // target are made from its RenderDevice, and the nested using blocks below release the
            // form and the scene model first.
            using (RenderService renderService = new RenderService())
            {
                G3DDocument document;
                try
                {
                    // The file is closed as soon as Load returns, so everything visited and drawn
                    // later comes from the loaded document.
                    using (FileStream stream = File.OpenRead(args[0]))
                    {
                        document = G3DDocument.Load(stream);
                    }
                }
                catch (G3DDocumentException exception)
                {
                    Console.Error.WriteLine(exception.Message);
                    return 1;
                }

                // One builder serves every view: each Edges call adds that view's lines to it and
                // then takes a shape from it.
                IDynamicShapeBuilder<LineResource> lines = DynamicShape.Create<LineResource>(renderService.RenderDevice, true);
                List<SceneNode> shapes = new List<SceneNode>();
                // The first delegate prints the header. The other two take the two view kinds the
                // visitor tells apart and treat them alike, each adding one edge shape to shapes.
                new G3DDocumentDelegatedVisitor(
                    header => Console.WriteLine("G3D document version {0}, {1} view(s), comment \"{2}\"", header.VersionNumber, header.NumberOfViews, Text(header.Comment)),
                    view => shapes.Add(Edges(lines, view.CommonHeader, view.ExtensionHeader.PointCount, view.ExtensionHeader.TriangleCount, view.Data.Positions, view.Data.Indices)),
                    view => shapes.Add(Edges(lines, view.CommonHeader, view.ExtensionHeader.PointCount, view.ExtensionHeader.TriangleCount, view.Data.Positions, view.Data.Indices)))
                    .Run(document);

                SceneViewModelBuilder builder = new SceneViewModelBuilder();
                builder.SetRenderService(renderService);
                builder.SetRoot(new SceneBranch(false));
                builder.AddChilds(shapes);
                builder.SetBackground(Color4.FromRgba(32, 48, 72, 255));

                using (SceneViewModel model = builder.ToSceneViewModel())
                using (Form form = new Form { Text = "G3DViewer - " + Path.GetFileName(args[0]), ClientSize = new Size(640, 480) })
                {
                    model.FitScene(false, false);
                    // Assigning ViewModel makes the SceneView create its render target at 1 by 1
                    // on its window handle. Dock fill then sizes the control to the form, and its
                    // OnSizeChanged passes the real size to the model.
                    form.Controls.Add(new WF.SceneView { Dock = DockStyle.Fill, ViewModel = model });
                    // Application.Run blocks until the window closes. The form is then disposed
                    // first, taking the SceneView and its render target with it, before the model
                    // and the render service.
                    Application.Run(form);
                }
            }
            return 0;
        }

        /// <summary>
        /// pointCount and triangleCount are only printed. The edges come from indices alone, read
        /// as consecutive triples of indexes into positions.
        /// </summary>
        private static DynamicShape Edges(IDynamicShapeBuilder<LineResource> lines, CommonViewHeader header, uint pointCount, uint triangleCount, Position3[] positions, int[] indices)
        {
            Console.WriteLine("View \"{0}\": {1} points, {2} triangles", Text(header.Name), pointCount, triangleCount);
            // The test i + 2 < indices.Length drops a trailing incomplete triangle: with 7
            // indices, i takes 0 and 3, and index 6 is ignored.
            for (int i = 0; i + 2 < indices.Length; i += 3)
            {
                for (int corner = 0; corner < 3; corner++)
                {
                    lines.Add(GeometryResourceBuilder.CreateLine(positions[indices[i + corner]], positions[indices[i + (corner + 1) % 3]]));
                }
            }
            DynamicShape shape = lines.ToShape();
            shape.Appearance = new Appearance(Color3.FromRgb(255, 220, 120));
            return shape;
        }

        /// <summary>The format pads its texts with NUL characters.</summary>
        private static string Text(string text) => text?.TrimEnd('\0');
    }
}
