using System.Collections.Generic;
using ProceduralMass.Mass;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Two neighbouring parcels, by their indices in the parcel list, and the boundary lines they
    /// share.
    /// </summary>
    public class NeighborParcel
    {
        public int Index1 { get; set; }
        public int Index2 { get; set; }
        public List<MassLine> Lines { get; set; } = new List<MassLine>();
    }
}
