/*
 * Runs 100 variation passes over a set of mass buildings loaded from a user-chosen XML file,
 * saving top-view and 3D images and an XML of the varied buildings for each pass. Each pass
 * reloads the buildings, refreshes the shadow map and configures cgo with hi, ai, ci and ti. A
 * first loop records every building's starting energy and parameter vector. A second loop restores
 * all starting vectors before generating each building toward a blended target energy. The form
 * fields allBuildings, parcels, cgo, hi, ai, ci, ti and tv carry state between these steps, so
 * their order matters.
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

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        #region Methods/Functions

        private void tsbCreateParis_Click(object sender, EventArgs e)
        {
            // Stays set for the whole batch and is cleared again after the loop ends.
            tv.ExactEnergy = true;
            
            if (ofdOpen.ShowDialog() != DialogResult.OK) return;
            if (sfdSave.ShowDialog() != DialogResult.OK) return;

            // Every pass reloads the input file, so passes start from the same buildings; ix
            // becomes the two-digit file suffix, 00 through 99.
            for (int ix = 0; ix < 100; ix++)
            {
                // Any exception ends only the current pass, and the loop moves on to the next ix.
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(ofdOpen.FileName);
                    XmlNode node = doc.DocumentElement;

                    // Cleared before loading so buildings from the previous pass are not kept;
                    // each child of the root element becomes one MassBuilding.
                    allBuildings.Clear();
                    foreach (XmlNode item in node.ChildNodes)
                    {
                        allBuildings.Add(MassBuilding.Load(item, ofdOpen.FileName));
                    }

                    tsbAllBuildings.Checked = true;
                    VisualManager.ShowAllBuildings = true;
                    UpdateViewer();

                    renderShadow = true;
                    UpdateShadowMap(false);

                    cgo.Buildings = allBuildings;
                    cgo.Parcels = parcels;
                    cgo.Items.Clear();
                    cgo.Items.Add(hi);
                    cgo.Items.Add(ai);
                    cgo.Items.Add(ci);
                    cgo.Items.Add(ti);

                    // These defaults hold unless the first parcel's config node supplies
                    // TargetArea or Thickness; only parcels[0] is read, and its values apply to
                    // every building.
                    ai.TargetRatio = 0.6f;
                    ti.IsHardConstraint = true;
                    ti.ThicknessMin = 0.3f;
                    ti.ThicknessMax = 1.5f;
                    if (parcels[0].ConfigNode != null)
                    {
                        XmlNode node2;
                        node2 = parcels[0].ConfigNode.SelectSingleNode("TargetArea");
                        if (node2 != null)
                        {
                            ai.TargetRatio = XmlIO.GetAttributeFloat(node2, "Value");
                        }
                        node2 = parcels[0].ConfigNode.SelectSingleNode("Thickness");
                        if (node2 != null)
                        {
                            ti.ThicknessMin = XmlIO.GetAttributeFloat(node2, "Min");
                            ti.ThicknessMax = XmlIO.GetAttributeFloat(node2, "Max");
                        }
                    }

                    // Handlers from earlier passes are dropped here, so the lambda below is
                    // attached once per pass rather than accumulating.
                    cgo.ClearAllEvent();
                    InitCGOEvent(true, true, false, false);
                    cgo.BeforeEachStepBuilding += (object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg) =>
                    {
                        // Before each building step the weights are scaled by the text box values,
                        // so a value of 2 in tstbParam1 doubles hi.Weight every step until the
                        // per-building setup resets it.
                        hi.Weight *= float.Parse(tstbParam1.Text);
                        ai.Weight *= float.Parse(tstbParam2.Text);
                        ci.Weight *= float.Parse(tstbParam3.Text);
                        si.Weight *= 1f;
                    };
                    tv.Optimization = cgo;

                    // One target per building: with exactly one building and a non-empty
                    // tstbEnergy that value is used; otherwise one line per building is read from
                    // Target.txt beside the save file, and too few lines make float.Parse fail for
                    // this pass.
                    float[] targetEnergy = new float[allBuildings.Count];
                    if (allBuildings.Count == 1 && !string.IsNullOrEmpty(tstbEnergy.Text))
                    {
                        targetEnergy[0] = float.Parse(tstbEnergy.Text);
                    }
                    else
                    {
                        using (StreamReader sr = new StreamReader(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), "Target.txt")))
                        {
                            for (int i = 0; i < targetEnergy.Length; i++)
                            {
                                targetEnergy[i] = float.Parse(sr.ReadLine());
                            }
                        }
                    }

                    // The control is placed into sw1 before drawing; the double-underscore name
                    // marks the starting state and is rewritten on every pass.
                    if (pcMass.Parent != null) pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    bmp.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
                    bmp.Dispose();

                    if (d3dvMass.Parent != null) d3dvMass.Parent.Controls.Remove(d3dvMass);
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    // The saved 3D image comes from ScreenCapture, not from the bitmap drawn just
                    // above.
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__3D.png");

                    // Es holds starting energies, xss starting parameter vectors and xsf generated
                    // vectors, each indexed by building.
                    double[] Es = new double[allBuildings.Count];
                    double[][] xss = new double[allBuildings.Count][];
                    double[][] xsf = new double[allBuildings.Count][];

                    UpdateShadowMap(false);
                    for (int zi = 0; zi < allBuildings.Count; zi++)
                    {
                        tv.BuildingIndex = zi;
                        hi.Building = allBuildings[zi];
                        ai.Building = allBuildings[zi];
                        ci.Building = allBuildings[zi];

                        MassBuilding mb = allBuildings[zi];
                        float area = parcels[zi].Area();

                        hi.PrepareExpression();
                        ai.ParcelArea = area;
                        ai.BaseOnly = true;
                        ai.GenerateExpression();
                        ai.GenerateGradient();
                        ai.GenerateHessian();
                        // tstbShadow1 is in degrees and is converted to radians, so 45 gives about
                        // 0.785.
                        ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) / 180 * Math.PI);
                        ci.GenerateExpression();
                        ci.GenerateGradient();
                        ci.GenerateHessian();
                        // One entry is added per building on every pass.
                        shadowsByBuildingActual.Add(si.ShadowActual);

                        // The weight is scaled by the cube root of average shape height times
                        // parcel area; average height 10 and area 100 give a cube root of 10, so a
                        // param of 1 yields 1 × 5 / 10 = 0.5.
                        hi.Weight = float.Parse(tstbParam1.Text) * 5f / ((float)Math.Pow(mb.Shapes.Average(ms => ms.Height) * area, 1d / 3) * 1);
                        ai.Weight = float.Parse(tstbParam2.Text) * 1f;
                        ci.Weight = float.Parse(tstbParam3.Text) * 1f;
                        ti.Building = allBuildings[zi];
                        ti.GenerateExpression();

                        cgo.CalCurrentEnergy();
                        // The recorded energy feeds the target blend in the second loop.
                        Es[zi] = cgo.CalCurrentTotalEnergy(true);
                        xss[zi] = tv.GetX();
                    }

                    // Five random directions are drawn while BuildingIndex is 0, and every
                    // building in this pass shares the same basis.
                    tv.BuildingIndex = 0;
                    tv.Basis = new float[5][];
                    for (int i = 0; i < 5; i++)
                    {
                        double[] dd = tv.RandomDirection();
                        tv.Basis[i] = new float[dd.Length];
                        for (int j = 0; j < tv.Basis[i].Length; j++)
                        {
                            tv.Basis[i][j] = (float)dd[j];
                        }
                    }
                    // Before each building is generated, all buildings are reset to their starting
                    // vectors and the shadow map is rebuilt, so each generation starts from the
                    // original layout rather than from earlier outputs.
                    for (int zi = 0; zi < allBuildings.Count; zi++)
                    {
                        for (int i = 0; i < allBuildings.Count; i++)
                        {
                            tv.BuildingIndex = i;
                            tv.Apply(xss[i], false);
                        }
                        tv.BuildingIndex = zi;
                        UpdateShadowMap(false);

                        hi.Building = allBuildings[zi];
                        ai.Building = allBuildings[zi];
                        ci.Building = allBuildings[zi];

                        MassBuilding mb = allBuildings[zi];
                        float area = parcels[zi].Area();

                        hi.PrepareExpression();
                        ai.ParcelArea = area;
                        ai.BaseOnly = true;
                        ai.GenerateExpression();
                        ai.GenerateGradient();
                        ai.GenerateHessian();
                        ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) / 180 * Math.PI);
                        ci.GenerateExpression();
                        ci.GenerateGradient();
                        ci.GenerateHessian();

                        hi.Weight = float.Parse(tstbParam1.Text) * 5f / ((float)Math.Pow(mb.Shapes.Average(ms => ms.Height) * area, 1d / 3) * 1);
                        ai.Weight = float.Parse(tstbParam2.Text) * 1f;
                        ci.Weight = float.Parse(tstbParam3.Text) * 1f;
                        ti.Building = allBuildings[zi];
                        ti.GenerateExpression();

                        tv.LengthThreshold = 0.01f;
                        tv.StepNumber = 20;
                        // Blends the file target with the starting energy and maps the result
                        // back; a target of 0.5 and Es of 0.2 give (0.25 + 0.4 × 0.5) × 3 − 1 =
                        // 0.35.
                        tv.TargetEnergy = (targetEnergy[zi] * 0.5f + (((float)Es[zi] + 1f) / 3f) * 0.5f) * 3f - 1f;
                        tv.VectorLength = 1f;

                        tv.Generate();
                        // Read right after generation, before the next building's reset overwrites
                        // it.
                        xsf[zi] = tv.GetX();
                    }

                    // Generated vectors are applied to all buildings together, this time with
                    // true, so the saved images and XML show the combined result.
                    for (int i = 0; i < allBuildings.Count; i++)
                    {
                        tv.BuildingIndex = i;
                        tv.Apply(xsf[i], true);
                    }

                    if (pcMass.Parent != null) pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                    bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    // Results carry an _NN_ suffix from ix, so each pass keeps its own files.
                    bmp.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) +
                        "_" + ix.ToString("00") + "_TopView.png");
                    bmp.Dispose();

                    if (d3dvMass.Parent != null) d3dvMass.Parent.Controls.Remove(d3dvMass);
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) +
                        "_" + ix.ToString("00") + "_3D.png");

                    XmlDocument doc2 = new XmlDocument();
                    // The root holds one child per building, the same shape the loader reads from
                    // DocumentElement, so saved output can be loaded again as input.
                    var docRoot = doc2.AppendChild(doc2.CreateElement("MassBuildings"));
                    foreach (var mb in allBuildings)
                    {
                        docRoot.AppendChild(mb.Save(doc2, sfdSave.FileName));
                    }
                    doc2.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) +
                        "_" + ix.ToString("00") + ".xml");

                    // Lets the form process pending messages between passes so the window keeps
                    // updating during the batch.
                    Application.DoEvents();
                    GC.Collect();
                }
                catch (Exception) { }
            }

            // Restored only after all 100 passes have finished.
            tv.ExactEnergy = false;
            MessageBox.Show("Finished!");
        }

        #endregion
    }
}
