/*
 * Holds one colored triangle mesh view: its common header, the extension header read within the
 * view header, and the point, color and index data read from the offsets that header names.
 * G3DDocument.Load creates it after reading the common header, and Accept routes it to the
 * visitor's colored-mesh method.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public sealed class ColoredTriangleMeshView : G3DView
    {
        internal static ColoredTriangleMeshView Deserialize(CheckedBinaryReader reader,
                                                            CommonViewHeader commonHeader)
        {
            ColoredTriangleMeshView view = new ColoredTriangleMeshView(commonHeader);
            Deserialize(reader, view);

            return view;
        }

        private ColoredTriangleMeshView(CommonViewHeader commonHeader)
            : base(commonHeader)
        {
        }

        private static void Deserialize(CheckedBinaryReader checkedReader,
                                        ColoredTriangleMeshView view)
        {
            view._ExtensionHeader = ColoredTriangleMeshExtensionHeader.Deserialize(checkedReader);
            // The data lies at absolute offsets outside the header, so it is read with the
            // unbounded inner reader.
            view._Data = ColoredTriangleMeshViewData.Deserialize(checkedReader.InnerReader, view.ExtensionHeader);
        }

        internal override void Accept(G3DDocumentVisitor visitor)
        {
            visitor.Visit(this);
        }

        public ColoredTriangleMeshExtensionHeader ExtensionHeader { get { return _ExtensionHeader; } }
        public ColoredTriangleMeshViewData Data { get { return _Data; } }

        private ColoredTriangleMeshExtensionHeader _ExtensionHeader;
        private ColoredTriangleMeshViewData _Data;
    }
}
