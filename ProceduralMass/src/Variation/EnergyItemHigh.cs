/*
 * Scores a building with two sub-items, one for the low base part and one for the tower part,
 * split by floor count against the simulated annealing's BaseMaxFloor. Before a sub-item runs,
 * shapes on the other side of the threshold can be removed from the building's shape list in
 * place, and the full list is restored afterwards. By default the tower item sees only tower
 * shapes while the base item sees all of them. Calculate also copies the matching size statistics
 * into the shared annealing object, averages the sub-item values and weights, and picks one
 * special operation; SetSample and ReProposal follow the same splitting path.
 */
using System;
using System.Collections.Generic;
using ProceduralMass.Mass;

namespace ProceduralMass.Variation {
    public abstract class EnergyItemHigh : EnergyItem {
        public abstract EnergyItem BaseItem { get; }
        public abstract EnergyItem TowerItem { get; }
        /// <summary>
        /// Defaults: the base item sees every shape, and the tower item sees only shapes above
        /// FloorThreshold.
        /// </summary>
        public virtual bool RemoveTowerForBase { get => false; }
        public virtual bool RemoveBaseForTower { get => true; }
        /// <summary>
        /// Shapes with Floors above this value count as tower and the rest as base; SA must be a
        /// SimulatedAnnealingHigh.
        /// </summary>
        public int FloorThreshold { get => (SA as SimulatedAnnealingHigh).BaseMaxFloor; }

        /// <summary>
        /// Hands the sample to each sub-item with the same shape filtering as Calculate, restoring
        /// the shape list after each call; size statistics are not switched here.
        /// </summary>
        public override void SetSample(MassBuilding sample, Parcel parcel) {
            if (BaseItem != null) {
                if (RemoveTowerForBase) {
                    // The filter edits the shape list in place, so a copy is taken first and put
                    // back after the sub-item call; the lock keeps other calls locking this item
                    // out during that window. Decrementing i after RemoveAt keeps the index on the
                    // element that slid into place: floors [3, 8, 5] with threshold 5 leave [3,
                    // 5].
                    lock (this) {
                        var originShapes = new List<MassShape>(sample.Shapes);
                        for (int i = 0; i < sample.Shapes.Count; i++) {
                            if (sample.Shapes[i].Floors > FloorThreshold) {
                                sample.Shapes.RemoveAt(i);
                                i--;
                            }
                        }
                        BaseItem.SetSample(sample, parcel);
                        sample.Shapes.Clear();
                        sample.Shapes.AddRange(originShapes);
                    }
                } else {
                    BaseItem.SetSample(sample, parcel);
                }
            }
            if (TowerItem != null) {
                if (RemoveBaseForTower) {
                    // Mirror of the base filter: shapes with Floors at or below the threshold are
                    // removed, so floors [3, 8, 5] with threshold 5 leave [8].
                    lock (this) {
                        var originShapes = new List<MassShape>(sample.Shapes);
                        for (int i = 0; i < sample.Shapes.Count; i++) {
                            if (sample.Shapes[i].Floors <= FloorThreshold) {
                                sample.Shapes.RemoveAt(i);
                                i--;
                            }
                        }
                        TowerItem.SetSample(sample, parcel);
                        sample.Shapes.Clear();
                        sample.Shapes.AddRange(originShapes);
                    }
                } else {
                    TowerItem.SetSample(sample, parcel);
                }
            }
        }

        /// <summary>
        /// Shares the annealing object's random generator, used to choose between base and tower
        /// operations.
        /// </summary>
        public Random Rand { get => (SA as SimulatedAnnealingHigh).rand; }

        /// <summary>
        /// Returns the mean of the sub-item values over the non-null items and adds the mean of
        /// their four weight entries to weights. The caller's weights are accumulated into, not
        /// overwritten, while sub-items write into fresh zeroed arrays.
        /// </summary>
        public override float Calculate(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights) {
            int itemCount = (BaseItem == null ? 0 : 1) + (TowerItem == null ? 0 : 1);
            float value = 0;
            float[] baseWeights = new float[4];
            float[] towerWeights = new float[4];
            SimulatedAnnealing.SpecialOperation opBase = null;
            SimulatedAnnealing.SpecialOperation opTower = null;
            if (BaseItem != null) {
                // Sets the shared size statistics to the base values just before the base item
                // runs; after a tower item runs they stay at the tower values.
                SetSAVar(true);
                if (RemoveTowerForBase) {
                    lock (this) {
                        var originShapes = new List<MassShape>(building.Shapes);
                        for (int i = 0; i < building.Shapes.Count; i++) {
                            if (building.Shapes[i].Floors > FloorThreshold) {
                                building.Shapes.RemoveAt(i);
                                i--;
                            }
                        }
                        value += BaseItem.Calculate(building, parcel, out opBase, baseWeights);
                        building.Shapes.Clear();
                        building.Shapes.AddRange(originShapes);
                    }
                } else {
                    value += BaseItem.Calculate(building, parcel, out opBase, baseWeights);
                }
            }
            if (TowerItem != null) {
                SetSAVar(false);
                if (RemoveBaseForTower) {
                    lock (this) {
                        var originShapes = new List<MassShape>(building.Shapes);
                        for (int i = 0; i < building.Shapes.Count; i++) {
                            if (building.Shapes[i].Floors <= FloorThreshold) {
                                building.Shapes.RemoveAt(i);
                                i--;
                            }
                        }
                        value += TowerItem.Calculate(building, parcel, out opTower, towerWeights);
                        building.Shapes.Clear();
                        building.Shapes.AddRange(originShapes);
                    }
                } else {
                    value += TowerItem.Calculate(building, parcel, out opTower, towerWeights);
                }
            }
            // With both items null, itemCount is 0 and float division yields NaN rather than an
            // exception.
            value /= itemCount;
            if (itemCount == 1) {
                if (BaseItem != null) {
                    operation = opBase;
                } else {
                    operation = opTower;
                }
            } else {
                // With both items present, each operation is chosen with probability one half.
                operation = Rand.NextDouble() < 0.5 ? opBase : opTower;
            }
            // Base weight 2 and tower weight 4 at an index add 3 to weights there; with a single
            // item, its weights are added unchanged.
            for (int i = 0; i < 4; i++) {
                weights[i] += (baseWeights[i] + towerWeights[i]) / itemCount;
            }
            return value;
        }

