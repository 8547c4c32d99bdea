/*
 * Names the four Boolean operations a polygon clip can perform.
 */
namespace ClipperLib {
    public enum ClipType
    {
        ctIntersection,
        ctUnion,
        ctDifference,
        ctXor
    };
}
