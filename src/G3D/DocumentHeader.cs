/*
 * Reads and validates the file header at the stream's current position. It holds an
 * eight-character magic key, byte order, version and header size, then project flag, multi-view
 * flag, view count, first view offset and a 64-character comment. The first four fields are read
 * unbounded; the rest go through a CheckedBinaryReader ending at start + HeaderSize, so a short
 * header leaves later fields at their defaults. G3DDocumentException is raised for a wrong key, a
 * byte order other than little-endian, a project-bound file, or views spread across several files.
 */
using System;

namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public sealed class DocumentHeader
    {
        /// <summary>
        /// Compared exactly against the eight characters read, so any difference rejects the
        /// stream.
        /// </summary>
        private const string DefaultMagicKey = "%GOM-3DH";
        private const Endianness DefaultByteOrder = Endianness.LittleEndian;

        internal static DocumentHeader Deserialize(BinaryReader reader)
        {
            DocumentHeader header = new DocumentHeader();
            Deserialize(reader, header);

            return header;
        }

        private static void Deserialize(BinaryReader reader,
                                        DocumentHeader header)
        {
            long position = reader.Position;
            header.MagicKey = ReadMagicKey(reader);
            header.ByteOrder = ReadByteOrder(reader);
            header.VersionNumber = ReadVersionNumber(reader);
            header.HeaderSize = ReadHeaderSize(reader);

            // A 96-byte header (16 fixed plus 4+4+4+4+64) holds the whole comment. With size 16,
            // the project flag read overshoots and FirstViewHeaderPtr stays 0, so Load finds no
            // views.
            CheckedBinaryReader checkedReader = new CheckedBinaryReader(reader, position + header.HeaderSize);

            try
            {
                header.ProjectFlag = ReadProjectFlag(checkedReader);
                header.MultiViewFileFlag = ReadMultiViewFileFlag(checkedReader);
                header.NumberOfViews = ReadNumberOfViews(checkedReader);
                header.FirstViewHeaderPtr = ReadFirstViewHeaderPtr(checkedReader);
                header.Comment = ReadComment(checkedReader);
            }
            catch (EndPositionException)
            {
            }
        }

        private static string ReadMagicKey(BinaryReader reader)
        {
            string magicKey = reader.ReadString(8);

            if (magicKey != DefaultMagicKey)
            {
                throw new G3DDocumentException("This is not a g3d document.");
            }

            return magicKey;
        }

        private static Endianness ReadByteOrder(BinaryReader reader)
        {
            // System.IO.BinaryReader reads little-endian, so stored bytes 01 00 give 1
            // (LittleEndian) and a big-endian file's 00 01 gives 256.
            Endianness byteOrder = (Endianness)reader.ReadUInt16();

            // Undefined values are reported separately from a defined but unsupported order.
            if (!Enum.IsDefined(typeof(Endianness), byteOrder))
            {
                throw new G3DDocumentException("Unknown byte order found.");
            }

            if (byteOrder != Endianness.LittleEndian)
            {
                throw new G3DDocumentException("The file has not the default byte order.");
            }

            return byteOrder;
        }

        private static ushort ReadVersionNumber(BinaryReader reader)
        {
            return reader.ReadUInt16();
        }

        private static uint ReadHeaderSize(BinaryReader reader)
        {
            return reader.ReadUInt32();
        }

        private static ProjectFlag ReadProjectFlag(CheckedBinaryReader reader)
        {
            ProjectFlag projectFlag = (ProjectFlag)reader.ReadUInt32();

            if (!Enum.IsDefined(typeof(ProjectFlag), projectFlag))
            {
                throw new G3DDocumentException("Unknown project flag found.");
            }

            // Enum.IsDefined above only checks that the value is known; this rejects the known
            // value that cannot be loaded.
            if (projectFlag == ProjectFlag.InProject)
            {
                throw new G3DDocumentException("Can not load 'InProject' files.");
            }

            return projectFlag;
        }

        private static MultiViewFileFlag ReadMultiViewFileFlag(CheckedBinaryReader reader)
        {
            MultiViewFileFlag multiViewFileFlag = (MultiViewFileFlag)reader.ReadUInt32();

            if (!Enum.IsDefined(typeof(MultiViewFileFlag), multiViewFileFlag))
            {
                throw new G3DDocumentException("Unknown multi view file flag found.");
            }

            if (multiViewFileFlag == MultiViewFileFlag.ViewsInMultipleFiles)
            {
                throw new G3DDocumentException("Can not load views from multiple files.");
            }

            return multiViewFileFlag;
        }

        private static uint ReadNumberOfViews(CheckedBinaryReader reader)
        {
            return reader.ReadUInt32();
        }

        private static uint ReadFirstViewHeaderPtr(CheckedBinaryReader reader)
        {
            return reader.ReadUInt32();
        }

        private static string ReadComment(CheckedBinaryReader reader)
        {
            return reader.ReadString(64);
        }

        /// <summary>
        /// Calls the visitor's header method; G3DDocument.Accept calls this before any view.
        /// </summary>
        internal void Accept(G3DDocumentVisitor visitor)
        {
            visitor.Visit(this);
        }

        internal string MagicKey { get; private set; }
        public Endianness ByteOrder { get; private set; }
        public ushort VersionNumber { get; private set; }
        internal uint HeaderSize { get; private set; }
        internal ProjectFlag ProjectFlag { get; private set; }
        internal MultiViewFileFlag MultiViewFileFlag { get; private set; }
        public uint NumberOfViews { get; private set; }
        /// <summary>
        /// Offset of the first view header; 0 means the file has no views.
        /// </summary>
        internal uint FirstViewHeaderPtr { get; private set; }
        public string Comment { get; private set; }

        public DocumentHeader()
        {
        }
    }
}
