/*
 * Scores how far a candidate building's mix of floor counts lies from a sample's. SetSample counts
 * the sample's shapes per floor count. Calculate counts the candidate the same way, pairs each
 * sample bucket with the nearest unclaimed candidate bucket, and divides the summed mismatch by
 * the sample's shape count, so identical mixes score 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;
using SlimDX;

namespace ProceduralMass.Variation.EnergyItems
{
    public class HeightEnergyItem : EnergyItem
    {
        private Dictionary<int, int> floorValue = new Dictionary<int, int>();
        public override void SetSample(MassBuilding sample, Parcel parcel)
        {
            this.floorValue.Clear();
            foreach (MassShape shape in sample.Shapes)
            {
                if (!this.floorValue.ContainsKey(shape.Floors)) this.floorValue.Add(shape.Floors, 0);
                this.floorValue[shape.Floors]++;
            }
        }

        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights)
        {
            operation = null;
            if (floorValue.Count == 0) return 0;
            Dictionary<int, int> floorValueThis = new Dictionary<int, int>();
            foreach (MassShape shape in building.Shapes)
            {
                if (!floorValueThis.ContainsKey(shape.Floors)) floorValueThis.Add(shape.Floors, 0);
                floorValueThis[shape.Floors]++;
            }
            List<Tuple<int, int>> ff = new List<Tuple<int, int>>();
            foreach (KeyValuePair<int, int> kvp in this.floorValue) ff.Add(new Tuple<int, int>(kvp.Key, kvp.Value));
            // Bigger sample buckets claim their nearest candidate bucket first; when two buckets
            // are equally near, the first key met wins because the test is a strict less-than.
            var sff = ff.OrderByDescending(sv => sv.Item2);
            int sum = 0;
            foreach (var f in sff)
            {
                int minkey = -1;
                int mins = int.MaxValue;
                foreach (KeyValuePair<int, int> kvp in floorValueThis)
                {
                    if (Math.Abs(kvp.Key - f.Item1) < mins)
                    {
                        mins = Math.Abs(kvp.Key - f.Item1);
                        minkey = kvp.Key;
                    }
                }
                if (minkey == -1) sum += f.Item2;
                else
                {
                    // Cost is (floor gap + 1) × (count gap + 1) − 1, which is zero only on an
                    // exact match. Sample {3:2, 5:1} against candidate {3:1, 6:1}: 3→3 costs 1,
                    // 5→6 costs 1, giving 2/3.
                    sum += (mins + 1) * (Math.Abs(floorValueThis[minkey] - f.Item2) + 1) - 1;
                    floorValueThis.Remove(minkey);
                }
            }
            // Candidate buckets that no sample bucket claimed add their full counts.
            foreach (KeyValuePair<int, int> kvp in floorValueThis)
            {
                sum += kvp.Value;
            }
            return (float)sum / (float)floorValue.Sum(kvp => kvp.Value);
        }
    }
}
