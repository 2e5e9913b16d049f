/*
 * Adapts G3DDocumentVisitor to three optional delegates: one for the document header, one for
 * plain triangle mesh views and one for colored triangle mesh views. A null delegate makes that
 * kind of item a no-op, so callers can pass only the actions they need to G3DDocumentVisitor.Run.
 */
using System;

namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public sealed class G3DDocumentDelegatedVisitor : G3DDocumentVisitor
    {
        private Action<DocumentHeader> _HeaderAction;
        private Action<TriangleMeshView> _TriangleViewAction;
        private Action<ColoredTriangleMeshView> _ColoredTriangleViewAction;

        public G3DDocumentDelegatedVisitor(Action<DocumentHeader> headerAction,
                                           Action<TriangleMeshView> triangleViewAction,
                                           Action<ColoredTriangleMeshView> coloredTriangleViewAction)
        {
            // Any of the three actions may be null; each VisitCore checks before calling.
            _HeaderAction = headerAction;
            _TriangleViewAction = triangleViewAction;
            _ColoredTriangleViewAction = coloredTriangleViewAction;
        }

        protected override void VisitCore(DocumentHeader header)
        {
            if (_HeaderAction != null)
            {
                _HeaderAction(header);
            }
        }

        protected override void VisitCore(TriangleMeshView view)
        {
            if (_TriangleViewAction != null)
            {
                _TriangleViewAction(view);
            }
        }

        protected override void VisitCore(ColoredTriangleMeshView view)
        {
            if (_ColoredTriangleViewAction != null)
            {
                _ColoredTriangleViewAction(view);
            }
        }
    }
}
