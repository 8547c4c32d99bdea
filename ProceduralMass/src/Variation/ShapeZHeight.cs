/*
 * Holds a shape's base Z value together with its Height.
 */
namespace ProceduralMass.Variation
{
    public struct ShapeZHeight
    {
        public float Z;
        public float Height;
    }
}
