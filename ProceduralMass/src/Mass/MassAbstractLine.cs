/*
 * Describes a line by a point, a direction vector and an orientation flag. It expands in property
 * grids and prints as "(point)->(vector)", or "<-" when CCW is false.
 */
using System.ComponentModel;

namespace ProceduralMass.Mass
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MassAbstractLine
    {
        public MassPoint Point { get; set; }
        public MassVector Vector { get; set; }
        public bool CCW { get; set; }

        public MassAbstractLine(MassPoint point, MassVector vector, bool ccw)
        {
            Point = point;
            Vector = vector;
            CCW = ccw;
        }

        public override string ToString()
        {
 	        return string.Format("({0}){1}({2})", Point, CCW ? "->" : "<-", Vector);
        }
    }
}
