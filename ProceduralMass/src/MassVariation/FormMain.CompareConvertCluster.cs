/*
 * Toolbar handlers of the main form that run batch jobs over XML files picked through the open
 * dialogs, sharing the form's allBuildings list, parcels list, the sat generator, the cgo
 * optimizer and its energy items. The compare handler loads a sample parcel, a parcel set and a
 * sample building, then for ten rounds generates a building with sat, refines it with cgo and
 * writes before and after energies and timings to stat.csv. The other handlers reload saved
 * building collections to render top and 3D images, export floor boundary unions, run corner
 * generation on the loaded building, or write summed squared shape differences and a pairwise
 * distance matrix to text files.
 */
using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Variation;
using ProceduralMass.Variation.EnergyItems;
using ProceduralMass.Variation.VariationItems;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Asks about saving once, then opens three files in turn; cancelling any dialog ends the
        /// handler before stat.csv is created. Each of the ten rounds writes one CSV row.
        /// </summary>
        private void tsbCompare2_Click(object sender, EventArgs e)
        {
            Stopwatch tsGenerate = new Stopwatch();
            Stopwatch tsOptimize = new Stopwatch();
            Stopwatch tsMulti = new Stopwatch();
            // The answer applies to every round: when yes, each round writes images and XML both
            // before optimization (suffix _1) and after it (suffix _2).
            bool save = MessageBox.Show("Save?", "Save?", MessageBoxButtons.YesNo) == DialogResult.Yes;
            if (ofdOpen.ShowDialog() != DialogResult.OK)
                return;
            XmlDocument xdParcel1 = new XmlDocument();
            xdParcel1.Load(ofdOpen.FileName);
            // Only the first parcel of the first file is used, and only as the sample passed to
            // SetSample together with the third file's building.
            Parcel parcel1 = Parcel.LoadList(xdParcel1.DocumentElement)[0];

            if (ofdOpen.ShowDialog() != DialogResult.OK)
                return;
            XmlDocument xsBegin = new XmlDocument();
            xsBegin.Load(ofdOpen.FileName);
            // Replaces the form's parcel list; its first parcel is the one generated on, and its
            // ConfigNode selects the energies below.
            parcels = Parcel.LoadList(xsBegin.DocumentElement);

            Parcel parcel = parcels[0];
            this.tsbShowParcel.Checked = true;
            VisualManager.ShowParcel = true;
            UpdateViewer();

            if (ofdOpen.ShowDialog() != DialogResult.OK)
                return;
            XmlDocument xsoptimize = new XmlDocument();
            xsoptimize.Load(ofdOpen.FileName);
            // ofdOpen.FileName now holds the third file's path, so stat.csv and every image and
            // XML output of the rounds are named after and placed beside this file.
            MassBuilding building = MassBuilding.Load(xsoptimize.DocumentElement, ofdOpen.FileName);

            tei.BaseEnergy = 0.2f;

            // This CSV writer is distinct from sw1, the control the viewers are placed into;
            // creating it replaces any existing stat.csv.
            StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), "stat.csv"));

            for (int i = 0; i < 10; i++)
            {
                MassShape.ResetID(-1);
                // Each round draws a seed from each current generator and replaces both generators
                // with new ones built from those seeds, so rounds differ from each other while the
                // whole run follows from the starting generator states.
                int r1 = sat.rand.Next();
                int r2 = RandomGenerator.rand.Next();
                sat.rand = new Random(r1);
                RandomGenerator.rand = new Random(r2);
                // Emptied so that after generation allBuildings[0] is this round's building, which
                // every later step of the round relies on.
                allBuildings.Clear();

                #region 设置优化目标

                // Zero here means not configured: the target setters below then fall back to 0.6
                // for the area ratio and 0.3 and 1.2 for the thickness range.
                float areaRatio = 0;
                float thickMin = 0;
                float thickMax = 0;

                // Energies are rebuilt from the parcel's Energy child nodes each round; with no
                // ConfigNode the list stays empty. Names are matched exactly and unknown names are
                // ignored; if a name repeats, the item's weight ends as the last one read.
                sat.Energies.Clear();
                if (parcel.ConfigNode != null)
                {
                    XmlNodeList nlEnergys = parcel.ConfigNode.SelectNodes("Energy");
                    foreach (XmlNode nEnergy in nlEnergys)
                    {
                        float weight = XmlIO.GetAttributeFloat(nEnergy, "Weight");
                        string name = XmlIO.GetAttribute(nEnergy, "Name");
                        if (name == "ShapeNumber")
                        {
                            snei.Weight = weight;
                            sat.Energies.Add(snei);
                        }
                        else if (name == "BoundaryEdgeNumber")
                        {
                            benei.Weight = weight;
                            sat.Energies.Add(benei);
                        }
                        else if (name == "OutlineHoleNumber")
                        {
                            ohnei.Weight = weight;
                            // HoleWeight falls back to 0.5, the default argument passed here, when
                            // the node lacks that attribute.
                            ohnei.HoleWeight = XmlIO.GetAttributeFloat(nEnergy, "HoleWeight", 0.5f);
                            sat.Energies.Add(ohnei);
                        }
                        else if (name == "Height")
                        {
                            hei.Weight = weight;
                            sat.Energies.Add(hei);
                        }
                        else if (name == "Rotation")
                        {
                            rei.Weight = weight;
                            sat.Energies.Add(rei);
                        }
                        else if (name == "Parcel")
                        {
                            pei.Weight = weight;
                            sat.Energies.Add(pei);
                        }
                        else if (name == "CourtyardNumber")
                        {
                            cnei.Weight = weight;
                            sat.Energies.Add(cnei);
                        }
                        else if (name == "ConstructionLine")
                        {
                            clei.Weight = weight;
                            sat.Energies.Add(clei);
                        }
                        else if (name == "Area")
                        {
                            aei.Weight = weight;
                            sat.Energies.Add(aei);
                        }
                        else if (name == "Thickness")
                        {
                            tei.Weight = weight;
                            sat.Energies.Add(tei);
                        }
                        else if (name == "Heat")
                        {
                            heatei.Weight = weight;
                            sat.Energies.Add(heatei);
                        }
                        else if (name == "Courtyard")
                        {
                            cyei.Weight = weight;
                            sat.Energies.Add(cyei);
                        }
                    }
                }

                #endregion

                sat.GoalEnergy = 0;
                sat.StopTime = 640000;
                sat.FailTime = 1000000;
                sat.SetSample(building, parcel1);

                // The area ratio and thickness range are read only when their energy items were
                // configured; these locals are captured by the handler below and reused by the
                // resets after it.
                if (this.sat.Energies.Contains(aei))
                {
                    areaRatio = aei.Ratio;
                }
                if (this.sat.Energies.Contains(tei))
                {
                    thickMin = tei.Min;
                    thickMax = tei.Max;
                }

                // Restarted each round, so the generate time in the row covers only this round's
                // generation.
                tsGenerate.Restart();
                // Generates on parcels[0], not on parcel1, which served only as the sample.
                MassBuilding building2 = sat.Generate(parcel);
                allBuildings.Add(building2);
                tsGenerate.Stop();

                if (save)
                {
                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    this.sw1.SetContent(pcMass);
                    SetCanvasMode(CanvasMode.Normal);
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    // Example: with a third file named mass.xml and i = 3, this writes
                    // mass_03_1_TopView.png beside it.
                    bmp.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1_TopView.png");
                    bmp.Dispose();

                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    this.sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    // The 3D image file comes from ScreenCapture, named with the same round and
                    // stage pattern.
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1_3D.png");

                    // Writes every building in allBuildings under a MassBuildings root; this is
                    // the shape the convert handlers read back, loading each child of the document
                    // element as one building.
                    XmlDocument xdSerializate = new XmlDocument();
                    XmlNode nsbCollec = xdSerializate.AppendChild(xdSerializate.CreateElement("MassBuildings"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        nsbCollec.AppendChild(mb.Save(xdSerializate, ofdOpen.FileName));
                    }
                    xdSerializate.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1.xml");
                    // DoEvents lets pending window messages run between captures, and GC.Collect
                    // forces a collection before the next stage.
                    Application.DoEvents();
                    GC.Collect();
                }

                // Restarted here and stopped after the handlers are attached, then resumed around
                // Optimize without a reset, so the optimize time covers handler setup plus
                // optimization.
                tsOptimize.Restart();
                // cgo receives the same list object as allBuildings, so its building is this
                // round's generated one.
                cgo.Buildings = allBuildings;
                cgo.Parcels = parcels;

                // Item order fixes the row index of each item in the energy lists fetched below
                // through IndexOf.
                cgo.Items.Clear();
                cgo.Items.Add(hi);
                cgo.Items.Add(ai);
                cgo.Items.Add(ci);
                cgo.Items.Add(ti);
                ti.IsHardConstraint = true;
                // Called before this round's handlers are attached; they run in registration
                // order: target reset, then whatever InitCGOEventSimple registers, then weight
                // scaling.
                cgo.ClearAllEvent();

                // Reapplies the captured targets with the same 0.6, 0.3 and 1.2 fallbacks before
                // each building step.
                cgo.BeforeEachStepBuilding += (o, arg) =>
                {
                    if (areaRatio > 0)
                    {
                        ai.TargetRatio = areaRatio;
                    }
                    else
                    {
                        ai.TargetRatio = 0.6f;
                    }
                    if (thickMin > 0)
                    {
                        ti.ThicknessMin = thickMin;
                    }
                    else
                    {
                        ti.ThicknessMin = 0.3f;
                    }
                    if (thickMax > 0)
                    {
                        ti.ThicknessMax = thickMax;
                    }
                    else
                    {
                        ti.ThicknessMax = 1.2f;
                    }
                };

                InitCGOEventSimple();
                // Multiplies the current weights on every call, so the factors compound across
                // steps: a weight of 2 with a factor of 0.5 becomes 1, then 0.5. float.Parse
                // throws FormatException when a box holds non-numeric text, and reads it with the
                // current culture.
                cgo.BeforeEachStepBuilding += (o, arg) =>
                {
                    hi.Weight *= float.Parse(this.tstbParam1.Text);
                    ai.Weight *= float.Parse(this.tstbParam2.Text);
                    ci.Weight *= float.Parse(this.tstbParam3.Text);
                };
                tsOptimize.Stop();

                // Sets the targets now so the energy evaluation before optimization uses them.
                if (areaRatio > 0)
                {
                    ai.TargetRatio = areaRatio;
                }
                else
                {
                    ai.TargetRatio = 0.6f;
                }
                if (thickMin > 0)
                {
                    ti.ThicknessMin = thickMin;
                }
                else
                {
                    ti.ThicknessMin = 0.3f;
                }
                if (thickMax > 0)
                {
                    ti.ThicknessMax = thickMax;
                }
                else
                {
                    ti.ThicknessMax = 1.2f;
                }

                float area = parcel.Area();

                // Binds each item to allBuildings[0] and builds its expression, and for area and
                // shadow also gradient and Hessian, ahead of CalCurrentEnergy.
                if (cgo.Items.Contains(hi))
                {
                    hi.Building = allBuildings[0];
                    hi.PrepareExpression();
                }
                if (cgo.Items.Contains(ai))
                {
                    ai.Building = allBuildings[0];
                    ai.ParcelArea = area;
                    ai.BaseOnly = true;
                    ai.GenerateExpression();
                    ai.GenerateGradient();
                    ai.GenerateHessian();
                }
                if (cgo.Items.Contains(ci))
                {
                    ci.Building = allBuildings[0];
                    // Converts the degree value in the text box to radians: 45 gives about 0.785.
                    ci.HeightAngle = (float)(double.Parse(this.tstbShadow1.Text) / 180 * Math.PI);
                    ci.GenerateExpression();
                    ci.GenerateGradient();
                    ci.GenerateHessian();
                }

                if (cgo.Items.Contains(hi))
                {
                    // Scales the height weight by the cube root of average shape height times
                    // parcel area. Example: average height 20 and area 1000 give 20000, cube root
                    // about 27.14, so a factor of 1 yields 5 / 27.14, about 0.184. Average throws
                    // InvalidOperationException when the building has no shapes.
                    hi.Weight = float.Parse(this.tstbParam1.Text) * 5 / (float)Math.Pow(allBuildings[0].Shapes.Average(ms => ms.Height) * area, 1.0 / 3); ;
                }
                if (cgo.Items.Contains(ai))
                {
                    ai.Weight = float.Parse(this.tstbParam2.Text) * 1;
                }
                if (cgo.Items.Contains(ci))
                {
                    ci.Weight = float.Parse(this.tstbParam3.Text) * 1;
                }
                if (cgo.Items.Contains(ti))
                {
                    ti.Building = allBuildings[0];
                    ti.GenerateExpression();
                }

                // One list per item in cgo.Items order, of which only element 0 is written. With
                // all four items present each row has 12 fields: height, area, shadow, scaled
                // total and sat energy before optimization, the same five after, then generate
                // seconds and optimize seconds.
                List<List<float>> e1 = cgo.CalCurrentEnergy();
                if (cgo.Items.Contains(hi))
                {
                    // The height column adds 1 after weighting, and the total column is (total +
                    // 1) / 3.
                    sw.Write(e1[cgo.Items.IndexOf(hi)][0] * hi.Weight + 1);
                    sw.Write(",");
                }
                if (cgo.Items.Contains(ai))
                {
                    sw.Write(e1[cgo.Items.IndexOf(ai)][0] * ai.Weight);
                    sw.Write(",");
                }
                if (cgo.Items.Contains(ci))
                {
                    sw.Write(e1[cgo.Items.IndexOf(ci)][0] * ci.Weight);
                    sw.Write(",");
                }
                sw.Write((cgo.CalCurrentTotalEnergy(false) + 1) / 3);
                sw.Write(",");
                // Scores the generated building with sat's own energy set, giving a column
                // comparable to the generator's measure.
                sw.Write(sat.CalEnergy(building2, parcel));
                sw.Write(",");

                tsOptimize.Start();
                cgo.Optimize();
                tsOptimize.Stop();

                #region 设置优化目标

                // After optimization the targets are set again and expressions, weights and
                // energies are rebuilt on the building as it stands now, so the second group of
                // columns reflects the optimized state.
                if (areaRatio > 0)
                {
                    ai.TargetRatio = areaRatio;
                }
                else
                {
                    ai.TargetRatio = 0.6f;
                }
                if (thickMin > 0)
                {
                    ti.ThicknessMin = thickMin;
                }
                else
                {
                    ti.ThicknessMin = 0.3f;
                }
                if (thickMax > 0)
                {
                    ti.ThicknessMax = thickMax;
                }
                else
                {
                    ti.ThicknessMax = 1.2f;
                }

                #endregion

                float area2 = parcel.Area();

                if (cgo.Items.Contains(hi))
                {
                    hi.Building = allBuildings[0];
                    hi.PrepareExpression();
                }
                if (cgo.Items.Contains(ai))
                {
                    ai.Building = allBuildings[0];
                    ai.ParcelArea = area2;
                    ai.BaseOnly = true;
                    ai.GenerateExpression();
                    ai.GenerateGradient();
                    ai.GenerateHessian();
                }
                if (cgo.Items.Contains(ci))
                {
                    ci.Building = allBuildings[0];
                    ci.HeightAngle = (float)(double.Parse(this.tstbShadow1.Text) / 180 * Math.PI);
                    ci.GenerateExpression();
                    ci.GenerateGradient();
                    ci.GenerateHessian();
                }

                if (cgo.Items.Contains(hi))
                {
                    // Recomputed from the current average height, so the before and after height
                    // columns use different weights whenever heights changed.
                    hi.Weight = float.Parse(this.tstbParam1.Text) * 5 / (float)Math.Pow(allBuildings[0].Shapes.Average(ms => ms.Height) * area2, 1.0 / 3); ;
                }
                if (cgo.Items.Contains(ai))
                {
                    ai.Weight = float.Parse(this.tstbParam2.Text) * 1;
                }
                if (cgo.Items.Contains(ci))
                {
                    ci.Weight = float.Parse(this.tstbParam3.Text) * 1;
                }
                if (cgo.Items.Contains(ti))
                {
                    ti.Building = allBuildings[0];
                    ti.GenerateExpression();
                }

                List<List<float>> e2 = cgo.CalCurrentEnergy();
                if (cgo.Items.Contains(hi))
                {
                    sw.Write(e2[cgo.Items.IndexOf(hi)][0] * hi.Weight + 1);
                    sw.Write(",");
                }
                if (cgo.Items.Contains(ai))
                {
                    sw.Write(e2[cgo.Items.IndexOf(ai)][0] * ai.Weight);
                    sw.Write(",");
                }
                if (cgo.Items.Contains(ci))
                {
                    sw.Write(e2[cgo.Items.IndexOf(ci)][0] * ci.Weight);
                    sw.Write(",");
                }
                sw.Write((cgo.CalCurrentTotalEnergy(false) + 1) / 3);
                sw.Write(",");
                // building2 is the same object as allBuildings[0], the building handed to cgo.
                float tEnergy = sat.CalEnergy(building2, parcel);
                sw.Write(tEnergy);
                sw.Write(",");

                if (save)
                {
                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    this.sw1.SetContent(pcMass);
                    SetCanvasMode(CanvasMode.Normal);
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    bmp.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2_TopView.png");
                    bmp.Dispose();

                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    this.sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2_3D.png");

                    XmlDocument xdSerializate = new XmlDocument();
                    XmlNode nsbCollec = xdSerializate.AppendChild(xdSerializate.CreateElement("MassBuildings"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        nsbCollec.AppendChild(mb.Save(xdSerializate, ofdOpen.FileName));
                    }
                    xdSerializate.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2.xml");
                }

                // Unlike the first stage, these two calls run every round whether or not saving is
                // on.
                Application.DoEvents();
                GC.Collect();
                // Milliseconds are converted to seconds, for example 2350 becomes 2.35.
                sw.Write(tsGenerate.ElapsedMilliseconds / 1000f);
                sw.Write(",");
                sw.Write(tsOptimize.ElapsedMilliseconds / 1000f);
                sw.Write("\r\n");
                // Flushing each round puts completed rows on disk before the next round starts.
                sw.Flush();
            }

            sw.Close();
        }

        /// <summary>
        /// Renders every saved building collection chosen in the dialog to a top view and a 3D
        /// image beside its file, with the 3D background set to white; the earlier color is
        /// restored afterwards whether or not the dialog was confirmed.
        /// </summary>
        private void tsbConvertScreenShots_Click(object sender, EventArgs e)
        {
            Color c = d3dvMass.BackColor;
            d3dvMass.BackColor = Color.White;
            if (ofdMulti.ShowDialog() == DialogResult.OK)
            {
                foreach (String fileName in ofdMulti.FileNames)
                {
                    XmlDocument xdMassBuildings = new XmlDocument();
                    xdMassBuildings.Load(fileName);
                    XmlNode nsbCollec = xdMassBuildings.DocumentElement;
                    // allBuildings is replaced for each file, so after the loop it holds the last
                    // file's buildings.
                    allBuildings.Clear();

                    foreach (XmlNode nbuilding in nsbCollec.ChildNodes)
                    {
                        allBuildings.Add(MassBuilding.Load(nbuilding, fileName));
                    }

                    this.tsbAllBuildings.Checked = true;
                    VisualManager.ShowAllBuildings = true;

                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    this.sw1.SetContent(pcMass);
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    // Example: plan.xml produces plan_TopView.png here and plan_3D.png below.
                    bmp.Save(Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)) + "_TopView.png");
                    bmp.Dispose();

                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    this.sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)) + "_3D.png");

                    Application.DoEvents();
                    GC.Collect();
                }
            }
            d3dvMass.BackColor = c;
        }

        /// <summary>
        /// For each chosen collection file, computes each building's floor boundary unions and
        /// writes them to an XML file with nested Unions, Union, Floor, Boundary and Vertex
        /// elements.
        /// </summary>
        private void tsbConvertUnions_Click(object sender, EventArgs e)
        {
            if (ofdMulti.ShowDialog() == DialogResult.OK)
            {
                foreach (String fileName in ofdMulti.FileNames)
                {
                    XmlDocument xdMassBuildings = new XmlDocument();
                    xdMassBuildings.Load(fileName);
                    XmlNode nsbCollec = xdMassBuildings.DocumentElement;
                    allBuildings.Clear();

                    foreach (XmlNode nbuilding in nsbCollec.ChildNodes)
                    {
                        allBuildings.Add(MassBuilding.Load(nbuilding, fileName));
                    }

                    this.tsbAllBuildings.Checked = true;
                    VisualManager.ShowAllBuildings = true;

                    UpdateViewer();

                    // One UnionShape is reused; its Building is reassigned for each building
                    // before GetBoundaryUnion.
                    UnionShape us = new UnionShape();

                    XmlDocument xsOutput = new XmlDocument();
                    XmlNode xnUnions = xsOutput.AppendChild(xsOutput.CreateElement("Unions"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        XmlNode xnUnion = xnUnions.AppendChild(xsOutput.CreateElement("Union"));
                        us.Building = mb;
                        // Each returned pair is one floor: Item1 holds the boundary point arrays
                        // and Item2, read with the same index, the matching hole flags.
                        var boundaries = us.GetBoundaryUnion(false);
                        foreach (var boundary in boundaries)
                        {
                            XmlNode xnFloor = xnUnion.AppendChild(xsOutput.CreateElement("Floor"));
                            for (int i = 0; i < boundary.Item1.Length; i++)
                            {
                                XmlNode xnBoundary = xnFloor.AppendChild(xsOutput.CreateElement("Boundary"));
                                var attribute = xnBoundary.Attributes.Append(xsOutput.CreateAttribute("IsHole"));
                                attribute.Value = boundary.Item2[i].ToString();
                                for (int j = 0; j < boundary.Item1[i].Length; j++)
                                {
                                    XmlNode xnVertex = xnBoundary.AppendChild(xsOutput.CreateElement("Vertex"));
                                    attribute = xnVertex.Attributes.Append(xsOutput.CreateAttribute("X"));
                                    // Coordinates and flags are written with ToString under the
                                    // current culture, so the decimal separator follows the
                                    // machine's settings.
                                    attribute.Value = boundary.Item1[i][j].X.ToString();
                                    attribute = xnVertex.Attributes.Append(xsOutput.CreateAttribute("Y"));
                                    attribute.Value = boundary.Item1[i][j].Y.ToString();
                                }
                            }
                        }
                    }
                    // The suffix has no separator: plan.xml produces planU.xml.
                    xsOutput.Save(Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)) + "U.xml");
                }
            }
        }

        /// <summary>
        /// Runs corner generation on allBuildings[0] against parcels[0]; AnalysisParcel is called
        /// before GenerateCorner, and the viewer is refreshed afterwards.
        /// </summary>
        private void tsbGeneCorner_Click(object sender, EventArgs e)
        {
            CornerGenerator cg = new CornerGenerator();
            cg.Building = allBuildings[0];
            cg.Parcel = parcels[0];
            cg.AnalysisParcel();
            cg.GenerateCorner();
            UpdateViewer();
        }

        /// <summary>
        /// Compares the currently loaded building allBuildings[0] with the first building of each
        /// chosen file and writes one number per file, in sorted path order, to diff.txt beside the
        /// dialog's FileName.
        /// </summary>
        private void tsbDiff_Click(object sender, EventArgs e)
        {
            if (ofdMulti.ShowDialog() != DialogResult.OK)
                return;
            MassBuilding mbStd = allBuildings[0];
            var q = from f in ofdMulti.FileNames
                    orderby f
                    select f;
            using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), "diff.txt")))
            {
                foreach (String fileName in q)
                {
                    XmlDocument xsMass1 = new XmlDocument();
                    xsMass1.Load(fileName);
                    XmlNode nBuilding1 = xsMass1.DocumentElement;
                    MassBuilding mb = MassBuilding.Load(nBuilding1.ChildNodes[0], fileName);
                    float diff = 0;
                    // Shapes are matched by index over the reference building's count, so each
                    // file needs at least as many shapes in the same order, and every shape must
                    // be a MassRectangle for the Size1 and Size2 reads. Example: dx 1, dy 2, dh 0
                    // and dw 2 add 1 + 4 + 0 + 4 = 9.
                    for (int i = 0; i < mbStd.Shapes.Count; i++)
                    {
                        float distX = mbStd.Shapes[i].X - mb.Shapes[i].X;
                        float distY = mbStd.Shapes[i].Y - mb.Shapes[i].Y;
                        float h = (mbStd.Shapes[i] as Mass.Shape.MassRectangle).Size1 - (mb.Shapes[i] as Mass.Shape.MassRectangle).Size1;
                        float w = (mbStd.Shapes[i] as Mass.Shape.MassRectangle).Size2 - (mb.Shapes[i] as Mass.Shape.MassRectangle).Size2;
                        diff += distX * distX + distY * distY + h * h + w * w;
                    }
                    sw.WriteLine(diff);
                }
            }
        }

        /// <summary>
        /// Loads the first building of each chosen file into an array in sorted path order,
        /// computes pairwise distances with ClusterVariation.Distance, and writes the N by N matrix
        /// as tab-separated rows to distance.txt.
        /// </summary>
        private void tsbCluster_Click(object sender, EventArgs e)
        {
            if (ofdMulti.ShowDialog() != DialogResult.OK)
                return;
            // Sized to the number of chosen files and filled in sorted order by cnt, the order
            // handed to Distance.
            MassBuilding[] mbs = new MassBuilding[ofdMulti.FileNames.Length];
            var q = from f in ofdMulti.FileNames
                    orderby f
                    select f;
            int cnt = 0;
            foreach (String fileName in q)
            {
                XmlDocument xsMass1 = new XmlDocument();
                xsMass1.Load(fileName);
                XmlNode nBuilding1 = xsMass1.DocumentElement;
                mbs[cnt] = MassBuilding.Load(nBuilding1.ChildNodes[0], fileName);
                cnt++;
            }

            Optimization.PSymmMatrix psm = ClusterVariation.Distance(mbs);

            using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), "distance.txt")))
            {
                for (int i = 0; i < psm.N; i++)
                {
                    for (int j = 0; j < psm.N; j++)
                    {
                        // Tabs separate the values of a row and a line break ends it after the
                        // last column, so the file has N lines of N values.
                        sw.Write(psm[i, j]);
                        if (j < psm.N - 1)
                            sw.Write("\t");
                        else
                            sw.WriteLine();
                    }
                }
            }
        }
    }
}
