/*
 * Loads, saves and inspects shape graphs and constraint collections, and turns the current
 * building into a QCQP that can be exported, re-imported or solved. The flow runs through
 * tsbBuild_Click, which fills the fields x0 and qcqp; tsbOutput_Click, tsbSolve_Click and
 * ApplyNewX all read those fields, so Build has to run first. ApplyNewX writes a flat value vector
 * back into the shapes in the same order Build read them, then evaluates each constraint at the
 * new point. The rest of the file keeps the shape tree view, its multi-selection, the canvas and
 * the property grid in step.
 */
namespace ProceduralMass.MassVariation
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using ProceduralMass.Common;
    using ProceduralMass.Constraint;
    using ProceduralMass.Editor;
    using ProceduralMass.Mass;
    using ProceduralMass.Mass.AbstractShape;
    using ProceduralMass.Optimization;
    using ProceduralMass.Relation;
    using ProceduralMass.UI;
    using ProceduralMass.Utility;
    using ProceduralMass.Variation;
    using System.Windows.Forms;

    public partial class FormMain : Form
    {
        #region Event Methods
        private void tsbLoadGraph_Click(object sender, EventArgs e)
        {
            // ofdOpen is shared with tsbOpenConstraints_Click, so the same dialog picks both graph
            // files and constraint files.
            if (this.ofdOpen.ShowDialog() == DialogResult.OK)
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(ofdOpen.FileName);
                // With a tree, its Graphs list is replaced in place and the last graph of the
                // hierarchy becomes both tree.Graph and the form's current graph. With no tree,
                // the hierarchy is loaded without a building and only its last graph is kept.
                if (tree != null)
                {
                    if (tree.Graphs != null)
                    {
                        tree.Graphs.Clear();
                    }
                    else
                    {
                        tree.Graphs = new List<ShapeGraph>();
                    }
                    tree.Graphs.AddRange(ShapeGraph.LoadHierarchy(xml.DocumentElement, building));
                    // Last needs the hierarchy to yield at least one graph.
                    tree.Graph = tree.Graphs.Last();
                    graph = tree.Graphs.Last();
                    this.pcHierarchyGraph.Invalidate();
                }
                else
                {
                    graph = ShapeGraph.LoadHierarchy(xml.DocumentElement, null).Last();
                }

                // pcGraph is repainted in both branches; pcHierarchyGraph only when a tree exists.
                this.pcGraph.Invalidate();
            }
        }

        private void tsbSaveGraph_Click(object sender, EventArgs e)
        {
            // Nothing happens when no graph is loaded. The file holds one root element built by
            // SaveHierarchy.
            if (graph != null)
            {
                if (this.sfdSave.ShowDialog() == DialogResult.OK)
                {
                    XmlDocument xml = new XmlDocument();
                    xml.AppendChild(graph.SaveHierarchy(xml));
                    xml.Save(this.sfdSave.FileName);
                }
            }
        }

        private void tscbLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A level change only repaints the two graph panels; no analysis is re-run here.
            this.pcGraph.Invalidate();
            this.pcHierarchyGraph.Invalidate();
        }

        private void tsbConnectivity_Click(object sender, EventArgs e)
        {
            // The level comes from the combo box text, so int.Parse needs an item to be selected
            // and that item to be numeric. The same number indexes Connectivities right after
            // AnalysisConnectivity has been run for it.
            int level = int.Parse(this.tscbLevel.SelectedItem as string);
            this.graph.AnalysisConnectivity(level);
            StringBuilder sb = new StringBuilder();
            // Each group becomes one line of space-separated shape IDs ending in ";", for example
            // "3 5 7 ;".
            foreach (var group in graph.Connectivities[level])
            {
                foreach (var v in group)
                {
                    sb.Append(v.Value.Shape.ID + " ");
                }
                sb.Append(";\n");
            }
            MessageBox.Show(sb.ToString());
        }

        private void tsbBuild_Click(object sender, EventArgs e)
        {
            // vars and vals are parallel: vals[k] is the starting value of the variable named
            // vars[k]. For each shape, GetVars must return names matching, in count and order, the
            // six values pushed below (base point x and y, vector A x and y, vector B x and y).
            List<string> vars = new List<string>();
            List<double> vals = new List<double>();
            foreach (MassShape shape in building.Shapes)
            {
                vars.AddRange(shape.AbstractShape.GetVars());
                // Shapes of any other type add their variable names but no values, which would
                // shift the pairing for every shape after them.
                switch (shape.ShapeType)
                {
                    case MassShapeType.Rectangle:
                    case MassShapeType.Parallelogram:
                    case MassShapeType.Rhombus:
                    case MassShapeType.Square:
                        {
                            MassAbstractParallelogram ap = shape.AbstractShape as MassAbstractParallelogram;
                            vals.Add(ap.BasePoint.X);
                            vals.Add(ap.BasePoint.Y);
                            vals.Add(ap.VectorA.X);
                            vals.Add(ap.VectorA.Y);
                            vals.Add(ap.VectorB.X);
                            vals.Add(ap.VectorB.Y);
                        }
                        break;
                    case MassShapeType.GeneralTriangle:
                    case MassShapeType.RightTriangle:
                    case MassShapeType.EquilateralTriangle:
                        {
                            MassAbstractTriangle ap = shape.AbstractShape as MassAbstractTriangle;
                            vals.Add(ap.BasePoint.X);
                            vals.Add(ap.BasePoint.Y);
                            vals.Add(ap.VectorA.X);
                            vals.Add(ap.VectorA.Y);
                            vals.Add(ap.VectorB.X);
                            vals.Add(ap.VectorB.Y);
                        }
                        break;
                }
            }
            // x0 keeps the starting point; tsbOutput_Click and tsbSolve_Click later base their
            // random targets on it, and Solve starts from it.
            this.x0 = vals.ToArray();
            this.qcqp = new QCQP(new QuadraticObjective(vars.ToArray()));
            foreach (MassShape shape in building.Shapes)
            {
                // A shape's local variable order is mapped to global positions by name. IndexOf
                // returns the first match, so a name that appears twice in vars always maps to its
                // first position.
                var shape_vars = shape.AbstractShape.GetVars();
                int[] indices = new int[shape_vars.Length];
                for (int i = 0; i < shape_vars.Length; i++)
                {
                    indices[i] = vars.IndexOf(shape_vars[i]);
                }
                var cons = shape.AbstractShape.GenerateConstraints();
                foreach (var c in cons)
                {
                    this.qcqp.AddConstraint(c, indices);
                }

                // For each variable, 2 is added to P's diagonal and twice the starting value is
                // subtracted from Q. For a variable at index 4 starting at 3.0, P[4,4] gains 2 and
                // Q[4] loses 6. Both use +=, so a variable shared by two shapes gets the
                // contribution twice.
                for (int i = 0; i < indices.Length; i++)
                {
                    this.qcqp.Objective.P[indices[i], indices[i]] = this.qcqp.Objective.P[indices[i], indices[i]] + 2;
                    this.qcqp.Objective.Q[indices[i]] = this.qcqp.Objective.Q[indices[i]] - vals[indices[i]] * 2;
                }
            }
            // Only edges whose relation is a MassNeighborRelation add constraints; other relation
            // types on the graph are ignored. With no graph loaded, this step is skipped.
            if (graph != null)
            {
                foreach (var edge in graph.Edges)
                {
                    if (edge.Value.Relation is MassNeighborRelation)
                    {
                        MassNeighborRelation n = edge.Value.Relation as MassNeighborRelation;
                        List<string> shape_vars = n.GetVars();
                        int[] indices = new int[shape_vars.Count];
                        for (int i = 0; i < shape_vars.Count; i++)
                        {
                            indices[i] = vars.IndexOf(shape_vars[i]);
                        }
                        var cons = n.GenerateConstraints();
                        foreach (var c in cons)
                        {
                            this.qcqp.AddConstraint(c, indices);
                        }
                    }
                }
            }
            // Constraints from the constraint toolbox's collection are added last, with names
            // resolved the same way as for shapes and neighbor relations.
            foreach (var cv in constraintCollection.VariableConstraints)
            {
                var shape_vars = cv.GetVars();
                int[] indices = new int[shape_vars.Count];
                for (int i = 0; i < shape_vars.Count; i++)
                {
                    indices[i] = vars.IndexOf(shape_vars[i]);
                }
                var cons = cv.GenerateConstraints();
                foreach (var c in cons)
                {
                    this.qcqp.AddConstraint(c, indices);
                }
            }
            // The whole problem text is shown first and can be copied to the clipboard before the
            // feasibility report.
            if (MessageBox.Show(qcqp.ToString(), "Copy to clipboard?", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Clipboard.SetText(qcqp.ToString());
            }
            #region Check constraints feasibility
            {
                StringBuilder sb = new StringBuilder();
                // Evaluates each constraint at the starting point. Each of its variable names is
                // looked up in vars, and the matching starting value is taken from vals.
                foreach (var c in qcqp.Constraints)
                {
                    var shape_vars = c.Variables;
                    double[] x = new double[shape_vars.Length];
                    for (int i = 0; i < x.Length; i++)
                    {
                        int j = vars.IndexOf(shape_vars[i]);
                        x[i] = vals[j];
                    }
                    double value;
                    bool pass = c.Verify(out value, x);
                    // One tab-separated row per constraint: pass flag, evaluated value, "=" for
                    // equality or "<" otherwise, and the constraint's text.
                    sb.Append(string.Format("{0}\t{1}\t{2}\t{3}\n", pass, value, c.IsEquality ? "=" : "<", c));
                }
                if (MessageBox.Show(sb.ToString(), "Copy to clipboard?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Clipboard.SetText(sb.ToString());
                }
            }
            #endregion

            // Runs only after every constraint has been added. tsbOutput_Click and ApplyNewX both
            // read the index lists and VariableIndices of qcqp afterwards.
            this.qcqp.AnayliseConstraints();
        }

        private void tsbOutput_Click(object sender, EventArgs e)
        {
            // Without a built qcqp the button does nothing. All files are written to the chosen
            // folder and overwrite existing files of the same name.
            if (this.qcqp != null)
            {
                if (this.fbdOutput.ShowDialog() == DialogResult.OK)
                {
                    // Overwrites the Q set by tsbBuild_Click with a randomized target. With x0[i]
                    // = 10 and NextDouble = 0.5, Q[i] = -(8 + 0.2) * 2 = -16.4. The change stays
                    // in qcqp after export. The loop runs to Objective.N, so x0 must have at least
                    // that many entries.
                    for (int i = 0; i < qcqp.Objective.N; i++)
                    {
                        qcqp.Objective.Q[i] = -(this.x0[i] * 0.8 + 0.4 * rand.NextDouble()) * 2;
                    }
                    // X0.txt is one tab-separated line, the same format tsbInputOpt_Click reads
                    // back.
                    using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, "X0.txt")))
                    {
                        for (int i = 0; i < this.x0.Length; i++)
                        {
                            sw.Write(x0[i]);
                            if (i < x0.Length - 1)
                            {
                                sw.Write("\t");
                            }
                        }
                    }
                    using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, "P.txt")))
                    {
                        // P, Q and R are written with Write(object), so the text is whatever their
                        // ToString produces.
                        sw.Write(qcqp.Objective.P);
                    }
                    using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, "Q.txt")))
                    {
                        sw.Write(qcqp.Objective.Q);
                    }
                    using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, "NC.txt")))
                    {
                        // NC.txt holds the four group sizes in the order QCI, QCE, LCI, LCE; the
                        // numbered files below follow the same groups, numbered from 1 within each
                        // group.
                        sw.Write("{0}\t{1}\t{2}\t{3}", qcqp.QCIIndices.Count, qcqp.QCEIndices.Count, qcqp.LCIIndices.Count, qcqp.LCEIndices.Count);
                    }
                    // For each constraint in the QCI group, its P, Q and R go to separate files,
                    // and its variable positions go to a fourth file.
                    for (int i = 0; i < qcqp.QCIIndices.Count; i++)
                    {
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("QCIP{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.QCIIndices[i]].P);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("QCIQ{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.QCIIndices[i]].Q);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("QCIR{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.QCIIndices[i]].R);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("QCII{0}.txt", i + 1))))
                        {
                            for (int j = 0; j < qcqp.VariableIndices[qcqp.QCIIndices[i]].Length; j++)
                            {
                                // Positions are written plus one, so the index files are
                                // one-based, while VariableIndices is zero-based.
                                sw.Write(qcqp.VariableIndices[qcqp.QCIIndices[i]][j] + 1);
                                if (j < qcqp.VariableIndices[qcqp.QCIIndices[i]].Length - 1)
                                {
                                    sw.Write("\t");
                                }
                            }
                        }
                    }
                    // The QCE group is exported with the same four files per constraint as the QCI
                    // group.
                    for (int i = 0; i < qcqp.QCEIndices.Count; i++)
                    {
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("QCEP{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.QCEIndices[i]].P);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("QCEQ{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.QCEIndices[i]].Q);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("QCER{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.QCEIndices[i]].R);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("QCEI{0}.txt", i + 1))))
                        {
                            for (int j = 0; j < qcqp.VariableIndices[qcqp.QCEIndices[i]].Length; j++)
                            {
                                sw.Write(qcqp.VariableIndices[qcqp.QCEIndices[i]][j] + 1);
                                if (j < qcqp.VariableIndices[qcqp.QCEIndices[i]].Length - 1)
                                {
                                    sw.Write("\t");
                                }
                            }
                        }
                    }
                    // The two LC groups write only Q, R and the index file; no P file is written
                    // for them.
                    for (int i = 0; i < qcqp.LCIIndices.Count; i++)
                    {
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("LCIQ{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.LCIIndices[i]].Q);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("LCIR{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.LCIIndices[i]].R);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("LCII{0}.txt", i + 1))))
                        {
                            for (int j = 0; j < qcqp.VariableIndices[qcqp.LCIIndices[i]].Length; j++)
                            {
                                sw.Write(qcqp.VariableIndices[qcqp.LCIIndices[i]][j] + 1);
                                if (j < qcqp.VariableIndices[qcqp.LCIIndices[i]].Length - 1)
                                {
                                    sw.Write("\t");
                                }
                            }
                        }
                    }
                    // The LCE group uses the same three-file layout as the LCI group.
                    for (int i = 0; i < qcqp.LCEIndices.Count; i++)
                    {
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("LCEQ{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.LCEIndices[i]].Q);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("LCER{0}.txt", i + 1))))
                        {
                            sw.Write(qcqp.Constraints[qcqp.LCEIndices[i]].R);
                        }
                        using (StreamWriter sw = new StreamWriter(Path.Combine(fbdOutput.SelectedPath, string.Format("LCEI{0}.txt", i + 1))))
                        {
                            for (int j = 0; j < qcqp.VariableIndices[qcqp.LCEIndices[i]].Length; j++)
                            {
                                sw.Write(qcqp.VariableIndices[qcqp.LCEIndices[i]][j] + 1);
                                if (j < qcqp.VariableIndices[qcqp.LCEIndices[i]].Length - 1)
                                {
                                    sw.Write("\t");
                                }
                            }
                        }
                    }
                }
            }
        }

        private void tsbInputOpt_Click(object sender, EventArgs e)
        {
            if (this.ofdInput.ShowDialog() == DialogResult.OK)
            {
                double[] x;
                using (StreamReader sr = new StreamReader(ofdInput.FileName))
                {
                    // Only the first line is read. It is split on tabs, and each part is parsed
                    // with double.Parse under the current culture, matching X0.txt.
                    string line = sr.ReadLine();
                    string[] parts = line.Split('\t');
                    x = new double[parts.Length];
                    for (int i = 0; i < x.Length; i++)
                    {
                        x[i] = double.Parse(parts[i]);
                    }
                }
                // The vector must follow the global variable order of tsbBuild_Click, because
                // ApplyNewX walks the shapes in the same order.
                this.ApplyNewX(x);
            }
        }

        private void ApplyNewX(double[] x)
        {
            // i walks x in the same order as tsbBuild_Click pushed values into vals: six values
            // per parallelogram or triangle shape, none for other types.
            int i = 0;
            foreach (MassShape shape in building.Shapes)
            {
                switch (shape.ShapeType)
                {
                    case MassShapeType.Rectangle:
                    case MassShapeType.Parallelogram:
                    case MassShapeType.Rhombus:
                    case MassShapeType.Square:
                        {
                            MassAbstractParallelogram ap = shape.AbstractShape as MassAbstractParallelogram;
                            // C# evaluates arguments left to right, so each pair reads x[i] then
                            // x[i+1]. Values are narrowed from double to float on the way into the
                            // shape.
                            ap.BasePoint = new MassPoint((float)x[i++], (float)x[i++]);
                            ap.VectorA = new MassVector((float)x[i++], (float)x[i++]);
                            ap.VectorB = new MassVector((float)x[i++], (float)x[i++]);
                        }
                        break;
                    case MassShapeType.GeneralTriangle:
                    case MassShapeType.RightTriangle:
                    case MassShapeType.EquilateralTriangle:
                        {
                            MassAbstractTriangle ap = shape.AbstractShape as MassAbstractTriangle;
                            ap.BasePoint = new MassPoint((float)x[i++], (float)x[i++]);
                            ap.VectorA = new MassVector((float)x[i++], (float)x[i++]);
                            ap.VectorB = new MassVector((float)x[i++], (float)x[i++]);
                        }
                        break;
                }
            }
            // The shapes are changed in place, so the viewer, the property grid and the tree are
            // refreshed before the report is built.
            this.UpdateViewer();
            this.pgShape.Refresh();
            this.RefreshTreeView();
            #region Check constraints feasibility
            {
                // Unlike the check in tsbBuild_Click, this one uses positions instead of names, so
                // it needs qcqp from a previous Build and an x at least as long as the largest
                // index used.
                StringBuilder sb = new StringBuilder();
                // Re-checks every constraint of qcqp at the new point. Each constraint's local
                // variables are taken from x through qcqp.VariableIndices[ic].
                for (int ic = 0; ic < qcqp.Constraints.Count; ic++)
                {
                    var c = qcqp.Constraints[ic];
                    double[] xx = new double[c.N];
                    // The shape counter i is reused here; the for loop resets it, and the shape
                    // pass above is already done.
                    for (i = 0; i < c.N; i++)
                    {
                        xx[i] = x[qcqp.VariableIndices[ic][i]];
                    }
                    double value;
                    bool pass = c.Verify(out value, xx);
                    sb.Append(string.Format("{0}\t{1}\t{2}\t{3}\n", pass, value, c.IsEquality ? "=" : "<", c));
                }
                // The report has the same row layout as the one in tsbBuild_Click, so the two can
                // be compared line by line.
                if (MessageBox.Show(sb.ToString(), "Copy to clipboard?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Clipboard.SetText(sb.ToString());
                }
            }
            #endregion
        }

        private void tsbSolve_Click(object sender, EventArgs e)
        {
            // Each target is the starting value scaled by a random factor in [0.5, 2.0). With
            // x0[i] = 10 and NextDouble = 0.2, the factor is 0.8 and Q[i] = -16. This replaces
            // whatever Q Build or Output left. qcqp and x0 must come from a previous Build.
            for (int i = 0; i < qcqp.Objective.N; i++)
            {
                qcqp.Objective.Q[i] = -x0[i] * (0.5 + 1.5 * rand.NextDouble()) * 2;
            }
            // The solve starts at x0; the result goes through ApplyNewX, which writes it into the
            // shapes and shows the feasibility report.
            double[] x = qcqp.Solve(x0);
            this.ApplyNewX(x);
        }
        #endregion

        #region Methods
        private void tsbConstraint_Click(object sender, EventArgs e)
        {
            // The toolbox is shown owned by this form.
            this.constraintToolbox.Show(this);
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // ParentClose is set before the toolbox is closed.
            this.constraintToolbox.ParentClose = true;
            this.constraintToolbox.Close();
            // Close inside FormClosing raises FormClosing again. The closing flag lets the nested
            // call pass without calling Close a third time.
            if (!closing)
            {
                closing = true;
                this.Close();
            }
        }

        private void constraintToolbox_SelectedConstraintChanged(object sender, EventArgs e)
        {
            // A different constraint selected in the toolbox only redraws the viewer.
            this.UpdateViewer();
        }

        private void tsbOpenConstraints_Click(object sender, EventArgs e)
        {
            if (this.ofdOpen.ShowDialog() == DialogResult.OK)
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(ofdOpen.FileName);
                // The collection is loaded against the current building, and the same object is
                // handed to the toolbox, so edits there show up in tsbBuild_Click and
                // tsbSaveConstraints_Click.
                constraintCollection = ConstraintCollection.Load(xml.DocumentElement, building);
                this.constraintToolbox.Collection = constraintCollection;
            }
        }

        private void tsbSaveConstraints_Click(object sender, EventArgs e)
        {
            // Saves whatever collection the form currently holds, with the Save element as the
            // document root.
            if (this.sfdSave.ShowDialog() == DialogResult.OK)
            {
                XmlDocument xml = new XmlDocument();
                xml.AppendChild(constraintCollection.Save(xml));
                xml.Save(this.sfdSave.FileName);
            }
        }

        protected void RefreshShapeTree(ShapeTreeNode selectedNode = null)
        {
            // selected stays null unless the recursion meets selectedNode, so with no match the
            // tree ends up with nothing selected.
            var selected = default(TreeNode);
            // BeginUpdate and EndUpdate hold off repainting while all nodes are cleared and
            // re-added.
            this.tvShapeTree.BeginUpdate();
            this.ClearShapeTreeNode(this.tvShapeTree.Nodes);
            if (tree != null)
            {
                this.AddShapeTreeNode(this.tvShapeTree.Nodes, tree.RootNode, selectedNode, ref selected);
            }
            this.tvShapeTree.EndUpdate();
            this.tvShapeTree.ExpandAll();
            // The selection is set after ExpandAll, so the chosen node is reachable in the
            // expanded tree.
            this.tvShapeTree.SelectedNode = selected;
        }

        private void ClearShapeTreeNode(TreeNodeCollection treeNodes)
        {
            // The children of each top-level node are cleared before the top-level collection
            // itself.
            foreach (TreeNode tn in treeNodes)
            {
                tn.Nodes.Clear();
            }
            treeNodes.Clear();
        }

        private void AddShapeTreeNode(TreeNodeCollection treeNodes, ShapeTreeNode shapeTreeNode, ShapeTreeNode selectedNode, ref TreeNode selectedTN)
        {
            // Nodes get empty text; only Tag links a TreeNode to its ShapeTreeNode.
            TreeNode tn = treeNodes.Add(string.Empty);
            tn.Tag = shapeTreeNode;
            if (shapeTreeNode == selectedNode)
            {
                selectedTN = tn;
            }
            // The traversal mode is a static setting on Tree<ShapeTreeNodeValue>. It is set to
            // OneLevel before the foreach so enumeration yields direct children and recursion
            // handles deeper levels. The setting stays in effect for every later enumeration of
            // that tree type.
            Tree<ShapeTreeNodeValue>.Traversal = Tree<ShapeTreeNodeValue>.TraversalMode.OneLevel;
            foreach (ShapeTreeNode child in shapeTreeNode)
            {
                this.AddShapeTreeNode(tn.Nodes, child, selectedNode, ref selectedTN);
            }
        }

        private void tvShapeTree_MouseDown(object sender, MouseEventArgs e)
        {
            // Only clicks inside a TreeNodeSize rectangle at the node's top-left count as hits.
            // Any other click, including empty space, clears the selection.
            TreeNode tn = this.tvShapeTree.GetNodeAt(e.X, e.Y);
            if (tn != null)
            {
                Rectangle r = tn.Bounds;
                if (new Rectangle(r.Location, TreeNodeSize).Contains(e.X, e.Y))
                {
                    // Setting SelectedNode to the node already selected doesn't raise AfterSelect,
                    // so the handler is called directly. Ctrl and Shift clicks on the current node
                    // still update the multi-selection.
                    if (this.tvShapeTree.SelectedNode == tn)
                    {
                        this.tvShapeTree_AfterSelect(this.tvShapeTree, new TreeViewEventArgs(tn));
                    }
                    else
                    {
                        this.tvShapeTree.SelectedNode = tn;
                    }
                    return;
                }
            }
            this.tvShapeTree.SelectedNode = null;
        }

        private void tvShapeTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (this.tvShapeTree.SelectedNode != null)
            {
                // ModifierKeys is compared for equality, so Ctrl+Shift matches neither branch and
                // is treated as a plain click.
                if (ModifierKeys == Keys.Control)
                {
                    if (this.selectedTreeNodes.Contains(this.tvShapeTree.SelectedNode.Tag as ShapeTreeNode))
                    {
                        this.selectedTreeNodes.Remove(this.tvShapeTree.SelectedNode.Tag as ShapeTreeNode);
                    }
                    else
                    {
                        // Ctrl-click adds a node only when the selection is empty or the node has
                        // the same Parent as the first selected node, so the multi-selection
                        // always stays among siblings. A selected node is toggled off.
                        if (this.selectedTreeNodes.Count == 0 || this.selectedTreeNodes[0].Parent == (this.tvShapeTree.SelectedNode.Tag as ShapeTreeNode).Parent)
                        {
                            this.selectedTreeNodes.Add(this.tvShapeTree.SelectedNode.Tag as ShapeTreeNode);
                        }
                    }
                }
                else if (ModifierKeys == Keys.Shift && this.selectedTreeNodes.Count > 0 && (this.tvShapeTree.SelectedNode.Tag as ShapeTreeNode).Parent == this.selectedTreeNodes[0].Parent && this.selectedTreeNodes[0].Parent != null)
                {
                    int index = -1;
                    // index is the last selected node's position among the clicked node's
                    // siblings. If it isn't found, index stays -1 and the range starts at the
                    // first sibling.
                    for (int i = 0; i < this.tvShapeTree.SelectedNode.Parent.Nodes.Count; i++)
                    {
                        if (this.tvShapeTree.SelectedNode.Parent.Nodes[i].Tag as ShapeTreeNode == this.selectedTreeNodes.Last())
                        {
                            index = i;
                            break;
                        }
                    }
                    int select = this.tvShapeTree.SelectedNode.Parent.Nodes.IndexOf(this.tvShapeTree.SelectedNode);
                    // Example: last selected at 1, clicked at 4, so 2, 3 and 4 are appended. Last
                    // selected at 5, clicked at 2, so 4, 3 and 2 are appended in that order.
                    // Either way the clicked node ends up last. Nodes already selected are
                    // skipped.
                    if (index < select)
                    {
                        for (int i = index + 1; i <= select; i++)
                        {
                            if (!this.selectedTreeNodes.Contains(this.tvShapeTree.SelectedNode.Parent.Nodes[i].Tag as ShapeTreeNode))
                            {
                                this.selectedTreeNodes.Add(this.tvShapeTree.SelectedNode.Parent.Nodes[i].Tag as ShapeTreeNode);
                            }
                        }
                    }
                    else if (select < index)
                    {
                        for (int i = index - 1; i >= select; i--)
                        {
                            if (!this.selectedTreeNodes.Contains(this.tvShapeTree.SelectedNode.Parent.Nodes[i].Tag as ShapeTreeNode))
                            {
                                this.selectedTreeNodes.Add(this.tvShapeTree.SelectedNode.Parent.Nodes[i].Tag as ShapeTreeNode);
                            }
                        }
                    }
                }
                else
                {
                    this.selectedTreeNodes.Clear();
                    this.selectedTreeNodes.Add(this.tvShapeTree.SelectedNode.Tag as ShapeTreeNode);
                }
            }
            else
            {
                this.selectedTreeNodes.Clear();
            }
            if (this.selectedTreeNodes.Count > 0)
            {
                // The TreeView selection is moved to the last selected node with the handler
                // detached; otherwise setting SelectedNode would raise AfterSelect and rerun this
                // logic.
                this.tvShapeTree.AfterSelect -= this.tvShapeTree_AfterSelect;
                this.tvShapeTree.SelectedNode = this.FindTreeNode(this.tvShapeTree.Nodes, this.selectedTreeNodes.Last());
                this.tvShapeTree.AfterSelect += this.tvShapeTree_AfterSelect;
            }
            else
            {
                this.tvShapeTree.AfterSelect -= this.tvShapeTree_AfterSelect;
                this.tvShapeTree.SelectedNode = null;
                this.tvShapeTree.AfterSelect += this.tvShapeTree_AfterSelect;
            }

            // selectedShapes is rebuilt from every selected tree node through GetAllShapes.
            // Duplicates aren't filtered, so nested selections can repeat shapes.
            this.selectedShapes.Clear();
            foreach (ShapeTreeNode stn in this.selectedTreeNodes)
            {
                this.selectedShapes.AddRange(stn.GetAllShapes());
            }
            this.canvasDraw.Shapes.Clear();
            this.canvasDraw.Shapes.AddRange(this.selectedShapes);
            // The static VisualManager ID set is replaced, not merged, and UpdateIDs runs after it
            // is filled.
            VisualManager.SelectedIDs.Clear();
            foreach (MassShape shape in this.selectedShapes)
            {
                VisualManager.SelectedIDs.Add(shape.ID);
            }
            VisualManager.UpdateIDs();
            // The property grid edits the Value of each selected tree node, not the shapes
            // themselves.
            this.pgShape.SelectedObjects = this.selectedTreeNodes.Select(stn => stn.Value).ToArray();

            this.tvShape.Invalidate();
            this.tvShapeTree.Invalidate();
            this.UpdateViewer();
        }
        #endregion
    }
}
