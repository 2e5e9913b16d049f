using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using Zenlelio.DortaRa.GeoX;
using Math = Zenlelio.DortaRa.GeoX.Math;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    /// <summary>Builds scenes as a caller does, and reads where the camera sees.</summary>
    internal static class TestScene
    {
        public static readonly Color3 ShapeColor = Color3.FromRgb(0, 255, 255);

        public static DynamicShape Sphere(RenderService service, Position3 center, float radius)
        {
            DynamicShape shape = (DynamicShape)DynamicShape.Create<MeshResource>(service.RenderDevice, true)
                .Add(GeometryResourceBuilder.CreateSphere(radius, 16, 16))
                .SetAppearance(new Appearance(ShapeColor));
            shape.Transformer = new StandardTransformer(center, Orientation3.Identity);
            return shape;
        }

        /// <summary>A model whose root holds a sphere of radius 2 at (50, 0, 0).</summary>
        public static SceneViewModel Model(out SceneBranch root)
        {
            RenderService service = new RenderService(RenderDeviceType.Hal, false);
            SceneViewModelBuilder builder = new SceneViewModelBuilder();
            builder.SetRenderService(service);
            root = new SceneBranch(false);
            builder.SetRoot(root);
            builder.AddChilds(new SceneNode[] { Sphere(service, new Position3(50f, 0f, 0f), 2f) });
            return builder.ToSceneViewModel();
        }

        /// <summary>
        /// Calls the overload that takes these arguments. Under Mono a direct call fails for a
        /// method that shares its name with overloads over WPF types, which Mono cannot load.
        /// </summary>
        public static object CallOverload(Type type, object instance, string name, params object[] args)
        {
            foreach (MethodInfo method in type.GetMethods().Where(m => m.Name == name))
            {
                try
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == args.Length && parameters.Select((p, i) => p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
                    {
                        return method.Invoke(instance, args);
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
            throw new MissingMethodException(type.Name, name);
        }

        /// <summary>
        /// Asserts that each point lies in the view volume that the view port shows: its offset
        /// from the screen's top left near corner along the screen's width, height and depth.
        /// </summary>
        public static void AssertInView(ViewState state, params Position3[] points)
        {
            Position3 corner = ViewState.ScreenToModel(Position3.Zeros, state);
            Direction3[] edges =
            {
                ViewState.ScreenToModel(new Position3(state.ViewPort.Width, 0f, 0f), state) - corner,
                ViewState.ScreenToModel(new Position3(0f, state.ViewPort.Height, 0f), state) - corner,
                ViewState.ScreenToModel(new Position3(0f, 0f, 1f), state) - corner
            };
            foreach (Position3 point in points)
            {
                foreach (Direction3 edge in edges)
                {
                    Assert.InRange(Math.Dot(point - corner, edge) / Math.Dot(edge, edge), -1e-4f, 1f + 1e-4f);
                }
            }
        }

        /// <summary>The six points where a sphere meets the lines through its centre along the model axes.</summary>
        public static Position3[] Extremes(Position3 c, float r)
        {
            return new[]
            {
                new Position3(c.X - r, c.Y, c.Z), new Position3(c.X + r, c.Y, c.Z), new Position3(c.X, c.Y - r, c.Z),
                new Position3(c.X, c.Y + r, c.Z), new Position3(c.X, c.Y, c.Z - r), new Position3(c.X, c.Y, c.Z + r)
            };
        }
    }
}
