/*
 * Toolbar handlers on the main form that batch-process building XML files, each of which is loaded
 * with MassBuilding.Load. Two handlers read a set of files, build a pairwise distance matrix with
 * ClusterVariation and copy the chosen files, with their 3D and top-view images, into a Sample
 * folder beside them. Another sets up cgo with the items hi, ai and ti, weights them from the
 * toolbar text boxes and a target energy, and saves each building rv generates as numbered XML.
 * The rest export rectangles to tab-separated text, interpolate toward goals read from goal.txt,
 * run CommandLine validity tests, and report coverage, thickness and height-ratio figures, several
 * of them replacing allBuildings and redrawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using ProceduralMass.Mass;
using ProceduralMass.Mass.Shape;
using ProceduralMass.Optimization;
using ProceduralMass.Utility;
using ProceduralMass.Variation;
using ProceduralMass.Variation.EnergyItems;
using ProceduralMass.Variation.VariationItems;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Sample building
        /// </summary>
        private void tsbSample_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog leaves everything untouched.
            if (ofdMulti.ShowDialog() != DialogResult.OK)
                return;

            MassBuilding[] buildings = new MassBuilding[ofdMulti.FileNames.Length];
            // Sorting gives a stable order, so buildings[k] and fileNames[k] describe the same
            // file and the indices returned by the sampler map straight back to names.
            string[] fileNames = ofdMulti.FileNames.OrderBy(f => f).ToArray();
            int iTemp = 0;
            foreach (string sTemp in fileNames)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sTemp);

                XmlNode root = doc.DocumentElement;

                // Only the first child of the root is read, so a file holding several buildings
                // contributes just its first.
                buildings[iTemp] = MassBuilding.Load(root.ChildNodes[0], sTemp);

                iTemp++;
            }
          
            // selKeys are indices into buildings, and so into fileNames.
            PSymmMatrix psymm =ClusterVariation.Distance(buildings);
            int[] selKeys = ClusterVariation.Sample(psymm, 11, 0);                                  /// The number of samples
         
            // The Sample folder sits in the directory of the selected files, taken from
            // ofdMulti.FileName.
            if (!Directory.Exists(Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), "Sample"))) Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), "Sample"));
           
            // Emptying the folder first leaves only this run's picks, and File.Copy without
            // overwrite would otherwise throw on any name already there.
            string[] files = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), "Sample"));
            foreach (string f in files)
                File.Delete(f);

            for (int i=0; i<selKeys.Length; i++)
            {
                // Each chosen design is expected to have its .xml, _3D.png and _TopView.png side
                // by side; a missing image makes File.Copy throw and stops the remaining copies.
                File.Copy(
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + ".xml"),
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), @"Sample\" + Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + ".xml"));

                File.Copy(
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + "_3D.png"),
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), @"Sample\" + Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + "_3D.png"));

                File.Copy(
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + "_TopView.png"),
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), @"Sample\" + Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + "_TopView.png"));
            }
        }

        private void tsbRandomVariation_Click(object sender, EventArgs e)
        {
            /// Parameter
            renderShadow = true;
            UpdateShadowMap(false);

            // Clearing Items first means the energy cgo evaluates comes only from hi, ai and ti.
            cgo.Buildings = allBuildings;
            cgo.Parcels = parcels;
            cgo.Items.Clear();
            cgo.Items.Add(hi);
            cgo.Items.Add(ai);
            cgo.Items.Add(ti);

            ai.TargetRatio = 0.6f;

            ti.IsHardConstraint = true;
            ti.ThicknessMin = 0.3f;
            ti.ThicknessMax = 1.5f;

            // Events are cleared before InitCGOEvent attaches its handlers, so pressing the button
            // again does not add a second set.
            cgo.ClearAllEvent();
            InitCGOEvent(true, true, false, false);

            rv.Optimization = cgo;

            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
               
                System.Diagnostics.Stopwatch a = new System.Diagnostics.Stopwatch();
                a.Start();
                /////// Load energy///////////////////////////////////////////////////////////
                float[] normalizedEnergy = new float[allBuildings.Count];
                // With one building and a value in tstbEnergy, that value is the target; otherwise
                // Target.txt beside the save file must hold one float per building, one per line,
                // and a short file makes float.Parse fail on the null line.
                if (allBuildings.Count == 1 && !string.IsNullOrEmpty(tstbEnergy.Text))
                    normalizedEnergy[0] = float.Parse(tstbEnergy.Text);
                else
                {
                    using (StreamReader reader = new StreamReader(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), "Target.txt")))
                    {
                        for (int i = 0; i < normalizedEnergy.Length; i++)
                            normalizedEnergy[i] = float.Parse(reader.ReadLine());
                    }
                }
  
                ///////////////////////////////////////////////////////////////////////////

                double[] totalEnergies = new double[allBuildings.Count];
                double[][] variables = new double[allBuildings.Count][];
               
                UpdateShadowMap(false);

                // Only building 0 and parcel 0 are set up here, so only index 0 of totalEnergies
                // and variables gets filled.
                rv.BuildingIndex = 0;
                hi.Building = allBuildings[0];
                ai.Building = allBuildings[0];
                // The parcel area is shared by ai and by the hi weight below.
                float parcelArea = parcels[0].Area();
                hi.PrepareExpression();
                ai.TargetRatio = 0.6f;
                ai.ParcelArea = parcelArea;
                ai.BaseOnly = true;
                ai.GenerateExpression();
                ai.GenerateGradient();
                ai.GenerateHessian();
                // The shadows shown on the top view are those si computes for building 0.
                si.Building = allBuildings[0];
                si.Shadow = shadowsByBuilding[0];
                si.InnerShadows = shadowsInner[0];
                si.TotalArea = shadowsTotalArea[0];
                si.GenerateExpression();
                // The actual shadow computed for building 0 is appended to
                // shadowsByBuildingActual.
                shadowsByBuildingActual.Add(si.ShadowActual);

              

                /// Set weight
                hi.Weight = float.Parse(tstbParam1.Text) * 5f / (float)Math.Pow(allBuildings[0].Shapes.Average(ms => ms.Height) * parcelArea, 1d / 3d);
               
                // hi.Weight above is tstbParam1 times 5 over the cube root of average shape height
                // times parcel area: height 30 and area 900 give a cube root of 30, so a parameter
                // of 1 yields a weight of about 0.167.
                ai.Weight = float.Parse(tstbParam2.Text) * 1f;
              
               
                // ti's expression is built after the weights are set and before the energy is
                // read, so all three items are ready for CalCurrentTotalEnergy.
                ti.Building = allBuildings[0];
                ti.GenerateExpression();
                // The starting energy and rv.GetX() are recorded for building 0 before generation.
                totalEnergies[0] = cgo.CalCurrentTotalEnergy(false);
                variables[0] = rv.GetX();
                rv.BuildingIndex = 0;
                // The normalized target n is mapped to 3n − 1: 0 gives −1, 0.5 gives 0.5 and 1
                // gives 2.
                rv.TargetEnergy = normalizedEnergy[0] * 3-1f;
             
                rv.MinLength = 1.5;
                rv.MaxLength = 2.6f;

                // Generate returns the list of buildings that is saved below.
                List<MassBuilding> result = rv.Generate(10000000);
              
                for (int i = 0; i < result.Count; i++)
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNode docNode = doc.AppendChild(doc.CreateElement("MassBuildings"));
                    docNode.AppendChild(result[i].Save(doc, sfdSave.FileName));
                    // Outputs are named after the save file with a two-digit suffix, such as
                    // name_00.xml and name_01.xml; index 100 onward gets three digits.
                    doc.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + ".xml");
                }

                a.Stop();
                // The elapsed seconds are appended directly after "Finished!".
                MessageBox.Show("Finished!"+ a.Elapsed.TotalSeconds.ToString());
            }
        }
    

        private void tsbBuildingToTxt_Click(object sender, EventArgs e)
        {
            if (ofdMulti.ShowDialog() != DialogResult.OK)
                return;

            foreach (string fileStr2 in ofdMulti.FileNames)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileStr2);

                XmlNode root = doc.DocumentElement;
                // A root with one child writes name.txt; any other count writes name_j.txt per
                // child, and a root with no children writes nothing.
                if (root.ChildNodes.Count == 1)
                {
                    MassBuilding building = MassBuilding.Load(root.ChildNodes[0], fileStr2);
                    using (StreamWriter writer = new StreamWriter(Path.Combine(
                        Path.GetDirectoryName(fileStr2),
                        Path.GetFileNameWithoutExtension(fileStr2) + ".txt")))
                    {
                        // The first line counts only MassRectangle shapes, and only those get a
                        // row, so the count always matches the rows: X, Y, Size1, Size2, Rotation
                        // and Floors, tab-separated.
                        writer.WriteLine("{0}", building.Shapes.Count(ms => ms is MassRectangle));

                        foreach (MassShape ms in building.Shapes)
                        {
                            MassRectangle msr = ms as MassRectangle;
                            if (msr != null)
                                writer.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", msr.X, msr.Y, msr.Size1, msr.Size2, msr.Rotation, msr.Floors);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < root.ChildNodes.Count; j++)
                    {
                        MassBuilding building = MassBuilding.Load(root.ChildNodes[j], fileStr2);
                        using (StreamWriter writer = new StreamWriter(Path.Combine(
                       Path.GetDirectoryName(fileStr2),
                       Path.GetFileNameWithoutExtension(fileStr2) + string.Format("_{0}.txt", j))))
                        {
                            // Same layout as the single-building case, one text file per child.
                            writer.WriteLine("{0}", building.Shapes.Count(ms => ms is MassRectangle));

                            foreach (MassShape ms in building.Shapes)
                            {
                                MassRectangle msr = ms as MassRectangle;
                                if (msr != null)
                                    writer.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", msr.X, msr.Y, msr.Size1, msr.Size2, msr.Rotation, msr.Floors);
                            }
                        }
                    }
                }
            }
        }
        
        private void tsbFindNewVariation_Click(object sender, EventArgs e)
        {
            if (ofdMulti.ShowDialog() != DialogResult.OK)
                return;

            // A fresh list holds the first building of each selected file.
            varInter.Buildings = new List<MassBuilding>();
            foreach (string fileStr in ofdMulti.FileNames)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileStr);

                XmlNode root = doc.DocumentElement;
                MassBuilding building = MassBuilding.Load(root.ChildNodes[0], fileStr);
                varInter.Buildings.Add(building);
            }

            // The building now shown is the base, and goal.txt must sit in the selected files'
            // directory.
            varInter.Original = allBuildings[0];
            List<VariationGoal> goal = VariationInterpolation.LoadGoal(Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), "goal.txt"));

            var result = varInter.InterpolateWithGoal(goal);


            // The view is replaced by the single interpolated building.
            allBuildings.Clear();
            allBuildings.Add(result);
            UpdateViewer();
        }

        private void tsbValid_Click(object sender, EventArgs e)
        {
            // Three dialogs in order pick the first and second reference files and then the
            // designs to test; cancelling any of them stops before testing.
            if (ofdOpen.ShowDialog() != DialogResult.OK)
                return;
            string validT = ofdOpen.FileName;
            if (ofdOpen.ShowDialog() != DialogResult.OK)
                return;
            string validA = ofdOpen.FileName;
            if (ofdMulti.ShowDialog() != DialogResult.OK)
                return;
            foreach (string f in ofdMulti.FileNames)
            {
                // temp.txt is relative to the working directory and is rewritten for each file,
                // then read back straight away.
                CommandLine.TestValid(f, validT, validA, "temp.txt");
                using (StreamReader reader = new StreamReader("temp.txt"))
                {
                    // A file whose first line reads "False" (CommandLine writes bool.ToString())
                    // marks an invalid design, and its path is shown.
                    if (reader.ReadLine() == bool.FalseString)
                        MessageBox.Show(f);
                }
            }

            UpdateViewer();

        }

        private void tsbGetInfo_Click(object sender, EventArgs e)
        {
            // The view is replaced by the form's building before measuring.
            allBuildings.Clear();
            allBuildings.Add(building);
            UnionShape union = new UnionShape();
            union.Building = allBuildings[0];
            // Only the first boundary of the union is used; its area over the parcel 0 area gives
            // the coverage ratio.
            Tuple<PointF[][], bool[]> total = union.GetBoundaryUnion(true)[0];
            float area = Utility.Geometry.Area.CalArea(total.Item1, total.Item2);
            float ratio = area / parcels[0].Area();

            ThicknessItem ti = new ThicknessItem();
            ti.Building = allBuildings[0];
            // TowerStart defaults to 10 unless the parcel config has a Tower node, whose Value
            // attribute then wins.
            ti.TowerStart = 10;
            if (parcels[0].ConfigNode != null)
            {
                XmlNode temp = parcels[0].ConfigNode.SelectSingleNode("Tower");
                if (temp != null)
                    ti.TowerStart = XmlIO.GetAttributeInt(temp, "Value");
            }
            ti.GenerateExpression();

            // Max and Min on VisualLines throw when it is empty, whereas the tower figures below
            // fall back to 0 when TowerLines is empty.
            float thickLow100 = ti.VisualLines.Max(l=>l.Length);
           


            float thickLow0 = ti.VisualLines.Min(l=>l.Length);
            float thickHigh100 = ti.TowerLines.Count > 0 ? ti.TowerLines.Max(l => l.Length) : 0;
            float thickHigh0 = ti.TowerLines.Count > 0 ? ti.TowerLines.Min(l => l.Length) : 0;

            HeightRatioEnergyItem hreItem = new HeightRatioEnergyItem();
            hreItem.SetSample(allBuildings[0], parcels[0]);
            // The reported height figure is the item's Ratio divided by 1.2.
            float hr = hreItem.Ratio / 1.2f;
            // Lines shown in order are coverage, longest and shortest visual line, longest and
            // shortest tower line, and height ratio.
            MessageBox.Show(string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}", ratio, thickLow100, thickLow0, thickHigh100, thickHigh0,hr));
        }

        private void tsbSampleSimiar_Click(object sender, EventArgs e)
        {
            if (ofdMulti.ShowDialog() != DialogResult.OK)
                return;

            MassBuilding[] buildings = new MassBuilding[ofdMulti.FileNames.Length];
            string[] fileNames = ofdMulti.FileNames.OrderBy(f => f).ToArray();
            int iTemp = 0;
            foreach (string sTemp in fileNames)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sTemp);

                XmlNode root = doc.DocumentElement;

                buildings[iTemp] = MassBuilding.Load(root.ChildNodes[0], sTemp);

                iTemp++;
            }

            PSymmMatrix psymm = ClusterVariation.Distance(buildings);
            // SampleSimilar is called with 10 and an empty index array.
            int[] selKeys = ClusterVariation.SampleSimilar(psymm, 10, new int[0]);

            // Unlike tsbSample_Click, the Sample folder is neither created nor emptied here, so it
            // must already exist and hold none of these names, or File.Copy throws.
            for (int i = 0; i < selKeys.Length; i++)
            {
                File.Copy(
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + ".xml"),
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), @"Sample\" + Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + ".xml"));

                File.Copy(
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + "_3D.png"),
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), @"Sample\" + Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + "_3D.png"));

                File.Copy(
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + "_TopView.png"),
                    Path.Combine(Path.GetDirectoryName(ofdMulti.FileName), @"Sample\" + Path.GetFileNameWithoutExtension(fileNames[selKeys[i]]) + "_TopView.png"));
            }
        }
    }
}
