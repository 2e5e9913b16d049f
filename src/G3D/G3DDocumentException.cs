/*
 * Reports a stream that is not a loadable G3D document, such as a wrong magic key, unsupported
 * flags, wrong record sizes, view cycles or data past the end of the stream.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    [Serializable]
    public sealed class G3DDocumentException : Exception
    {
        public G3DDocumentException()
        {
        }

        public G3DDocumentException(string message)
        : base(message)
        {
        }

        public G3DDocumentException(string message, Exception innerException)
        : base(message, innerException)
        {
        }

        public G3DDocumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
