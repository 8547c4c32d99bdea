/*
 * Toolbar handlers on the main form that run batch experiments over the loaded building masses and
 * write their results to disk. The skyscraper handler first optimizes all buildings through cgo
 * and logs to opt/opt_Function.csv. It then reads one total-energy figure back from that CSV and
 * uses it as the target for 100 variations of building 0, saving a score row, two images and an
 * XML file for each. The remove-same handler compares saved layouts with a reference file and
 * moves near-duplicates, with their images, into a Bad folder. The count handler prepares every
 * building in turn and shows tv.CountConstraints for each in a message box. All three reuse the
 * same form-level state: cgo, its item objects, tv, the shadow arrays and sfdSave.FileName, which
 * serves as the base name for every output path.
 */
namespace ProceduralMass.MassVariation
{
    using ProceduralMass.Mass;
    using ProceduralMass.UI;
    using ProceduralMass.Variation;
    using ProceduralMass.Variation.VariationItems;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;

    public partial class FormMain : Form
    {
        private void tsbSkyscraper_Click(object sender, EventArgs e)
        {
            // This is set before the save dialog, so it stays set even when the user cancels.
            si.ForceRealValue = true;

            if (this.sfdSave.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // Only the directory of the chosen file is used. If the user picks run.xml in folder
            // D, the outputs go to D\opt and D\var, and the name run.xml is never written.
            string p = this.sfdSave.FileName;
            if (!Directory.Exists(Path.Combine(Path.GetDirectoryName(p), "opt")))
            {
                Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(p), "opt"));
            }
            if (!Directory.Exists(Path.Combine(Path.GetDirectoryName(p), "var")))
            {
                Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(p), "var"));
            }
            // Redirecting sfdSave.FileName makes every later output of the first phase derive from
            // D\opt\opt: the writer below opens D\opt\opt_Function.csv, and the images become
            // opt__TopView.png and opt__3D.png.
            this.sfdSave.FileName = Path.Combine(Path.GetDirectoryName(p), "opt\\opt.xml");
            // swot stays open as a field through Optimize below, so anything the optimization
            // events write to it goes into this CSV.
            this.swot = new StreamWriter(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_Function.csv");
            this.renderShadow = true;
            this.UpdateShadowMap(true);
            // A WinForms control can have only one parent, so the control is detached from
            // wherever it sits before sw1.SetContent hosts it. UpdateViewer then runs before it is
            // drawn to the bitmap.
            if (this.pcMass.Parent != null)
            {
                this.pcMass.Parent.Controls.Remove(this.pcMass);
            }
            this.sw1.SetContent(this.pcMass);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(this.pcMass.Width, this.pcMass.Height);
            this.UpdateViewer();
            this.pcMass.DrawToBitmap(bitmap, this.pcMass.Bounds);
            bitmap.Save(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "__TopView.png");
            bitmap.Dispose();
            if (this.d3dvMass.Parent != null)
            {
                this.d3dvMass.Parent.Controls.Remove(this.d3dvMass);
            }
            this.sw1.SetContent(this.d3dvMass);
            this.UpdateViewer();
            bitmap = new System.Drawing.Bitmap(this.d3dvMass.Width, this.d3dvMass.Height);
            this.d3dvMass.DrawToBitmap(bitmap, this.d3dvMass.Bounds);
            bitmap.Dispose();
            // The 3D image on disk comes from ScreenCapture; the bitmap drawn just above is
            // disposed without being saved.
            this.d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "__3D.png");

            // Writes the CSV header with six columns per building, separated by commas, and ends
            // the line after the last one. With two buildings the header is Heat_B0 … Overall_B0,
            // Heat_B1 … Overall_B1, twelve columns in all.
            for (int i = 0; i < this.allBuildings.Count; i++)
            {
                this.swot.Write("Heat_B" + i);
                this.swot.Write(",");
                this.swot.Write("Area_B" + i);
                this.swot.Write(",");
                this.swot.Write("Courtyard_B" + i);
                this.swot.Write(",");
                this.swot.Write("Shadow_B" + i);
                this.swot.Write(",");
                this.swot.Write("HeightRatio_B" + i);
                this.swot.Write(",");
                this.swot.Write("Overall_B" + i);
                if (i != this.allBuildings.Count - 1)
                {
                    this.swot.Write(",");
                }
                else
                {
                    this.swot.Write("\r\n");
                }
            }
            // The order in which items are added fixes their positions in cgo.Items. The second
            // phase looks those positions up with IndexOf, so the score columns follow the item
            // objects rather than fixed indices.
            this.cgo.Buildings = this.allBuildings;
            this.cgo.Parcels = this.parcels;
            this.cgo.Items.Clear();
            this.cgo.Items.Add(this.hi);
            this.cgo.Items.Add(this.ai);
            this.cgo.Items.Add(this.ci);
            this.cgo.Items.Add(this.si);
            this.cgo.Items.Add(this.hri);
            this.cgo.Items.Add(this.ti);

            // These are the defaults. Only parcel 0's ConfigNode can override them, and each child
            // element is read only if it is present.
            this.ai.TargetRatio = 0.6f;
            this.ti.IsHardConstraint = true;
            this.ti.ThicknessMin = 0.3f;
            this.ti.ThicknessMax = 1.5f;
            this.ti.TowerStart = 10;
            this.hri.Ratio = 10;
            if (this.parcels[0].ConfigNode != null)
            {
                XmlNode n;
                n = this.parcels[0].ConfigNode.SelectSingleNode("TargetArea");
                if (n != null)
                {
                    this.ai.TargetRatio = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Value");
                }
                n = this.parcels[0].ConfigNode.SelectSingleNode("Thickness");
                if (n != null)
                {
                    // When a Thickness element is present, TowerMax and TowerMin come only from
                    // it; this handler sets no default for them.
                    this.ti.ThicknessMin = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Min");
                    this.ti.ThicknessMax = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Max");
                    this.ti.TowerMax = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "TowerMax");
                    this.ti.TowerMin = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "TowerMin");
                }
                n = this.parcels[0].ConfigNode.SelectSingleNode("Tower");
                if (n != null)
                {
                    this.ti.TowerStart = ProceduralMass.Utility.XmlIO.GetAttributeInt(n, "Value");
                }
                n = this.parcels[0].ConfigNode.SelectSingleNode("HeightRatio");
                if (n != null)
                {
                    this.hri.Ratio = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Value");
                }
            }
            // Clearing first keeps handlers from earlier clicks from firing again alongside the
            // ones attached now.
            this.cgo.ClearAllEvent();
            this.InitCGOEvent(true, true, true, true);
            // The handler multiplies the weights rather than assigning them, so it scales whatever
            // values hold when the event fires. The toolbar text is parsed on every step, so
            // non-numeric text makes float.Parse throw in the middle of the optimization.
            this.cgo.BeforeEachStepBuilding += (o,arg) =>
            {
                this.hi.Weight *= float.Parse(this.tstbParam1.Text);
                this.ai.Weight *= float.Parse(this.tstbParam2.Text);
                this.ci.Weight *= float.Parse(this.tstbParam3.Text);
                this.si.Weight *= 1;
                this.hri.Weight *= 10;
            };
            // Optimize runs synchronously on the UI thread. Closing swot afterwards flushes the
            // CSV, which must happen before the file is reopened and read a few lines below.
            this.cgo.Optimize();
            this.swot.Close();
            this.swot = null;

            // From here on, outputs derive from D\var\var, for example var_Function.csv and
            // var_07_TopView.png.
            this.sfdSave.FileName = Path.Combine(Path.GetDirectoryName(p), "var\\var.xml");
            float energy;
            using (StreamReader sr = new StreamReader(Path.Combine(Path.GetDirectoryName(p), "opt\\opt_Function.csv")))
            {
                // Skips the header and the next line, then takes the last comma-separated field of
                // the third line as energy. If the file has fewer than three lines, ReadLine
                // returns null and the Split call throws.
                sr.ReadLine();
                sr.ReadLine();
                energy = float.Parse(sr.ReadLine().Split(new char[] { ',' }).Last());
            }
            // Stores the energy read back from the CSV in var\Target.txt, alongside the variation
            // outputs.
            using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(p), "var\\Target.txt")))
            {
                sw.WriteLine(energy);
            }

            // The second phase repeats the item and config setup from the first phase, so it does
            // not depend on any state the optimization left behind.
            this.renderShadow = true;
            this.UpdateShadowMap(true);

            this.cgo.Buildings = this.allBuildings;
            this.cgo.Parcels = this.parcels;
            this.cgo.Items.Clear();
            this.cgo.Items.Add(this.hi);
            this.cgo.Items.Add(this.ai);
            this.cgo.Items.Add(this.ci);
            this.cgo.Items.Add(this.si);
            this.cgo.Items.Add(this.hri);
            this.cgo.Items.Add(this.ti);

            this.ai.TargetRatio = 0.6f;
            this.ti.IsHardConstraint = true;
            this.ti.ThicknessMin = 0.3f;
            this.ti.ThicknessMax = 1.5f;
            this.ti.TowerStart = 10;
            this.hri.Ratio = 10;
            if (this.parcels[0].ConfigNode != null)
            {
                XmlNode n;
                n = this.parcels[0].ConfigNode.SelectSingleNode("TargetArea");
                if (n != null)
                {
                    this.ai.TargetRatio = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Value");
                }
                n = this.parcels[0].ConfigNode.SelectSingleNode("Thickness");
                if (n != null)
                {
                    this.ti.ThicknessMin = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Min");
                    this.ti.ThicknessMax = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Max");
                    this.ti.TowerMax = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "TowerMax");
                    this.ti.TowerMin = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "TowerMin");
                }
                n = this.parcels[0].ConfigNode.SelectSingleNode("Tower");
                if (n != null)
                {
                    this.ti.TowerStart = ProceduralMass.Utility.XmlIO.GetAttributeInt(n, "Value");
                }
                n = this.parcels[0].ConfigNode.SelectSingleNode("HeightRatio");
                if (n != null)
                {
                    this.hri.Ratio = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Value");
                }
            }
            this.cgo.ClearAllEvent();
            this.InitCGOEvent(true, true, true, true);
            // Unlike the first phase's handler, this one sets hri.Weight to 10 outright instead of
            // multiplying it.
            this.cgo.BeforeEachStepBuilding += (o, arg) =>
            {
                this.hi.Weight *= float.Parse(this.tstbParam1.Text) ;
                this.ai.Weight *= float.Parse(this.tstbParam2.Text) ;
                this.ci.Weight *= float.Parse(this.tstbParam3.Text) ;
                this.si.Weight *= 1;
                this.hri.Weight = 10;
            };
            this.tv.Optimization = this.cgo;

            using (StreamWriter swtarget = new StreamWriter(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), "var_Function.csv")))
            {
                if (this.pcMass.Parent != null)
                {
                    this.pcMass.Parent.Controls.Remove(this.pcMass);
                }
                this.sw1.SetContent(this.pcMass);
                bitmap = new System.Drawing.Bitmap(this.pcMass.Width, this.pcMass.Height);
                this.UpdateViewer();
                this.pcMass.DrawToBitmap(bitmap, this.pcMass.Bounds);
                bitmap.Save(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "__TopView.png");
                bitmap.Dispose();
                if (this.d3dvMass.Parent != null)
                {
                    this.d3dvMass.Parent.Controls.Remove(this.d3dvMass);
                }
                this.sw1.SetContent(this.d3dvMass);
                this.UpdateViewer();
                bitmap = new System.Drawing.Bitmap(this.d3dvMass.Width, this.d3dvMass.Height);
                this.d3dvMass.DrawToBitmap(bitmap, this.d3dvMass.Bounds);
                bitmap.Dispose();
                this.d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "__3D.png");
                // The variation CSV has seven columns. The baseline row leaves Distance empty, and
                // each later row fills it with the value returned by tv.Generate.
                swtarget.Write("Heat,");
                swtarget.Write("Area,");
                swtarget.Write("Courtyard,");
                swtarget.Write("Shadow,");
                swtarget.Write("HeightRatio,");
                swtarget.Write("All,");
                swtarget.Write("Distance");
                swtarget.Write("\r\n");

                // The shadow map is rebuilt before shadowsByBuilding[0], shadowsInner[0] and
                // shadowsTotalArea[0] are read into si below.
                this.UpdateShadowMap(true);

                // Only building 0 is varied here. Each per-building item is pointed at
                // allBuildings[0] before its expression, gradient and Hessian are regenerated from
                // the current geometry.
                this.tv.BuildingIndex = 0;
                this.hi.Building = this.allBuildings[0];
                this.ai.Building = this.allBuildings[0];
                this.ci.Building = this.allBuildings[0];
                this.si.Building = this.allBuildings[0];
                this.hri.Building = this.allBuildings[0];


                float ai_area = this.parcels[0].Area();
                this.hi.PrepareExpression();
                this.ai.ParcelArea = ai_area;
                this.ai.BaseOnly = true;
                this.ai.GenerateExpression();
                this.ai.GenerateGradient();
                this.ai.GenerateHessian();

                // Converts the toolbar angle from degrees to radians; for example, 45 becomes 45 /
                // 180 × π ≈ 0.785.
                this.ci.HeightAngle = (float)(double.Parse(this.tstbShadow1.Text) / 180 * Math.PI);
                this.ci.GenerateExpression();
                this.ci.GenerateGradient();
                this.ci.GenerateHessian();

                this.si.Shadow = this.shadowsByBuilding[0];
                this.si.InnerShadows = this.shadowsInner[0];
                this.si.TotalArea = this.shadowsTotalArea[0];
                this.si.GenerateExpression();
                this.si.GenerateGradient();
                this.si.GenerateHessian();

                this.hri.GenerateExpression();
                this.hri.GenerateGradient();
                this.hri.GenerateHessian();
                this.shadowsByBuildingActual.Add(this.si.ShadowActual);

                // Scales the parsed parameter by 5 over the cube root of average shape height
                // times parcel area. With an average height of 20, an area of 400 and a parameter
                // of 1: 20 × 400 = 8000, its cube root is 20, and the weight is 5 / 20 = 0.25.
                this.hi.Weight = float.Parse(this.tstbParam1.Text)* 5.0f / (float)Math.Pow(this.allBuildings[0].Shapes.Average(ms => ms.Height) * ai_area, ((float) 1.0 /3.0));
                this.ai.Weight = float.Parse(this.tstbParam2.Text) * (float) 1.0 ;
                this.ci.Weight = float.Parse(this.tstbParam3.Text) * (float) 1.0 ;
                this.si.Weight = (float) 1;
                this.si.Weight *= 1;
                this.hri.Weight = 10;
                this.ti.Building = this.allBuildings[0];
                this.ti.GenerateExpression();


                // CalCurrentEnergy returns one list per item. Each column writes the first entry
                // of the item's list multiplied by that item's current weight, and the hi column
                // also adds 1.
                List<List<float>> currValues = this.cgo.CalCurrentEnergy();
                swtarget.Write(currValues[this.cgo.Items.IndexOf(this.hi)][0] * this.hi.Weight + 1);
                swtarget.Write(",");
                swtarget.Write(currValues[this.cgo.Items.IndexOf(this.ai)][0] * this.ai.Weight);
                swtarget.Write(",");
                swtarget.Write(currValues[this.cgo.Items.IndexOf(this.ci)][0] * this.ci.Weight);
                swtarget.Write(",");
                swtarget.Write(currValues[this.cgo.Items.IndexOf(this.si)][0] * this.si.Weight);
                swtarget.Write(",");
                swtarget.Write(currValues[this.cgo.Items.IndexOf(this.hri)][0] * this.hri.Weight);
                swtarget.Write(",");
                double totalValue = this.cgo.CalCurrentTotalEnergy(false) ;
                // The total is written as (total + 1) / 5, the inverse of the TargetEnergy mapping
                // used in the loop. A total of 1.0 is written as 0.4.
                swtarget.Write((totalValue + 1)/5);
                swtarget.Write(",");
                swtarget.Write("\r\n");

                // The coordinates of building 0 are captured once, before any variation, and every
                // iteration of the loop below starts from them.
                double[] startPoint = this.tv.GetX();

                swtarget.Flush();
                this.tv.BuildingIndex = 0;
                // Builds five basis vectors, each from a tv.RandomDirection result converted
                // element by element from double to float. They are set once and reused for all
                // 100 variants.
                this.tv.Basis = new float[5][];
                for (int i = 0; i < 5; i++)
                {
                    double[] t = this.tv.RandomDirection();
                    this.tv.Basis[i] = new float[t.Length];
                    for (int j = 0; j < this.tv.Basis[i].Length; j++)
                    {
                        this.tv.Basis[i][j] = (float)t[j];
                    }
                }
                // Each of the 100 iterations hands the saved start point back to tv.Apply, then
                // rebuilds the shadow map and every item expression before calling Generate.
                for (int n = 0; n < 100; n++)
                {
                    this.tv.BuildingIndex = 0;
                    this.tv.Apply(startPoint, false);
                    this.tv.BuildingIndex = 0;
                    this.UpdateShadowMap(true);
                    this.hi.Building = this.allBuildings[0];
                    this.ai.Building = this.allBuildings[0];
                    this.ci.Building = this.allBuildings[0];
                    this.si.Building = this.allBuildings[0];
                    this.hri.Building = this.allBuildings[0];

                    ai_area = this.parcels[0].Area();
                    this.hi.PrepareExpression();
                    this.ai.ParcelArea = ai_area;
                    this.ai.BaseOnly = true;
                    this.ai.GenerateExpression();
                    this.ai.GenerateGradient();
                    this.ai.GenerateHessian();

                    this.ci.HeightAngle = (float)(double.Parse(this.tstbShadow1.Text) / 180 * Math.PI);
                    this.ci.GenerateExpression();
                    this.ci.GenerateGradient();
                    this.ci.GenerateHessian();

                    this.si.Shadow = this.shadowsByBuilding[0];
                    this.si.InnerShadows = this.shadowsInner[0];
                    this.si.TotalArea = this.shadowsTotalArea[0];
                    this.si.GenerateExpression();
                    this.si.GenerateGradient();
                    this.si.GenerateHessian();
                    this.shadowsByBuildingActual.Add(this.si.ShadowActual);

                    this.hri.GenerateExpression();
                    this.hri.GenerateGradient();
                    this.hri.GenerateHessian();

                    this.hi.Weight = float.Parse(this.tstbParam1.Text) * 5.0f / (float)Math.Pow(this.allBuildings[0].Shapes.Average(ms => ms.Height) * ai_area, ((float)1.0 / 3.0));
                    this.ai.Weight = float.Parse(this.tstbParam2.Text) * (float)1.0;
                    this.ci.Weight = float.Parse(this.tstbParam3.Text) * (float)1.0;
                    this.si.Weight = (float)1;
                    this.si.Weight *= 1;
                    this.hri.Weight = 10;
                    this.ti.Building = this.allBuildings[0];
                    this.ti.GenerateExpression();

                    // TargetEnergy = energy × 5 − 1 maps the value read from opt_Function.csv into
                    // the total-energy scale. An energy of 0.4 gives a target of 1.0, and the
                    // (total + 1) / 5 column then reads 0.4 when that target is reached.
                    this.tv.LengthThreshold = 0.01f;
                    this.tv.StepNumber = 20;
                    this.tv.TargetEnergy = energy * 5 - 1;
                    this.tv.VectorLength = 1;
                    // The value returned here is written to the Distance column of this
                    // iteration's row.
                    double maxAngle = this.tv.Generate();
                    
                    currValues = this.cgo.CalCurrentEnergy();
                    swtarget.Write(currValues[this.cgo.Items.IndexOf(this.hi)][0] * this.hi.Weight + 1);
                    swtarget.Write(",");
                    swtarget.Write(currValues[this.cgo.Items.IndexOf(this.ai)][0] * this.ai.Weight);
                    swtarget.Write(",");
                    swtarget.Write(currValues[this.cgo.Items.IndexOf(this.ci)][0] * this.ci.Weight);
                    swtarget.Write(",");
                    swtarget.Write(currValues[this.cgo.Items.IndexOf(this.si)][0] * this.si.Weight);
                    swtarget.Write(",");
                    swtarget.Write(currValues[this.cgo.Items.IndexOf(this.hri)][0] * this.hri.Weight);
                    swtarget.Write(",");
                    swtarget.Write((this.cgo.CalCurrentTotalEnergy(false) + 1) / 5);
                    swtarget.Write(",");
                    swtarget.Write(maxAngle);
                    swtarget.Write("\r\n");

                    // The coordinates that Generate produced are passed back through tv.Apply with
                    // true before the images and XML for this variant are captured.
                    double[] oldStartPoint = this.tv.GetX();
                    this.tv.BuildingIndex = 0;
                    this.tv.Apply(oldStartPoint, true);

                    if (this.pcMass.Parent != null)
                    {
                        this.pcMass.Parent.Controls.Remove(this.pcMass);
                    }
                    this.sw1.SetContent(this.pcMass);
                    bitmap = new System.Drawing.Bitmap(this.pcMass.Width, this.pcMass.Height);
                    this.UpdateViewer();
                    this.pcMass.DrawToBitmap(bitmap, this.pcMass.Bounds);
                    // n.ToString("00") pads the index to two digits; iteration 7 gives
                    // var_07_TopView.png. The indices 0 to 99 always fit in two digits, so the
                    // names sort in order.
                    bitmap.Save(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_" + n.ToString("00") + "_TopView.png");
                    bitmap.Dispose();
                    if (this.d3dvMass.Parent != null)
                    {
                        this.d3dvMass.Parent.Controls.Remove(this.d3dvMass);
                    }
                    this.sw1.SetContent(this.d3dvMass);
                    this.UpdateViewer();
                    bitmap = new System.Drawing.Bitmap(this.d3dvMass.Width, this.d3dvMass.Height);
                    this.d3dvMass.DrawToBitmap(bitmap, this.d3dvMass.Bounds);
                    bitmap.Dispose();
                    this.d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_" + n.ToString("00") + "_3D.png");

                    // Saves every building, not just the varied one, under a MassBuildings root,
                    // one node per MassBuilding.Save call, into var_NN.xml. The remove-same
                    // handler below moves files named after this pattern.
                    XmlDocument newDoc = new XmlDocument();
                    XmlNode newRoot = newDoc.AppendChild(newDoc.CreateElement("MassBuildings"));
                    foreach (MassBuilding mbd in this.allBuildings)
                    {
                        newRoot.AppendChild(mbd.Save(newDoc, this.sfdSave.FileName));
                    }
                    newDoc.Save(Path.Combine(Path.GetDirectoryName(this.sfdSave.FileName), Path.GetFileNameWithoutExtension(this.sfdSave.FileName)) + "_" + n.ToString("00") + ".xml");
                    // DoEvents processes pending window messages between iterations. GC.Collect
                    // then forces a collection after each iteration's bitmaps and XML document.
                    Application.DoEvents();
                    GC.Collect();
                }
                swtarget.Close();
                MessageBox.Show("Finished!");
            }
        }

        /// <summary>
        /// Both dialogs must be confirmed; cancelling either one returns without touching any
        /// files.
        /// </summary>
        private void tsbRemoveSame_Click(object sender, EventArgs e)
        {
            if (this.ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            if (this.ofdMulti.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            XmlDocument originDocument = new XmlDocument();
            originDocument.Load(this.ofdOpen.FileName);
            XmlNode originRoot = originDocument.DocumentElement;
            // The reference is built from the first child element of the opened file's root, the
            // same layout the variation loop writes. Each compared file is read the same way.
            MassBuilding origin = MassBuilding.Load(originRoot.ChildNodes[0], this.ofdOpen.FileName);

            // All moved files go to a Bad folder next to the multi-selected files. The paths use
            // the directory of the first selected name, which matches the others because one
            // dialog selects them from a single folder.
            if (!Directory.Exists(Path.Combine(Path.GetDirectoryName(this.ofdMulti.FileName), "Bad")))
            {
                Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(this.ofdMulti.FileName), "Bad"));
            }
            foreach (string fileName in this.ofdMulti.FileNames)
            {
                XmlDocument compareDocument = new XmlDocument();
                compareDocument.Load(fileName);
                XmlNode compareRoot = compareDocument.DocumentElement;
                MassBuilding compare = MassBuilding.Load(compareRoot.ChildNodes[0], fileName);
                float squareSum = 0;
                // Compares shapes in pairs up to the shorter list and stops at the first pair
                // where either shape is not a MassRectangle. If one shape differs by 0.1 in X and
                // is equal in Y, Size1 and Size2, it adds 0.01.
                for (int i = 0; i < Math.Min(compare.Shapes.Count, origin.Shapes.Count); i++)
                {
                    ProceduralMass.Mass.Shape.MassRectangle m1 = compare.Shapes[i] as ProceduralMass.Mass.Shape.MassRectangle;
                    ProceduralMass.Mass.Shape.MassRectangle m2 = origin.Shapes[i] as ProceduralMass.Mass.Shape.MassRectangle;
                    if (m1 == null || m2 == null)
                    {
                        break;
                    }
                    squareSum += (m1.X - m2.X) * (m1.X - m2.X) +
                        (m1.Y - m2.Y) * (m1.Y - m2.Y) + 
                        (m1.Size1 - m2.Size1) * (m1.Size1 - m2.Size1) +
                        (m1.Size2 - m2.Size2) * (m1.Size2 - m2.Size2);
                }

                // A sum below Settings.NumericThreshold counts as a duplicate of the reference. A
                // file with no comparable rectangles keeps a sum of 0 and is moved as well, and so
                // is the reference itself if it is among the selected files.
                if (squareSum < ProceduralMass.Common.Settings.NumericThreshold)
                {
                    // Moves the XML and its _3D.png and _TopView.png images, matching the names
                    // written by the variation loop. File.Move throws if either image is missing
                    // or already exists in Bad, which stops the remaining files from being
                    // processed.
                    File.Move(Path.Combine(Path.GetDirectoryName(this.ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileName) + ".xml"), Path.Combine(Path.GetDirectoryName(this.ofdMulti.FileName), "Bad\\" + Path.GetFileNameWithoutExtension(fileName) + ".xml"));
                    File.Move(Path.Combine(Path.GetDirectoryName(this.ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileName) + "_3D.png"), Path.Combine(Path.GetDirectoryName(this.ofdMulti.FileName), "Bad\\" + Path.GetFileNameWithoutExtension(fileName) + "_3D.png"));
                    File.Move(Path.Combine(Path.GetDirectoryName(this.ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileName) + "_TopView.png"), Path.Combine(Path.GetDirectoryName(this.ofdMulti.FileName), "Bad\\" + Path.GetFileNameWithoutExtension(fileName) + "_TopView.png"));
                }
            }
        }

        /// <summary>
        /// The shadow map is updated with false here, where the skyscraper handler passes true. The
        /// item list leaves out si and hri, and the config read covers only TargetArea and
        /// Thickness Min/Max.
        /// </summary>
        private void tsbCountConstraints_Click(object sender, EventArgs e)
        {
            this.renderShadow = true;
            this.UpdateShadowMap(false);

            this.cgo.Buildings = this.allBuildings;
            this.cgo.Parcels = this.parcels;
            this.cgo.Items.Clear();
            this.cgo.Items.Add(this.hi);
            this.cgo.Items.Add(this.ai);
            this.cgo.Items.Add(this.ci);
            this.cgo.Items.Add(this.ti);

            this.ai.TargetRatio = 0.6f;
            this.ti.IsHardConstraint = true;
            this.ti.ThicknessMin = 0.3f;
            this.ti.ThicknessMax = 1.5f;
            if (this.parcels[0].ConfigNode != null)
            {
                XmlNode n;
                n = this.parcels[0].ConfigNode.SelectSingleNode("TargetArea");
                if (n != null)
                {
                    this.ai.TargetRatio = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Value");
                }
                n = this.parcels[0].ConfigNode.SelectSingleNode("Thickness");
                if (n != null)
                {
                    this.ti.ThicknessMin = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Min");
                    this.ti.ThicknessMax = ProceduralMass.Utility.XmlIO.GetAttributeFloat(n, "Max");
                }
            }
            this.cgo.ClearAllEvent();
            this.InitCGOEvent(true, true, false, false);
            // This handler still scales si.Weight, although si is not in cgo.Items in this setup.
            this.cgo.BeforeEachStepBuilding += (o,arg) =>
            {
                this.hi.Weight *= float.Parse(this.tstbParam1.Text);
                this.ai.Weight *= float.Parse(this.tstbParam2.Text);
                this.ci.Weight *= float.Parse(this.tstbParam3.Text);
                this.si.Weight *= 1;
            };
            this.tv.Optimization = this.cgo;

            int buildingNum = this.allBuildings.Count;
            // Only target[0] is set, so building 0 gets TargetEnergy 1 × 3 − 1 = 2 and every other
            // building gets 0 × 3 − 1 = −1.
            float[] target = new float[buildingNum];
            target[0] = 1;
            double[] originalEnergy = new double[buildingNum];
            double[][] startingPoints = new double[buildingNum][];
            double[][] destPoints = new double[buildingNum][];

            this.UpdateShadowMap(false);

            // The first pass prepares each building in turn, records its total energy and captures
            // its starting coordinates with tv.GetX. It indexes parcels by the building index, so
            // there must be at least as many parcels as buildings.
            for (int i = 0; i < buildingNum; i++)
            {
                this.tv.BuildingIndex = i;
                this.hi.Building = this.allBuildings[i];
                this.ai.Building = this.allBuildings[i];
                this.ci.Building = this.allBuildings[i];
                float ai_area = this.parcels[i].Area();
                this.hi.PrepareExpression();
                this.ai.ParcelArea = ai_area;
                this.ai.BaseOnly = true;
                this.ai.GenerateExpression();
                this.ai.GenerateGradient();
                this.ai.GenerateHessian();

                this.ci.HeightAngle = (float)(double.Parse(this.tstbShadow1.Text) / 180 * Math.PI);
                this.ci.GenerateExpression();
                this.ci.GenerateGradient();
                this.ci.GenerateHessian();

                this.shadowsByBuildingActual.Add(this.si.ShadowActual);

                this.hi.Weight = float.Parse(this.tstbParam1.Text) * 5.0f / (float)Math.Pow(this.allBuildings[i].Shapes.Average(ms => ms.Height) * ai_area, ((float)1.0 / 3.0));
                this.ai.Weight = float.Parse(this.tstbParam2.Text) * (float)1.0;
                this.ci.Weight = float.Parse(this.tstbParam3.Text) * (float)1.0;

                this.ti.Building = this.allBuildings[i];
                this.ti.GenerateExpression();

                this.cgo.CalCurrentEnergy();
                originalEnergy[i] = this.cgo.CalCurrentTotalEnergy(false);

                startingPoints[i] = this.tv.GetX();
            }
            this.tv.BuildingIndex = 0;

            // Before each count, every building's captured starting point is applied again. This
            // way each building is evaluated from the same baseline rather than from whatever the
            // previous pass left.
            for (int count = 0; count < buildingNum; count++)
            {
                for (int i = 0; i < buildingNum; i++)
                {
                    this.tv.BuildingIndex = i;
                    this.tv.Apply(startingPoints[i] , false);
                }

                this.tv.BuildingIndex = count;
                this.UpdateShadowMap(false);
                this.hi.Building = this.allBuildings[count];
                this.ai.Building = this.allBuildings[count];
                this.ci.Building = this.allBuildings[count];
                float ai_area = this.parcels[count].Area();
                this.hi.PrepareExpression();
                this.ai.ParcelArea = ai_area;
                this.ai.BaseOnly = true;
                this.ai.GenerateExpression();
                this.ai.GenerateGradient();
                this.ai.GenerateHessian();

                this.ci.HeightAngle = (float)(double.Parse(this.tstbShadow1.Text) / 180 * Math.PI);
                this.ci.GenerateExpression();
                this.ci.GenerateGradient();
                this.ci.GenerateHessian();

                this.hi.Weight = float.Parse(this.tstbParam1.Text) * 5.0f / (float)Math.Pow(this.allBuildings[count].Shapes.Average(ms => ms.Height) * ai_area, ((float)1.0 / 3.0));
                this.ai.Weight = float.Parse(this.tstbParam2.Text) * (float)1.0;
                this.ci.Weight = float.Parse(this.tstbParam3.Text) * (float)1.0;

                this.ti.Building = this.allBuildings[count];
                this.ti.GenerateExpression();

                this.tv.LengthThreshold = 0.01f;
                this.tv.StepNumber = 20;
                // The mapping here uses × 3 − 1, where the variation loop in the skyscraper
                // handler uses × 5 − 1.
                this.tv.TargetEnergy = target[count] * 3 - 1;
                this.tv.VectorLength = 1;

                // The count is shown in a blocking message box, once per building. The coordinates
                // after the call are stored in destPoints, indexed by building.
                int ret = this.tv.CountConstraints();
                destPoints[count] = this.tv.GetX();
                MessageBox.Show(ret.ToString());
            }
        }
    }
}
