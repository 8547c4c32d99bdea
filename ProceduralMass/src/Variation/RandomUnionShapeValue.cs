/*
 * Randomly varies a building made of rectangles by solving a quadratic program whose variables are
 * each rectangle's centre X, Y and its two sizes, with rotations held as constants so every
 * geometric relation stays linear. BuildQP runs whenever Building is assigned. It sets an
 * objective that pulls the variables toward the current layout X0 and adds the following
 * constraints: sizes stay positive, sides sharing a union outline edge stay collinear, endpoints
 * along such edges keep their order, and inner corners stay inside the rectangles that hold them.
 * ApplyParcel adds constraints tying corners to parcel edges and neighbour points, so it must
 * follow BuildQP. RandomValue shifts the objective's targets randomly around X0, solves, and
 * writes the result back into the rectangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MathWorks.MATLAB.NET.Utility;
using MathWorks.MATLAB.NET.Arrays;
using ProceduralMass.Common;
using ProceduralMass.Optimization;
using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using D3DViewer;

namespace ProceduralMass.Variation
{
    /// <summary>
    /// Holds one building's optimisation problem between calls. The variables of shape i (X, Y, W,
    /// H) sit at indices 4i to 4i+3 in X0, in the objective and in every constraint's index list.
    /// </summary>
    public class RandomUnionShapeValue
    {
        /// <summary>
        /// Right-hand side given to each inequality that BuildQP converts. With
        /// InequalityUseRealValue it acts only as an upper bound, lowered per constraint to the
        /// margin the current layout has. It is read during BuildQP, so a later change needs
        /// another BuildQP.
        /// </summary>
        public double MinimalSize = 0.10f;

        private MassBuilding _building;
        /// <summary>
        /// Assigning a building rebuilds QP at once. AllFloors, InequalityUseRealValue and
        /// MinimalSize must therefore be set before the assignment to take effect, and constraints
        /// ApplyParcel added to the old QP are discarded.
        /// </summary>
        public MassBuilding Building
        {
            get
            {
                return _building;
            }
            set
            {
                _building = value;
                BuildQP();
            }
        }

        /// <summary>
        /// Null when the building has no shapes, which RandomValue checks before doing anything.
        /// </summary>
        public QP QP { get; protected set; }

        /// <summary>
        /// Snapshot of the variables at the last BuildQP, four per shape in X, Y, Size1, Size2
        /// order. RandomValue perturbs around it and starts the solver from it but does not update
        /// it, so repeated calls vary the layout captured at build time rather than compounding.
        /// </summary>
        public double[] X0;
        /// <summary>
        /// When false only floor 1 of the union outline is constrained; when true each distinct
        /// Floors value found among the shapes is processed.
        /// </summary>
        public bool AllFloors = false;
        /// <summary>
        /// Switches the conversion step from a fixed MinimalSize to the smaller of MinimalSize and
        /// the margin each inequality has at X0, turning near-zero margins into equalities.
        /// </summary>
        public bool InequalityUseRealValue = false;

        /// <summary>
        /// Shared union helper; each use reassigns its Building before asking for boundaries.
        /// </summary>
        private UnionShape us = new UnionShape();
        public void BuildQP()
        {
            // With no shapes there is nothing to optimise; QP becomes null and any later
            // ApplyParcel has no QP to add to.
            if (_building.Shapes.Count == 0)
            {
                QP = null;
                return;
            }

            #region Normal constraints
            string[] names = new string[_building.Shapes.Count * 4];
            // This local X0 shadows the field; the conversion step at the end reads the local
            // copy, which holds the same values as the field.
            double[] X0 = new double[_building.Shapes.Count * 4];
            for (int i = 0; i < _building.Shapes.Count; i++)
            {
                names[i * 4] = "X" + i.ToString();
                names[i * 4 + 1] = "Y" + i.ToString();
                names[i * 4 + 2] = "W" + i.ToString();
                names[i * 4 + 3] = "H" + i.ToString();
                // Every shape is read as a MassRectangle. Size1 is the extent along its rotated x
                // axis and Size2 along its y axis, as the corner formulas below use them.
                MassRectangle mr = _building.Shapes[i] as MassRectangle;
                X0[i * 4] = mr.X;
                X0[i * 4 + 1] = mr.Y;
                X0[i * 4 + 2] = mr.Size1;
                X0[i * 4 + 3] = mr.Size2;
            }

            //Build Constraints Where W > 0, H > 0, but in inequality form
            QP = new QP(new QuadraticObjective(names));
            for (int i = 0; i < _building.Shapes.Count; i++)
            {
                // One-variable inequality with coefficient -1 per size. Its right-hand side is set
                // only in the conversion step, where -Q·X0 equals the current size, so with
                // InequalityUseRealValue R becomes min(MinimalSize, W0).
                LinearConstraint ln = new LinearConstraint(new string[] { "W" + i.ToString() }, false);
                ln.Q.Values[0] = -1f;
                QP.AddConstraint(ln, i * 4 + 2);
                ln = new LinearConstraint(new string[] { "H" + i.ToString() }, false);
                ln.Q.Values[0] = -1f;
                QP.AddConstraint(ln, i * 4 + 3);
            }

            this.X0 = new double[X0.Length];
            Array.Copy(X0, this.X0, X0.Length);
            for (int i = 0; i < X0.Length; i++)
            {
                // Diagonal 2 and linear term -2·x0 per variable form the expansion of (x - x0)²
                // without its constant, so the objective measures squared distance from the
                // build-time layout.
                QP.Objective.P[i, i] = 2.0f;
                QP.Objective.Q[i] = -X0[i] * 2.0f;
            }

            #endregion

            // A single rectangle has no shared edges or overlaps, so only the size constraints
            // exist; the jump still passes through the conversion so they get their right-hand
            // sides.
            if (_building.Shapes.Count <= 1)
                goto ConvertConstraints;

            List<int> floors = new List<int>();
            if (!AllFloors)
                floors.Add(1);
            else
            {
                for (int i = 0; i < _building.Shapes.Count; i++)
                    if (!floors.Contains(_building.Shapes[i].Floors))
                        floors.Add(_building.Shapes[i].Floors);
            }
            us.Building = _building;
            // GetBoundaryUnion(false) is indexed by floor - 1 below, each entry holding the union
            // outline of that floor as closed point rings.
            List<Tuple<PointF[][], bool[]>> boundaries = us.GetBoundaryUnion(false);
            foreach (var floor in floors)
            {
                // Shapes whose Floors is at least this floor reach it. shapesInds maps positions
                // in this filtered list back to indices in Building.Shapes, which constraint names
                // and variable indices use.
                List<MassShape> shapes = _building.Shapes.Where(ms => ms.Floors >= floor).ToList();
                List<int> shapesInds = new List<int>();
                for (int i = 0; i < shapes.Count; i++)
                    shapesInds.Add(_building.Shapes.IndexOf(shapes[i]));

                PointF[][] boundary = boundaries[floor - 1].Item1;

                List<MassLine> boundaryLines = new List<MassLine>();
                // Each ring is closed by joining its last point to its first through the modulo.
                for (int i = 0; i < boundary.Length; i++)
                    for (int j = 0; j < boundary[i].Length; j++)
                        boundaryLines.Add(new MassLine(boundary[i][j], boundary[i][(j + 1) % boundary[i].Length]));

                foreach (var bl in boundaryLines)
                {
                    // For this outline edge, sameLines collects shape sides collinear with it, and
                    // endLines[0] and [1] collect non-parallel sides passing through its start and
                    // end point.
                    List<LineInfo>[] endLines = new List<LineInfo>[2];
                    endLines[0] = new List<LineInfo>();
                    endLines[1] = new List<LineInfo>();
                    List<LineInfo> sameLines = new List<LineInfo>();

                    for (int i = 0; i < shapes.Count; i++)
                    {
                        List<MassLine> ml = shapes[i].GetLines();
                        for (int j = 0; j < ml.Count; j++)
                        {
                            // The global tolerances are loosened by a factor of 8 for these tests
                            // and divided back right after. Settings is shared, so anything
                            // running in between sees the loosened values.
                            Settings.NumericThreshold *= 8.0f;
                            Settings.NumericAngleThreshold *= 8.0f;

                            bool _sameDir;
                            if (MassLine.IsOverlapped(bl, ml[j], out _sameDir))
                                sameLines.Add(new LineInfo(shapesInds[i], j, _sameDir));
                            else if (!MassLine.IsSameDirection(bl, ml[j]))
                            {
                                // A side containing both endpoints goes only to endLines[0]
                                // because of the else.
                                if (ml[j].IsInside(bl.Point1))
                                    endLines[0].Add(new LineInfo(shapesInds[i], j));
                                else if (ml[j].IsInside(bl.Point2))
                                    endLines[1].Add(new LineInfo(shapesInds[i], j));
                            }

                            Settings.NumericThreshold /= 8.0f;
                            Settings.NumericAngleThreshold /= 8.0f;
                        }
                    }

                    // An edge with no collinear side adds nothing, including its end lines.
                    if (sameLines.Count == 0)
                        continue;

                    #region Same Lines
                    // Each further collinear side is tied to the first by an equality over eight
                    // variables: GetLineCoeff of the first minus GetLineCoeff of the other. Both
                    // sides then keep the same offset along one normal and stay on one line as
                    // positions and sizes change.
                    for (int i = 1; i < sameLines.Count; i++)
                    {
                        int mainShape = sameLines[0].Shape;
                        int subShape = sameLines[i].Shape;

                        string[] names1 = new string[]
                        {
                            "X" + mainShape.ToString(),
                            "Y" + mainShape.ToString(),
                            "W" + mainShape.ToString(),
                            "H" + mainShape.ToString(),
                            "X" + subShape.ToString(),
                            "Y" + subShape.ToString(),
                            "W" + subShape.ToString(),
                            "H" + subShape.ToString(),
                        };

                        LinearConstraint ln1 = new LinearConstraint(names1, true);

                        double[] coe1 = GetLineCoeff(sameLines[0]);
                        double[] coe2 = GetLineCoeff(sameLines[i]);
                        for (int j = 0; j < 4; j++)
                        {
                            ln1.Q[j] = coe1[j];
                            ln1.Q[j + 4] = -coe2[j];
                        }

                        int[] indices1 = new int[] { mainShape * 4, mainShape * 4 + 1, mainShape * 4 + 2, mainShape * 4 + 3, subShape * 4, subShape * 4 + 1, subShape * 4 + 2, subShape * 4 + 3 };
                        QP.AddConstraint(ln1, indices1);
                    }

                    // Crossing sides from shapes that already own a collinear side on this edge
                    // are dropped. Iterating backwards keeps RemoveAt from shifting entries not
                    // yet visited.
                    for (int i = endLines[0].Count - 1; i >= 0; i--)
                    {
                        if (sameLines.Any(li => li.Shape == endLines[0][i].Shape))
                            endLines[0].RemoveAt(i);
                    }

                    for (int i = endLines[1].Count - 1; i >= 0; i--)
                    {
                        if (sameLines.Any(li => li.Shape == endLines[1][i].Shape))
                            endLines[1].RemoveAt(i);
                    }
                    #endregion

                    #region Order overlappings

                    // Each tuple is (source, isStart, position along the edge). A non-negative
                    // source indexes sameLines. A negative source -1-i refers to endLines[0][i]
                    // when isStart is true and endLines[1][i] otherwise. Same-line positions are
                    // the coefficient rows evaluated at the current layout; end-line positions are
                    // the edge's own endpoints projected on its direction.
                    List<Tuple<int, bool, double>> epValues = new List<Tuple<int, bool, double>>();
                    for (int i = 0; i < sameLines.Count; i++)
                    {
                        epValues.Add(new Tuple<int, bool, double>(i, true, GetEndPoint1Value(sameLines[i])));
                        epValues.Add(new Tuple<int, bool, double>(i, false, GetEndPoint2Value(sameLines[i])));
                    }
                    for (int i = 0; i < endLines[0].Count; i++)
                        epValues.Add(new Tuple<int, bool, double>(-1 - i, true, bl.Point1.X * Math.Cos(bl.Dir) + bl.Point1.Y * Math.Sin(bl.Dir)));
                    for (int i = 0; i < endLines[1].Count; i++)
                        epValues.Add(new Tuple<int, bool, double>(-1 - i, false, bl.Point2.X * Math.Cos(bl.Dir) + bl.Point2.Y * Math.Sin(bl.Dir)));

                    // After sorting by position, each neighbouring pair from different shapes gets
                    // a constraint keeping its order, built as the first point's position minus
                    // the second's.
                    Tuple<int, bool, double>[] orderedEps = epValues.OrderBy(ep => ep.Item3).ToArray();

                    for (int i = 0; i < orderedEps.Length - 1; i++)
                    {
                        LineInfo li1;
                        LineInfo li2;
                        // Decodes the source of each tuple: negative values index the end-line
                        // list chosen by isStart, others index sameLines.
                        if (orderedEps[i].Item1 < 0)
                            li1 = endLines[orderedEps[i].Item2 ? 0 : 1][-orderedEps[i].Item1 - 1];
                        else
                            li1 = sameLines[orderedEps[i].Item1];
                        if (orderedEps[i + 1].Item1 < 0)
                            li2 = endLines[orderedEps[i + 1].Item2 ? 0 : 1][-orderedEps[i + 1].Item1 - 1];
                        else
                            li2 = sameLines[orderedEps[i + 1].Item1];

                        // Pairs whose points belong to one shape get no ordering constraint.
                        if (li1.Shape == li2.Shape)
                            continue;

                        int shape1 = li1.Shape;
                        int shape2 = li2.Shape;
                        int mainShape = sameLines[0].Shape;
                        // Constraint slots are shape1 at 0-3, shape2 at 4-7 and the main shape
                        // (owner of sameLines[0]) at 8-11. When the main shape is shape1 or
                        // shape2, only eight variables are declared. Offset -8 then maps slot 8+j
                        // to j, and -4 maps it to 4+j.
                        int mainOffset = 0;
                        if (mainShape == shape1)
                            mainOffset = -8;
                        else if (mainShape == shape2)
                            mainOffset = -4;

                        string[] names1;
                        if (mainOffset == 0)
                        {
                            names1 = new string[]
                            {
                                "X" + shape1.ToString(),
                                "Y" + shape1.ToString(),
                                "W" + shape1.ToString(),
                                "H" + shape1.ToString(),
                                "X" + shape2.ToString(),
                                "Y" + shape2.ToString(),
                                "W" + shape2.ToString(),
                                "H" + shape2.ToString(),
                                "X" + mainShape.ToString(),
                                "Y" + mainShape.ToString(),
                                "W" + mainShape.ToString(),
                                "H" + mainShape.ToString(),
                            };
                        }
                        else 
                        {
                            names1 = new string[]
                            {
                                "X" + shape1.ToString(),
                                "Y" + shape1.ToString(),
                                "W" + shape1.ToString(),
                                "H" + shape1.ToString(),
                                "X" + shape2.ToString(),
                                "Y" + shape2.ToString(),
                                "W" + shape2.ToString(),
                                "H" + shape2.ToString(),
                            };
                        }

                        // Positions within 8 times the threshold make this an equality, so
                        // touching endpoints stay touching; otherwise it is an inequality whose
                        // right-hand side the conversion step fills in.
                        LinearConstraint ln1 = new LinearConstraint(names1, Math.Abs(orderedEps[i].Item3 - orderedEps[i + 1].Item3) < Settings.NumericThreshold * 8.0f);
                        if (orderedEps[i].Item1 >= 0)
                        {
                            double[] coe1 = orderedEps[i].Item2 ? GetEndPoint1Coeff(li1) : GetEndPoint2Coeff(li1);
                            for (int j = 0; j < 4; j++)
                                ln1.Q[j] += coe1[j];
                        }
                        else
                        {
                            // An end-line point is where the crossing side meets the main
                            // collinear side, so its position depends on both shapes. Main-shape
                            // terms (0-3) go to the main slot and crossing-shape terms (4-7) to
                            // this point's slot. The += lets the two slots coincide.
                            double[] coe1 = GetIntersectPointCoeff(sameLines[0], li1);
                            for (int j = 0; j < 4; j++)
                            {
                                ln1.Q[j + 8 + mainOffset] += coe1[j];
                                ln1.Q[j] += coe1[j + 4];
                            }
                        }

                        // The second point's position is subtracted in slots 4-7, mirroring the
                        // first point's handling.
                        if (orderedEps[i + 1].Item1 >= 0)
                        {
                            double[] coe2 = orderedEps[i + 1].Item2 ? GetEndPoint1Coeff(li2) : GetEndPoint2Coeff(li2);
                            for (int j = 0; j < 4; j++)
                                ln1.Q[j + 4] += -coe2[j];
                        }
                        else
                        {
                            double[] coe2 = GetIntersectPointCoeff(sameLines[0], li2);
                            for (int j = 0; j < 4; j++)
                            {
                                ln1.Q[j + 8 + mainOffset] += -coe2[j];
                                ln1.Q[j + 4] += -coe2[j + 4];
                            }
                        }

                        int[] indices1;
                        if (mainOffset == 0)
                            indices1 = new int[] { shape1 * 4, shape1 * 4 + 1, shape1 * 4 + 2, shape1 * 4 + 3, shape2 * 4, shape2 * 4 + 1, shape2 * 4 + 2, shape2 * 4 + 3, mainShape * 4, mainShape * 4 + 1, mainShape * 4 + 2, mainShape * 4 + 3 };
                        else
                            indices1 = new int[] { shape1 * 4, shape1 * 4 + 1, shape1 * 4 + 2, shape1 * 4 + 3, shape2 * 4, shape2 * 4 + 1, shape2 * 4 + 2, shape2 * 4 + 3 };
                        QP.AddConstraint(ln1, indices1);
                    }
                    #endregion
                }

                #region Order Points with other overlappings
                // Corners that lie off the union outline but inside another rectangle are kept
                // inside it. The code treats Point1 of side j as corner j, in the (-,-), (+,-),
                // (+,+), (-,+) order GetPointCoeff uses.
                for (int i = 0; i < shapes.Count; i++)
                {
                    List<MassLine> ml = shapes[i].GetLines();
                    for (int j = 0; j < ml.Count; j++)
                    {
                        MassPoint p = ml[j].Point1;
                        bool unique = true;
                        // A corner on any outline edge is covered by the edge constraints above
                        // and is skipped.
                        foreach (var pl in boundaryLines)
                        {
                            if (pl.IsInside(p))
                            {
                                unique = false;
                                break;
                            }
                        }
                        if (!unique)
                            continue;

                        // Containment is judged on the current geometry, with points on the border
                        // within tolerance counted as inside.
                        for (int k = 0; k < shapes.Count; k++)
                        {
                            if (k != i && IsInsideRectangle(p, shapes[k] as MassRectangle))
                            {
                                double[] pc = GetPointCoeff(shapesInds[i], j, shapesInds[k]);
                                double[] rc = GetSidesCoeff(shapesInds[k]);

                                int sp = shapesInds[i];
                                int sv = shapesInds[k];
                                string[] names1 = new string[]
                                {
                                    "X" + sp.ToString(),
                                    "Y" + sp.ToString(),
                                    "W" + sp.ToString(),
                                    "H" + sp.ToString(),
                                    "X" + sv.ToString(),
                                    "Y" + sv.ToString(),
                                    "W" + sv.ToString(),
                                    "H" + sv.ToString(),
                                };

                                LinearConstraint ln1 = new LinearConstraint(names1, false);
                                LinearConstraint ln2 = new LinearConstraint(names1, false);
                                LinearConstraint ln3 = new LinearConstraint(names1, false);
                                LinearConstraint ln4 = new LinearConstraint(names1, false);

                                // pc holds the corner's projection on rectangle k's x axis (0-3)
                                // and y axis (4-7) from the corner shape's variables; rc holds k's
                                // four side positions. The rows are left minus corner x, corner x
                                // minus right, bottom minus corner y, and corner y minus top, each
                                // at most zero while the corner stays inside.
                                for (int l = 0; l < 4; l++)
                                {
                                    ln1.Q[l] = -pc[l];
                                    ln1.Q[l + 4] = rc[l];
                                    ln2.Q[l] = pc[l];
                                    ln2.Q[l + 4] = -rc[l + 4];
                                    ln3.Q[l] = -pc[l + 4];
                                    ln3.Q[l + 4] = rc[l + 8];
                                    ln4.Q[l] = pc[l + 4];
                                    ln4.Q[l + 4] = -rc[l + 12];
                                }

                                int[] indices1 = new int[] { sp * 4, sp * 4 + 1, sp * 4 + 2, sp * 4 + 3, sv * 4, sv * 4 + 1, sv * 4 + 2, sv * 4 + 3 };

                                QP.AddConstraint(ln1, indices1);
                                QP.AddConstraint(ln2, indices1);
                                QP.AddConstraint(ln3, indices1);
                                QP.AddConstraint(ln4, indices1);
                            }
                        }
                    }
                }
                #endregion
            }

            #region Convert the defined constraints

            // Only inequalities are converted. val is -Q·X0 over the constraint's own variables,
            // the margin at the current layout. With InequalityUseRealValue, R never exceeds that
            // margin, and a margin below the threshold turns the row into an equality with R 0.
            // Example: a gap of 0.05 with MinimalSize 0.1 gives R = 0.05.
            ConvertConstraints:
            for (int i = 0; i < QP.Constraints.Count; i++)
            {
                LinearConstraint ln = QP.Constraints[i];
                if (ln.IsEquality)
                    continue;

                ln.R = MinimalSize;
                if (InequalityUseRealValue)
                {
                    double val = 0;
                    // Relies on QP.VariableIndices[i] listing the variables of Constraints[i] in
                    // the order given to AddConstraint.
                    for (int j = 0; j < ln.Q.N; j++)
                        val -= ln.Q[j] * X0[QP.VariableIndices[i][j]];
                    if (val < ln.R)
                        ln.R = val;
                    if (val < Settings.NumericThreshold)
                    {
                        ln.IsEquality = true;
                        ln.R = 0;
                    }
                }
            }
            #endregion

            // Runs once all BuildQP constraints exist; ApplyParcel calls it again after adding its
            // own.
            QP.AnayliseConstraints();

        }

        /// <summary>
        /// Offset of side Line along that side's left normal, linear in X, Y, W, H with rotation as
        /// a constant. Side 0 runs from corner (-,-) to (+,-), so its normal is the local y axis
        /// and its offset is the centre's projection minus H/2. Example: rotation 0, Y 10, H 4
        /// gives (0,1,0,-0.5) and value 8. SameDir false negates the row so opposite-running sides
        /// are compared on one normal.
        /// </summary>
        private double[] GetLineCoeff(LineInfo li)
        {
            double[] coef = new double[4];
            MassShape ms = _building.Shapes[li.Shape];
            switch (li.Line)
            {
                case 0:
                    coef[0] = -Math.Sin(ms.Rotation);
                    coef[1] = Math.Cos(ms.Rotation);
                    coef[3] = -0.5f;
                    break;
                case 1:
                    coef[0] = -Math.Cos(ms.Rotation);
                    coef[1] = -Math.Sin(ms.Rotation);
                    coef[2] = -0.5f;
                    break;
                case 2:
                    coef[0] = Math.Sin(ms.Rotation);
                    coef[1] = -Math.Cos(ms.Rotation);
                    coef[3] = -0.5f;
                    break;
                case 3:
                    coef[0] = Math.Cos(ms.Rotation);
                    coef[1] = Math.Sin(ms.Rotation);
                    coef[2] = -0.5f;
                    break;
            }
            if (!li.SameDir)
                for (int i = 0; i < 4; i++)
                    coef[i] = -coef[i];
            return coef;
        }

        /// <summary>
        /// Start corner of side Line measured along the side's own direction: centre projection
        /// minus half the size along that direction. Example: rotation 0, side 0, X 5, W 2 gives
        /// (1,0,-0.5,0) and value 4. Negation for SameDir false measures along the outline edge's
        /// direction instead, making this the larger of the two ends.
        /// </summary>
        private double[] GetEndPoint1Coeff(LineInfo li)
        {
            double[] coef = new double[4];
            MassShape ms = _building.Shapes[li.Shape];
            switch (li.Line)
            {
                case 0:
                    coef[0] = Math.Cos(ms.Rotation);
                    coef[1] = Math.Sin(ms.Rotation);
                    coef[2] = -0.5f;
                    break;
                case 1:
                    coef[0] = -Math.Sin(ms.Rotation);
                    coef[1] = Math.Cos(ms.Rotation);
                    coef[3] = -0.5f;
                    break;
                case 2:
                    coef[0] = -Math.Cos(ms.Rotation);
                    coef[1] = -Math.Sin(ms.Rotation);
                    coef[2] = -0.5f;
                    break;
                case 3:
                    coef[0] = Math.Sin(ms.Rotation);
                    coef[1] = -Math.Cos(ms.Rotation);
                    coef[3] = -0.5f;
                    break;
            }

            if (!li.SameDir)
                for (int i = 0; i < 4; i++)
                    coef[i] = -coef[i];
            return coef;
        }

        /// <summary>
        /// Evaluates the row at the rectangle's current values to give the sort key for the
        /// ordering pass.
        /// </summary>
        private double GetEndPoint1Value(LineInfo li)
        {
            double[] coef = GetEndPoint1Coeff(li);
            MassRectangle mr = _building.Shapes[li.Shape] as MassRectangle;
            return coef[0] * mr.X + coef[1] * mr.Y + coef[2] * mr.Size1 + coef[3] * mr.Size2;
        }

        /// <summary>
        /// Same as GetEndPoint1Coeff with the half size added, giving the side's end corner; the
        /// side-0 example above gives 6.
        /// </summary>
        private double[] GetEndPoint2Coeff(LineInfo li)
        {
            double[] coef = new double[4];
            MassShape ms = _building.Shapes[li.Shape];
            switch (li.Line)
            {
                case 0:
                    coef[0] = Math.Cos(ms.Rotation);
                    coef[1] = Math.Sin(ms.Rotation);
                    coef[2] = 0.5f;
                    break;
                case 1:
                    coef[0] = -Math.Sin(ms.Rotation);
                    coef[1] = Math.Cos(ms.Rotation);
                    coef[3] = 0.5f;
                    break;
                case 2:
                    coef[0] = -Math.Cos(ms.Rotation);
                    coef[1] = -Math.Sin(ms.Rotation);
                    coef[2] = 0.5f;
                    break;
                case 3:
                    coef[0] = Math.Sin(ms.Rotation);
                    coef[1] = -Math.Cos(ms.Rotation);
                    coef[3] = 0.5f;
                    break;
            }

            if (!li.SameDir)
                for (int i = 0; i < 4; i++)
                    coef[i] = -coef[i];
            return coef;
        }

        private double GetEndPoint2Value(LineInfo li)
        {
            double[] coef = GetEndPoint2Coeff(li);
            MassRectangle mr = _building.Shapes[li.Shape] as MassRectangle;
            return coef[0] * mr.X + coef[1] * mr.Y + coef[2] * mr.Size1 + coef[3] * mr.Size2;
        }

        /// <summary>
        /// Position along the main side of the point where the crossing side sub meets it. Entries
        /// 0-3 multiply the main shape's variables and 4-7 the sub shape's. The factor a and the
        /// half-size weight come from the tangent, sine or cosine of the rotation difference. The
        /// weight goes on H for even sub sides and on W for odd ones.
        /// </summary>
        private double[] GetIntersectPointCoeff(LineInfo main, LineInfo sub)
        {
            double[] coef = new double[8];

            double[] l0_coef = GetLineCoeff(main);

            double a = 1;
            MassShape ms = _building.Shapes[main.Shape];
            MassShape mss = _building.Shapes[sub.Shape];
            // Adding 4 before the modulo keeps the case non-negative: sub 0 with main 3 gives (0 -
            // 3 + 4) % 4 = 1.
            switch (((sub.Line - main.Line) + 4) % 4)
            {
                case 0:
                    a = 1 / Math.Tan(mss.Rotation - ms.Rotation);
                    coef[sub.Line % 2 == 0 ? 7 : 6] = 0.5 / Math.Sin(mss.Rotation - ms.Rotation);
                    break;
                case 1:
                    a = -Math.Tan(mss.Rotation - ms.Rotation);
                    coef[sub.Line % 2 == 0 ? 7 : 6] = 0.5 / Math.Cos(mss.Rotation - ms.Rotation);
                    break;
                case 2:
                    a = 1 / Math.Tan(mss.Rotation - ms.Rotation);
                    coef[sub.Line % 2 == 0 ? 7 : 6] = -0.5 / Math.Sin(mss.Rotation - ms.Rotation);
                    break;
                case 3:
                    a = -Math.Tan(mss.Rotation - ms.Rotation);
                    coef[sub.Line % 2 == 0 ? 7 : 6] = -0.5 / Math.Cos(mss.Rotation - ms.Rotation);
                    break;
            }

            // The sub shape's X and Y weights combine a with the main side's normal components;
            // the main shape's four weights are its line row scaled by a.
            coef[4] = -a * l0_coef[0] + l0_coef[1];
            coef[5] = -a * l0_coef[1] - l0_coef[0];
            for (int i = 0; i < 4; i++)
                coef[i] = a * l0_coef[i];

            return coef;
        }

        /// <summary>
        /// Rotates the offset from the centre into the rectangle's local axes and compares each
        /// with half the size plus the threshold. Example: rotation 0, centre (0,0), size 4 by 2,
        /// point (2,1) gives |2| ≤ 2 + t and |1| ≤ 1 + t, so it is inside.
        /// </summary>
        private bool IsInsideRectangle(MassPoint point, MassRectangle mr)
        {
            float x = point.X - mr.X;
            float y = point.Y - mr.Y;

            return
                Math.Abs(x * Math.Cos(mr.Rotation) + y * Math.Sin(mr.Rotation)) <= mr.Size1 / 2 + Settings.NumericThreshold
                &&
                Math.Abs(-x * Math.Sin(mr.Rotation) + y * Math.Cos(mr.Rotation)) <= mr.Size2 / 2 + Settings.NumericThreshold;
        }

        /// <summary>
        /// Projections of corner `point` of shape `shape` onto rangeShape's local x axis (entries
        /// 0-3) and y axis (4-7), linear in shape's X, Y, W, H. The corner is the centre plus x·W
        /// along shape's x axis plus y·H along its y axis, with x and y ±0.5. Example: both
        /// rotations 0, corner 2 gives (1,0,0.5,0) and (0,1,0,0.5).
        /// </summary>
        private double[] GetPointCoeff(int shape, int point, int rangeShape)
        {
            double[] coef = new double[8];

            MassShape ms = _building.Shapes[shape];
            MassShape rs = _building.Shapes[rangeShape];

            coef[0] = Math.Cos(rs.Rotation);
            coef[1] = Math.Sin(rs.Rotation);
            coef[4] = -Math.Sin(rs.Rotation);
            coef[5] = Math.Cos(rs.Rotation);

            double x = 0;
            double y = 0;
            switch (point)
            {
                case 0:
                    x = -0.5;
                    y = -0.5;
                    break;
                case 1:
                    x = 0.5;
                    y = -0.5;
                    break;
                case 2:
                    x = 0.5;
                    y = 0.5;
                    break;
                case 3:
                    x = -0.5;
                    y = 0.5;
                    break;
            }

            coef[2] = (Math.Cos(ms.Rotation) * coef[0] + Math.Sin(ms.Rotation) * coef[1]) * x;
            coef[3] = (-Math.Sin(ms.Rotation) * coef[0] + Math.Cos(ms.Rotation) * coef[1]) * y;

            coef[6] = (Math.Cos(ms.Rotation) * coef[4] + Math.Sin(ms.Rotation) * coef[5]) * x;
            coef[7] = (-Math.Sin(ms.Rotation) * coef[4] + Math.Cos(ms.Rotation) * coef[5]) * y;

            return coef;
        }

        /// <summary>
        /// Four rows of four over the shape's X, Y, W, H: left and right side on its x axis (centre
        /// minus and plus W/2), then bottom and top on its y axis (centre minus and plus H/2). This
        /// is the order the containment rows consume.
        /// </summary>
        private double[] GetSidesCoeff(int shape)
        {
            double[] coef = new double[16];

            MassShape mr = _building.Shapes[shape];

            coef[0] = coef[4] = Math.Cos(mr.Rotation);
            coef[1] = coef[5] = Math.Sin(mr.Rotation);
            coef[8] = coef[12] = -Math.Sin(mr.Rotation);
            coef[9] = coef[13] = Math.Cos(mr.Rotation);

            coef[2] = -0.5f;
            coef[6] = 0.5f;
            coef[11] = -0.5f;
            coef[15] = 0.5f;

            return coef;
        }

        /// <summary>
        /// Adds parcel constraints to the existing QP, so BuildQP must already have produced one.
        /// These rows carry their own right-hand sides, skip the conversion step, and are lost when
        /// Building is assigned again.
        /// </summary>
        public void ApplyParcel(Parcel parcel)
        {
            List<LineInfo> eLines = new List<LineInfo>();
            List<LineInfo> neLines = new List<LineInfo>();

            us.Building = _building;
            // Only the first entry of GetBoundaryUnion(true) is used as the outline here.
            PointF[][] boundary = us.GetBoundaryUnion(true)[0].Item1;
            List<MassLine> boundaryLines = new List<MassLine>();
            for (int i = 0; i < boundary.Length; i++)
                for (int j = 0; j < boundary[i].Length; j++)
                    boundaryLines.Add(new MassLine(boundary[i][j], boundary[i][(j + 1) % boundary[i].Length]));

            List<MassLine> parcelLines = new List<MassLine>();
            parcelLines.AddRange(parcel.Lines);
            if (parcel.HoleLines != null)
                parcelLines.AddRange(parcel.HoleLines);

            // For each outline edge lying on a parcel or hole edge, the collinear shape sides are
            // collected. The first goes to eLines, to be held on the parcel edge; the rest go to
            // neLines. The break stops at the first parcel edge matching this outline edge.
            foreach (var bl in boundaryLines)
            {
                foreach (var pl in parcelLines)
                {
                    bool sameDir;
                    if (MassLine.IsOverlapped(bl, pl, out sameDir))
                    {
                        List<LineInfo> sameLines = new List<LineInfo>();
                        for (int k = 0; k < Building.Shapes.Count; k++)
                        {
                            List<MassLine> ml = Building.Shapes[k].GetLines();
                            for (int l = 0; l < ml.Count; l++)
                            {
                                Settings.NumericThreshold *= 8.0f;
                                Settings.NumericAngleThreshold *= 8.0f;
                                if (MassLine.IsOverlapped(bl, ml[l], out sameDir))
                                    sameLines.Add(new LineInfo(k, l, sameDir));
                                Settings.NumericThreshold /= 8.0f;
                                Settings.NumericAngleThreshold /= 8.0f;
                            }
                        }
                        if (sameLines.Count > 0)
                            eLines.Add(sameLines[0]);
                        for (int k = 1; k < sameLines.Count; k++)
                            neLines.Add(sameLines[k]);
                        break;
                    }
                }
            }

            #region Same Direction
            // Corner signs in the order (-,-), (+,-), (+,+), (-,+), matching GetPointCoeff; corner
            // j is where side j starts.
            int[] dirX, dirY;
            dirX = new int[] { -1, 1, 1, -1 };
            dirY = new int[] { -1, -1, 1, 1 };

            for (int i = 0; i < Building.Shapes.Count; i++)
            {
                MassRectangle mr = Building.Shapes[i] as MassRectangle;
                List<MassLine> shapeLines = Building.Shapes[i].GetLines();
                for (int j = 0; j < 4; j++)
                {
                    // World position of corner j: centre plus the signed half sizes rotated by the
                    // shape's rotation.
                    MassPoint point = new MassPoint((float)(mr.X + dirX[j] * mr.Size1 / 2 * Math.Cos(mr.Rotation) - dirY[j] * mr.Size2 / 2 * Math.Sin(mr.Rotation)),
                        (float)(mr.Y + dirX[j] * mr.Size1 / 2 * Math.Sin(mr.Rotation) + dirY[j] * mr.Size2 / 2 * Math.Cos(mr.Rotation)));

                    foreach (var pl in parcelLines)
                    {
                        // Signed distance of the corner from the parcel line along its left normal
                        // (-sin Dir, cos Dir). Only corners on the non-negative side within
                        // tolerance get a row for this line.
                        double dis = -(point.X - pl.Point1.X) * Math.Sin(pl.Dir) + (point.Y - pl.Point1.Y) * Math.Cos(pl.Dir);
                        if (dis >= -Settings.NumericThreshold)
                        {
                            #region Set the constraint
                            string[] names = new string[]
                            {
                                "X" + i.ToString(),
                                "Y" + i.ToString(),
                                "W" + i.ToString(),
                                "H" + i.ToString(),
                            };

                            // The row is the negated normal offset of corner j, built as in
                            // GetPointCoeff, and R is the line's own offset, so Q·x + R equals
                            // -dis for this corner.
                            LinearConstraint ln = new LinearConstraint(names, false);
                            ln.Q[0] = -Math.Sin(pl.Dir);
                            ln.Q[1] = Math.Cos(pl.Dir);
                            ln.Q[2] = (Math.Cos(mr.Rotation) * ln.Q[0] + Math.Sin(mr.Rotation) * ln.Q[1]) * dirX[j] / 2d;
                            ln.Q[3] = (-Math.Sin(mr.Rotation) * ln.Q[0] + Math.Cos(mr.Rotation) * ln.Q[1]) * dirY[j] / 2d;
                            for (int k = 0; k < 4; k++)
                                ln.Q[k] = -ln.Q[k];
                            ln.R = -pl.Point1.X * Math.Sin(pl.Dir) + pl.Point1.Y * Math.Cos(pl.Dir);
                            // For a corner on the line, the side starting here parallel to the
                            // line makes it an equality only if that side is the chosen eLines
                            // side. Corners of other collinear sides, the end corner of the chosen
                            // side, and corners whose previous side is parallel get no row.
                            if (Math.Abs(dis) < Settings.NumericThreshold)
                            {
                                if (MassLine.IsSameDirection(shapeLines[j], pl))
                                {
                                    if (eLines.Any(li => li.Shape == i && li.Line == j))
                                        ln.IsEquality = true;
                                    else if (neLines.Any(li => li.Shape == i && (li.Line == j || (li.Line + 1 ) % 4 == j)))
                                        continue;
                                    else if (eLines.Any(li => li.Shape == i && ( li.Line + 1) % 4 == j))
                                        continue;
                                }
                                else if (MassLine.IsSameDirection(shapeLines[(j + 3) % 4], pl))
                                    continue;
                            }
                            QP.AddConstraint(ln, i * 4, i * 4 + 1, i * 4 + 2, i * 4 + 3);
                            #endregion
                        }
                    }
                }
            }
            #endregion

            #region Neighbor Direction
            // NeighborPos maps an index into parcel.Lines to a pair of fractions along that line.
            // A start fraction above the threshold or an end fraction below 1 minus it marks an
            // interior point p, interpolated between the line's endpoints.
            foreach (var nb in parcel.NeighborPos)
            {
                MassLine pl = parcel.Lines[nb.Key];
                //Tangle at the start point
                if (nb.Value.Item1 > Settings.NumericThreshold)
                {
                    MassPoint p = pl.Point1 * (1 - nb.Value.Item1) + pl.Point2 * nb.Value.Item1;
                    bool isSet = false;
                    for (int i = 0; i < Building.Shapes.Count; i++)
                    {
                        MassRectangle ms = Building.Shapes[i] as MassRectangle;
                        // The difference is folded into [0, π/2], and only shapes aligned with the
                        // line up to a multiple of 90 degrees are tried. Example: rotation 0.3
                        // with Dir 0 stays 0.3 and is skipped.
                        double tangle = ms.Rotation - pl.Dir;
                        while (tangle < 0) tangle += Math.PI / 2;
                        while (tangle > Math.PI / 2) tangle -= Math.PI / 2;
                        if (Math.Abs(tangle - Math.PI / 2) > Settings.NumericThreshold && Math.Abs(tangle) > Settings.NumericThreshold)
                            continue;
                        for (int j = 0; j < 4; j++)
                        {
                            MassPoint point = new MassPoint((float)(ms.X + dirX[j] * ms.Size1 / 2 * Math.Cos(ms.Rotation) - dirY[j] * ms.Size2 / 2 * Math.Sin(ms.Rotation)),
                                (float)(ms.Y + dirX[j] * ms.Size1 / 2 * Math.Sin(ms.Rotation) + dirY[j] * ms.Size2 / 2 * Math.Cos(ms.Rotation)));

                            // Corner matching uses the threshold loosened by 8, restored
                            // immediately after.
                            Settings.NumericThreshold *= 8;
                            bool same = MassPoint.IsSame(p, point);
                            Settings.NumericThreshold /= 8;

                            if (same)
                            {
                                isSet = true;

                                #region Set the constraint
                                string[] names = new string[]
                                {
                                    "X" + i.ToString(),
                                    "Y" + i.ToString(),
                                    "W" + i.ToString(),
                                    "H" + i.ToString(),
                                };

                                // Q·x + R is p's position along the line direction minus corner
                                // j's, so this equality pins the matching corner at p along the
                                // edge while leaving it free across it.
                                LinearConstraint ln = new LinearConstraint(names, true);
                                ln.Q[0] = Math.Cos(pl.Dir);
                                ln.Q[1] = Math.Sin(pl.Dir);
                                ln.Q[2] = (Math.Cos(ms.Rotation) * ln.Q[0] + Math.Sin(ms.Rotation) * ln.Q[1]) * dirX[j] / 2d;
                                ln.Q[3] = (-Math.Sin(ms.Rotation) * ln.Q[0] + Math.Cos(ms.Rotation) * ln.Q[1]) * dirY[j] / 2d;
                                for (int k = 0; k < 4; k++)
                                    ln.Q[k] = -ln.Q[k];
                                ln.R = p.X * Math.Cos(pl.Dir) + p.Y * Math.Sin(pl.Dir);
                                QP.AddConstraint(ln, i * 4, i * 4 + 1, i * 4 + 2, i * 4 + 3);
                                #endregion

                                break;
                            }

                        }
                        // Only the first matching corner of the first aligned shape gets the row;
                        // the break leaves the shape loop too.
                        if (isSet)
                            break;
                    }
                }

                //Tangle at the end point
                if (nb.Value.Item2 < 1 - Settings.NumericThreshold)
                {
                    MassPoint p = pl.Point1 * (1 - nb.Value.Item2) + pl.Point2 * nb.Value.Item2;
                    bool isSet = false;
                    for (int i = 0; i < Building.Shapes.Count; i++)
                    {
                        MassRectangle ms = Building.Shapes[i] as MassRectangle;
                        double tangle = ms.Rotation - pl.Dir;
                        while (tangle < 0) tangle += Math.PI / 2;
                        while (tangle > Math.PI / 2) tangle -= Math.PI / 2;
                        if (Math.Abs(tangle - Math.PI / 2) > Settings.NumericThreshold && Math.Abs(tangle) > Settings.NumericThreshold)
                            continue;
                        for (int j = 0; j < 4; j++)
                        {
                            MassPoint point = new MassPoint((float)(ms.X + dirX[j] * ms.Size1 / 2 * Math.Cos(ms.Rotation) - dirY[j] * ms.Size2 / 2 * Math.Sin(ms.Rotation)),
                                (float)(ms.Y + dirX[j] * ms.Size1 / 2 * Math.Sin(ms.Rotation) + dirY[j] * ms.Size2 / 2 * Math.Cos(ms.Rotation)));

                            Settings.NumericThreshold *= 8;
                            bool same = MassPoint.IsSame(p, point);
                            Settings.NumericThreshold /= 8;

                            if (same)
                            {
                                isSet = true;

                                #region Set the constraint
                                string[] names = new string[]
                                {
                                    "X" + i.ToString(),
                                    "Y" + i.ToString(),
                                    "W" + i.ToString(),
                                    "H" + i.ToString(),
                                };

                                LinearConstraint ln = new LinearConstraint(names, true);
                                ln.Q[0] = Math.Cos(pl.Dir);
                                ln.Q[1] = Math.Sin(pl.Dir);
                                ln.Q[2] = (Math.Cos(ms.Rotation) * ln.Q[0] + Math.Sin(ms.Rotation) * ln.Q[1]) * dirX[j] / 2d;
                                ln.Q[3] = (-Math.Sin(ms.Rotation) * ln.Q[0] + Math.Cos(ms.Rotation) * ln.Q[1]) * dirY[j] / 2d;
                                for (int k = 0; k < 4; k++)
                                    ln.Q[k] = -ln.Q[k];
                                ln.R = p.X * Math.Cos(pl.Dir) + p.Y * Math.Sin(pl.Dir);
                                QP.AddConstraint(ln, i * 4, i * 4 + 1, i * 4 + 2, i * 4 + 3);
                                #endregion

                                break;
                            }
                        }
                        if (isSet)
                            break;
                    }
                }
            }

            #endregion

            QP.AnayliseConstraints();
        }

        /// <summary>
        /// Each call draws new targets and re-solves from X0. Example: X0 10, W 5 and a draw of
        /// 0.75 give a shift of -0.2 + 0.3 = 0.1, target 10.5 and Q = -21. X and Y move by up to
        /// 20% of the matching size; W and H are scaled by 0.8 to 1.2.
        /// </summary>
        public void RandomValue()
        {
            if (QP == null)
                return;

            // Objective.N / 4 is the shape count, since each shape owns four variables.
            for (int i = 0; i < QP.Objective.N / 4; i++)
            {
                QP.Objective.Q[i * 4] = -(X0[i * 4] + (-0.2 + 0.4 * rand.NextDouble()) * X0[i * 4 + 2]) * 2;
                QP.Objective.Q[i * 4 + 1] = -(X0[i * 4 + 1] + (-0.2 + 0.4 * rand.NextDouble()) * X0[i * 4 + 3]) * 2;
                QP.Objective.Q[i * 4 + 2] = -(X0[i * 4 + 2] * (0.8 + 0.4 * rand.NextDouble())) * 2;
                QP.Objective.Q[i * 4 + 3] = -(X0[i * 4 + 3] * (0.8 + 0.4 * rand.NextDouble())) * 2;
            }

            // Solve starts from X0, and the result is written back as floats in X, Y, Size1, Size2
            // order. The rectangles change, but X0 and the constraints still describe the layout
            // at the last BuildQP.
            double[] x1 = QP.Solve(X0);
            for (int i = 0; i < _building.Shapes.Count; i++)
            {
                MassRectangle mr = _building.Shapes[i] as MassRectangle;
                mr.X = (float)x1[i * 4];
                mr.Y = (float)x1[i * 4 + 1];
                mr.Size1 = (float)x1[i * 4 + 2];
                mr.Size2 = (float)x1[i * 4 + 3];
            }
        }

        /// <summary>
        /// One generator is reused across calls so successive draws differ.
        /// </summary>
        private Random rand = new Random();

        /// <summary>
        /// Identifies one side. Shape indexes Building.Shapes, Line is the side's position in
        /// GetLines order, and SameDir tells whether the side runs with the outline edge. Crossing
        /// sides take the default true.
        /// </summary>
        private struct LineInfo
        {
            public int Shape { get; set; }
            public int Line { get; set; }
            public bool SameDir { get; set; }
            public LineInfo(int shape, int line, bool sameDir = true)
                : this()
            {
                this.Shape = shape;
                this.Line = line;
                this.SameDir = sameDir;
            }
        }
    }
}
