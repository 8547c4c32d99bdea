/*
 * Names the site of a shape: Side, Top or Bottom.
 */
namespace ProceduralMass.Variation
{
    public enum ShapeSiteType
    {
        Side,
        Top,
        Bottom
    }
}