        /// <summary>
        /// Copies either the base or the tower variants of average, maximum, minimum and variance
        /// of size into the annealing object's working fields.
        /// </summary>
        void SetSAVar(bool isBase) {
            if (isBase) {
                (SA as SimulatedAnnealingHigh).sizeAvg = (SA as SimulatedAnnealingHigh).sizeAvgBase;
                (SA as SimulatedAnnealingHigh).sizeMax = (SA as SimulatedAnnealingHigh).sizeMaxBase;
                (SA as SimulatedAnnealingHigh).sizeMin = (SA as SimulatedAnnealingHigh).sizeMinBase;
                (SA as SimulatedAnnealingHigh).sizeVar = (SA as SimulatedAnnealingHigh).sizeVarBase;
            } else {
                (SA as SimulatedAnnealingHigh).sizeAvg = (SA as SimulatedAnnealingHigh).sizeAvgTower;
                (SA as SimulatedAnnealingHigh).sizeMax = (SA as SimulatedAnnealingHigh).sizeMaxTower;
                (SA as SimulatedAnnealingHigh).sizeMin = (SA as SimulatedAnnealingHigh).sizeMinTower;
                (SA as SimulatedAnnealingHigh).sizeVar = (SA as SimulatedAnnealingHigh).sizeVarTower;
            }
        }

        /// <summary>
        /// Uses the same split, statistics switch and averaging as Calculate, but calls ReProposal
        /// on each sub-item; no value is produced, and sub-item results arrive only through
        /// operation and weights.
        /// </summary>
        public override void ReProposal(MassBuilding building, Parcel parcel, out SimulatedAnnealing.SpecialOperation operation, float[] weights) {
            int itemCount = (BaseItem == null ? 0 : 1) + (TowerItem == null ? 0 : 1);
            float value = 0;
            float[] baseWeights = new float[4];
            float[] towerWeights = new float[4];
            SimulatedAnnealing.SpecialOperation opBase = null;
            SimulatedAnnealing.SpecialOperation opTower = null;
            if (BaseItem != null) {
                SetSAVar(true);
                if (RemoveTowerForBase) {
                    lock (this) {
                        var originShapes = new List<MassShape>(building.Shapes);
                        for (int i = 0; i < building.Shapes.Count; i++) {
                            if (building.Shapes[i].Floors > FloorThreshold) {
                                building.Shapes.RemoveAt(i);
                                i--;
                            }
                        }
                        BaseItem.ReProposal(building, parcel, out opBase, baseWeights);
                        building.Shapes.Clear();
                        building.Shapes.AddRange(originShapes);
                    }
                } else {
                    BaseItem.ReProposal(building, parcel, out opBase, baseWeights);
                }
            }
            if (TowerItem != null) {
                SetSAVar(false);
                if (RemoveBaseForTower) {
                    lock (this) {
                        var originShapes = new List<MassShape>(building.Shapes);
                        for (int i = 0; i < building.Shapes.Count; i++) {
                            if (building.Shapes[i].Floors <= FloorThreshold) {
                                building.Shapes.RemoveAt(i);
                                i--;
                            }
                        }
                        TowerItem.ReProposal(building, parcel, out opTower, towerWeights);
                        building.Shapes.Clear();
                        building.Shapes.AddRange(originShapes);
                    }
                } else {
                    TowerItem.ReProposal(building, parcel, out opTower, towerWeights);
                }
            }
            value /= itemCount;
            if (itemCount == 1) {
                if (BaseItem != null) {
                    operation = opBase;
                } else {
                    operation = opTower;
                }
            } else {
                operation = Rand.NextDouble() < 0.5 ? opBase : opTower;
            }
            for (int i = 0; i < 4; i++) {
                weights[i] += (baseWeights[i] + towerWeights[i]) / itemCount;
            }
        }
    }
}
