/*
 * Limits reads to a header whose end offset is known. Each read runs first, and then the new
 * position is compared with the end. The header deserializers catch the resulting
 * EndPositionException and use InnerReader for data outside the header.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    internal sealed class CheckedBinaryReader
    {
        private BinaryReader _Reader;
        private long _EndPosition;

        public CheckedBinaryReader(BinaryReader reader)
        : this(reader, long.MaxValue)
        {
        }

        public CheckedBinaryReader(BinaryReader reader, long endPosition)
        {
            _Reader = reader;
            _EndPosition = endPosition;
        }

        public ushort ReadUInt16()
        {
            return CheckPosition(_Reader.ReadUInt16());
        }

        public uint ReadUInt32()
        {
            return CheckPosition(_Reader.ReadUInt32());
        }

        public string ReadString(int charCount)
        {
            return CheckPosition(_Reader.ReadString(charCount));
        }

        private TResult CheckPosition<TResult>(TResult result)
        {
            // Reading up to exactly the end is allowed: with end 20, a 4-byte read from 16 leaves
            // position 20 and passes.
            if (_Reader.Position > _EndPosition)
            {
                return ThrowEndPositionReached<TResult>();
            }

            return result;
        }

        private static TResult ThrowEndPositionReached<TResult>()
        {
            throw new EndPositionException("End position reached while reading.");
        }

        public long Position { get { return _Reader.Position; } }

        internal BinaryReader InnerReader { get { return _Reader; } }
    }
}
