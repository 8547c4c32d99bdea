/*
 * Measures how far a candidate building differs from a sample building as a weighted sum of
 * squared, mostly relative, differences, so matching statistics give zero for those terms.
 * SetSample must run first: it caches the sample's shape count, outline polygon count, edge length
 * minimum, maximum and mean, and a nine-bin corner-angle histogram, all derived through
 * GetOutline, OutlineLen and OutlineAngle. Calculate compares the building set by SetBuilding
 * against that cache, and Calculate3 adds parcel terms (containment, area ratio, alignment, street
 * distance) and can log each term. Calculate4 runs Calculate3 over parallel lists of buildings and
 * parcels, then adds neighbor-pair terms from the outlines Calculate3 hands back.
 */
using ProceduralMass.Mass;
using ProceduralMass.Optimization;
using ProceduralMass.Utility.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ProceduralMass.Variation {
	public class Energy {
		/// <summary>
		/// Weights for the four sample-comparison terms; Calculate3 also reuses WeightOutlineAngle
		/// for the area and alignment terms and WeightOutlineLenValue for the street term.
		/// </summary>
		private const float WeightNum = .3f;
		private const float WeightOutlineLenValue = .1f;
		private const float WeightOutlineNum = .2f;
		private const float WeightOutlineAngle = .2f;

		public MassBuilding _sample = null;
		private int sampleNum;
		private int sampleOutlineNum;
		private float sampleOutlineLenMin;
		private float sampleOutlineLenMax;
		private float sampleOutlineLenAvg;
		private float sampleSize;
		/// <summary>
		/// Corner-angle histogram: bins 0 to 7 count corners near whole multiples of 45 degrees and
		/// bin 8 counts every other corner; sampleAngleTotal is its sum, used to turn bins into
		/// fractions.
		/// </summary>
		private int[] sampleAngle = new int[9];
		private int sampleAngleTotal;

		public MassBuilding _building;

		/// <summary>
		/// The cached sample values later serve as divisors, so the sample needs at least one
		/// shape, one outline polygon and nonzero edge lengths for the energy terms to stay finite.
		/// </summary>
		public void SetSample(MassBuilding sample) {
			_sample = sample;
			this.sampleNum = _sample.Shapes.Count;

			Tuple<System.Drawing.PointF[][], bool[]> outline = GetOutline(_sample);
			sampleOutlineNum = outline.Item1.Length;
			OutlineLen(outline.Item1, out sampleOutlineLenMin, out sampleOutlineLenMax, out sampleOutlineLenAvg);

			OutlineAngle(outline.Item1, sampleAngle);
			sampleAngleTotal = sampleAngle.Sum();

			MassLine size = new MassLine(new MassPoint(_sample.XMin, _sample.YMin), new MassPoint(_sample.YMin, _sample.YMax));
			sampleSize = size.Length;
		}

		public void SetBuilding(MassBuilding building) {
			this._building = building;
		}

		/// <summary>
		/// Requires SetSample and SetBuilding first. Each term is weight times (current minus
		/// sample) squared over sample squared; e.g. sample 4 shapes, building 6 gives 0.3 * 2 * 2
		/// / 4 / 4 = 0.075.
		/// </summary>
		public float Calculate() {
			float energy = 0;
			
			//energy num
			energy += WeightNum * (_building.Shapes.Count - sampleNum) * (_building.Shapes.Count - sampleNum) / sampleNum / sampleNum;
			
			Tuple<System.Drawing.PointF[][], bool[]> outline = GetOutline(_building);
			//energy 2 outline num
			energy += WeightOutlineNum * (outline.Item1.Length - sampleOutlineNum) * (outline.Item1.Length - sampleOutlineNum) / sampleOutlineNum / sampleOutlineNum;

			//energy 3 outline len
			float outlineLenMin, outlineLenMax, outlineLenAvg;
			OutlineLen(outline.Item1, out outlineLenMin, out outlineLenMax, out outlineLenAvg);
			energy += WeightOutlineLenValue * (outlineLenMin - sampleOutlineLenMin) * (outlineLenMin - sampleOutlineLenMin) / sampleOutlineLenMin / sampleOutlineLenMin;
			energy += WeightOutlineLenValue * (outlineLenMax - sampleOutlineLenMax) * (outlineLenMax - sampleOutlineLenMax) / sampleOutlineLenMax / sampleOutlineLenMax;
			energy += WeightOutlineLenValue * (outlineLenAvg - sampleOutlineLenAvg) * (outlineLenAvg - sampleOutlineLenAvg) / sampleOutlineLenAvg / sampleOutlineLenAvg;

			//energy 4 outline angle
			int[] angle = new int[9];
			OutlineAngle(outline.Item1, angle);
			int angleTotal = angle.Sum();
			float angleEnergy = 0;
			for (int i = 0; i < 9; i++) {
				// Bins are compared as fractions of their totals, so outlines with different
				// corner counts but the same angle mix score zero here.
				angleEnergy += (angle[i] / (float)angleTotal - sampleAngle[i] / (float)sampleAngleTotal) * (angle[i] / (float)angleTotal - sampleAngle[i] / (float)sampleAngleTotal);
			}
			energy += WeightOutlineAngle * angleEnergy;

			return energy;
		}

		/// <summary>
		/// Each shape becomes a polygon made of the start point of each of its lines. A single
		/// shape is returned as is with one non-hole flag; several shapes go through
		/// BooleanShape.UnionPolygon, whose second item flags which polygons are holes.
		/// </summary>
		private Tuple<System.Drawing.PointF[][], bool[]> GetOutline(MassBuilding building) {
			System.Drawing.PointF[][] outline = new System.Drawing.PointF[building.Shapes.Count][];
			for (int i = 0; i < building.Shapes.Count; i++) {
				List<MassLine> lines = building.Shapes[i].GetLines();
				outline[i] = new System.Drawing.PointF[lines.Count];
				for (int j = 0; j < lines.Count; j++) {
					outline[i][j] = lines[j].Point1;
				}
			}
			return outline.Length == 1 ? new Tuple<System.Drawing.PointF[][], bool[]>(outline, new bool[] { false }) : BooleanShape.UnionPolygon(outline);
		}

		/// <summary>
		/// Every polygon is treated as closed, the last vertex joining the first through the
		/// modulo. Edges shorter than NumericThreshold are skipped; if none remain, min stays
		/// float.MaxValue, max stays float.MinValue, and avg becomes 0 / 0, which is NaN.
		/// </summary>
		protected void OutlineLen(System.Drawing.PointF[][] outline, out float min, out float max, out float avg) {
			min = float.MaxValue;
			max = float.MinValue;
			avg = 0;

			int count = 0;
			for (int i = 0; i < outline.Length; i++) {
				for (int j = 0; j < outline[i].Length; j++) {
					float len = new MassLine(outline[i][j], outline[i][(j + 1) % outline[i].Length]).Length;

					//focus on non-zero length edge
					if (len >= Common.Settings.NumericThreshold) {
						avg += len;
						count++;

						min = Math.Min(min, len);
						max = Math.Max(max, len);
					}
				}
			}
			avg /= count;
		}

		/// <summary>
		/// For each vertex p1 with neighbours p0 and p2, the difference between the directions p1
		/// to p0 and p1 to p2 is expressed in units of 45 degrees. A value within
		/// NumericAngleThreshold of a whole number picks that bin, negatives wrapped by adding 8,
		/// so -2 (minus 90 degrees) lands in bin 6; anything else goes to bin 8. Holes are counted
		/// like outer rings.
		/// </summary>
		protected void OutlineAngle(System.Drawing.PointF[][] outline, int[] angle) {
			for (int i = 0; i < 9; i++) {
				angle[i] = 0;
			}

			for (int i = 0; i < outline.Length; i++) {
				for (int j = 0; j < outline[i].Length; j++) {
					System.Drawing.PointF p0 = outline[i][j];
					System.Drawing.PointF p1 = outline[i][(j + 1) % outline[i].Length];
					System.Drawing.PointF p2 = outline[i][(j + 2) % outline[i].Length];
					float _angle = new MassLine(p1, p0).Dir - new MassLine(p1, p2).Dir;
					double k = _angle / (Math.PI / 4);
					int angleIndex = (int)Math.Round(k);
					if (Math.Abs(k - angleIndex) < Common.Settings.NumericAngleThreshold) {
						while (angleIndex < 0) {
							angleIndex += 8;
						}
						angle[angleIndex]++;
					}
					else {
						angle[8]++;
					}
				}
			}
		}

		/// <summary>
		/// When set, Calculate3 writes one comma-separated row per call: the eight weighted terms
		/// in computation order, then the total.
		/// </summary>
		public StreamWriter log = null;

		/// <summary>
		/// Returns positive infinity as soon as any shape is outside the parcel, before outline is
		/// assigned, so the caller's outline is left as it was. Otherwise outline receives the
		/// building's union outline for reuse by neighbor scoring in Calculate4.
		/// </summary>
		public float Calculate3(Parcel parcel, ref Tuple<System.Drawing.PointF[][], bool[]> outline) {
			StringBuilder sb = new StringBuilder();

			float energy = 0;
			float eachEnergy;

			foreach (MassShape shape in _building.Shapes) {
				if (!parcel.IsInside(shape)) {
					return float.PositiveInfinity;
				}
			}

			//energy num
			eachEnergy = WeightNum * (_building.Shapes.Count - sampleNum) * (_building.Shapes.Count - sampleNum) / sampleNum / sampleNum;
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			outline = GetOutline(_building);
			//energy 2 outline num
			eachEnergy = WeightOutlineNum * (outline.Item1.Length - sampleOutlineNum) * (outline.Item1.Length - sampleOutlineNum) / sampleOutlineNum / sampleOutlineNum;
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			//energy 3 outline len
			float outlineLenMin, outlineLenMax, outlineLenAvg;
			OutlineLen(outline.Item1, out outlineLenMin, out outlineLenMax, out outlineLenAvg);
			eachEnergy = WeightOutlineLenValue * (outlineLenMin - sampleOutlineLenMin) * (outlineLenMin - sampleOutlineLenMin) / sampleOutlineLenMin / sampleOutlineLenMin;
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			eachEnergy = WeightOutlineLenValue * (outlineLenMax - sampleOutlineLenMax) * (outlineLenMax - sampleOutlineLenMax) / sampleOutlineLenMax / sampleOutlineLenMax;
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			eachEnergy = WeightOutlineLenValue * (outlineLenAvg - sampleOutlineLenAvg) * (outlineLenAvg - sampleOutlineLenAvg) / sampleOutlineLenAvg / sampleOutlineLenAvg;
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			//energy 4 outline angle
			int[] angle = new int[9];
			OutlineAngle(outline.Item1, angle);
			int angleTotal = angle.Sum();
			float angleEnergy = 0;
			for (int i = 0; i < 9; i++) {
				angleEnergy += (angle[i] / (float)angleTotal - sampleAngle[i] / (float)sampleAngleTotal) * (angle[i] / (float)angleTotal - sampleAngle[i] / (float)sampleAngleTotal);
			}
			eachEnergy = WeightOutlineAngle * angleEnergy;
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			//energy area
			eachEnergy = WeightOutlineAngle * AreaEnergy(parcel, outline);
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			//energy align
			eachEnergy = WeightOutlineAngle * AlignmentEnergy(parcel, outline);
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			//energy street
			eachEnergy = WeightOutlineLenValue * StreetDistanceEnergy(parcel, outline);
			sb.Append(eachEnergy); sb.Append(',');
			energy += eachEnergy;

			sb.Append(energy);
			if (log != null) {
				log.WriteLine(sb.ToString());
			}

			return energy;
		}

		/// <summary>
		/// Squared gap between the building-to-parcel area ratio and 0.8; e.g. a union area of 60
		/// on a parcel of 100 gives (0.8 - 0.6) squared = 0.04.
		/// </summary>
		public float AreaEnergy(Parcel parcel, Tuple<System.Drawing.PointF[][], bool[]> outline) {
			float targetRatio = 0.8f;
			float area = Area.CalArea(outline.Item1, outline.Item2);

			System.Drawing.PointF[] parcelPoints = new System.Drawing.PointF[parcel.Lines.Count];
			for (int i = 0; i < parcelPoints.Length; i++) {
				parcelPoints[i] = parcel.Lines[i].Point1;
			}
			float parcelArea = Area.CalArea(parcelPoints);

			return (targetRatio - area / parcelArea) * (targetRatio - area / parcelArea);
		}

		/// <summary>
		/// Fraction of outline length, holes included, whose edge direction matches some parcel
		/// line's direction within NumericAngleThreshold, a difference of a full turn also
		/// counting; e.g. 10 unmatched out of 40 gives 0.25. Only equal directions match, not
		/// opposite or perpendicular ones.
		/// </summary>
		public float AlignmentEnergy(Parcel parcel, Tuple<System.Drawing.PointF[][], bool[]> outline) {
			float totalLength = 0;
			float unalignedLength = 0;

			for (int i = 0; i < outline.Item1.Length; i++) {
				for (int j = 0; j < outline.Item1[i].Length; j++) {
					MassLine edge = new MassLine(outline.Item1[i][j], outline.Item1[i][(j + 1) % outline.Item1[i].Length]);
					totalLength += edge.Length;

					bool aligned = false;
					foreach (MassLine line in parcel.Lines) {
						if (Math.Abs(edge.Dir - line.Dir) < Common.Settings.NumericAngleThreshold || Math.Abs(Math.Abs(edge.Dir - line.Dir) - Math.PI * 2) < Common.Settings.NumericAngleThreshold) {
							aligned = true;
							break;
						}
					}
					if (!aligned) {
						unalignedLength += edge.Length;
					}
				}
			}

			return unalignedLength / totalLength;
		}

		/// <summary>
		/// For each street edge of the parcel, finds the smallest perpendicular distance from an
		/// outer-ring vertex lying alongside that edge, then averages the squared relative gap to
		/// 0.8 over streets that found one; e.g. a distance of 0.4 gives 0.16 / 0.64 = 0.25.
		/// Returns 0 when no street gets a vertex.
		/// </summary>
		public float StreetDistanceEnergy(Parcel parcel, Tuple<System.Drawing.PointF[][], bool[]> outline) {
			float targetDistance = 0.8f;
			float[] minDistances = new float[parcel.Lines.Count];
			for (int i = 0; i < minDistances.Length; i++) {
				minDistances[i] = float.MaxValue;
			}

			for (int i = 0; i < outline.Item1.Length; i++) {
				if (outline.Item2[i]) {
					continue;
				}
				for (int j = 0; j < outline.Item1[i].Length; j++) {
					for (int k = 0; k < parcel.Lines.Count; k++) {
						if (!parcel.IsStreets[k]) {
							continue;
						}
						MassLine street = parcel.Lines[k];
						MassPoint point = outline.Item1[i][j];
						float cos = (float)Math.Cos(street.Dir);
						float sin = (float)Math.Sin(street.Dir);

						//only points projecting onto the street segment
						float projection1 = (point.X - street.Point1.X) * cos + (point.Y - street.Point1.Y) * sin;
						float projection2 = (point.X - street.Point2.X) * cos + (point.Y - street.Point2.Y) * sin;
						// The projections measured from Point1 and from Point2 along street.Dir
						// keep only vertices between the two endpoints, with NumericThreshold
						// slack at each end.
						if (!(projection1 < -Common.Settings.NumericThreshold) && !(projection2 > Common.Settings.NumericThreshold)) {
							// The cross product of the offset with the unit direction gives the
							// distance to the infinite line through Point1.
							float distance = Math.Abs(-(street.Point1.X - point.X) * sin + (street.Point1.Y - point.Y) * cos);
							if (distance < minDistances[k]) {
								minDistances[k] = distance;
							}
						}
					}
				}
			}

			int count = 0;
			float energy = 0;
			for (int i = 0; i < minDistances.Length; i++) {
				if (minDistances[i] != float.MaxValue) {
					energy += (targetDistance - minDistances[i]) * (targetDistance - minDistances[i]) / targetDistance / targetDistance;
					count++;
				}
			}
			if (count == 0) {
				return 0;
			}
			return energy / count;
		}

		/// <summary>
		/// Indexed in step with the parcels list passed to Calculate4.
		/// </summary>
		public List<MassBuilding> _buildings;
		public void SetBuildings(List<MassBuilding> buildings) {
			this._buildings = buildings;
		}

		/// <summary>
		/// The log is detached while parcels are scored so Calculate3 writes nothing; this call
		/// logs only the unweighted neighbor sum and restores the log on both return paths. An
		/// empty building adds a fixed 10 and records a null outline, which makes each of its
		/// neighbor pairs score 0.
		/// </summary>
		public float Calculate4(List<Parcel> parcels, List<NeighborParcel> neighbors) {
			StreamWriter originLog = log;
			log = null;

			float energy = 0;
			List<Tuple<System.Drawing.PointF[][], bool[]>> lastOutline = new List<Tuple<System.Drawing.PointF[][], bool[]>>();

			for (int parcelIndex = 0; parcelIndex < parcels.Count; parcelIndex++) {
				Tuple<System.Drawing.PointF[][], bool[]> outline = null;

				_building = this._buildings[parcelIndex];
				if (_building.Shapes.Count == 0) {
					energy += 10;
				}
				else {
					energy += Calculate3(parcels[parcelIndex], ref outline);
				}

				// Infinity from any parcel ends the sum at once.
				if (float.IsInfinity(energy)) {
					log = originLog;
					return float.PositiveInfinity;
				}
				lastOutline.Add(outline);
			}

			float originEnergy = energy;
			foreach (NeighborParcel np in neighbors) {
				energy += 0.2f * NeighborEnergy(np, lastOutline);
			}
			// Recovers the unweighted neighbor total: e.g. 3.0 before and 3.5 after gives 0.5 /
			// 0.2 = 2.5.
			originEnergy = (energy - originEnergy) / 0.2f;

			//log
			if (originLog != null) {
				originLog.WriteLine(originEnergy);
			}
			log = originLog;
			return energy;
		}

		/// <summary>
		/// Penalty for one neighbor pair: one point for each hole their union has beyond those the
		/// two outlines already had, plus, for each line in np.Lines, a term from how the
		/// outer-ring edges that MassLine.IntersectLine finds touching that line overlap each
		/// other.
		/// </summary>
		private float NeighborEnergy(NeighborParcel np, List<Tuple<System.Drawing.PointF[][], bool[]>> ols) {
			Tuple<System.Drawing.PointF[][], bool[]> ol0 = ols[np.Index1];
			Tuple<System.Drawing.PointF[][], bool[]> ol1 = ols[np.Index2];
			if (ol0 == null || ol1 == null) {
				return 0;
			}

			Tuple<System.Drawing.PointF[][], bool[]> ol = BooleanShape.UnionPolygon(ol0, ol1);

			float energy = 0;

			int num = ol.Item2.Count(ishole => ishole) - ol0.Item2.Count(ishole => ishole) - ol1.Item2.Count(ishole => ishole);
			if (num > 0) {
				energy += num;
			}

			foreach (MassLine line in np.Lines) {
				List<MassLine> matchLines = new List<MassLine>();

				for (int i = 0; i < ol0.Item1.Length; i++) {
					if (ol0.Item2[i]) {
						continue;
					}
					for (int j = 0; j < ol0.Item1[i].Length; j++) {
						MassLine lineMass = new MassLine(ol0.Item1[i][j], ol0.Item1[i][(j + 1) % ol0.Item1[i].Length]);
						MassLine lineIntersec = MassLine.IntersectLine(line, lineMass, false);
						if (lineIntersec != null) {
							matchLines.Add(lineMass);
						}
					}
				}

				for (int i = 0; i < ol1.Item1.Length; i++) {
					if (ol1.Item2[i]) {
						continue;
					}
					for (int j = 0; j < ol1.Item1[i].Length; j++) {
						MassLine lineMass = new MassLine(ol1.Item1[i][j], ol1.Item1[i][(j + 1) % ol1.Item1[i].Length]);
						MassLine lineIntersec = MassLine.IntersectLine(line, lineMass, false);
						if (lineIntersec != null) {
							matchLines.Add(lineMass);
						}
					}
				}

				// Sums overlaps longer than NumericThreshold over every pair of collected edges.
				float coveredLength = 0;
				for (int i = 0; i < matchLines.Count; i++) {
					for (int j = i + 1; j < matchLines.Count; j++) {
						MassLine inter = MassLine.IntersectLine(matchLines[i], matchLines[j], false);
						if (inter != null && inter.Length > Common.Settings.NumericThreshold) {
							coveredLength += inter.Length;
						}
					}
				}

				if (coveredLength > 0) {
					float sumLength = 0;
					for (int i = 0; i < matchLines.Count; i++) {
						sumLength += matchLines[i].Length;
					}
					// Two edges of length 10 whose returned overlap is 10 give 1 - 20 / 20 = 0,
					// while no overlap at all costs the full 1.
					energy += (1 - coveredLength * 2 / sumLength);
				}
				else {
					energy += 1;
				}
			}

			return energy;
		}
	}
}
