using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenlelio.DortaRa.GeoX;
using Zenlelio.DortaRa.SimpleX.Extensions.G3D;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    public class G3DDocumentTests
    {
        private static readonly Position3[] TrianglePositions = { new Position3(0f, 0f, 0f), new Position3(1f, 0f, 0f), new Position3(0f, 2f, 0.5f) };

        private static List<object> Visit(G3DDocument document)
        {
            List<object> visited = new List<object>();
            new G3DDocumentDelegatedVisitor(visited.Add, visited.Add, visited.Add).Run(document);
            return visited;
        }

        [Fact]
        public void LoadReadsATriangleMeshAndTheVisitorHandsOnHeaderThenView()
        {
            G3DFile file = new G3DFile();
            file.Views.Add(G3DFile.Triangle("mesh"));

            List<object> visited = Visit(file.Load());

            Assert.Equal(2, visited.Count);
            DocumentHeader header = Assert.IsType<DocumentHeader>(visited[0]);
            Assert.Equal(Endianness.LittleEndian, header.ByteOrder);
            Assert.Equal(1u, header.NumberOfViews);
            Assert.Equal("test document", header.Comment.TrimEnd('\0'));
            TriangleMeshView view = Assert.IsType<TriangleMeshView>(visited[1]);
            Assert.Equal("mesh", view.CommonHeader.Name.TrimEnd('\0'));
            Assert.Equal(3u, view.ExtensionHeader.PointCount);
            Assert.Equal(1u, view.ExtensionHeader.TriangleCount);
            Assert.Equal(TrianglePositions, view.Data.Positions);
            Assert.Equal(new[] { 0, 1, 2 }, view.Data.Indices);
        }
    }
}
