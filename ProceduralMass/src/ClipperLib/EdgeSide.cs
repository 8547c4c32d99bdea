/*
 * Side flags, where esBoth (3) is esLeft (1) combined with esRight (2).
 */
using System;

namespace ClipperLib {
    [Flags]
    internal enum EdgeSide {
        esNeither = 0,
        esLeft = 1,
        esRight = 2,
        esBoth = 3
    }
}
