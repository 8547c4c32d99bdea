/*
 * Gives the base and tower parts their own BoundaryEdgeNumberEnergyItem instances. Each instance
 * is created once per object and returned unchanged by the overridden properties.
 */
namespace ProceduralMass.Variation.EnergyItems.High
{
    public class BoundaryEdgeNumberEnergyItemHigh : EnergyItemHigh
    {
        private BoundaryEdgeNumberEnergyItem _base = new BoundaryEdgeNumberEnergyItem();
        public override EnergyItem BaseItem { get { return _base; } }

        private BoundaryEdgeNumberEnergyItem _tower = new BoundaryEdgeNumberEnergyItem();
        public override EnergyItem TowerItem { get { return _tower; } }
    }
}
