/*
 * Exposes an OutlineHoleNumberEnergyItem as its base item and forwards HoleWeight to it; TowerItem
 * is always null.
 */
using ProceduralMass.Variation.EnergyItems;

namespace ProceduralMass.Variation.EnergyItems.High
{
    public class OutlineHoleNumberEnergyItemHigh : EnergyItemHigh
    {
        public float HoleWeight
        {
            get { return _base.HoleWeight; }
            set { _base.HoleWeight = value; }
        }
        public override EnergyItem BaseItem
        {
            get { return _base; }
        }
        public override EnergyItem TowerItem
        {
            get { return null; }
        }
        private OutlineHoleNumberEnergyItem _base = new OutlineHoleNumberEnergyItem();
    }
}
