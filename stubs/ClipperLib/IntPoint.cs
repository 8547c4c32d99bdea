// Stand-in for the missing part of the old Clipper library (Clipper 4.x, not served by any registry): its
// integer point. Clipper.cs hands the polygon work to the Clipper2 package, turning these into Point64.
namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }
    }
}
