/*
 * Uses two independent CourtyardNumberEnergyItem instances as the base and tower items, leaving
 * the split and averaging to EnergyItemHigh's defaults.
 */
using ProceduralMass.Mass;
using ProceduralMass.Optimization;

namespace ProceduralMass.Variation.EnergyItems.High {
    public class CourtyardNumberEnergyItemHigh : EnergyItemHigh {
        CourtyardNumberEnergyItem _base = new CourtyardNumberEnergyItem();
        CourtyardNumberEnergyItem _tower = new CourtyardNumberEnergyItem();
        public override EnergyItem BaseItem { get => _base; }
        public override EnergyItem TowerItem { get => _tower; }
    }
}
