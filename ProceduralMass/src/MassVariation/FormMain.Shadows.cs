/*
 * Computes building shadows for one main sun direction and two lower side directions, and runs a
 * batch that varies each building's massing toward a per-building target energy while writing CSV
 * scores, screenshots and XML snapshots. UpdateShadowMap fills shadowsByBuilding (shadows other
 * buildings cast onto each building), shadowsInner and shadowsTotalArea from the shared shadow
 * generator sd. Because sd is shared, its Building and LightDirection are reassigned before each
 * GetShadow or GetInnerShadow call. tsbTangent_Click rebuilds that map whenever the layout
 * changes, then scores buildings with the optimizer cgo and varies them with tv. The other
 * handlers toggle the shadow overlay, save views and shift shapes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ILNumerics;
using MathWorks.MATLAB.NET.Arrays;
using MathWorks.MATLAB.NET.Utility;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;

namespace ProceduralMass.MassVariation
{
    /// <summary>
    /// Main interface
    /// </summary>
    public partial class FormMain : Form
    {
        #region Event

        /// <summary>
        /// Update the shadow map
        /// </summary>
        /// <param name="fixedOnly">Whether only sample fixed buildings, which remain the same massing during the optimization. A-B-C: if C is the second target, we also need to consider B's influence on C.</param>
        private void UpdateShadowMap(bool fixedOnly = false)
        {
            // Holds one shadow per light direction for each casting building: the first
            // fixedBuildings.Count entries belong to fixed buildings, and any later ones belong to
            // allBuildings in order. The index arithmetic in the union loop below depends on this
            // order.
            var shadow = new List<Tuple<PointF[][], bool[]>[]>();
            // Both boxes hold degrees. h1 becomes the angle of the light above the ground plane
            // and h2 its angle within that plane. A non-numeric entry makes double.Parse throw
            // before any list is cleared.
            var h1 = double.Parse(this.tstbShadow1.Text) / 180 * Math.PI;
            var h2 = double.Parse(this.tstbShadow2.Text) / 180 * Math.PI;
            // Each vector has Z fixed at 1, so X and Y give the horizontal offset per unit of
            // height, of length cot(h1), along the azimuth. With h1 = 45 degrees the first entry
            // has horizontal length 1. The other two use two thirds of the elevation (30 degrees,
            // length about 1.73) and turn the azimuth by +45 and -45 degrees. The loops index this
            // array up to ShadowItem.N, so it must hold at least that many directions.
            SlimDX.Vector3[] sdd = new SlimDX.Vector3[]
            {
                new SlimDX.Vector3((float)(1 / Math.Tan(h1) * Math.Cos(h2)), (float)(1 / Math.Tan(h1) * Math.Sin(h2)), 1),
                new SlimDX.Vector3((float)(1 / Math.Tan(h1 * 2 / 3) * Math.Cos(h2 + Math.PI * 0.25)), (float)(1 / Math.Tan(h1 * 2 / 3) * Math.Sin(h2 + Math.PI * 0.25)), 1),
                new SlimDX.Vector3((float)(1 / Math.Tan(h1 * 2 / 3) * Math.Cos(h2 - Math.PI * 0.25)), (float)(1 / Math.Tan(h1 * 2 / 3) * Math.Sin(h2 - Math.PI * 0.25)), 1),
            };
            this.sd.LightDirection = new SlimDX.Vector3((float)(1 / Math.Tan(h1) * Math.Cos(h2)), (float)(1 / Math.Tan(h1) * Math.Sin(h2)), 1);
            foreach (var item in this.fixedBuildings)
            {
                this.sd.Building = item;
                // Slot i holds the shadow for direction sdd[i], taken right after LightDirection
                // is switched to it.
                Tuple<PointF[][], bool[]>[] shadowbyangle = new Tuple<PointF[][], bool[]>[ShadowItem.N];
                for (int i = 0; i < ShadowItem.N; i++)
                {
                    this.sd.LightDirection = sdd[i];
                    shadowbyangle[i] = this.sd.GetShadow();
                }

                shadow.Add(shadowbyangle);
            }

            // With fixedOnly, the list holds only fixed-building entries. In the union below, k -
            // fixedBuildings.Count is then always negative, so each target receives only fixed
            // shadows.
            if (!fixedOnly)
            {
                foreach (var item in this.allBuildings)
                {
                    this.sd.Building = item;
                    Tuple<PointF[][], bool[]>[] shadowbyangle = new Tuple<PointF[][], bool[]>[ShadowItem.N];
                    for (int i = 0; i < ShadowItem.N; i++)
                    {
                        this.sd.LightDirection = sdd[i];
                        shadowbyangle[i] = this.sd.GetShadow();
                    }

                    shadow.Add(shadowbyangle);
                }
            }

            // All four output lists are rebuilt from scratch. shadowsByBuildingActual is cleared
            // here and refilled only by the first pass in tsbTangent_Click.
            this.shadowsByBuilding.Clear();
            this.shadowsByBuildingActual.Clear();
            this.shadowsInner.Clear();
            this.shadowsTotalArea.Clear();
            // For each target building t and direction l, unions the shadows of every qualifying
            // caster into one polygon set.
            for (int t = 0; t < this.allBuildings.Count; t++)
            {
                Tuple<PointF[][], bool[]>[] shadowbyangle = new Tuple<PointF[][], bool[]>[ShadowItem.N];
                for (int l = 0; l < ShadowItem.N; l++)
                {
                    // LightDirection is set here only so its horizontal angle can be passed to
                    // IsInFront; no shadow is generated in this loop.
                    this.sd.LightDirection = sdd[l];
                    Tuple<PointF[][], bool[]> shadowtotal = null;
                    // k - fixedBuildings.Count maps a shadow entry back to an index in
                    // allBuildings and parcels. A negative value marks a fixed caster, which
                    // bypasses both the self test and IsInFront. For example, with 2 fixed
                    // buildings, k = 3 refers to allBuildings[1] and parcels[1].
                    for (int k = 0; k < shadow.Count; k++)
                    {
                        // cannot cast shadow on itself and only cast shadow on building in front of it
                        if (t != k - this.fixedBuildings.Count && (k - this.fixedBuildings.Count < 0 || IsInFront(this.parcels[k - this.fixedBuildings.Count], this.parcels[t], Math.Atan2(this.sd.LightDirection.Y, this.sd.LightDirection.X))))
                        {
                            // The first qualifying shadow is stored by reference, so shadowtotal
                            // can be the same tuple held in shadow until a union replaces it.
                            if (shadowtotal == null)
                            {
                                shadowtotal = shadow[k][l];
                            }
                            else
                            {
                                shadowtotal = BooleanShape.UnionPolygon(shadowtotal, shadow[k][l]);
                            }
                        }
                    }

                    // A building with no qualifying caster gets an empty polygon set instead of
                    // null.
                    if (shadowtotal == null)
                    {
                        shadowtotal = new Tuple<PointF[][], bool[]>(new PointF[0][], new bool[0]);
                    }

                    shadowbyangle[l] = shadowtotal;
                }

                this.shadowsByBuilding.Add(shadowbyangle);
            }

            // Each building's own inner shadows are computed per direction. GetInnerShadow also
            // reports a total area through its out parameter, and both results are stored at
            // matching indices in shadowsInner and shadowsTotalArea.
            foreach (var item in this.allBuildings)
            {
                this.sd.Building = item;
                List<Shadow.InnerShadow>[] shadows = new List<Shadow.InnerShadow>[ShadowItem.N];
                float[] shadowts = new float[ShadowItem.N];
                for (int l = 0; l < ShadowItem.N; l++)
                {
                    this.sd.LightDirection = sdd[l];
                    float totalA;
                    shadows[l] = this.sd.GetInnerShadow(out totalA);
                    shadowts[l] = totalA;
                }

                this.shadowsInner.Add(shadows);
                this.shadowsTotalArea.Add(shadowts);
            }
        }

        /// <summary>
        /// Whether the center point of parcel1 lies in front of the center point of parcel2 along the direction defined by the angle
        /// </summary>
        /// <param name="parcel1">Parcel 1</param>
        /// <param name="parcel2">Parcel 2</param>
        /// <param name="angle">Angle</param>
        private bool IsInFront(Parcel parcel1, Parcel parcel2, double angle)
        {
            // Projects the offset from parcel2's centre to parcel1's centre onto the unit vector
            // (cos angle, sin angle). A negative result means parcel1 lies on the side opposite to
            // where that vector points. Example: with angle 0, c1 = (0, 0) and c2 = (10, 0), dx is
            // -10 and the projection is -10, so the result is true; swapping the parcels gives +10
            // and false. A projection of exactly zero, such as a purely sideways offset, returns
            // false.
            PointF c1 = parcel1.Center();
            PointF c2 = parcel2.Center();
            double dx = c1.X - c2.X;
            double dy = c1.Y - c2.Y;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            return dx * cos + dy * sin < 0;
        }

        private void tsbTangent_Click(object sender, EventArgs e)
        {
            // Turns on the overlay and builds the full shadow map before the optimizer is
            // configured.
            this.renderShadow = true;
            this.UpdateShadowMap(false);
            // cgo scores four items: hi, ai, ci and ti. si is not added, although its weight and
            // ShadowActual are used below.
            this.cgo.Buildings = this.allBuildings;
            this.cgo.Parcels = this.parcels;
            this.cgo.Items.Clear();
            this.cgo.Items.Add(this.hi);
            this.cgo.Items.Add(this.ai);
            this.cgo.Items.Add(this.ci);
            this.cgo.Items.Add(this.ti);
            // The defaults are an area ratio of 0.6 and a hard thickness range of 0.3 to 1.5. They
            // hold unless the first parcel's config node supplies TargetArea/Value or
            // Thickness/Min and Max. Only parcels[0] is read, so these values apply to every
            // building.
            this.ai.TargetRatio = 0.6f;
            this.ti.IsHardConstraint = true;
            this.ti.ThicknessMin = 0.3f;
            this.ti.ThicknessMax = 1.5f;
            if (this.parcels[0].ConfigNode != null)
            {
                var node = this.parcels[0].ConfigNode.SelectSingleNode("TargetArea");
                if (node != null)
                {
                    this.ai.TargetRatio = XmlIO.GetAttributeFloat(node, "Value");
                }

                node = this.parcels[0].ConfigNode.SelectSingleNode("Thickness");
                if (node != null)
                {
                    this.ti.ThicknessMin = XmlIO.GetAttributeFloat(node, "Min");
                    this.ti.ThicknessMax = XmlIO.GetAttributeFloat(node, "Max");
                }
            }

            // Handlers are cleared before new ones are attached, because the += below adds another
            // handler on every click of this button.
            this.cgo.ClearAllEvent();
            this.InitCGOEvent(true, true, false, false);
            // Before each building step, the three weights are multiplied by the parameter boxes
            // again, so the factors compound. A factor of 2 doubles hi.Weight each step, giving 8
            // times its value after three steps, until the per-building reset below. The si line
            // multiplies by 1 and leaves its weight unchanged. The boxes are parsed on every call.
            this.cgo.BeforeEachStepBuilding += (o, arg) =>
            {
                this.hi.Weight *= float.Parse(this.tstbParam1.Text);
                this.ai.Weight *= float.Parse(this.tstbParam2.Text);
                this.ci.Weight *= float.Parse(this.tstbParam3.Text);
                this.si.Weight *= 1f;
            };
            this.tv.Optimization = this.cgo;
            // Nothing below runs unless a file is chosen. Its folder and base name decide where
            // Target.txt is read from and where the CSV, images and XML are written.
            if (this.sfdSave.ShowDialog() == DialogResult.OK)
            {
                float[] targetenergy = new float[this.allBuildings.Count];
                // A single building may take its target from the energy box. Otherwise Target.txt
                // beside the chosen file must hold one number per line for each building, in
                // allBuildings order. If the file is too short, ReadLine returns null and
                // float.Parse throws, which aborts the run before the CSV is created.
                if (this.allBuildings.Count == 1 && !string.IsNullOrEmpty(this.tstbEnergy.Text))
                {
                    targetenergy[0] = float.Parse(this.tstbEnergy.Text);
                }
                else
                {
                    using (StreamReader sr = new StreamReader(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), "Target.txt")))
                    {
                        for (int i = 0; i < targetenergy.Length; i++)
                        {
                            targetenergy[i] = float.Parse(sr.ReadLine());
                        }
                    }
                }
                // The results file is named from the chosen file's folder and base name: choosing
                // run.xml gives run_Function_1_10.csv beside it.
                StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_Function_1_10.csv");
                // The top view is detached from its current container and hosted in sw1.
                // UpdateViewer then redraws it before DrawToBitmap, so the image shows the current
                // massing; it is saved as run__TopView.png.
                if (this.pcMass.Parent != null)
                {
                    this.pcMass.Parent.Controls.Remove(this.pcMass);
                }

                this.sw1.SetContent(this.pcMass);
                Bitmap bs = new Bitmap(this.pcMass.Width, this.pcMass.Height);
                this.UpdateViewer();
                this.pcMass.DrawToBitmap(bs, this.pcMass.Bounds);
                bs.Save(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "__TopView.png");
                bs.Dispose();
                // The 3D view is moved into sw1 the same way, and its saved image comes from
                // ScreenCapture.
                if (this.d3dvMass.Parent != null)
                {
                    this.d3dvMass.Parent.Controls.Remove(this.d3dvMass);
                }

                this.sw1.SetContent(this.d3dvMass);
                this.UpdateViewer();
                bs = new Bitmap(this.d3dvMass.Width, this.d3dvMass.Height);
                this.d3dvMass.DrawToBitmap(bs, this.d3dvMass.Bounds);
                bs.Dispose();
                this.d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "__3D.png");
                // The header has five columns per building (Heat, Area, Courtyard, All, Distance),
                // separated by commas, with CRLF after the last building. Two buildings give ten
                // columns.
                for (int i = 0; i < this.allBuildings.Count; i++)
                {
                    sw.Write("Heat_" + i + ",");
                    sw.Write("Area_" + i + ",");
                    sw.Write("Courtyard_" + i + ",");
                    sw.Write("All_" + i + ",");
                    sw.Write("Distance_" + i);
                    if (i < this.allBuildings.Count - 1)
                    {
                        sw.Write(",");
                    }
                    else
                    {
                        sw.Write("\r\n");
                    }
                }

                // distance keeps each building's starting total energy. res holds each building's
                // starting variation parameters, which every later variation restarts from.
                // randres collects the current round's results.
                double[] distance = new double[this.allBuildings.Count];
                // Make variation around the shape for each building
                double[][] res = new double[this.allBuildings.Count][];
                double[][] randres = new double[this.allBuildings.Count][];
                this.UpdateShadowMap(false);
                // Baseline row: each building is scored in its starting form. Its Distance cell
                // stays empty because the extra comma, or the final CRLF, follows directly after
                // the All value.
                for (int b = 0; b < this.allBuildings.Count; b++)
                {
                    this.tv.BuildingIndex = b;
                    this.hi.Building = this.allBuildings[b];
                    this.ai.Building = this.allBuildings[b];
                    this.ci.Building = this.allBuildings[b];
                    // Parcel area feeds both the area item and the height weight below. The
                    // expressions, gradients and Hessians are generated after Building and
                    // ParcelArea point at building b.
                    float pa = this.parcels[b].Area();
                    this.hi.PrepareExpression();
                    this.ai.ParcelArea = pa;
                    this.ai.BaseOnly = true;
                    this.ai.GenerateExpression();
                    this.ai.GenerateGradient();
                    this.ai.GenerateHessian();
                    // Uses the same elevation as the shadow map, converted from degrees to
                    // radians.
                    this.ci.HeightAngle = (float)(double.Parse(this.tstbShadow1.Text) / 180 * Math.PI);
                    this.ci.GenerateExpression();
                    this.ci.GenerateGradient();
                    this.ci.GenerateHessian();
                    // Appends one ShadowActual entry per building, in building order, to the list
                    // cleared by UpdateShadowMap. The map rebuilds inside the main loop clear it
                    // again and do not refill it.
                    this.shadowsByBuildingActual.Add(this.si.ShadowActual);
                    // The height weight is divided by the cube root of average shape height times
                    // parcel area. For example, an average height of 20 on a parcel of area 400
                    // gives 8000, whose cube root is 20, so the weight is param1 times 5 / 20, or
                    // param1 times 0.25. Assigning it here discards any compounding from the
                    // per-step handler.
                    this.hi.Weight = float.Parse(this.tstbParam1.Text) * 5 / (float)Math.Pow(this.allBuildings[b].Shapes.Average(ms => ms.Height) * pa, 1.0 / 3);
                    this.ai.Weight = float.Parse(this.tstbParam2.Text) * 1;
                    this.ci.Weight = float.Parse(this.tstbParam3.Text) * 1;
                    this.ti.Building = this.allBuildings[b];
                    this.ti.GenerateExpression();
                    // CalCurrentEnergy returns one list per item. The first value of each item's
                    // list is multiplied by that item's weight, and the height term is shifted by
                    // +1.
                    List<List<float>> energyterm = this.cgo.CalCurrentEnergy();
                    sw.Write(energyterm[this.cgo.Items.IndexOf(this.hi)][0] * this.hi.Weight + 1);
                    sw.Write(",");
                    sw.Write(energyterm[this.cgo.Items.IndexOf(this.ai)][0] * this.ai.Weight);
                    sw.Write(",");
                    sw.Write(energyterm[this.cgo.Items.IndexOf(this.ci)][0] * this.ci.Weight);
                    sw.Write(",");
                    // The total energy E is written as (E + 1) / 3. TargetEnergy below applies the
                    // inverse, target times 3 minus 1, so CSV values and targets share one scale.
                    distance[b] = this.cgo.CalCurrentTotalEnergy(false);
                    sw.Write((distance[b] + 1) / 3);
                    sw.Write(",");
                    if (b < this.allBuildings.Count - 1)
                    {
                        sw.Write(",");
                    }
                    else
                    {
                        sw.Write("\r\n");
                    }

                    // GetX reads building b's current variation parameters, which become its
                    // baseline in res.
                    res[b] = this.tv.GetX();
                }

                sw.Flush();
                // Five random directions form the shared search basis. They are drawn while
                // BuildingIndex is 0 and converted from double to float element by element.
                this.tv.BuildingIndex = 0;
                this.tv.Basis = new float[5][];
                for (int j = 0; j < 5; j++)
                {
                    double[] d = this.tv.RandomDirection();
                    this.tv.Basis[j] = new float[d.Length];
                    for (int di = 0; di < this.tv.Basis[j].Length; di++)
                    {
                        this.tv.Basis[j][di] = (float)d[di];
                    }
                }

                // Each of the 100 rounds produces one varied layout. The round number, formatted
                // as two digits from 00 to 99, tags that round's images and XML.
                for (int rr = 0; rr < 100; rr++)
                {
                    for (int i = 0; i < this.allBuildings.Count; i++)
                    {
                        // reset to the best value
                        for (int ib = 0; ib < this.allBuildings.Count; ib++)
                        {
                            // Restores every building to its baseline before building i is varied,
                            // so one building's variation this round does not change the shadows
                            // or energies seen by the next.
                            this.tv.BuildingIndex = ib;
                            this.tv.Apply(res[ib], false);
                        }

                        this.tv.BuildingIndex = i;
                        // Shadows are recomputed for the restored layout, with building i selected
                        // in tv.
                        this.UpdateShadowMap(false);
                        this.hi.Building = this.allBuildings[i];
                        this.ai.Building = this.allBuildings[i];
                        this.ci.Building = this.allBuildings[i];
                        float pa = this.parcels[i].Area();
                        this.hi.PrepareExpression();
                        this.ai.ParcelArea = pa;
                        this.ai.BaseOnly = true;
                        this.ai.GenerateExpression();
                        this.ai.GenerateGradient();
                        this.ai.GenerateHessian();
                        this.ci.HeightAngle = (float)(double.Parse(this.tstbShadow1.Text) / 180 * Math.PI);
                        this.ci.GenerateExpression();
                        this.ci.GenerateGradient();
                        this.ci.GenerateHessian();
                        this.hi.Weight = float.Parse(this.tstbParam1.Text) * 5 / (float)Math.Pow(this.allBuildings[i].Shapes.Average(ms => ms.Height) * pa, 1.0 / 3);
                        this.ai.Weight = float.Parse(this.tstbParam2.Text) * 1;
                        this.ci.Weight = float.Parse(this.tstbParam3.Text) * 1;
                        this.ti.Building = this.allBuildings[i];
                        this.ti.GenerateExpression();
                        // Generate runs with up to 20 steps, length threshold 0.01 and vector
                        // length 1, aiming at the building's target on the internal scale. A
                        // target of 0.7 becomes 0.7 times 3 minus 1 = 1.1, and (1.1 + 1) / 3 maps
                        // back to 0.7. Its return value fills the Distance column.
                        this.tv.LengthThreshold = 0.01f;
                        this.tv.StepNumber = 20;
                        this.tv.TargetEnergy = targetenergy[i] * 3 - 1;
                        this.tv.VectorLength = 1f;
                        double mdist = this.tv.Generate();
                        // The row follows the header: heat plus 1, area, courtyard, scaled total,
                        // then the distance returned by Generate.
                        List<List<float>> energyterm = this.cgo.CalCurrentEnergy();
                        sw.Write(energyterm[this.cgo.Items.IndexOf(this.hi)][0] * this.hi.Weight + 1);
                        sw.Write(",");
                        sw.Write(energyterm[this.cgo.Items.IndexOf(this.ai)][0] * this.ai.Weight);
                        sw.Write(",");
                        sw.Write(energyterm[this.cgo.Items.IndexOf(this.ci)][0] * this.ci.Weight);
                        sw.Write(",");
                        sw.Write((this.cgo.CalCurrentTotalEnergy(false) + 1) / 3);
                        sw.Write(",");
                        sw.Write(mdist);
                        if (i < this.allBuildings.Count - 1)
                        {
                            sw.Write(",");
                        }
                        else
                        {
                            sw.Write("\r\n");
                        }

                        // The varied parameters are kept in randres and not applied yet, since the
                        // next iteration resets every building to res.
                        randres[i] = this.tv.GetX();
                    }

                    // Once every building has been varied, all results are applied together, this
                    // time with true, to form the round's layout.
                    for (int i = 0; i < this.allBuildings.Count; i++)
                    {
                        this.tv.BuildingIndex = i;
                        this.tv.Apply(randres[i], true);
                    }

                    // Captures the top and 3D views as for the baseline, with the round number in
                    // the file names, for example run_07_TopView.png.
                    if (this.pcMass.Parent != null)
                    {
                        this.pcMass.Parent.Controls.Remove(this.pcMass);
                    }

                    this.sw1.SetContent(this.pcMass);
                    bs = new Bitmap(this.pcMass.Width, this.pcMass.Height);
                    this.UpdateViewer();
                    this.pcMass.DrawToBitmap(bs, this.pcMass.Bounds);
                    bs.Save(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_" + rr.ToString("00") + "_TopView.png");
                    bs.Dispose();
                    if (this.d3dvMass.Parent != null)
                    {
                        this.d3dvMass.Parent.Controls.Remove(this.d3dvMass);
                    }

                    this.sw1.SetContent(this.d3dvMass);
                    this.UpdateViewer();
                    bs = new Bitmap(this.d3dvMass.Width, this.d3dvMass.Height);
                    this.d3dvMass.DrawToBitmap(bs, this.d3dvMass.Bounds);
                    bs.Dispose();
                    this.d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_" + rr.ToString("00") + "_3D.png");
                    // Snapshot of the round: a MassBuildings root with one child per building from
                    // its Save, written as run_07.xml.
                    XmlDocument xd = new XmlDocument();
                    var n = xd.AppendChild(xd.CreateElement("MassBuildings"));
                    foreach (var item in this.allBuildings)
                    {
                        n.AppendChild(item.Save(xd, this.sfdSave.FileName));
                    }

                    xd.Save(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_" + rr.ToString("00") + ".xml");
                    // DoEvents lets the window process pending messages between rounds, and
                    // GC.Collect requests a full collection after the round's bitmaps and
                    // documents.
                    Application.DoEvents();
                    GC.Collect();
                }

                // The CSV is closed and the message shown only after all 100 rounds complete.
                sw.Close();
                MessageBox.Show("Finished!");
            }
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            // Moves every shape of the current building by -8 along Y; this handler does not
            // redraw the view.
            foreach (MassShape shape in this.building.Shapes)
            {
                shape.Y -= 8;
            }
        }

        private void tsbScreenShot_Click(object sender, EventArgs e)
        {
            // Saves the top and 3D views once, with single-underscore suffixes (run_TopView.png,
            // run_3D.png), unlike the double underscore used for the batch baseline.
            if (this.sfdSave.ShowDialog() == DialogResult.OK)
            {
                if (this.pcMass.Parent != null)
                {
                    this.pcMass.Parent.Controls.Remove(this.pcMass);
                }

                this.sw1.SetContent(this.pcMass);
                Bitmap bs = new Bitmap(this.pcMass.Width, this.pcMass.Height);
                this.UpdateViewer();
                this.pcMass.DrawToBitmap(bs, this.pcMass.Bounds);
                bs.Save(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_TopView.png");
                bs.Dispose();
                if (this.d3dvMass.Parent != null)
                {
                    this.d3dvMass.Parent.Controls.Remove(this.d3dvMass);
                }

                this.sw1.SetContent(this.d3dvMass);
                this.UpdateViewer();
                bs = new Bitmap(this.d3dvMass.Width, this.d3dvMass.Height);
                this.d3dvMass.DrawToBitmap(bs, this.d3dvMass.Bounds);
                bs.Dispose();
                this.d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_3D.png");
            }
        }

        /// <summary>
        /// Showe the shadow map
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments of the event</param>
        private void tsbShadow_Click(object sender, EventArgs e)
        {
            // Turning the overlay off only redraws and leaves allshadows as it was. Turning it on
            // rebuilds allshadows under the main sun direction only.
            if (this.renderShadow)
            {
                this.renderShadow = false;
                this.UpdateViewer();
            }
            else
            {
                this.renderShadow = true;
                this.allshadows.Clear();
                var h1 = double.Parse(this.tstbShadow1.Text) / 180 * Math.PI;
                var h2 = double.Parse(this.tstbShadow2.Text) / 180 * Math.PI;
                this.sd.LightDirection = new SlimDX.Vector3((float)(1 / Math.Tan(h1) * Math.Cos(h2)), (float)(1 / Math.Tan(h1) * Math.Sin(h2)), 1);
                // shadowLastFace flips each time the overlay is switched on, so consecutive
                // activations alternate its value.
                this.shadowLastFace = !this.shadowLastFace;
                // allshadows lists fixed buildings first, then allBuildings, in the same order as
                // the shadow list in UpdateShadowMap.
                foreach (var item in this.fixedBuildings)
                {
                    this.sd.Building = item;
                    this.allshadows.Add(this.sd.GetShadow());
                }

                foreach (var item in this.allBuildings)
                {
                    this.sd.Building = item;
                    this.allshadows.Add(this.sd.GetShadow());
                }

                this.UpdateViewer();
            }
        }

        #endregion
    }
}
