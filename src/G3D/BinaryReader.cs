/*
 * Wraps System.IO.BinaryReader so the G3D parsers read little-endian numbers and fixed-length
 * ASCII strings, and seek by absolute offset, through one small interface. Every reader and header
 * class in this namespace takes this type. Position and Length go straight to the underlying
 * stream, so seeking and length checks need a seekable stream.
 */
using System.IO;
using System.Text;

namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    internal sealed class BinaryReader : Disposable
    {
        private System.IO.BinaryReader _Reader;

        public BinaryReader(Stream stream)
        {
            // ASCII makes each char one byte, so ReadString(64) consumes exactly 64 bytes.
            _Reader = new System.IO.BinaryReader(stream, Encoding.ASCII);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_Reader != null)
                {
                    _Reader.Dispose();
                    _Reader = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public byte ReadByte()
        {
            return _Reader.ReadByte();
        }

        public ushort ReadUInt16()
        {
            return _Reader.ReadUInt16();
        }

        public uint ReadUInt32()
        {
            return _Reader.ReadUInt32();
        }

        public string ReadString(int charCount)
        {
            return new string(_Reader.ReadChars(charCount));
        }

        public double ReadDouble()
        {
            return _Reader.ReadDouble();
        }

        public float ReadSingle()
        {
            return _Reader.ReadSingle();
        }

        public long Position
        {
            get
            {
                return _Reader.BaseStream.Position;
            }
            set
            {
                // Seeks from the beginning, so values are absolute file offsets, as stored in the
                // header pointers.
                _Reader.BaseStream.Seek(value, SeekOrigin.Begin);
            }
        }

        public long Length
        {
            get
            {
                return _Reader.BaseStream.Length;
            }
        }
    }
}
