/*
 * Scores the squared gap between a building's courtyard count from CourtyardFinder.Find and the
 * sample's, with an empty building counting as zero courtyards.
 */
using ProceduralMass.Mass;

namespace ProceduralMass.Variation.EnergyItems {
	public class CourtyardNumberEnergyItem : EnergyItem {
		private int num;
		private CourtyardFinder CourtyardFinder = new CourtyardFinder();

		public override void SetSample(Mass.MassBuilding sample, Parcel parcel) {
			num = Variation.CourtyardFinder.Find(sample).Count;
		}

		public override float Calculate(Mass.MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights) {
			operation = null;
			int currentNum = building.Shapes.Count > 0 ? Variation.CourtyardFinder.Find(building).Count : 0;

			// A sample without courtyards uses the raw squared gap, avoiding division by zero;
			// otherwise the gap is relative, e.g. sample 2, building 3 gives 0.25.
			if (num == 0) {
				return (currentNum - num) * (currentNum - num);
			}
			else {
				return (float)(currentNum - num) * (currentNum - num) / num / num;
			}
		}
	}
}
