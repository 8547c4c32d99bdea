/*
 * Lists the subgraph kinds: None, Route, Loop and Tree.
 */
namespace ProceduralMass.Variation
{
    public enum ShapeSubGraphType
    {
        None,
        Route,
        Loop,
        Tree
    }
}
