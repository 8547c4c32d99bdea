/*
 * Toolbar handlers on the main form that drive and record shape changes for the buildings in
 * allBuildings, using the parcels list matched to them by index. One handler runs 100 fixed-length
 * gradient steps, logging each building's value to a CSV file and a top-view image per step.
 * Another builds a TangentVariation whose step events save top-view and 3D images, a MassBuildings
 * XML file and interpolated in-between XML frames. The rest export boundary unions as XML, load
 * fixed buildings, and toggle thickness lines. Every output name is built from the folder and base
 * name of sfdSave.FileName, and the tangent event handlers read it only when they fire.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;

using D3DViewer;
using SlimDX;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// The CSV gets a header row, a row of starting values and one row per step, so with 3
        /// buildings and 100 steps it has 102 rows of 3 cells each. Each step moves every building
        /// in turn, so later buildings in a step see the earlier ones already moved.
        /// </summary>
        private void tsbOptimizeItem_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                // A chosen file run.xml gives run_Function.csv in the same folder; the extension
                // of the chosen file is dropped.
                StreamWriter sw = new StreamWriter(Path.Combine(
                    Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Function.csv");

                // One optimizer and one HeatItem are reused for every building by reassigning
                // their Building property inside the loops.
                GradientOptimizer gopt = new GradientOptimizer();
                HeatItem hi = new HeatItem();

                for (int i = 0; i < allBuildings.Count; i++)
                {
                    sw.Write("Heat_B" + i);
                    // Cells are comma-separated, and the last cell of a row ends with CRLF instead
                    // of a comma.
                    if (i != allBuildings.Count - 1)
                    {
                        sw.Write(",");
                    }
                    else
                    {
                        sw.Write("\r\n");
                    }
                }

                foreach (MassBuilding building in allBuildings)
                {
                    gopt.Building = building;

                    hi.Building = building;
                    // PrepareExpression is called after each change of Building and before any
                    // value or gradient is read from hi.
                    hi.PrepareExpression();

                    // Only the first element of the value array is logged.
                    double v = hi.CalCurrentValue()[0];
                    sw.Write(v);

                    if (building != allBuildings.Last())
                    {
                        sw.Write(",");
                    }
                    else
                    {
                        sw.Write("\r\n");
                    }
                }

                {
                    // The starting layout is saved as base name plus "__TopView.png"; UpdateViewer
                    // runs first so pcMass draws the current geometry.
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    bmp.Save(Path.Combine(
                        Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
                    bmp.Dispose();
                }

                for (int iStep = 0; iStep < 100; iStep++)
                {
                    foreach (MassBuilding building in allBuildings)
                    {
                        gopt.Building = building;

                        hi.Building = building;
                        hi.PrepareExpression();

                        // Four values per shape, so a building with 3 shapes gives 12 entries;
                        // only the first gradient array is used and it must hold at least that
                        // many values.
                        double[] delta = new double[building.Shapes.Count * 4];
                        float[][] gradients = hi.CalCurrentGradient().ToArray();
                        for (int i = 0; i < delta.Length; i++)
                        {
                            delta[i] = (-1) * gradients[0][i];
                        }
                        // Euclidean length of the step direction. Example: gradient (3, 4, 0, 0)
                        // gives delta (-3, -4, 0, 0), length 5, unit vector (-0.6, -0.8, 0, 0),
                        // and after scaling by 0.05 the applied step is (-0.03, -0.04, 0, 0).
                        double len = 0;
                        for (int i = 0; i < delta.Length; i++)
                        {
                            len += delta[i] * delta[i];
                        }
                        len = Math.Sqrt(len);

                        // A zero gradient leaves the building unchanged and writes "-" for its
                        // cell; skipping here also avoids dividing by zero below.
                        if (len == 0)
                        {
                            sw.Write("-");
                            if (building != allBuildings.Last())
                            {
                                sw.Write(",");
                            }
                            else
                            {
                                sw.Write("\r\n");
                            }
                            continue;
                        }

                        for (int i = 0; i < delta.Length; i++)
                            delta[i] /= len;

                        double[] deltaFinal = new double[delta.Length];
                        // Every non-zero step has the same total length 0.05, whatever the
                        // gradient's size.
                        float totalDelta = 0.05f;
                        for (int i = 0; i < deltaFinal.Length; i++)
                        {
                            deltaFinal[i] = totalDelta * delta[i];
                        }

                        // The parcel is found by the building's position in allBuildings, so
                        // parcels must be in the same order.
                        gopt.ApplyCorrectDelta(deltaFinal, parcels[allBuildings.IndexOf(building)]);

                        {
                            // The value is recomputed after the step, so each logged cell is the
                            // post-step value for that building.
                            double v = hi.CalCurrentValue()[0];
                            sw.Write(v);

                            if (building != allBuildings.Last())
                            {
                                sw.Write(",");
                            }
                            else
                            {
                                sw.Write("\r\n");
                            }
                        }

                    } // end foreach (Building)

                    {
                        // Each step's picture is named with a two-digit step, from
                        // "_00_TopView.png" to "_99_TopView.png". DoEvents lets the form process
                        // pending messages during the long loop, and GC.Collect forces a
                        // collection after every step.
                        Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                        UpdateViewer();
                        pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                        bmp.Save(Path.Combine(
                            Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + iStep.ToString("00") + "_TopView.png");
                        bmp.Dispose();
                        Application.DoEvents();
                        GC.Collect();
                    }
                }

                sw.Close();
            }
            // Runs whether or not the save dialog was confirmed.
            UpdateViewer();
        }

        /// <summary>
        /// Writes Unions, then one Union per building, one Floor per tuple from GetBoundaryUnion,
        /// one Boundary per ring with its IsHole flag, and one Vertex per point with X and Y
        /// attributes.
        /// </summary>
        private void tsbSaveUnion_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                UnionShape us = new UnionShape();
                XmlDocument xmldoc = new XmlDocument();
                XmlNode xmlnodeUnion = xmldoc.AppendChild(xmldoc.CreateElement("Unions"));
                foreach (MassBuilding building in allBuildings)
                {
                    XmlNode eleUnions = xmlnodeUnion.AppendChild(xmldoc.CreateElement("Union"));
                    us.Building = building;
                    List<Tuple<PointF[][], bool[]>> union = us.GetBoundaryUnion(false);
                    foreach (var t in union)
                    {
                        XmlNode eleUnion = eleUnions.AppendChild(xmldoc.CreateElement("Floor"));
                        for (int ib = 0; ib < t.Item1.Length; ib++)
                        {
                            XmlNode eleBoundary = eleUnion.AppendChild(xmldoc.CreateElement("Boundary"));
                            eleBoundary.Attributes.Append(xmldoc.CreateAttribute("IsHole"));
                            // Item2 holds one hole flag per ring in Item1, read at the same index,
                            // so it must be at least as long.
                            eleBoundary.Attributes["IsHole"].Value = t.Item2[ib].ToString();
                            for (int iv = 0; iv < t.Item1[ib].Length; iv++)
                            {
                                XmlNode eleVertex = eleBoundary.AppendChild(xmldoc.CreateElement("Vertex"));
                                eleVertex.Attributes.Append(xmldoc.CreateAttribute("X"));
                                // Coordinates are written with float.ToString(), so the decimal
                                // separator follows the current culture.
                                eleVertex.Attributes["X"].Value = t.Item1[ib][iv].X.ToString();
                                eleVertex.Attributes.Append(xmldoc.CreateAttribute("Y"));
                                eleVertex.Attributes["Y"].Value = t.Item1[ib][iv].Y.ToString();
                            }
                        }
                    }

                }
                xmldoc.Save(sfdSave.FileName);
            }
        }

        /// <summary>
        /// tvlog is created and its three event handlers attached only on the first click; later
        /// clicks reuse them and only reconfigure the optimization and start a new run.
        /// </summary>
        private void tsbTangentLog_Click(object sender, EventArgs e)
        {
            renderShadow = false;

            if (tvlog == null)
            {
                tvlog = new TangentVariation();
                tvlog.BeforeProjection += (object o, TangentVariation.StepEventArgs arg) =>
                {
                    // Each capture detaches the control from its parent and passes it to
                    // sw1.SetContent before drawing; the same swap is done for d3dvMass below.
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    sw1.SetContent(pcMass);
                    // Files from this handler carry phase marker 0 after the step number, such as
                    // "_05_0_TopView.png", "_05_0_3D.png" and "_05_0.xml"; the two other handlers
                    // use 1 and 2.
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    bmp.Save(Path.Combine(
                        Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_0_TopView.png");
                    bmp.Dispose();
                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    // This bitmap is disposed without being saved; the 3D image file comes from
                    // ScreenCapture.
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    d3dvMass.ScreenCapture(
                        Path.Combine(
                            Path.GetDirectoryName(sfdSave.FileName),
                            Path.GetFileNameWithoutExtension(sfdSave.FileName)) +
                        "_" + arg.Step.ToString("00") + "_0_3D.png");
                    // The XML root is MassBuildings, holding one saved node per building in
                    // allBuildings order.
                    XmlDocument xmldoc = new XmlDocument();
                    XmlNode xmlnodeBuildings = xmldoc.AppendChild(xmldoc.CreateElement("MassBuildings"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        xmlnodeBuildings.AppendChild(mb.Save(xmldoc, sfdSave.FileName));
                    }
                    xmldoc.Save(Path.Combine(
                        Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_0.xml");
                    Application.DoEvents();
                    GC.Collect();
                };
                tvlog.AfterProjection += (object o, TangentVariation.StepEventArgs arg) =>
                {
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    sw1.SetContent(pcMass);
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    bmp.Save(Path.Combine(
                        Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_1_TopView.png");
                    bmp.Dispose();
                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    d3dvMass.ScreenCapture(
                        Path.Combine(
                            Path.GetDirectoryName(sfdSave.FileName),
                            Path.GetFileNameWithoutExtension(sfdSave.FileName)) +
                        "_" + arg.Step.ToString("00") + "_1_3D.png");
                    XmlDocument xmldoc = new XmlDocument();
                    XmlNode xmlnodeBuildings = xmldoc.AppendChild(xmldoc.CreateElement("MassBuildings"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        xmlnodeBuildings.AppendChild(mb.Save(xmldoc, sfdSave.FileName));
                    }
                    xmldoc.Save(Path.Combine(
                        Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_1.xml");
                    Application.DoEvents();
                    GC.Collect();
                    // Stores the state after projection; AfterLineSearch blends from this value to
                    // build its "_L_" frames.
                    XforLineSearch = tvlog.GetX();
                };
                tvlog.AfterLineSearch += (object o, TangentVariation.StepEventArgs arg) =>
                {
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    sw1.SetContent(pcMass);
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    bmp.Save(Path.Combine(
                        Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_2_TopView.png");
                    bmp.Dispose();
                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    d3dvMass.ScreenCapture(
                        Path.Combine(
                            Path.GetDirectoryName(sfdSave.FileName),
                            Path.GetFileNameWithoutExtension(sfdSave.FileName)) +
                        "_" + arg.Step.ToString("00") + "_2_3D.png");
                    XmlDocument xmldoc = new XmlDocument();
                    XmlNode xmlnodeBuildings = xmldoc.AppendChild(xmldoc.CreateElement("MassBuildings"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        xmlnodeBuildings.AppendChild(mb.Save(xmldoc, sfdSave.FileName));
                    }
                    xmldoc.Save(Path.Combine(
                        Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_2.xml");
                    Application.DoEvents();
                    GC.Collect();

                    // Writes 24 frames moving from the previous step's final state to the current
                    // one. With an old value 2.0 and a new one 5.0, frame 12 gets 2.0 × 0.5 + 5.0
                    // × 0.5 = 3.5. Because i stops at 23, frame 0 equals the old state and the new
                    // state itself is never a frame.
                    double[] nowX = tvlog.GetX();
                    for (int i = 0; i < 24; i++)
                    {
                        double[] X = new double[nowX.Length];

                        for (int j = 0; j < X.Length; j++)
                        {
                            X[j] = (XforInterpolate[j] * (1 - i / 24.0) + nowX[j] * i / 24.0);
                        }

                        tvlog.Apply(X, true);
                        xmldoc = new XmlDocument();
                        xmlnodeBuildings = xmldoc.AppendChild(xmldoc.CreateElement("MassBuildings"));
                        foreach (MassBuilding mb in allBuildings)
                        {
                            xmlnodeBuildings.AppendChild(mb.Save(xmldoc, sfdSave.FileName));
                        }
                        xmldoc.Save(Path.Combine(
                            Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_I_" + i.ToString("00") + ".xml");
                    }
                    // The current state becomes the start of the next step's "_I_" frames.
                    XforInterpolate = nowX;

                    // Same scheme with 16 frames from the post-projection state to the state after
                    // line search, named "_L_00" to "_L_15".
                    for (int i = 0; i < 16; i++)
                    {
                        double[] X = new double[nowX.Length];

                        for (int j = 0; j < X.Length; j++)
                        {
                            X[j] = (XforLineSearch[j] * (1 - i / 16.0) + nowX[j] * i / 16.0);
                        }

                        tvlog.Apply(X, true);
                        xmldoc = new XmlDocument();
                        xmlnodeBuildings = xmldoc.AppendChild(xmldoc.CreateElement("MassBuildings"));
                        foreach (MassBuilding mb in allBuildings)
                        {
                            xmlnodeBuildings.AppendChild(mb.Save(xmldoc, sfdSave.FileName));
                        }
                        xmldoc.Save(Path.Combine(
                            Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_L_" + i.ToString("00") + ".xml");
                    }
                    // The loops leave the last blended frame applied, so the state after line
                    // search is applied again before the run continues.
                    tvlog.Apply(nowX, true);
                };
            }

            // Four items are placed in cgo.Items on every click, after clearing the list so they
            // do not accumulate.
            cgo.Buildings = allBuildings;
            cgo.Parcels = parcels;
            cgo.Items.Clear();
            cgo.Items.Add(hi);
            cgo.Items.Add(ai);
            cgo.Items.Add(ci);
            cgo.Items.Add(ti);

            int bi = 0;
            // Defaults: target ratio 0.6 and thickness range 0.3 to 1.5. They are overridden by
            // the TargetArea Value and Thickness Min and Max attributes of the first parcel's
            // ConfigNode when those nodes exist.
            ai.TargetRatio = 0.6f;
            ti.IsHardConstraint = true;
            ti.ThicknessMin = 0.3f;
            ti.ThicknessMax = 1.5f;
            if (parcels[0].ConfigNode != null)
            {
                XmlNode areaNode = parcels[0].ConfigNode.SelectSingleNode("TargetArea");
                if (areaNode != null)
                {
                    ai.TargetRatio = XmlIO.GetAttributeFloat(areaNode, "Value");
                }
                XmlNode thicknessNode = parcels[0].ConfigNode.SelectSingleNode("Thickness");
                if (thicknessNode != null)
                {
                    ti.ThicknessMin = XmlIO.GetAttributeFloat(thicknessNode, "Min");
                    ti.ThicknessMax = XmlIO.GetAttributeFloat(thicknessNode, "Max");
                }
            }
            // Handlers are cleared on cgo before new ones are attached, while tvlog keeps the
            // handlers attached on the first click.
            cgo.ClearAllEvent();

            InitCGOEvent(false, false, false, false);
            cgo.BeforeEachStepBuilding += (object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg) =>
            {
                // Each firing multiplies the current weights by the text-box factors, so they
                // compound: a factor of 1.1 over three firings gives 1.331 times the starting
                // weight. float.Parse throws on text that is not a number.
                hi.Weight *= float.Parse(tstbParam1.Text);
                ai.Weight *= float.Parse(tstbParam2.Text);
                ci.Weight *= float.Parse(tstbParam3.Text);
                si.Weight *= 1f;
            };

            tvlog.Optimization = cgo;
            tvlog.BuildingIndex = bi;

            // This second dialog picks the base name used by all later output of the run.
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                if (pcMass.Parent != null)
                {
                    pcMass.Parent.Controls.Remove(pcMass);
                }
                sw1.SetContent(pcMass);
                Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                // VisualManager.Fill is set before the first capture and is not reset afterwards.
                VisualManager.Fill = true;
                UpdateViewer();
                pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                bmp.Save(Path.Combine(
                    Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
                bmp.Dispose();
                if (d3dvMass.Parent != null)
                {
                    d3dvMass.Parent.Controls.Remove(d3dvMass);
                }
                sw1.SetContent(d3dvMass);
                UpdateViewer();
                bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                bmp.Dispose();
                d3dvMass.ScreenCapture(
                    Path.Combine(
                        Path.GetDirectoryName(sfdSave.FileName),
                        Path.GetFileNameWithoutExtension(sfdSave.FileName)) +
                    "__3D.png");

                // V1 is the area of parcel bi; it feeds ai.ParcelArea and the scaling of hi.Weight
                // below.
                float V1 = parcels[bi].Area();
                hi.Building = allBuildings[bi];
                ai.Building = allBuildings[bi];
                ci.Building = allBuildings[bi];
                hi.PrepareExpression();

                ai.ParcelArea = V1;
                ai.BaseOnly = true;
                ai.GenerateExpression();
                ai.GenerateGradient();
                ai.GenerateHessian();

                // Degrees from the text box become radians, so 45 gives about 0.785.
                ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) * Math.PI / 180d);
                ci.GenerateExpression();
                ci.GenerateGradient();
                ci.GenerateHessian();

                // Divides by the cube root of average shape height times parcel area. With Param1
                // = 1, an average height of 20 and an area of 50, the product is 1000, its cube
                // root is 10, and the weight is 5 / 10 = 0.5.
                hi.Weight =
                    (float.Parse(tstbParam1.Text) * 5f) /
                    (float)Math.Pow(
                    allBuildings[bi].Shapes.Average((ms) => { return ms.Height; }) * V1,
                    0.3333333333333333);

                ai.Weight = float.Parse(tstbParam2.Text) * 1;

                ci.Weight = float.Parse(tstbParam3.Text) * 1;
                ti.Building = allBuildings[bi];
                ti.GenerateExpression();

                // The total energy is computed before the starting X is read.
                cgo.CalCurrentTotalEnergy(false);
                double[] originalX = tvlog.GetX();
                // Seeds the start of the first step's "_I_" frames with the starting state;
                // XforLineSearch is set only by the AfterProjection handler.
                XforInterpolate = tvlog.GetX();

                tvlog.Apply(originalX, true);
                tvlog.LengthThreshold = 0.01f;
                tvlog.StepNumber = 20;
                // Maps the text value linearly: 0 gives -1, 0.5 gives 0.5 and 1 gives 2.
                tvlog.TargetEnergy = float.Parse(tstbEnergy.Text) * 3f - 1f;
                tvlog.VectorLength = 1;
                // Generate runs the steps and raises the attached events, which write all per-step
                // files; step numbers are formatted with two digits.
                tvlog.Generate();
            }
        }

        /// <summary>
        /// Replaces fixedBuildings with one building per child of the root element, passing the
        /// file name to Load, then switches on the all-buildings view so they are shown.
        /// </summary>
        private void tsbLoadFixedBuildings_Click(object sender, EventArgs e)
        {
            if (ofdOpen.ShowDialog() == DialogResult.OK)
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(ofdOpen.FileName);
                XmlNode node = xmldoc.DocumentElement;
                fixedBuildings.Clear();
                foreach (XmlNode child in node.ChildNodes)
                {
                    fixedBuildings.Add(MassBuilding.Load(child, ofdOpen.FileName));
                }
                tsbAllBuildings.Checked = true;
                VisualManager.ShowAllBuildings = true;
                UpdateViewer();
            }
        }

        /// <summary>
        /// Turning the display on rebuilds both line lists from every building with one
        /// ThicknessItem using TowerStart 10. The lists are cleared first so repeated toggling does
        /// not duplicate lines. Turning it off leaves the lists as they are and only redraws.
        /// </summary>
        private void tsbShowThickness_Click(object sender, EventArgs e)
        {
            showThickness = !showThickness;

            if (showThickness)
            {
                ThicknessItem ti = new ThicknessItem();
                ti.TowerStart = 10;
                thicknessLines.Clear();
                towerThicknessLines.Clear();
                foreach (MassBuilding building in allBuildings)
                {
                    ti.Building = building;
                    ti.GenerateExpression();
                    thicknessLines.AddRange(ti.VisualLines);
                    towerThicknessLines.AddRange(ti.TowerLines);
                }
            }

            UpdateViewer();
        }
    }
}
