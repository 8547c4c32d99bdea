/*
 * Pairs one outer ring of integer points with any number of hole rings.
 */
using System.Collections.Generic;

namespace ClipperLib {
    public struct ExPolygon {
        public List<IntPoint> outer;
        public List<List<IntPoint>> holes;
    }
}
