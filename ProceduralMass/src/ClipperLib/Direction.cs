/*
 * Gives the two horizontal directions: right-to-left and left-to-right.
 */
namespace ClipperLib {
    internal enum Direction {
        dRightToLeft,
        dLeftToRight
    };
}
