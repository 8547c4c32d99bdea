/*
 * Four fill rules backed by int, with values 0 (pftEvenOdd) to 3 (pftNegative).
 */
namespace ClipperLib {
    public enum PolyFillType : int { pftEvenOdd, pftNonZero, pftPositive, pftNegative }
}
