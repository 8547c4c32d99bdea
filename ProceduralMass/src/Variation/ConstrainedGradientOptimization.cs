/*
 * Moves the rectangles of each building to lower a weighted sum of soft energy items, subject to
 * the hard constraints. Optimize runs StepCount rounds. In each round, every building in turn has
 * the shared items and corner generator pointed at it, takes a gradient step of length Step, and
 * is projected back onto the feasible set by a quadratic program built from its parcel and the
 * hard items. OptimizeShrink uses the same QP path but targets slightly smaller sizes instead of a
 * gradient step. Events fire before and after each round and each building so callers can observe
 * or adjust state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;

namespace ProceduralMass.Variation {
    public class ConstrainedGradientOptimization {
        /// <summary>
        /// Energy terms shared by all buildings: soft items (IsHardConstraint false) feed the
        /// gradient and total energy, and hard items become QP constraints. Their Building is
        /// reassigned before each building is processed.
        /// </summary>
        public List<VariationItem> Items = new List<VariationItem>();
        /// <summary>
        /// One corner generator reused for every building; Optimize repoints its Building and
        /// Parcel before each use.
        /// </summary>
        CornerGenerator CG = new CornerGenerator();
        /// <summary>
        /// Defaults give 100 rounds and a step length of 0.05 in the combined position and size
        /// space.
        /// </summary>
        public ConstrainedGradientOptimization() {
            StepCount = 100;
            Step = 0.05f;
        }
        /// <summary>
        /// Buildings and Parcels are paired by index, so Parcels needs at least as many entries as
        /// Buildings.
        /// </summary>
        public List<MassBuilding> Buildings { get; set; }
        public List<Parcel> Parcels { get; set; }
        public int StepCount { get; set; }
        /// <summary>
        /// Euclidean length of each gradient step before projection, not a multiplier of the raw
        /// gradient.
        /// </summary>
        public float Step { get; set; }
        public void Optimize() {
            // Per-building histories of total energy, starting at float.MaxValue and shifted once
            // per building update.
            var lastValues = new List<float>();
            var beforeLastValues = new List<float>();
            for (int j = 0; j < Buildings.Count; j++) {
                lastValues.Add(float.MaxValue);
                beforeLastValues.Add(float.MaxValue);
            }
            for (int i = 0; i < StepCount; i++) {
                if (BeforeEachStep != null) {
                    BeforeEachStep(this, new StepEventArgs(i));
                }
                for (int j = 0; j < Buildings.Count; j++) {
                    var b = Buildings[j];
                    // Repoint the shared corner generator and items at this building before any
                    // event or gradient call, since both read it from these fields.
                    CG.Building = b;
                    foreach (var item in Items) {
                        item.Building = b;
                    }
                    if (BeforeEachStepBuilding != null) {
                        BeforeEachStepBuilding(this, new StepBuildingEventArgs(i,j));
                    }
                    var gradient = CalGradient(b);
                    var norm = gradient.Sum(g => g * g);
                    norm = (float)Math.Sqrt(norm);
                    // A zero norm, for example with no soft items, leaves the building untouched,
                    // while events still fire and energy is still recorded. Otherwise the gradient
                    // is rescaled to length Step: a raw gradient (3, 4) has norm 5 and becomes
                    // (0.03, 0.04) at Step 0.05.
                    if (norm > 0) {
                        for (int k = 0; k < gradient.Length; k++) {
                            gradient[k] *= Step / norm;
                        }
                        var p = Parcels[j];
                        CG.Parcel = p;
                        // Corner handling brackets the update: corners are removed before the QP
                        // and the variable vector are built from the shapes, and regenerated after
                        // the new rectangle values are written.
                        CG.AnalysisParcel();
                        CG.RemoveCorner();
                        var baseqp = GenerateQP(b, p);
                        // Variables are packed four per shape as X, Y, Size1, Size2, so shape k
                        // occupies indices 4k to 4k+3; every shape is read as a MassRectangle.
                        var x = new double[b.Shapes.Count << 2];
                        for (int k = 0; k < b.Shapes.Count; k++) {
                            var ms = b.Shapes[k] as MassRectangle;
                            x[k << 2] = ms.X;
                            x[(k << 2) | 1] = ms.Y;
                            x[(k << 2) | 2] = ms.Size1;
                            x[(k << 2) | 3] = ms.Size2;
                        }
                        // Each linear coefficient is -2 times the target x+g, which is the linear
                        // part of (y - target)^2; the rest of the objective comes from GenerateQP.
                        for (int k = 0; k < b.Shapes.Count; k++) {
                            baseqp.Objective.Q[k << 2] = -(x[k << 2] + gradient[k << 2]) * 2;
                            baseqp.Objective.Q[(k << 2) | 1] = -(x[(k << 2) | 1] + gradient[(k << 2) | 1]) * 2;
                            baseqp.Objective.Q[(k << 2) | 2] = -(x[(k << 2) | 2] + gradient[(k << 2) | 2]) * 2;
                            baseqp.Objective.Q[(k << 2) | 3] = -(x[(k << 2) | 3] + gradient[(k << 2) | 3]) * 2;
                        }
                        // x is passed as the starting point. Flag 1 is taken as success; flag 0 is
                        // accepted only when TestSatisfy confirms the result.
                        var results = baseqp.Solve(x);
                        if (baseqp.Flag != 1) {
                            // On flag -2 the same objective and constraints, with their variable
                            // indices, are copied into a QCQP and solved again from x under the
                            // same acceptance rule; if that also fails, the shapes keep x.
                            if (baseqp.Flag == -2) {
                                var bbqp = new QCQP(baseqp.Objective);
                                for (int k = 0; k < baseqp.Constraints.Count; k++) {
                                    bbqp.AddConstraint(baseqp.Constraints[k], baseqp.VariableIndices[k]);
                                }
                                bbqp.AnayliseConstraints();
                                results = bbqp.Solve(x);
                                if (bbqp.Flag != 1 && (bbqp.Flag != 0 || !bbqp.TestSatisfy(results))) {
                                    results = x;
                                }
                            } else if (baseqp.Flag != 0 || !baseqp.TestSatisfy(results)) {
                                // Any other flag, or flag 0 with an unsatisfied result, keeps the
                                // current values.
                                results = x;
                            }
                        }
                        for (int k = 0; k < b.Shapes.Count; k++) {
                            var ms = b.Shapes[k] as MassRectangle;
                            // Writes the results without the shape's own checks, because
                            // feasibility has already been enforced by the QP, by its QCQP retry
                            // or by falling back to x.
                            ms.ApplyWithoutCheck((float)results[k << 2], (float)results[(k << 2) | 1],
                                (float)results[(k << 2) | 2], (float)results[(k << 2) | 3]);
                        }
                        CG.GenerateCorner();
                    }
                    if(AfterEachStepBuildling != null) {
                        AfterEachStepBuildling(this, new StepBuildingEventArgs(i,j));
                    }
                    // Shift the history after the update so lastValues holds the post-step total,
                    // computed with the items still pointed at this building.
                    beforeLastValues[j] = lastValues[j];
                    lastValues[j] = CalCurrentTotalEnergy();
                }
                if (AfterEachStep != null) {
                    AfterEachStep(this, new StepEventArgs(i));
                }
            }
        }
        /// <summary>
        /// Carries the round index and the index of the building in Buildings.
        /// </summary>
        public class StepBuildingEventArgs : EventArgs {
            public int Step { get; set; }
            public int Building { get; set; }
            public StepBuildingEventArgs(int step,int building) {
                Step = step;
                Building = building;
            }
        }
        /// <summary>
        /// Carries the round index only.
        /// </summary>
        public class StepEventArgs : EventArgs {
            public int Step { get; set; }
            public StepEventArgs(int step) {
                Step = step;
            }
        }
        /// <summary>
        /// Runs the per-building setup of one Optimize iteration for an outside caller: fires
        /// BeforeEachStep and BeforeEachStepBuilding and points the items at building, without
        /// touching the corner generator or any shape.
        /// </summary>
        public void Prepare(MassBuilding building,int step,int index) {
            if (BeforeEachStep != null) {
                BeforeEachStep(this, new StepEventArgs(step));
            }
            foreach (var item in Items) {
                item.Building = building;
            }
            if (BeforeEachStepBuilding != null) {
                BeforeEachStepBuilding(this, new StepBuildingEventArgs(step, index));
            }
        }
        /// <summary>
        /// Builds the constraint set for one building. RandomUnionShapeValue supplies a QP from the
        /// building and parcel, with minimal size 0.15, all floors included and real values for
        /// inequalities. Each hard item's expressions are then copied into new LinearConstraint
        /// objects bound to that item's variable indices. AnayliseConstraints runs once, after the
        /// last constraint is added.
        /// </summary>
        public QP GenerateQP(MassBuilding building, Parcel parcel) {
            var baseqp = new RandomUnionShapeValue();
            baseqp.MinimalSize = 0.15f;
            baseqp.AllFloors = true;
            baseqp.InequalityUseRealValue = true;
            baseqp.Building = building;
            baseqp.ApplyParcel(parcel);
            var basePQ = baseqp.QP;
            foreach(var vi in Items) {
                if (vi.IsHardConstraint) {
                    for (int i = 0; i < vi.Expressions.Count; i++) {
                        // Coefficients are copied element by element into the constraint's own
                        // array, so later edits to the item's expression do not reach this QP.
                        var cs = new LinearConstraint(vi.Expressions[i].N, vi.Expressions[i].IsEquality);
                        for (int j = 0; j < vi.Expressions[i].N; j++) {
                            cs.Q[j] = vi.Expressions[i].Q[j];
                        }
                        cs.R = vi.Expressions[i].R;
                        basePQ.AddConstraint(cs, vi.VariableIndices[i]);
                    }
                }
            }
            basePQ.AnayliseConstraints();
            return basePQ;
        }
        /// <summary>
        /// Returns the negative weighted sum of the soft items' gradients, four entries per
        /// rectangle, so adding it to the variables moves toward lower energy. An item of weight 2
        /// reporting 0.5 at an index contributes -1 there. Only the first array from
        /// CalCurrentGradient is used; it is scaled in place and must be at least as long as the
        /// result.
        /// </summary>
        public float[] CalGradient(MassBuilding building) {
            var graTemp = new float[building.Shapes.Count(ms => ms is MassRectangle) << 2];
            foreach (var i in Items) {
                if (!i.IsHardConstraint) {
                    var tempTemp = i.CalCurrentGradient()[0];
                    for (int j = 0; j < tempTemp.Length; j++) {
                        tempTemp[j] *= i.Weight;
                    }
                    for (int j = 0; j < graTemp.Length; j++) {
                        graTemp[j] -= tempTemp[j];
                    }
                }
            }
            return graTemp;
        }
        /// <summary>
        /// Sums the weighted Hessians of the soft items into a matrix of size four per rectangle,
        /// using only the first matrix each item returns and scaling it in place before adding;
        /// Optimize does not call it.
        /// </summary>
        public PSymmMatrix CalHessian(MassBuilding building) {
            var hessianTemp = new PSymmMatrix(building.Shapes.Count(ms => ms is MassRectangle) << 2);
            foreach (var i in Items) {
                if (!i.IsHardConstraint) {
                    var hessTemp = i.CalCurrentHessian();
                    for (int j = 0; j < hessTemp[0].N; j++) {
                        for (int k = 0; k < hessTemp[0].N; k++) {
                            hessTemp[0][j, k] *= i.Weight;
                        }
                    }
                    for (int k = 0; k < hessianTemp.N; k++) {
                        for (int j = 0; j < hessianTemp.N; j++) {
                            hessianTemp[k, j] += hessTemp[0][k, j];
                        }
                    }
                }
            }
            return hessianTemp;
        }

        /// <summary>
        /// Raised before each building is processed in a round, after the items point at it.
        /// </summary>
        public event EventHandler<StepBuildingEventArgs> BeforeEachStepBuilding;
        public event EventHandler<StepEventArgs> BeforeEachStep;
        /// <summary>
        /// Collects every item's value list in Items order, hard items included and unweighted.
        /// </summary>
        public List<List<float>> CalCurrentEnergy() {
            var energyTemp = new List<List<float>>();
            foreach (var i in Items) {
                energyTemp.Add(i.CalCurrentValue());
            }
            return energyTemp;
        }
        public event EventHandler<StepBuildingEventArgs> AfterEachStepBuildling;
        public event EventHandler<StepEventArgs> AfterEachStep;
        /// <summary>
        /// Weighted sum of the first value of each soft item. With exact set, each item's
        /// ForceRealValue is forced true for its own evaluation and then restored to what it was.
        /// </summary>
        public float CalCurrentTotalEnergy(bool exact = false) {
            var energyTemp = 0.0f;
            foreach(var i in Items) {
                if (i.IsHardConstraint)
                    continue;
                var currExact = i.ForceRealValue;
                if (exact)
                    i.ForceRealValue = true;
                energyTemp += i.CalCurrentValue()[0] * i.Weight;
                if (exact)
                    i.ForceRealValue = currExact;
            }
            return energyTemp;
        }
        /// <summary>
        /// Drops all subscribers of the four step events.
        /// </summary>
        public void ClearAllEvent() {
            BeforeEachStepBuilding = null;
            BeforeEachStep = null;
            AfterEachStepBuildling = null;
            AfterEachStep = null;
        }
        /// <summary>
        /// Each step pulls both sizes toward 99% of their current values while keeping position.
        /// The QP keeps the result feasible. A failed or infeasible solve keeps the previous x.
        /// </summary>
        public void OptimizeShrink() {
            // Unlike Optimize, there is no gradient, no corner handling, no QCQP retry and no
            // energy history; results are written through the shape's X, Y, Size1 and Size2
            // setters.
            for (int i = 0; i < StepCount; i++) {
                if (BeforeEachStep != null) {
                    BeforeEachStep(this, new StepEventArgs(i));
                }
                for (int j = 0; j < Buildings.Count; j++) {
                    var b = Buildings[j];
                    foreach (var item in Items) {
                        item.Building = b;
                    }
                    if (BeforeEachStepBuilding != null) {
                        BeforeEachStepBuilding(this, new StepBuildingEventArgs(i, j));
                    }
                    var p = Parcels[j];
                    var baseqp = GenerateQP(b, p);
                    var x = new double[b.Shapes.Count << 2];
                    for (int k = 0; k < b.Shapes.Count; k++) {
                        var ms = b.Shapes[k] as MassRectangle;
                        x[k << 2] = ms.X;
                        x[(k << 2) | 1] = ms.Y;
                        x[(k << 2) | 2] = ms.Size1;
                        x[(k << 2) | 3] = ms.Size2;
                    }
                    for (int k = 0; k < b.Shapes.Count; k++) {
                        baseqp.Objective.Q[k << 2] = -x[k << 2] * 2;
                        baseqp.Objective.Q[(k << 2) | 1] = -x[(k << 2) | 1] * 2;
                        // Sizes target 99% of their value: Size1 10 gives target 9.9 and
                        // coefficient -19.8, while X and Y target their current value.
                        baseqp.Objective.Q[(k << 2) | 2] = -(x[(k << 2) | 2] * 0.99) * 2;
                        baseqp.Objective.Q[(k << 2) | 3] = -(x[(k << 2) | 3] * 0.99) * 2;
                    }
                    var results = baseqp.Solve(x);
                    if (baseqp.Flag != 1 && (baseqp.Flag != 0 || !baseqp.TestSatisfy(results))) {
                        results = x;
                    }
                    for (int k = 0; k < b.Shapes.Count; k++) {
                        var ms = b.Shapes[k] as MassRectangle;
                        ms.X = (float)results[k << 2];
                        ms.Y = (float)results[(k << 2) | 1];
                        ms.Size1 = (float)results[(k << 2) | 2];
                        ms.Size2 = (float)results[(k << 2) | 3];
                    }
                    if (AfterEachStepBuildling != null) {
                        AfterEachStepBuildling(this, new StepBuildingEventArgs(i, j));
                    }
                }
                if (AfterEachStep != null) {
                    AfterEachStep(this, new StepEventArgs(i));
                }
            }
        }
    }
}
