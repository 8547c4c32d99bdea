/*
 * Marks an input polygon as subject (0) or clip (1).
 */
namespace ClipperLib {
    public enum PolyType : int { ptSubject, ptClip }
}
