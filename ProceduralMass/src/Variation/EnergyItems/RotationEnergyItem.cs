/*
 * Scores a building by the fraction of its shapes that lack a matching parcel line: a line whose
 * direction equals the shape's rotation modulo 90 degrees and from which no differently rotated
 * shape lies nearer. Empty buildings score 0, and no sample state is kept.
 */
using System;
using ProceduralMass.Mass;
using static ProceduralMass.Variation.SimulatedAnnealing;
using ProceduralMass.Common;

namespace ProceduralMass.Variation.EnergyItems {
	public class RotationEnergyItem : EnergyItem {
		public override void SetSample(MassBuilding sample, Parcel parcel) {
		}

		public override float Calculate(MassBuilding building, Parcel parcel, out SpecialOperation operation, float[] weights) {
			operation = null;

			if (building.Shapes.Count == 0) {
				return 0;
			}

			int unMatch = 0;
			foreach (MassShape shape in building.Shapes) {
				bool findMatch = false;
				foreach (MassLine line in parcel.Lines) {
					double dif = Math.Abs(shape.Rotation - line.Dir);
					// Distance of dif from its nearest multiple of 90 degrees; e.g. dif 1.60 rad
					// rounds to one quarter turn, leaving about 0.029.
					double dist = Math.Abs(dif - ((int)(dif / Math.PI * 2 + 0.5) * Math.PI / 2));
					if (dist < Settings.NumericAngleThreshold) {
						// Perpendicular distance from the shape's X, Y to the line through Point1
						// along line.Dir.
						float shapeDist = Math.Abs(-(shape.X - line.Point1.X) * (float)Math.Sin(line.Dir) + (shape.Y - line.Point1.Y) * (float)Math.Cos(line.Dir));

						bool isClosest = true;
						foreach (MassShape testShape in building.Shapes) {
							if (shape == testShape) {
								continue;
							}

							float testDist = Math.Abs(-(testShape.X - line.Point1.X) * (float)Math.Sin(line.Dir) + (testShape.Y - line.Point1.Y) * (float)Math.Cos(line.Dir));
							if (testDist < shapeDist - Settings.NumericThreshold && Math.Abs(testShape.Rotation - shape.Rotation) > Settings.NumericAngleThreshold) {
								isClosest = false;
								break;
							}
						}

						if (isClosest) {
							findMatch = true;
							break;
						}
					}
				}

				if (!findMatch) {
					unMatch++;
				}
			}

			return (float)unMatch / building.Shapes.Count;
		}
	}
}
