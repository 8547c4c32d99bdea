/*
 * Lists the canvas modes: Normal, Edit and RefEdit.
 */
namespace ProceduralMass.Editor
{
    public enum CanvasMode
    {
        Normal,
        Edit,
        RefEdit
    }
}
