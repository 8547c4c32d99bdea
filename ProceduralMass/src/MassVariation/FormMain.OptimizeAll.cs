/*
 * Runs batch optimization of building masses on their parcels and records the results as a CSV of
 * per-building objective values, plus top-view and 3D snapshots after each step.
 * tsbOptimizeAll_Click drives a GradientOptimizer itself for 100 fixed steps and writes four
 * values per building per row. tsbOptimizeTest_Click instead loads the shared cgo with variation
 * items and hooks its events through InitCGOEvent, then calls cgo.Optimize. The optimizer then
 * calls back to rebuild each item before a building, log energies after it, and save images and
 * XML after each step. The handlers share the swot field and write to it only while it is
 * non-null. sfdSave.FileName is the base path for every output file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using MathWorks.MATLAB.NET.Arrays;
using ILNumerics;

using D3DViewer;
using SlimDX;

using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Utility;

using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;




namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {

        /// <summary>
        /// Runs 100 gradient steps over every building and logs metrics before the first step and
        /// after each one. The chosen path "dir/run.ext" yields "dir/run_Function.csv" plus initial
        /// "run__TopView.png" and "run__3D.png" files. It also yields per-step files such as
        /// "run_07_TopView.png".
        /// </summary>
        private void tsbOptimizeAll_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                // This local writer shadows the swot field, so the cgo event handlers never write
                // to this file.
                StreamWriter swot=new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Function.csv");



                // Show the top view
                if (pcMass.Parent != null)
                {
                    // The control is detached from its current container before sw1 takes it as
                    // content, so the same control can be moved between the 2D and 3D hosts.
                    pcMass.Parent.Controls.Remove(pcMass);
                }
                sw1.SetContent(pcMass);
                // The bitmap is sized to the control so DrawToBitmap captures the whole visible
                // area.
                Bitmap bmpTopView = new Bitmap(pcMass.Width, pcMass.Height);
                // Fill is set before UpdateViewer so the redraw that gets captured shows filled
                // shapes.
                VisualManager.Fill = true;
                UpdateViewer();
                pcMass.DrawToBitmap(bmpTopView, pcMass.Bounds);
                // The double underscore in "__TopView" marks the state before any step; step files
                // put a two-digit number between the underscores.
                bmpTopView.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
                bmpTopView.Dispose();

                // Show the 3D view
                if (d3dvMass.Parent != null)
                {
                    d3dvMass.Parent.Controls.Remove(d3dvMass);
                }
                sw1.SetContent(d3dvMass);
                UpdateViewer();
                bmpTopView = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                d3dvMass.DrawToBitmap(bmpTopView, d3dvMass.Bounds);
                bmpTopView.Dispose();
                // The 3D image saved to disk comes from the viewer's own ScreenCapture, not from a
                // DrawToBitmap bitmap.
                d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__3D.png");

                // One optimizer is reused for all buildings; its Building property is switched
                // before each building is measured.
                GradientOptimizer go = new GradientOptimizer();
                // Writes the initial row with four columns per building: mean courtyard value,
                // area value with true, area value with false, and heat value. For example, 3
                // buildings give 12 comma-separated values and a CRLF.
                for (int i = 0; i < allBuildings.Count; i++)
                {
                    go.Building = allBuildings[i];

                    double cval = 0;
                    // Each found courtyard is a polygon with a flag. Their values are averaged,
                    // and a building with no courtyards logs 0 instead of dividing by zero.
                    List<Tuple<List<PointF>, bool>> cinfo = CourtyardFinder.Find(allBuildings[i]);
                    foreach (Tuple<List<PointF>, bool> ci in cinfo)
                    {
                        cval += go.CalCurrentCourtyardValue(ci.Item1, ci.Item2);
                    }
                    if (cinfo.Count > 0)
                    {
                        cval /= cinfo.Count;
                    }
                    swot.Write(cval);
                    swot.Write(",");

                    // parcels[i] is paired with allBuildings[i], so parcels needs at least as many
                    // entries as there are buildings.
                    double r1 = go.CalCurrentAreaValue(go.GetBoundaryUnion(true), go.CalParcelArea(parcels[i]));
                    swot.Write(r1);
                    swot.Write(",");

                    double r2 = go.CalCurrentAreaValue(go.GetBoundaryUnion(false), go.CalParcelArea(parcels[i]));
                    swot.Write(r2);
                    swot.Write(",");

                    double r3 = go.CalCurrentHeatValue(go.GetBoundaryUnion(false));
                    swot.Write(r3);
                    // Commas go between buildings and CRLF goes after the last one, so each pass
                    // over the buildings forms exactly one CSV row.
                    if (i != allBuildings.Count - 1)
                    {
                        swot.Write(",");
                    }
                    else
                    {
                        swot.Write("\r\n");
                    }
                }

                // Each of the 100 iterations steps every building, writes one row, and saves
                // snapshots. t is formatted "00", so names run from "_00_" to "_99_" and stay two
                // digits.
                for (int t = 0; t < 100; t++)
                {
                    for (int i = 0; i < allBuildings.Count; i++)
                    {
                        go.Building = allBuildings[i];
                        // The step changes the building first, so the values written below
                        // describe the shape after this step.
                        go.OptimizeAllStep(0.05f, parcels[i]);

                        double cval = 0;
                        List<Tuple<List<PointF>, bool>> cinfo = CourtyardFinder.Find(allBuildings[i]);
                        foreach (Tuple<List<PointF>, bool> ci in cinfo)
                        {
                            cval += go.CalCurrentCourtyardValue(ci.Item1, ci.Item2);
                        }
                        if (cinfo.Count > 0)
                        {
                            cval /= cinfo.Count;
                        }
                        swot.Write(cval);
                        swot.Write(",");

                        double r1 = go.CalCurrentAreaValue(go.GetBoundaryUnion(true), go.CalParcelArea(parcels[i]));
                        swot.Write(r1);
                        swot.Write(",");

                        double r2 = go.CalCurrentAreaValue(go.GetBoundaryUnion(false), go.CalParcelArea(parcels[i]));
                        swot.Write(r2);
                        swot.Write(",");

                        double r3 = go.CalCurrentHeatValue(go.GetBoundaryUnion(false));
                        swot.Write(r3);
                        if (i != allBuildings.Count - 1)
                        {
                            swot.Write(",");
                        }
                        else
                        {
                            swot.Write("\r\n");
                        }
                    }


                    // Show the top view
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    sw1.SetContent(pcMass);
                    bmpTopView = new Bitmap(pcMass.Width, pcMass.Height);
                    VisualManager.Fill = true;
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmpTopView, pcMass.Bounds);
                    bmpTopView.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + t.ToString("00") + "_TopView.png");
                    bmpTopView.Dispose();

                    // Show the 3D view
                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmpTopView = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmpTopView, d3dvMass.Bounds);
                    bmpTopView.Dispose();
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + t.ToString("00") + "_3D.png");


                    // DoEvents keeps the window responsive and repainting during the long loop,
                    // and GC.Collect reclaims the bitmaps created each iteration.
                    Application.DoEvents();
                    GC.Collect();
                }
                swot.Close();
            }
        }

        /// <summary>
        /// Sets up the shared cgo with heat, area, courtyard, shadow and thickness items and reads
        /// tuning factors from the toolbar boxes. It then runs cgo.Optimize, and the handlers
        /// registered here write the CSV and snapshots.
        /// </summary>
        private void tsbOptimizeTest_Click(object sender, EventArgs e)
        {
            //Initialization
            si.ForceRealValue = true;
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                // Assigned to the field, not a local, because the cgo handlers write their rows
                // through swot.
                swot = new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Function.csv");
                // Shadow rendering is turned on and the shadow map is refreshed before the initial
                // snapshots are taken.
                renderShadow = true;
                UpdateShadowMap(false);
                // Show the top view
                if (pcMass.Parent != null)
                {
                    pcMass.Parent.Controls.Remove(pcMass);
                }
                sw1.SetContent(pcMass);
                Bitmap bmpTopView = new Bitmap(pcMass.Width, pcMass.Height);
                UpdateViewer();
                pcMass.DrawToBitmap(bmpTopView, pcMass.Bounds);
                bmpTopView.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
                bmpTopView.Dispose();

                // Show the 3D view
                if (d3dvMass.Parent != null)
                {
                    d3dvMass.Parent.Controls.Remove(d3dvMass);
                }
                sw1.SetContent(d3dvMass);
                UpdateViewer();
                bmpTopView = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                d3dvMass.DrawToBitmap(bmpTopView, d3dvMass.Bounds);
                bmpTopView.Dispose();
                d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__3D.png");

                // Write output headers
                for (int i = 0; i < allBuildings.Count; i++)
                {
                    swot.Write("Heat_B" + i);
                    swot.Write(",");
                    swot.Write("Area_B" + i);
                    swot.Write(",");
                    swot.Write("Courtyard_B" + i);
                    swot.Write(",");
                    swot.Write("Shadow_B" + i);
                    swot.Write(",");
                    swot.Write("Overall_B" + i);
                    if (i != allBuildings.Count - 1)
                    {
                        swot.Write(",");
                    }
                    else
                    {
                        swot.Write("\r\n");
                    }
                }

                // Common settings
                cgo.Buildings = allBuildings;
                cgo.Parcels = parcels;
                // Items are cleared before adding, so repeated clicks do not stack duplicates. The
                // energy columns are looked up with Items.IndexOf, which keeps each value tied to
                // its item.
                cgo.Items.Clear();
                cgo.Items.Add(hi);
                cgo.Items.Add(ai);
                cgo.Items.Add(ci);
                cgo.Items.Add(si);
                cgo.Items.Add(ti);

                // These defaults apply to every building unless the first parcel's config node
                // overrides them. Only parcels[0] is read, so at least one parcel is required.
                ai.TargetRatio = 0.6f;
                ti.IsHardConstraint = true;
                ti.ThicknessMin = 0.3f;
                ti.ThicknessMax = 1.5f;
                // Override this using the settings in config file
                if (parcels[0].ConfigNode != null)
                {
                    // Each override is applied only when its element is present, so a config with
                    // only a Thickness node keeps the default 0.6 target ratio.
                    XmlNode targetNode = parcels[0].ConfigNode.SelectSingleNode("TargetArea");
                    if (targetNode != null)
                    {
                        ai.TargetRatio = XmlIO.GetAttributeFloat(targetNode, "Value");
                    }
                    XmlNode thicknessNode = parcels[0].ConfigNode.SelectSingleNode("Thickness");
                    if (thicknessNode != null)
                    {
                        ti.ThicknessMin = XmlIO.GetAttributeFloat(thicknessNode, "Min");
                        ti.ThicknessMax = XmlIO.GetAttributeFloat(thicknessNode, "Max");
                    }
                }

                // Generate one CGO only addjust parameters before each building step
                // Settings might be reset after each building step
                cgo.ClearAllEvent();
                // Registers the standard handlers with shadow and image/XML saving on and the
                // height item off.
                InitCGOEvent(true);

                // This handler is added after the one from InitCGOEvent, which resets each weight
                // per building. If handlers run in subscription order, it scales the freshly reset
                // values. For example, ai's weight of 1 times a Param2 of 2 gives 2, and the
                // factors do not compound across buildings. float.Parse throws if a box holds
                // non-numeric text.
                cgo.BeforeEachStepBuilding += (object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg) =>
                {
                    hi.Weight *= float.Parse(tstbParam1.Text);
                    ai.Weight *= float.Parse(tstbParam2.Text);
                    ci.Weight *= float.Parse(tstbParam3.Text);

                    // A factor of 1 leaves the shadow weight as the other handler set it.
                    si.Weight *= 1;
                };
                cgo.Optimize();

                swot.Close();
                // Nulling the field after Close stops any handler that fires later from writing to
                // a closed writer.
                swot = null;
            }
        }

        #region Various CGO settings
        /// <summary>
        /// Adds four handlers to cgo and does not replace existing ones, so calling this twice
        /// without clearing runs each callback twice. shadow and height decide whether si and hri
        /// take part, save turns on snapshots, and fixedOnly is passed to UpdateShadowMap.
        /// </summary>
        private void InitCGOEvent(bool shadow = true, bool save = true, bool height = false, bool fixedOnly = false)
        {
            // Before the first one in each iteration
            // Initialize shadow maps
            cgo.BeforeEachStep += (object o, ConstrainedGradientOptimization.StepEventArgs arg) =>
            {
                // Only on the first step: every item is prepared for every building and an initial
                // CSV row of energies is written, matching the layout the per-building handler
                // uses later.
                if (arg.Step == 0)
                {
                    if (cgo.Items.Contains(si))
                    {
                        if (shadow && si.ForceRealValue)
                        {
                            // The list of actual shadows is emptied so the loop below can refill
                            // it with one entry per building, in building order.
                            shadowsByBuildingActual.Clear();
                        }
                    }
                    for (int i = 0; i < allBuildings.Count; i++)
                    {
                        if (cgo.Items.Contains(hi))
                        {
                            hi.Building = allBuildings[i];
                        }
                        if (cgo.Items.Contains(ai))
                        {
                            ai.Building = allBuildings[i];
                        }
                        if (cgo.Items.Contains(aiHigh))
                        {
                            aiHigh.Building = allBuildings[i];
                        }
                        if (cgo.Items.Contains(ci))
                        {
                            ci.Building = allBuildings[i];
                        }
                        if (cgo.Items.Contains(si))
                        {
                            if (shadow)
                            {
                                si.Building = allBuildings[i];
                            }
                        }
                        if (cgo.Items.Contains(hri))
                        {
                            if (height)
                            {
                                hri.Building = allBuildings[i];
                            }
                        }

                        // The parcel area feeds both the area items and the heat weight below.
                        float parcelArea = parcels[i].Area();

                        if (cgo.Items.Contains(hi))
                        {
                            hi.PrepareExpression();
                        }
                        if (cgo.Items.Contains(ai))
                        {
                            ai.ParcelArea = parcelArea;
                            ai.BaseOnly = true;
                            ai.GenerateExpression();
                            ai.GenerateGradient();
                            ai.GenerateHessian();
                        }
                        if (cgo.Items.Contains(aiHigh))
                        {
                            aiHigh.ParcelArea = parcelArea;
                            aiHigh.GenerateExpression();
                            aiHigh.GenerateGradient();
                            aiHigh.GenerateHessian();
                        }
                        if (cgo.Items.Contains(ci))
                        {
                            // tstbShadow1 holds degrees and is converted to radians; for example,
                            // 45 gives about 0.785.
                            ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) / 180 * Math.PI);
                            ci.GenerateExpression();
                            ci.GenerateGradient();
                            ci.GenerateHessian();
                        }
                        if (cgo.Items.Contains(si))
                        {
                            if (shadow)
                            {
                                // shadowsByBuilding, shadowsInner and shadowsTotalArea are indexed
                                // by building, so each needs an entry for every building.
                                si.Shadow = shadowsByBuilding[i];
                                si.InnerShadows = shadowsInner[i];
                                si.TotalArea = shadowsTotalArea[i];
                                si.GenerateExpression();
                                si.GenerateGradient();
                                si.GenerateHessian();
                                shadowsByBuildingActual.Add(si.ShadowActual);
                            }
                        }
                        if (cgo.Items.Contains(hri))
                        {
                            if (height)
                            {
                                hri.GenerateExpression();
                                hri.GenerateGradient();
                                hri.GenerateHessian();
                            }
                        }

                        if (cgo.Items.Contains(hi))
                        {
                            // The heat weight is 5 divided by the cube root of mean shape height
                            // times parcel area. For example, height 10 and area 100 give 1000,
                            // whose cube root is 10, so the weight is 0.5. A building with no
                            // shapes makes Average throw.
                            hi.Weight = 5 / (float)Math.Pow(allBuildings[i].Shapes.Average(ms => ms.Height) * parcelArea, 1 / 3.0);
                        }
                        if (cgo.Items.Contains(ai))
                        {
                            ai.Weight = 1;
                        }
                        if (cgo.Items.Contains(aiHigh))
                        {
                            aiHigh.Weight = 1;
                        }
                        if (cgo.Items.Contains(ci))
                        {
                            ci.Weight = 1;
                        }
                        if (cgo.Items.Contains(si))
                        {
                            if (shadow)
                            {
                                si.Weight = 1;
                            }
                        }
                        if (cgo.Items.Contains(hri))
                        {
                            if (height)
                            {
                                hri.Weight = 1;
                            }
                        }
                        // The thickness item gets only an expression, with no gradient, Hessian or
                        // weight, and it is never written to the CSV.
                        if (cgo.Items.Contains(ti))
                        {
                            ti.Building = allBuildings[i];
                            ti.GenerateExpression();
                        }

                        // Each item's energy list is indexed by its position in Items, and only
                        // the first value is logged, scaled by the item's current weight.
                        List<List<float>> ifo = cgo.CalCurrentEnergy();
                        if (swot != null)
                        {
                            if (cgo.Items.Contains(hi))
                            {
                                swot.Write(ifo[cgo.Items.IndexOf(hi)][0] * hi.Weight + 1);// Exclude the constant
                                swot.Write(",");
                            }
                            if (cgo.Items.Contains(ai))
                            {
                                swot.Write(ifo[cgo.Items.IndexOf(ai)][0] * ai.Weight);
                                swot.Write(",");
                            }
                            if (cgo.Items.Contains(aiHigh))
                            {
                                swot.Write(ifo[cgo.Items.IndexOf(aiHigh)][0] * aiHigh.Weight);
                                swot.Write(",");
                            }
                            if (cgo.Items.Contains(ci))
                            {
                                swot.Write(ifo[cgo.Items.IndexOf(ci)][0] * ci.Weight);
                                swot.Write(",");
                            }
                            if (cgo.Items.Contains(si))
                            {
                                if (shadow)
                                {
                                    swot.Write(ifo[cgo.Items.IndexOf(si)][0] * si.Weight);
                                    swot.Write(",");
                                }
                            }
                            if (cgo.Items.Contains(hri))
                            {
                                if (height)
                                {
                                    swot.Write(ifo[cgo.Items.IndexOf(hri)][0] * hri.Weight);
                                    swot.Write(",");
                                }
                            }
                            // The overall column is (total energy + 1) divided by a base of 3,
                            // plus 1 for each included shadow or height item. With shadow on and
                            // no height item, a total of 2.2 gives 3.2 / 4 = 0.8.
                            swot.Write((cgo.CalCurrentTotalEnergy(false) + 1) / (3 + (cgo.Items.Contains(si) && shadow ? 1 : 0) + (cgo.Items.Contains(hri) && height ? 1 : 0)));// Plus the constant
                            if (i != allBuildings.Count - 1)
                            {
                                swot.Write(",");
                            }
                            else
                            {
                                swot.Write("\r\n");
                            }
                        }
                    }
                }
                // After all buildings are prepared, the shadow map is rebuilt only when real
                // shadow values are forced.
                if (cgo.Items.Contains(si))
                {
                    if (shadow && si.ForceRealValue)
                    {
                        UpdateShadowMap(fixedOnly);
                    }
                }
            };

            // Before each building process
            // Initialize variation items with current properties
            cgo.BeforeEachStepBuilding += (object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg) =>
            {
                // arg.Building indexes both parcels and allBuildings, so the item rebuilt here
                // uses the current geometry of the building about to be stepped.
                float parcelArea = parcels[arg.Building].Area();

                if (cgo.Items.Contains(hi))
                {
                    hi.PrepareExpression();
                }
                if (cgo.Items.Contains(ai))
                {
                    ai.ParcelArea = parcelArea;
                    ai.BaseOnly = true;
                    ai.GenerateExpression();
                    ai.GenerateGradient();
                    ai.GenerateHessian();
                }
                if (cgo.Items.Contains(aiHigh))
                {
                    aiHigh.ParcelArea = parcelArea;
                    aiHigh.GenerateExpression();
                    aiHigh.GenerateGradient();
                    aiHigh.GenerateHessian();
                }
                if (cgo.Items.Contains(ci))
                {
                    ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) / 180 * Math.PI);
                    ci.GenerateExpression();
                    ci.GenerateGradient();
                    ci.GenerateHessian();
                }
                if (cgo.Items.Contains(hri))
                {
                    hri.GenerateExpression();
                    hri.GenerateGradient();
                    hri.GenerateHessian();
                }
                if (cgo.Items.Contains(si))
                {
                    if (shadow && si.ForceRealValue)
                    {
                        // This branch also requires ForceRealValue, while the step-0 branch needs
                        // only the shadow flag.
                        si.Shadow = shadowsByBuilding[arg.Building];
                        si.InnerShadows = shadowsInner[arg.Building];
                        si.TotalArea = shadowsTotalArea[arg.Building];
                        si.GenerateExpression();
                        si.GenerateGradient();
                        si.GenerateHessian();
                        // One actual shadow is appended per building step, and the list is emptied
                        // only at step 0 under the same flags.
                        shadowsByBuildingActual.Add(si.ShadowActual);
                    }
                }

                if (cgo.Items.Contains(hi))
                {
                    // The weights are reset before every building, which is why the extra
                    // handler's multipliers apply afresh each time.
                    hi.Weight = 5 / (float)Math.Pow(allBuildings[arg.Building].Shapes.Average(ms => ms.Height) * parcelArea, 1 / 3.0);
                }
                if (cgo.Items.Contains(ai))
                {
                    ai.Weight = 1;
                }
                if (cgo.Items.Contains(aiHigh))
                {
                    aiHigh.Weight = 1;
                }
                if (cgo.Items.Contains(ci))
                {
                    ci.Weight = 1;
                }
                if (cgo.Items.Contains(si))
                {
                    if (shadow && si.ForceRealValue)
                    {
                        si.Weight = 1;
                    }
                }
                if (cgo.Items.Contains(hri))
                {
                    if (height)
                    {
                        hri.Weight = 1;
                    }
                }
                if (cgo.Items.Contains(ti))
                {
                    ti.GenerateExpression();
                }
            };

            // After each building process
            // Collect all energies
            cgo.AfterEachStepBuildling += (object o,ConstrainedGradientOptimization.StepBuildingEventArgs arg) =>
            {
                // Runs after each building is stepped and writes that building's energies in the
                // same column order as the step-0 row.
                List<List<float>> ifo = cgo.CalCurrentEnergy();
                if (swot != null)
                {
                    if (cgo.Items.Contains(hi))
                    {
                        swot.Write(ifo[cgo.Items.IndexOf(hi)][0] * hi.Weight + 1);// Exclude the constant
                        swot.Write(",");
                    }
                    if (cgo.Items.Contains(ai))
                    {
                        swot.Write(ifo[cgo.Items.IndexOf(ai)][0] * ai.Weight);
                        swot.Write(",");
                    }
                    if (cgo.Items.Contains(aiHigh))
                    {
                        swot.Write(ifo[cgo.Items.IndexOf(aiHigh)][0] * aiHigh.Weight);
                        swot.Write(",");
                    }
                    if (cgo.Items.Contains(ci))
                    {
                        swot.Write(ifo[cgo.Items.IndexOf(ci)][0] * ci.Weight);
                        swot.Write(",");
                    }
                    if (cgo.Items.Contains(si))
                    {
                        if (shadow)
                        {
                            swot.Write(ifo[cgo.Items.IndexOf(si)][0] * si.Weight);
                            swot.Write(",");
                        }
                    }
                    if (cgo.Items.Contains(hri))
                    {
                        if (height)
                        {
                            swot.Write(ifo[cgo.Items.IndexOf(hri)][0] * hri.Weight);
                            swot.Write(",");
                        }
                    }
                    swot.Write((cgo.CalCurrentTotalEnergy(false) + 1) / (3 + (cgo.Items.Contains(si) && shadow ? 1 : 0) + (cgo.Items.Contains(hri) && height ? 1 : 0)));// Plus the constant
                    // The row ends with CRLF when the last building index finishes, so one row per
                    // step results if the buildings are processed in order.
                    if (arg.Building != allBuildings.Count - 1)
                    {
                        swot.Write(",");
                    }
                    else
                    {
                        swot.Write("\r\n");
                    }
                }
            };

            // After each step
            // Output 
            // Visualization
            cgo.AfterEachStep += (object o, ConstrainedGradientOptimization.StepEventArgs arg) =>
            {
                // All image and XML output depends on save, and so do DoEvents and GC.Collect.
                if (save)
                {
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    sw1.SetContent(pcMass);
                    Bitmap bmpTopView = new Bitmap(pcMass.Width, pcMass.Height);

                    UpdateViewer();
                    pcMass.DrawToBitmap(bmpTopView, pcMass.Bounds);
                    // arg.Step is formatted "00", so step 3 writes "_03_TopView.png". Steps of 100
                    // or more produce three digits.
                    bmpTopView.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_TopView.png");
                    bmpTopView.Dispose();

                    // Show the 3D view
                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmpTopView = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmpTopView, d3dvMass.Bounds);
                    bmpTopView.Dispose();
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + "_3D.png");

                    // Each step's state is also saved as XML under a MassBuildings root, with one
                    // node from each building's Save call, which is given the chosen file path.
                    XmlDocument xml = new XmlDocument();
                    XmlNode root = xml.AppendChild(xml.CreateElement("MassBuildings"));
                    foreach (var v in allBuildings)
                    {
                        root.AppendChild(v.Save(xml, sfdSave.FileName));
                    }
                    // The XML file shares the step number with the images, such as "run_03.xml".
                    xml.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + arg.Step.ToString("00") + ".xml");

                    Application.DoEvents();
                    GC.Collect();
                }
            };
        }
        #endregion
    }
}
