/*
 * Loads a G3D file from a stream: the document header first, then each view, by following a chain
 * of view-header offsets that starts at FirstViewHeaderPtr and ends at offset 0. Each view's type,
 * read from its common header, selects the view class that parses its extension header and data.
 * Accept replays the loaded header and views, in file order, to a G3DDocumentVisitor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public sealed class G3DDocument
    {
        internal G3DDocument(DocumentHeader globalHeader,
                             IEnumerable<G3DView> views)
        {
            _Header = globalHeader;
            // ToList copies the sequence into a new list, so the document holds a fixed snapshot.
            _Views = views.ToList();
        }

        public static G3DDocument Load(Stream stream)
        {
            // The reader is disposed on both return and exception, after all views are read.
            using(BinaryReader reader = new BinaryReader(stream))
            {
                DocumentHeader header = DocumentHeader.Deserialize(reader);

                List<G3DView> views = new List<G3DView>();
                uint viewHeaderPtr = header.FirstViewHeaderPtr;
                HashSet<uint> visitedViewHeaderPtrs = new HashSet<uint>();

                while (viewHeaderPtr != 0)
                {
                    // A repeated offset would loop forever; a view whose NextViewPtr points back
                    // to itself is rejected on the second pass.
                    if (!visitedViewHeaderPtrs.Add(viewHeaderPtr))
                    {
                        throw new G3DDocumentException("The view headers form a cycle.");
                    }

                    reader.Position = viewHeaderPtr;

                    long position = reader.Position;
                    CommonViewHeader commonViewHeader = CommonViewHeader.Deserialize(reader);

                    // The bound starts at the common header, so HeaderSize must also cover the
                    // extension header read next.
                    CheckedBinaryReader checkedReader = new CheckedBinaryReader(reader, position + commonViewHeader.HeaderSize);

                    G3DView view = null;

                    switch (commonViewHeader.ViewType)
                    {
                        case ViewType.TriangleMesh:
                        {
                            view = TriangleMeshView.Deserialize(checkedReader, commonViewHeader);

                            break;
                        }

                        case ViewType.ColoredTriangleMesh:
                        {
                            view = ColoredTriangleMeshView.Deserialize(checkedReader, commonViewHeader);

                            break;
                        }

                        default:
                        {
                            throw new NotSupportedException("Can not load view type {0}".ToInvariantString(commonViewHeader.ViewType));
                        }
                    }

                    views.Add(view);
                    viewHeaderPtr = commonViewHeader.NextViewPtr;
                }

                return new G3DDocument(header, views);
            }
        }

        internal void Accept(G3DDocumentVisitor visitor)
        {
            _Header.Accept(visitor);

            foreach(var view in _Views)
            {
                view.Accept(visitor);
            }
        }

        public DocumentHeader Header { get { return _Header; } }
        public IEnumerable<G3DView> Views { get { return _Views; } }

        private DocumentHeader _Header;
        private List<G3DView> _Views;
    }
}
