/*
 * Shape kinds with fixed integer codes; Unknown is -1 and the known kinds run from 0 to 7.
 */
namespace ProceduralMass.Mass
{
    public enum MassShapeType
    {
        Unknown = -1,
        Rectangle = 0,
        GeneralTriangle = 1,
        RightTriangle = 2,
        Parallelogram = 3,
        Rhombus = 4,
        Square = 5,
        EquilateralTriangle = 6,
        Corner = 7
    }
}
