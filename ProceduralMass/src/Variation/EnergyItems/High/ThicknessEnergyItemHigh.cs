
/*
 * Exposes a ThicknessEnergyItem as its base item and forwards Max, Min and BaseEnergy straight to
 * it; TowerItem always returns null.
 */
namespace ProceduralMass.Variation.EnergyItems.High
{
    public class ThicknessEnergyItemHigh : EnergyItemHigh
    {
        /// <summary>
        /// BaseItem and all three forwarding properties share this one instance.
        /// </summary>
        private ThicknessEnergyItem _base = new ThicknessEnergyItem();
        public float Max { get { return _base.Max; } set { _base.Max = value; } }
        public float Min { get { return _base.Min; } set { _base.Min = value; } }
        public float BaseEnergy { get { return _base.BaseEnergy; } set { _base.BaseEnergy = value; } }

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
