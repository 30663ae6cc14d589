// Stand-in for TMPro.TextAlignmentOptions (TextMeshPro): horizontal and vertical alignment flags combined, with
// TextMeshPro's values.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101,
        MidlineLeft = 0x1001,
        MidlineRight = 0x1004,
        MidlineGeoAligned = 0x1020,
        BaselineFlush = 0x810
    }
}
