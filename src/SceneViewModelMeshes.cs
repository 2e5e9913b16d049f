/*
 * Builds the meshes used as overlay markers by the scene view model: a sphere for the rotation
 * center and a three-colored axis glyph. In the axis glyph, NewShape starts a shape with its own
 * color, an optional SetTransform reorients it, and the following Add calls attach geometry to
 * that shape. Each axis reuses the same geometry resources, so only the color and orientation
 * differ between the three axes.
 */
using System;
using Zenlelio.DortaRa.GeoX;
using Math = Zenlelio.DortaRa.GeoX.Math;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public static class SceneViewModelMeshes
    {
        /// <summary>
        /// Sphere of radius 0.2 with 10 × 10 subdivisions in a red tone; its on-screen size comes
        /// from the transformer set by the view model.
        /// </summary>
        public static DynamicShape CreateRotationCenter(RenderDevice device)
        {
            return (DynamicShape)DynamicShape.Create<MeshResource>(device, true)
                .Add(GeometryResourceBuilder.CreateSphere(0.2f, 10, 10))
                .SetAppearance(new Appearance(IconColors.IconsRedHotColor));
        }
        public static StaticShapeGroup CreateCoordinateSystem(RenderDevice device)
        {
            // The public entry point builds the simple glyph variant.
            return CreateCoordinateSystemSimple(device);
        }

        /// <summary>
        /// The blue axis uses the geometry as built; the red and green axes are reoriented by an
        /// Orientation3 made from two unit directions.
        /// </summary>
        private static StaticShapeGroup CreateCoordinateSystemSimple(RenderDevice device)
        {
            uint slices = 10;
            uint stacks = 2;

            float length = 2.5f;
            float radius = 0.1f;

            // Equal top and bottom radii give a straight shaft 2.5 long with a radius of 0.1,
            // split into 2 stacks and 10 slices.
            var arrow = GeometryResourceBuilder.CreateCone(radius, radius, length, stacks, slices);
            var tail = GeometryResourceBuilder.CreateCone(radius, 0, slices);

            var groupBuilder = StaticShapeGroup.Create<MeshResource>(device, true);

            groupBuilder.NewShape(new Appearance(IconColors.IconsBlueHotColor));
            groupBuilder.Add(arrow);
            groupBuilder.Add(tail);

            groupBuilder.NewShape(new Appearance(IconColors.IconsRedHotColor));
            groupBuilder.SetTransform(new Orientation3(UnitDirection3.UnitDirectionY, UnitDirection3.UnitDirectionX));

            groupBuilder.Add(arrow);
            groupBuilder.Add(tail);

            groupBuilder.NewShape(new Appearance(IconColors.IconsGreenHotColor));
            groupBuilder.SetTransform(new Orientation3(UnitDirection3.UnitDirectionZ, UnitDirection3.UnitDirectionY));

            groupBuilder.Add(arrow);
            groupBuilder.Add(tail);

            return groupBuilder.ToShapeGroup();
        }

        /// <summary>
        /// Variant with arrowheads: a shaft 2.0 long, then a head cone 1.2 long with radius 0.3
        /// added at the shaft's end. Push and Pop around the translation limit it to the head and
        /// its tail, so the next axis starts without an offset.
        /// </summary>
        private static StaticShapeGroup CreateCoordinateSystemWithArrows(RenderDevice device)
        {
            uint slices = 10;
            uint stacks = 2;

            float edgeLength = 2.0f;
            float length = 1.2f;
            float bottomRadius = 0.2f;
            float topRadius = 0.3f;

            var head = GeometryResourceBuilder.CreateCone(topRadius, length, slices);
            var tail = GeometryResourceBuilder.CreateCone(topRadius, 0, slices);

            var arrow = GeometryResourceBuilder.CreateCone(bottomRadius, bottomRadius, edgeLength, stacks, slices);
            var arrowEnd = GeometryResourceBuilder.CreateCone(bottomRadius, 0, slices);


            var groupBuilder = StaticShapeGroup.Create<MeshResource>(device, true);

            groupBuilder.NewShape(new Appearance(Color3.Blue));
            groupBuilder.Add(arrow);
            groupBuilder.Add(arrowEnd);
            groupBuilder.PushApplyTransform(Math.Translation(0, 0, edgeLength));
            groupBuilder.Add(head);
            groupBuilder.Add(tail);
            groupBuilder.PopTransform();

            groupBuilder.NewShape(new Appearance(Color3.Red));
            groupBuilder.SetTransform(new Orientation3(UnitDirection3.UnitDirectionY, UnitDirection3.UnitDirectionX));
            groupBuilder.Add(arrow);
            groupBuilder.Add(arrowEnd);
            groupBuilder.PushApplyTransform(Math.Translation(0, 0, edgeLength));
            groupBuilder.Add(head);
            groupBuilder.Add(tail);
            groupBuilder.PopTransform();

            groupBuilder.NewShape(new Appearance(Color3.Green));
            groupBuilder.SetTransform(new Orientation3(UnitDirection3.UnitDirectionZ, UnitDirection3.UnitDirectionY));
            groupBuilder.Add(arrow);
            groupBuilder.Add(arrowEnd);
            groupBuilder.PushApplyTransform(Math.Translation(0, 0, edgeLength));
            groupBuilder.Add(head);
            groupBuilder.Add(tail);
            groupBuilder.PopTransform();

            return groupBuilder.ToShapeGroup();
        }
    }
}
