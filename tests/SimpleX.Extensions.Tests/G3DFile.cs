/*
 * Serialises a G3D document to bytes for tests. The layout is a 96-byte header, then for each view
 * a 168-byte header, its points and its triangle indices, with the views chained by next-view
 * pointers. Its public fields default to a valid file, and tests override single fields, including
 * the nullable view fields that replace computed counts, sizes and pointers, to produce malformed
 * input. BinaryWriter writes little-endian, and Load feeds the bytes from ToBytes straight to
 * G3DDocument.Load.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    /// <summary>Writes a G3D document in memory: the header, then each view's header, points and triangles.</summary>
    public sealed class G3DFile
    {
        /// <summary>
        /// The header is 32 bytes of fixed fields followed by the 64-byte comment.
        /// </summary>
        public const uint DocumentHeaderSize = 96;
        /// <summary>
        /// A view header is 16 bytes (pointer, size, index, type), two 64-byte text fields, and six
        /// 4-byte count, pointer and size fields.
        /// </summary>
        public const uint ViewHeaderSize = 168;

        public string MagicKey = "%GOM-3DH";
        public ushort ByteOrder = 1;
        public uint HeaderSize = DocumentHeaderSize;
        public uint ProjectFlag;
        public uint MultiViewFileFlag = 1;
        public string Comment = "test document";
        public List<View> Views = new List<View>();

        public sealed class View
        {
            public string Name;
            public uint Type;
            /// <summary>
            /// While null, ToBytes writes the value computed from the view's data; setting it
            /// writes an inconsistent header on purpose.
            /// </summary>
            public uint? PointSize;
            public uint TriangleSize = 12;
            public uint? PointCount;
            public uint? TriangleCount;
            public uint? NextViewPtr;
            public double[][] Points;
            public byte[][] Colors;
            public uint[] Indices;

            /// <summary>
            /// Three doubles (24 bytes) plus a float pad (4 bytes) give 28; type 6 adds four colour
            /// bytes for 32.
            /// </summary>
            public uint DefaultPointSize => Type == 6 ? 32u : 28u;
            /// <summary>
            /// For a type 0 triangle this is 3 × 28 + 3 × 4 = 96 bytes.
            /// </summary>
            public uint DataSize => (uint)Points.Length * DefaultPointSize + (uint)Indices.Length * 4;
        }

        public static View Triangle(string name, uint type = 0)
        {
            return new View
            {
                Name = name,
                Type = type,
                Points = new[] { new[] { 0.0, 0.0, 0.0 }, new[] { 1.0, 0.0, 0.0 }, new[] { 0.0, 2.0, 0.5 } },
                Colors = new[] { new byte[] { 255, 0, 0, 7 }, new byte[] { 0, 255, 0, 7 }, new byte[] { 0, 0, 255, 7 } },
                Indices = new uint[] { 0, 1, 2 }
            };
        }

        public byte[] ToBytes()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // The key's ASCII bytes are written with no length prefix, so a key of a different
            // length would shift every later field.
            writer.Write(Encoding.ASCII.GetBytes(MagicKey));
            writer.Write(ByteOrder);
            writer.Write((ushort)1);
            writer.Write(HeaderSize);
            writer.Write(ProjectFlag);
            writer.Write(MultiViewFileFlag);
            writer.Write((uint)Views.Count);
            // This is the first-view pointer, or 0 when there are no views.
            writer.Write(Views.Count == 0 ? 0u : DocumentHeaderSize);
            WriteText(writer, Comment);

            uint offset = DocumentHeaderSize;
            for (int i = 0; i < Views.Count; i++)
            {
                View view = Views[i];
                uint pointPtr = offset + ViewHeaderSize;
                uint trianglePtr = pointPtr + (uint)view.Points.Length * view.DefaultPointSize;
                // For a first view at 96 with type 0, next is 96 + 168 + 96 = 360.
                uint next = offset + ViewHeaderSize + view.DataSize;
                // The last view writes 0 to end the chain, unless NextViewPtr overrides it.
                writer.Write(view.NextViewPtr ?? (i + 1 < Views.Count ? next : 0u));
                writer.Write(ViewHeaderSize);
                writer.Write((uint)i);
                writer.Write(view.Type);
                WriteText(writer, view.Name);
                WriteText(writer, "");
                writer.Write(view.PointCount ?? (uint)view.Points.Length);
                writer.Write(pointPtr);
                writer.Write(view.PointSize ?? view.DefaultPointSize);
                // Integer division, so 3 indices give 1 triangle.
                writer.Write(view.TriangleCount ?? (uint)view.Indices.Length / 3);
                writer.Write(trianglePtr);
                // Only the declared size changes here; the data written below is always three
                // 4-byte indices per triangle.
                writer.Write(view.TriangleSize);
                for (int p = 0; p < view.Points.Length; p++)
                {
                    writer.Write(view.Points[p][0]);
                    writer.Write(view.Points[p][1]);
                    writer.Write(view.Points[p][2]);
                    // Zero padding that brings each point to 28 bytes.
                    writer.Write(0f);
                    if (view.Type == 6)
                    {
                        // Writes the four raw colour bytes, so Colors needs an entry for every
                        // point.
                        writer.Write(view.Colors[p]);
                    }
                }
                foreach (uint index in view.Indices)
                {
                    writer.Write(index);
                }
                offset = next;
            }
            return stream.ToArray();
        }

        public G3D.G3DDocument Load() => G3D.G3DDocument.Load(new MemoryStream(ToBytes()));

        private static void WriteText(BinaryWriter writer, string text)
        {
            // Pads the text with NULs to 64 bytes; longer text is not cut and would shift the
            // layout.
            writer.Write(Encoding.ASCII.GetBytes(text.PadRight(64, '\0')));
        }
    }
}
