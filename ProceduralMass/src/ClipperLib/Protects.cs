/*
 * Protection flags, where ipBoth (3) is ipLeft (1) combined with ipRight (2).
 */
using System;

namespace ClipperLib {
    [Flags]
    internal enum Protects {
        ipNone = 0,
        ipLeft = 1,
        ipRight = 2,
        ipBoth = 3
    }
}
