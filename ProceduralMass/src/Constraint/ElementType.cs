namespace ProceduralMass.Constraint
{
    public enum ElementType
    {
        Line,
        Point,
        LineCenterPoint,//line's center point
        ShapeCenterPoint//shape's center point
    }
}
