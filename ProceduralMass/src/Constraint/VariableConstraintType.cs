/*
 * Lists six constraint kinds, from Parallel and Orthogonal through Symmetry.
 */
namespace ProceduralMass.Constraint
{
    public enum VariableConstraintType
    {
        Parallel,
        Orthogonal,
        KeepSide,
        Alignment,
        SameSize,
        Symmetry
    }
}
