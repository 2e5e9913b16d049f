/*
 * Walks a loaded document by double dispatch. Run asks the document to call Accept on its header
 * and views. Each calls the matching internal Visit overload, which forwards to the VisitCore that
 * a subclass overrides.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public abstract class G3DDocumentVisitor
    {
        public void Run(G3DDocument document)
        {
            document.Accept(this);
        }

        internal void Visit(DocumentHeader header)
        {
            VisitCore(header);
        }

        internal void Visit(TriangleMeshView view)
        {
            VisitCore(view);
        }

        internal void Visit(ColoredTriangleMeshView view)
        {
            VisitCore(view);
        }

        protected abstract void VisitCore(DocumentHeader header);
        protected abstract void VisitCore(TriangleMeshView view);
        protected abstract void VisitCore(ColoredTriangleMeshView view);
    }
}
