/*
 * Snap choices: none, or snapping to the grid, a point or a line.
 */
namespace ProceduralMass.Editor
{
    public enum CanvasSnapMode
    {
        None,
        Grid,
        Point,
        Line
    }
}
