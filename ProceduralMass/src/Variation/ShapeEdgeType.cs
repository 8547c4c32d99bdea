/*
 * Names the two kinds of link between shapes: Neighbor and OnTop.
 */
namespace ProceduralMass.Variation
{
    public enum ShapeEdgeType
    {
        Neighbor,
        OnTop
    }
}
