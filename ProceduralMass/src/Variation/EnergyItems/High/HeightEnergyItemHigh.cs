namespace ProceduralMass.Variation.EnergyItems.High
{
    /// <summary>
    /// Keeps separate floor-count terms for the base and the tower, each with its own instance.
    /// </summary>
    public class HeightEnergyItemHigh : EnergyItemHigh
    {
        private HeightEnergyItem _base = new HeightEnergyItem();
        public override EnergyItem BaseItem { get { return _base; } }

        private HeightEnergyItem _tower = new HeightEnergyItem();
        public override EnergyItem TowerItem { get { return _tower; } }
    }
}
