namespace ProceduralMass.Variation.EnergyItems.High
{
    /// <summary>
    /// Wraps HeightRatioEnergyItem over the whole building, towers included, and exposes the ratio
    /// it learns from the sample. There is no tower counterpart.
    /// </summary>
    public class HeightRatioEnergyItemHigh : EnergyItemHigh
    {
        private HeightRatioEnergyItem _base = new HeightRatioEnergyItem();

        public float Ratio
        {
            get { return _base.Ratio; }
        }

        public override EnergyItem BaseItem
        {
            get { return _base; }
        }
        public override EnergyItem TowerItem
        {
            get { return null; }
        }
    }
}
