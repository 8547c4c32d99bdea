/*
 * Pairs two AreaEnergyItem terms, one for the base and one for the tower, and exposes their Ratio
 * values. FixedRatio reads and writes only the base term's flag.
 */
using ProceduralMass.Optimization;
using ProceduralMass.Mass;

namespace ProceduralMass.Variation.EnergyItems.High
{
    public class AreaEnergyItemHigh : EnergyItemHigh
    {
        public float BaseRatio
        {
            get { return _base.Ratio; }
            set { _base.Ratio = value; }
        }

        public float TowerRatio
        {
            get { return _tower.Ratio; }
            set { _tower.Ratio = value; }
        }

        public bool FixedRatio
        {
            get { return _base.FixedRatio; }
            set { _base.FixedRatio = value; }
        }

        /// <summary>
        /// Each instance owns its own base and tower terms.
        /// </summary>
        private AreaEnergyItem _base = new AreaEnergyItem();
        public override EnergyItem BaseItem
        {
            get { return _base; }
        }

        private AreaEnergyItem _tower = new AreaEnergyItem();
        public override EnergyItem TowerItem
        {
            get { return _tower; }
        }
    }
}
