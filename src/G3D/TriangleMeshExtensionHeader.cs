/*
 * Reads the six 32-bit fields after a triangle mesh's common view header: point count, point
 * offset, point size, triangle count, triangle offset and triangle size. Reading goes through the
 * view's bounded reader. A header that ends early leaves the remaining fields zero, which makes
 * TriangleMeshViewData read no points or triangles.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public sealed class TriangleMeshExtensionHeader
    {
        /// <summary>
        /// 28 bytes per point: three 8-byte coordinates and one 4-byte float, with no color bytes.
        /// </summary>
        internal const uint DefaultPointSize = 28u;
        /// <summary>
        /// 12 bytes per triangle: three 32-bit vertex indices.
        /// </summary>
        internal const uint DefaultTriangleSize = 12u;

        internal static TriangleMeshExtensionHeader Deserialize(CheckedBinaryReader reader)
        {
            TriangleMeshExtensionHeader header = new TriangleMeshExtensionHeader();
            Deserialize(reader, header);

            return header;
        }

        private static void Deserialize(CheckedBinaryReader reader,
                                        TriangleMeshExtensionHeader header)
        {
            // A size other than the default raises G3DDocumentException, which is not caught; only
            // EndPositionException ends reading quietly.
            try
            {
                header.PointCount = reader.ReadUInt32();
                header.PointPtr = reader.ReadUInt32();
                header.PointSize = ReadPointSize(reader);
                header.TriangleCount = reader.ReadUInt32();
                header.TrianglePtr = reader.ReadUInt32();
                header.TriangleSize = ReadTriangleSize(reader);
            }
            catch (EndPositionException)
            {
            }
        }

        private static uint ReadPointSize(CheckedBinaryReader reader)
        {
            uint pointSize = reader.ReadUInt32();

            if (pointSize != DefaultPointSize)
            {
                throw new G3DDocumentException("The point size {0} is not equal to {1}.".ToInvariantString(pointSize, DefaultPointSize));
            }

            return pointSize;
        }

        private static uint ReadTriangleSize(CheckedBinaryReader reader)
        {
            uint triangleSize = reader.ReadUInt32();

            if (triangleSize != DefaultTriangleSize)
            {
                throw new G3DDocumentException("The triangle size {0} is not equal to {1}.".ToInvariantString(triangleSize, DefaultTriangleSize));
            }

            return triangleSize;
        }

        public uint PointCount { get; private set; }
        internal uint PointPtr { get; private set; }
        internal uint PointSize { get; private set; }
        public uint TriangleCount { get; private set; }
        internal uint TrianglePtr { get; private set; }
        internal uint TriangleSize { get; private set; }

        public TriangleMeshExtensionHeader()
        {
        }
    }
}
