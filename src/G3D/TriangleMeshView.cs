/*
 * Holds one plain triangle mesh view: the common header, the extension header read inside the view
 * header's bounds, and the positions and indices read from the offsets it names. G3DDocument.Load
 * builds it for ViewType.TriangleMesh.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public sealed class TriangleMeshView : G3DView
    {
        internal static TriangleMeshView Deserialize(CheckedBinaryReader reader,
                                                     CommonViewHeader commonHeader)
        {
            TriangleMeshView view = new TriangleMeshView(commonHeader);
            Deserialize(reader, view);

            return view;
        }

        private TriangleMeshView(CommonViewHeader commonHeader)
        : base(commonHeader)
        {
        }

        private static void Deserialize(CheckedBinaryReader checkedReader,
                                        TriangleMeshView view)
        {
            view._ExtensionHeader = TriangleMeshExtensionHeader.Deserialize(checkedReader);
            // Data sits at absolute offsets beyond the header, so the unbounded inner reader is
            // used.
            view._Data = TriangleMeshViewData.Deserialize(checkedReader.InnerReader, view.ExtensionHeader);
        }

        internal override void Accept(G3DDocumentVisitor visitor)
        {
            // Routes to the visitor's triangle mesh overload.
            visitor.Visit(this);
        }

        public TriangleMeshExtensionHeader ExtensionHeader { get { return _ExtensionHeader; } }
        public TriangleMeshViewData Data { get { return _Data; } }

        private TriangleMeshExtensionHeader _ExtensionHeader;
        private TriangleMeshViewData _Data;
    }
}
