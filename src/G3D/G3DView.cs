/*
 * Base for the view kinds; each keeps its common header and routes itself to a visitor through
 * Accept.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public abstract class G3DView
    {
        internal abstract void Accept(G3DDocumentVisitor visitor);

        protected G3DView(CommonViewHeader commonHeader)
        {
            CommonHeader = commonHeader;
        }

        public CommonViewHeader CommonHeader { get; private set; }
    }
}
