/*
 * Names the three corner styles: square, round and miter.
 */
namespace ClipperLib {
    public enum JoinType
    {
        jtSquare,
        jtRound,
        jtMiter
    };
}
