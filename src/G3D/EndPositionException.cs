/*
 * Signals that a CheckedBinaryReader read went past a header's end; the header deserializers catch
 * it to stop reading and leave the remaining fields at their defaults.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    [Serializable]
    public sealed class EndPositionException : Exception
    {
        public EndPositionException()
        {
        }

        public EndPositionException(string message)
        : base(message)
        {
        }

        public EndPositionException(string message, Exception innerException)
        : base(message, innerException)
        {
        }

        public EndPositionException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
        }
    }
}
