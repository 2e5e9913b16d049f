/*
 * Reads the header common to every view: the next-view offset and header size first, then the id,
 * the view type, a 64-character name and a 64-character comment. The header size counts from the
 * header's start and bounds the last four fields through a CheckedBinaryReader. If the header ends
 * early, unread fields keep their defaults: null strings, zero id, and view type 0, which is
 * TriangleMesh. G3DDocument.Load uses NextViewPtr to chain views and HeaderSize to bound the
 * extension header that follows.
 */
using System;

namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public sealed class CommonViewHeader
    {
        internal static CommonViewHeader Deserialize(BinaryReader reader)
        {
            CommonViewHeader header = new CommonViewHeader();
            Deserialize(reader, header);

            return header;
        }

        private static void Deserialize(BinaryReader reader,
                                        CommonViewHeader header)
        {
            // Captured before any read so the end is start + HeaderSize; a header at 1000 with
            // size 144 ends at 1144, just after the comment (4+4+4+4+64+64 bytes).
            long position = reader.Position;
            header.NextViewPtr = ReadNextViewPtr(reader);
            header.HeaderSize = ReadHeaderSize(reader);

            CheckedBinaryReader checkedReader = new CheckedBinaryReader(reader, position + header.HeaderSize);

            try
            {
                header.Id = ReadID(checkedReader);
                header.ViewType = ReadViewType(checkedReader);
                header.Name = ReadName(checkedReader);
                header.Comment = ReadComment(checkedReader);
            }
            catch (EndPositionException)
            {
            }
        }

        private static uint ReadNextViewPtr(BinaryReader reader)
        {
            return reader.ReadUInt32();
        }

        private static uint ReadHeaderSize(BinaryReader reader)
        {
            return reader.ReadUInt32();
        }

        private static uint ReadID(CheckedBinaryReader reader)
        {
            return reader.ReadUInt32();
        }

        private static string ReadName(CheckedBinaryReader reader)
        {
            // Returned as read, including any padding characters within the 64.
            return reader.ReadString(64);
        }

        private static string ReadComment(CheckedBinaryReader reader)
        {
            return reader.ReadString(64);
        }

        private static ViewType ReadViewType(CheckedBinaryReader reader)
        {
            ViewType viewType = (ViewType)reader.ReadUInt32();

            if (!Enum.IsDefined(typeof(ViewType), viewType))
            {
                throw new G3DDocumentException("Unknown view type found.");
            }

            return viewType;
        }

        internal uint NextViewPtr { get; private set; }
        internal uint HeaderSize { get; private set; }
        internal uint Id { get; private set; }
        internal ViewType ViewType { get; private set; }
        public string Name { get; private set; }
        public string Comment { get; private set; }

        public CommonViewHeader()
        {
        }
    }
}
