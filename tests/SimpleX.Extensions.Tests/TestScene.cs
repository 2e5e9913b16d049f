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

        /// <summary>Camera coordinates of a model point: right, up and depth in front of the camera.</summary>
        public static float[] ToCamera(CameraState camera, Position3 point)
        {
            UnitDirection3 back = camera.ViewPlaneNormal;
            UnitDirection3 right = Math.Normalize(Math.Cross(camera.VerticalDirection, back));
            Direction3 up = Math.Cross(back, right);
            Direction3 d = point - camera.Position;
            return new[] { Math.Dot(d, right), Math.Dot(d, up), -Math.Dot(d, back) };
        }

        /// <summary>Asserts that each point lies in the view volume that the view port shows.</summary>
        public static void AssertInView(ViewState state, params Position3[] points)
        {
            float[] low = ToCamera(state.CameraState, ViewState.ScreenToModel(new Position3(0f, state.ViewPort.Height, 0f), state));
            float[] high = ToCamera(state.CameraState, ViewState.ScreenToModel(new Position3(state.ViewPort.Width, 0f, 1f), state));
            foreach (float[] point in points.Select(p => ToCamera(state.CameraState, p)))
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    Assert.InRange(point[axis], low[axis] - 1e-3f, high[axis] + 1e-3f);
                }
            }
        }

        /// <summary>The six points where a sphere meets the model axes.</summary>
        public static Position3[] Extremes(Position3 center, float radius)
        {
            return new[] { Direction3.DirectionX, Direction3.DirectionY, Direction3.DirectionZ }
                .SelectMany(axis => new[] { center + radius * axis, center - radius * axis }).ToArray();
        }
    }
}
