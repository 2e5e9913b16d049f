/*
 * Enum values equal the raw numbers stored in the file, so headers cast the integers they read to
 * these types and check them with Enum.IsDefined.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions.G3D
{
    public enum Endianness : ushort
    {
        LittleEndian = 1,
        BigEndian = 256
    }

    public enum ProjectFlag : uint
    {
        StandAlone = 0,
        InProject = 1
    }

    public enum MultiViewFileFlag : uint
    {
        ViewsInOneFile = 1,
        ViewsInMultipleFiles = 0
    }

    public enum ViewType : uint
    {
        TriangleMesh = 0,
        ColoredTriangleMesh = 6
    }
}
