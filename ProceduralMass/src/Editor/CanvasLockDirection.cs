/*
 * Lock choices: all directions, or horizontal or vertical on world or local axes.
 */
namespace ProceduralMass.Editor
{
    public enum CanvasLockDirection
    {
        All,
        HorizontalWorld,
        VerticalWorld,
        HorizontalLocal,
        VerticalLocal
    }
}
