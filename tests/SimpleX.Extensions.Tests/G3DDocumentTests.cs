/*
 * Tests for G3D document loading. Each test builds a document in memory with G3DFile, loads it
 * through G3DDocument.Load, and checks the result either directly or through a delegated visitor
 * that collects each item it is handed. The refusal cases start from a valid one-triangle file,
 * change a single field, and expect a G3DDocumentException with an exact message.
 */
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
        /// <summary>
        /// These match the doubles that G3DFile.Triangle writes. Every coordinate is exactly
        /// representable as a float, so plain equality holds after the reader narrows them.
        /// </summary>
        private static readonly Position3[] TrianglePositions = { new Position3(0f, 0f, 0f), new Position3(1f, 0f, 0f), new Position3(0f, 2f, 0.5f) };

        private static List<object> Visit(G3DDocument document)
        {
            List<object> visited = new List<object>();
            // The same list's Add is passed for all three callbacks, so the list records the
            // header and each view in the order the visitor hands them on, whatever their kind.
            new G3DDocumentDelegatedVisitor(visited.Add, visited.Add, visited.Add).Run(document);
            return visited;
        }

        /// <summary>
        /// Type 0 is the plain triangle mesh, so this file holds one uncoloured view.
        /// </summary>
        private static G3DFile OneTriangle()
        {
            G3DFile file = new G3DFile();
            file.Views.Add(G3DFile.Triangle("mesh"));
            return file;
        }

        [Fact]
        public void LoadReadsATriangleMeshAndTheVisitorHandsOnHeaderThenView()
        {
            List<object> visited = Visit(OneTriangle().Load());

            Assert.Equal(2, visited.Count);
            DocumentHeader header = Assert.IsType<DocumentHeader>(visited[0]);
            Assert.Equal(Endianness.LittleEndian, header.ByteOrder);
            Assert.Equal(1u, header.NumberOfViews);
            // G3DFile pads each text field with NULs to 64 bytes, so the trailing NULs are trimmed
            // before comparing.
            Assert.Equal("test document", header.Comment.TrimEnd('\0'));
            TriangleMeshView view = Assert.IsType<TriangleMeshView>(visited[1]);
            Assert.Equal("mesh", view.CommonHeader.Name.TrimEnd('\0'));
            Assert.Equal(3u, view.ExtensionHeader.PointCount);
            // Three written indices divided by three give one triangle.
            Assert.Equal(1u, view.ExtensionHeader.TriangleCount);
            Assert.Equal(TrianglePositions, view.Data.Positions);
            Assert.Equal(new[] { 0, 1, 2 }, view.Data.Indices);
        }

        [Fact]
        public void ColoredTriangleMeshKeepsPositionsColorsWithOpaqueAlphaAndIndices()
        {
            G3DFile file = new G3DFile();
            // Type 6 makes G3DFile write 32-byte points, each followed by four colour bytes whose
            // last byte is 7.
            file.Views.Add(G3DFile.Triangle("colored", 6));

            ColoredTriangleMeshView view = Assert.IsType<ColoredTriangleMeshView>(Visit(file.Load())[1]);

            Assert.Equal(TrianglePositions, view.Data.Positions);
            // Although the fourth colour byte on disk is 7, the expected alpha is 255 for every
            // point, so the reader must not carry the written alpha through.
            Assert.Equal(new[] { Color4.FromRgba(255, 0, 0, 255), Color4.FromRgba(0, 255, 0, 255), Color4.FromRgba(0, 0, 255, 255) }, view.Data.Colors);
            Assert.Equal(new[] { 0, 1, 2 }, view.Data.Indices);
        }

        [Fact]
        public void ViewsChainedThroughTheNextViewPointerAreReadInOrder()
        {
            G3DFile file = new G3DFile();
            file.Views.Add(G3DFile.Triangle("first", 6));
            file.Views.Add(G3DFile.Triangle("second"));

            G3DDocument document = file.Load();

            // The first view's next pointer is 96 + 168 + (3 × 32 + 3 × 4) = 372, which is where
            // the second view's header starts.
            Assert.Equal(new[] { "first", "second" }, document.Views.Select(view => view.CommonHeader.Name.TrimEnd('\0')));
            // In the visited list, index 0 is the document header, so views start at index 1.
            Assert.IsType<ColoredTriangleMeshView>(Visit(document)[1]);
            Assert.IsType<TriangleMeshView>(Visit(document)[2]);
        }

        [Fact]
        public void AHeaderSizeThatStopsBeforeTheLastFieldsKeepsTheFieldsItHolds()
        {
            G3DFile file = OneTriangle();
            // 32 bytes end exactly after the first-view pointer (8 + 2 + 2 + 5 × 4). The 64-byte
            // comment at offset 32 therefore lies outside the declared header, while the view
            // count still lies inside it.
            file.HeaderSize = 32;

            G3DDocument document = file.Load();

            Assert.Null(document.Header.Comment);
            Assert.Equal(1u, document.Header.NumberOfViews);
            Assert.Single(document.Views);
        }

        public static IEnumerable<object[]> Refused()
        {
            // Each row pairs a change applied to a valid one-triangle file with the message the
            // exception must carry.
            Func<Action<G3DFile>, string, object[]> row = (change, message) => new object[] { change, message };
            yield return row(file => file.MagicKey = "%GOM-3DX", "This is not a g3d document.");
            // 256 is the value 1 with its two bytes swapped.
            yield return row(file => file.ByteOrder = 256, "The file has not the default byte order.");
            yield return row(file => file.ByteOrder = 7, "Unknown byte order found.");
            yield return row(file => file.ProjectFlag = 1, "Can not load 'InProject' files.");
            yield return row(file => file.ProjectFlag = 5, "Unknown project flag found.");
            yield return row(file => file.MultiViewFileFlag = 0, "Can not load views from multiple files.");
            yield return row(file => file.MultiViewFileFlag = 5, "Unknown multi view file flag found.");
            yield return row(file => file.Views[0].Type = 3, "Unknown view type found.");
            // A type 0 point is three doubles plus a float, which is 28 bytes, so a declared size
            // of 32 is refused.
            yield return row(file => file.Views[0].PointSize = 32, "The point size 32 is not equal to 28.");
            yield return row(file => file.Views[0].TriangleSize = 16, "The triangle size 16 is not equal to 12.");
            // Four points of 28 bytes from offset 264 would end at 376, past the 360-byte file.
            yield return row(file => file.Views[0].PointCount = 4, "The point data exceeds the end of the file.");
            // Two 12-byte triangles from offset 348 would end at 372, also past 360.
            yield return row(file => file.Views[0].TriangleCount = 2, "The triangle data exceeds the end of the file.");
            // Pointing the only view's next pointer at offset 96, its own header, closes the chain
            // into a loop.
            yield return row(file => file.Views[0].NextViewPtr = G3DFile.DocumentHeaderSize, "The view headers form a cycle.");
        }

        [Theory]
        [MemberData(nameof(Refused))]
        public void LoadRefusesWhatTheReaderCannotReadWithItsMessage(Action<G3DFile> change, string message)
        {
            G3DFile file = OneTriangle();
            // The change must come before Load, because Load serialises the fields as they are
            // when it is called.
            change(file);

            G3DDocumentException exception = Assert.Throws<G3DDocumentException>(() => file.Load());

            Assert.Equal(message, exception.Message);
        }
    }
}
