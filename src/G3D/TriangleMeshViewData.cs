/*
 * Reads a plain mesh's positions and triangle indices from the offsets in its extension header.
 * Each block is checked against the stream length before the reader seeks to its offset and reads
 * fixed 28-byte point and 12-byte triangle records.
 */
using Zenlelio.DortaRa.GeoX;

namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public sealed class TriangleMeshViewData
    {
        internal static TriangleMeshViewData Deserialize(BinaryReader reader,
                                                         TriangleMeshExtensionHeader extensionHeader)
        {
            TriangleMeshViewData data = new TriangleMeshViewData();
            Deserialize(reader, extensionHeader, data);

            return data;
        }

        private static void Deserialize(BinaryReader reader,
                                        TriangleMeshExtensionHeader extensionHeader,
                                        TriangleMeshViewData data)
        {
            // Deserialize Positions.
            CheckRange(reader, extensionHeader.PointPtr, extensionHeader.PointCount, TriangleMeshExtensionHeader.DefaultPointSize, "point");
            // CheckRange ran first: offset 64 with 3 points needs 64 + 3 * 28 = 148 bytes of
            // stream.
            reader.Position = extensionHeader.PointPtr;

            Position3[] positions = new Position3[extensionHeader.PointCount];

            for (int positionIndex = 0; positionIndex < extensionHeader.PointCount; ++positionIndex)
            {
                // Stored doubles are narrowed to float for Position3.
                float x = (float)reader.ReadDouble();
                float y = (float)reader.ReadDouble();
                float z = (float)reader.ReadDouble();

                // The float completes the 28-byte point record, so the next read starts at the
                // following point.
                float scalarValue = reader.ReadSingle();

                positions[positionIndex] = new Position3(x, y, z);
            }

            data.Positions = positions;

            // Deserialize Indices.
            CheckRange(reader, extensionHeader.TrianglePtr, extensionHeader.TriangleCount, TriangleMeshExtensionHeader.DefaultTriangleSize, "triangle");
            reader.Position = extensionHeader.TrianglePtr;

            // checked throws OverflowException when TriangleCount * 3 overflows uint; 2 triangles
            // make 6 indices.
            int[] indices = new int[checked(extensionHeader.TriangleCount * 3)];

            // Each pass fills one triangle's three slots from a 12-byte record.
            for (int indexOffset = 0; indexOffset < indices.Length; indexOffset += 3)
            {
                indices[indexOffset] = (int)reader.ReadUInt32();
                indices[indexOffset + 1] = (int)reader.ReadUInt32();
                indices[indexOffset + 2] = (int)reader.ReadUInt32();
            }

            data.Indices = indices;
        }

        private static void CheckRange(BinaryReader reader, long offset, long count, long elementSize, string name)
        {
            // Operands are long, so offset plus count times size cannot overflow for uint inputs.
            if (offset + count * elementSize > reader.Length)
            {
                throw new G3DDocumentException("The " + name + " data exceeds the end of the file.");
            }
        }

        public Position3[] Positions { get; private set; }
        public int[] Indices { get; private set; }

        public TriangleMeshViewData()
        {
        }
    }
}
