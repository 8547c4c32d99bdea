namespace ProceduralMass.Variation.EnergyItems.High
{
    /// <summary>
    /// Keeps separate shape-count terms for the base and the tower, each with its own instance.
    /// </summary>
    public class ShapeNumberEnergyItemHigh : EnergyItemHigh
    {
        private ShapeNumberEnergyItem _base = new ShapeNumberEnergyItem();
        public override EnergyItem BaseItem { get { return _base; } }

        private ShapeNumberEnergyItem _tower = new ShapeNumberEnergyItem();
        public override EnergyItem TowerItem { get { return _tower; } }
    }
}
