/*
 * Runs a ten-run batch that builds city massing variants from three user-chosen XML files: a
 * catalogue of sample parcels, the target parcels, and sample mass buildings matched index by
 * index to the catalogue. Each run reseeds both random generators and logs the seeds. It then
 * picks a random catalogue sample for every target parcel, sets up the annealing energies from
 * that sample's config node or from config.ini, and generates one building per parcel. It saves
 * screenshots and an XML export, runs the constrained gradient optimization with per-building
 * parameters kept in the arrays filled during generation, and saves screenshots and XML again. The
 * arrays, allBuildings, parcels, sa, cgo and swot are shared form state, and the arrays must be
 * filled before Optimize runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using SlimDX;
using D3DViewer;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Editor;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;
using ProceduralMass.Variation.EnergyItems;


namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        #region private

        /// <summary>
        /// Cancelling any of the three dialogs ends the handler. If the second or third is
        /// cancelled, whatever was already loaded, including the replaced parcels field, stays in
        /// place.
        /// </summary>
        private void tsbCreateCity12_Click(object sender, EventArgs e)
        {
            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            XmlDocument xmdCB = new XmlDocument();
            xmdCB.Load(ofdOpen.FileName);
            // The catalogue parcels are only read from. A single random index later picks both a
            // catalogue parcel and its mass building, so the two lists must line up entry for
            // entry.
            List<Parcel> parcelsCB = Parcel.LoadList(xmdCB.DocumentElement);

            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            XmlDocument xmdCB2 = new XmlDocument();
            xmdCB2.Load(ofdOpen.FileName);
            // Replaces the form's current target parcels and shows them at once. Each entry
            // becomes one generated building per run.
            parcels = Parcel.LoadList(xmdCB2.DocumentElement);
            this.tsbShowParcel.Checked = true;
            VisualManager.ShowParcel = true;
            this.UpdateViewer();

            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Each child of the root element is loaded as one sample building. The list needs at
            // least as many entries as parcelsCB, because any catalogue index can be drawn.
            List<MassBuilding> massBuildingsCB = new List<MassBuilding>();
            XmlDocument xmdMB = new XmlDocument();
            xmdMB.Load(ofdOpen.FileName);
            XmlNode xndMB = xmdMB.DocumentElement;
            foreach (XmlNode xnd in xndMB.ChildNodes)
            {
                // From here on ofdOpen.FileName is this third file, so every output below is
                // written next to it and named after it.
                massBuildingsCB.Add(MassBuilding.Load(xnd, ofdOpen.FileName));
            }

            // Set once before the runs and not reset inside the loop.
            tei.BaseEnergy = 0.2f;

            // Seed.txt is rewritten on each click and gets one line per run: the run number, then
            // the two seeds tab-separated.
            using (StreamWriter swRandom = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), "Seed.txt")))
            {
                // Ten runs. The index is written as two digits, "00" to "09", in every output
                // name.
                for (int i = 0; i < 10; i ++)
                {
                    // Reset random
                    MassShape.ResetID(-1);
                    // The new seeds are drawn from the current generators and then used to replace
                    // them. Feeding a logged pair back in should reproduce that run, and flushing
                    // first keeps the line even if the run fails.
                    int seedSA = sa.rand.Next();
                    int seedRand = RandomGenerator.rand.Next();
                    swRandom.WriteLine("{0}:\t{1}\t{2}", i, seedSA, seedRand);
                    swRandom.Flush();
                    sa.rand = new Random(seedSA);
                    RandomGenerator.rand = new Random(seedRand);

                    // Init
                    allBuildings.Clear();
                    // The arrays are reallocated every run, so a slot stays 0 when the chosen
                    // sample has no matching energy. The optimization handler reads 0 as "use the
                    // default".
                    areaRatios = new float[parcels.Count];
                    thicknessMin = new float[parcels.Count];
                    thicknessMax = new float[parcels.Count];
                    heightRatio = new float[parcels.Count];

                    // Generate mass buildings for all parcels
                    using (StreamWriter swParcelIndex = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_Idx.txt"))
                    {
                        for (int j = 0; j < parcels.Count; j++)
                        {
                            // Random parcel
                            int randomIndex = sa.rand.Next(parcelsCB.Count);
                            swParcelIndex.WriteLine(randomIndex);
                            Parcel parcel = parcels[j];

                            // Get MassBuilding
                            MassBuilding mb = massBuildingsCB[randomIndex];

                            // Init Simulated annealing
                            Parcel parcelCB = parcelsCB[randomIndex];
                            // Only the list is cleared. The energy items are shared fields, so an
                            // item keeps its last weight and settings even when this parcel's
                            // configuration leaves it out.
                            sa.Energies.Clear();
                            if (parcelCB.ConfigNode != null)
                            {

                                // Each "Energy" child needs Name and Weight attributes. An unknown
                                // name adds nothing, and a name that appears twice adds the same
                                // item twice with the later weight.
                                XmlNodeList xnds = parcelCB.ConfigNode.SelectNodes("Energy");
                                foreach (XmlNode xnd in xnds)
                                {
                                    float weight = XmlIO.GetAttributeFloat(xnd, "Weight");
                                    string name = XmlIO.GetAttribute(xnd, "Name");
                                    if (name == "ShapeNumber")
                                    {
                                        snei.Weight = weight;
                                        sa.Energies.Add(snei);
                                    }
                                    else if (name == "BoundaryEdgeNumber")
                                    {
                                        benei.Weight = weight;
                                        sa.Energies.Add(benei);
                                    }
                                    else if (name == "OutlineHoleNumber")
                                    {
                                        ohnei.Weight = weight;
                                        // HoleWeight falls back to 0.5 when the attribute is
                                        // missing. The config.ini branch never sets it, so there
                                        // the last value stays.
                                        ohnei.HoleWeight = XmlIO.GetAttributeFloat(xnd, "HoleWeight", 0.5f);
                                        sa.Energies.Add(ohnei);
                                    }
                                    else if (name == "Height")
                                    {
                                        hei.Weight = weight;
                                        sa.Energies.Add(hei);
                                    }
                                    else if (name == "Rotation")
                                    {
                                        rei.Weight = weight;
                                        sa.Energies.Add(rei);
                                    }
                                    else if (name == "Parcel")
                                    {
                                        pei.Weight = weight;
                                        sa.Energies.Add(pei);
                                    }
                                    else if (name == "CourtyardNumber")
                                    {
                                        cnei.Weight = weight;
                                        sa.Energies.Add(cnei);
                                    }
                                    else if (name == "ConstructionLine")
                                    {
                                        clei.Weight = weight;
                                        sa.Energies.Add(clei);
                                    }
                                    else if (name == "Area")
                                    {
                                        aei.Weight = weight;
                                        sa.Energies.Add(aei);
                                    }
                                    else if (name == "Thickness")
                                    {
                                        tei.Weight = weight;
                                        sa.Energies.Add(tei);
                                    }
                                    else if (name == "HeightRatio")
                                    {
                                        hrei.Weight = weight;
                                        sa.Energies.Add(hrei);
                                    }
                                }

                            }
                            else
                            {
                                // config.ini is opened relative to the working directory and
                                // re-read for every parcel whose sample has no config node. Each
                                // line must be "Name<tab>Weight", and float.Parse uses the current
                                // culture.
                                using (StreamReader sr = new StreamReader("config.ini"))
                                {
                                    while (!sr.EndOfStream)
                                    {
                                        string row = sr.ReadLine();
                                        string[] kv = row.Split('\t');
                                        float weight = float.Parse(kv[1]);
                                        if (kv[0] == "ShapeNumber")
                                        {
                                            snei.Weight = weight;
                                            sa.Energies.Add(snei);
                                        }
                                        else if (kv[0] == "BoundaryEdgeNumber")
                                        {
                                            benei.Weight = weight;
                                            sa.Energies.Add(benei);
                                        }
                                        else if (kv[0] == "OutlineHoleNumber")
                                        {
                                            ohnei.Weight = weight;
                                            sa.Energies.Add(ohnei);
                                        }
                                        else if (kv[0] == "Height")
                                        {
                                            hei.Weight = weight;
                                            sa.Energies.Add(hei);
                                        }
                                        else if (kv[0] == "Rotation")
                                        {
                                            rei.Weight = weight;
                                            sa.Energies.Add(rei);
                                        }
                                        else if (kv[0] == "Parcel")
                                        {
                                            pei.Weight = weight;
                                            sa.Energies.Add(pei);
                                        }
                                        else if (kv[0] == "CourtyardNumber")
                                        {
                                            cnei.Weight = weight;
                                            sa.Energies.Add(cnei);
                                        }
                                        else if (kv[0] == "ConstructionLine")
                                        {
                                            clei.Weight = weight;
                                            sa.Energies.Add(clei);
                                        }
                                        else if (kv[0] == "Area")
                                        {
                                            aei.Weight = weight;
                                            sa.Energies.Add(aei);
                                        }
                                        else if (kv[0] == "Thickness")
                                        {
                                            tei.Weight = weight;
                                            sa.Energies.Add(tei);
                                        }
                                        else if (kv[0] == "HeightRatio")
                                        {
                                            hrei.Weight = weight;
                                            sa.Energies.Add(hrei);
                                        }
                                    }
                                }
                            }
                            // Called only after the energy list for this parcel is complete.
                            sa.SetSample(mb, parcelCB);

                            // Parameters
                            if (sa.Energies.Contains(aei))
                            {
                                areaRatios[j] = aei.Ratio;
                            }

                            if (sa.Energies.Contains(tei))
                            {
                                thicknessMin[j] = tei.Min;
                                thicknessMax[j] = tei.Max;
                            }

                            if (sa.Energies.Contains(hrei))
                            {
                                heightRatio[j] = hrei.Ratio;
                            }

                            // Generate mass building
                            MassBuilding mande = null;
                            // Repeats until Generate returns a building, with no limit on
                            // attempts.
                            while (mande == null)
                            {
                                mande = sa.Generate(parcel);
                            }
                            // Buildings are added in parcel order, so position j in allBuildings
                            // matches slot j of the parameter arrays.
                            allBuildings.Add(mande);

                            // Keeps the window responsive during the long loop and frees memory
                            // between parcels.
                            Application.DoEvents();
                            GC.Collect();
                        }
                    }

                    // Prep render for shadow
                    this.si.ForceRealValue = true;
                    this.renderShadow = true;
                    this.UpdateShadowMap(false); 

                    // Generate screenshot for simulated annealing
                    if (pcMass.Parent != null)
                    {
                        // The control is taken off its current parent before sw1 hosts it. The
                        // same swap happens again for the 3D viewer and after optimization.
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    this.sw1.SetContent(pcMass);
                    this.SetCanvasMode(CanvasMode.Normal);
                    Bitmap bp2D = new Bitmap(pcMass.Width, pcMass.Height);
                    this.UpdateViewer();
                    // "_1" marks output taken before optimization, and "_2" marks output taken
                    // after it.
                    pcMass.DrawToBitmap(bp2D, pcMass.Bounds);
                    bp2D.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1_TopView.png");
                    bp2D.Dispose();

                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    this.sw1.SetContent(d3dvMass);
                    this.UpdateViewer();
                    Bitmap bp3D = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bp3D, d3dvMass.Bounds);
                    bp3D.Dispose();
                    // The saved 3D image is the one ScreenCapture produces, not the bitmap above.
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1_3D.png");

                    // Export Midres model for simultaed annealing
                    XmlDocument xmlExport1 = new XmlDocument();
                    // The root "MassBuildings" has one child per building, the same layout read
                    // for the third input file.
                    XmlNode xRootExport1 = xmlExport1.AppendChild(xmlExport1.CreateElement("MassBuildings"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        xRootExport1.AppendChild(mb.Save(xmlExport1, ofdOpen.FileName));
                    }
                    xmlExport1.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1.xml");


                    Application.DoEvents();
                    GC.Collect();



                    // CGO state
                    this.cgo.Buildings = allBuildings;
                    this.cgo.Parcels = parcels;
                    // Cleared first so the six items are not added again on later runs.
                    this.cgo.Items.Clear();
                    this.cgo.Items.Add(this.hi);
                    this.cgo.Items.Add(this.ai);
                    this.cgo.Items.Add(this.ci);
                    this.cgo.Items.Add(this.si);
                    this.cgo.Items.Add(this.ti);
                    this.cgo.Items.Add(this.hri);

                    this.ti.IsHardConstraint = true;

                    // All handlers are attached after this call on every run.
                    this.cgo.ClearAllEvent();
                    // Loads each building's stored parameters before its step, or a default when
                    // the slot is 0. For example, a sample without an Area energy leaves
                    // areaRatios[j] at 0, so TargetRatio becomes 0.6. The thickness defaults are
                    // 0.3 to 1.2, and the height ratio default is 10.
                    this.cgo.BeforeEachStepBuilding += delegate(object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg)
                    {
                        // Set parameters
                        if (areaRatios[arg.Building] > 0)
                        {
                            this.ai.TargetRatio = areaRatios[arg.Building];
                        }
                        else
                        {
                            this.ai.TargetRatio = 0.6f;
                        }

                        if (thicknessMin[arg.Building] > 0)
                        {
                            this.ti.ThicknessMin = thicknessMin[arg.Building];
                        }
                        else
                        {
                            this.ti.ThicknessMin = 0.3f;
                        }

                        if (thicknessMax[arg.Building] > 0)
                        {
                            this.ti.ThicknessMax = thicknessMax[arg.Building];
                        }
                        else
                        {
                            this.ti.ThicknessMax = 1.2f;
                        }

                        if (heightRatio[arg.Building] > 0)
                        {
                            this.hri.Ratio = heightRatio[arg.Building];
                        }
                        else
                        {
                            this.hri.Ratio = 10.0f;
                        }


                    };
                    // Placed between the two handlers. Handlers run in the order they were
                    // attached, so parameters are set first and the weights change last.
                    this.InitCGOEvent(true, false, true, false);
                    // Multiplies the weights on every building step by the numbers typed in the
                    // toolbar, so the effect compounds. For example, 1.1 over ten steps scales the
                    // weight by about 2.59. The shadow and height-ratio factors of 1.0 leave those
                    // weights unchanged. float.Parse throws if a box does not hold a number.
                    this.cgo.BeforeEachStepBuilding += delegate(object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg)
                    {
                        // Step up the weight of the energyItem
                        hi.Weight *= float.Parse(tstbParam1.Text);
                        ai.Weight *= float.Parse(tstbParam2.Text);
                        ci.Weight *= float.Parse(tstbParam3.Text);
                        si.Weight *= 1.0f;
                        hri.Weight *= 1.0f;
                    };

                    // Log energy function
                    swot = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_Function.csv");
                    for (int building = 0; building < allBuildings.Count; building++)
                    {
                        swot.Write("Heat_B" + building.ToString());
                        swot.Write(",");
                        swot.Write("Area_B" + building.ToString());
                        swot.Write(",");
                        swot.Write("Courtyard_B" + building.ToString());
                        swot.Write(",");
                        swot.Write("Shadow_B" + building.ToString());
                        swot.Write(",");
                        swot.Write("HeightRatio_B" + building.ToString());
                        swot.Write(",");
                        swot.Write("Overall_B" + building.ToString());

                        if (building != (allBuildings.Count - 1))
                        {
                            swot.Write(",");
                        }
                        else
                        {
                            swot.Write("\r\n");
                        }
                    }

                    // Optimize out the hard constraint
                    this.cgo.Optimize();

                    // Log energy function
                    swot.Close();
                    swot = null;

                    // Generate screenshot for optimization
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    this.sw1.SetContent(pcMass);
                    this.SetCanvasMode(CanvasMode.Normal);
                    Bitmap bx2D = new Bitmap(pcMass.Width, pcMass.Height);
                    this.UpdateViewer();
                    pcMass.DrawToBitmap(bx2D, pcMass.Bounds);
                    // Top view after optimization, named like "city_03_2_TopView.png".
                    bx2D.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2_TopView.png");
                    bx2D.Dispose();

                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    this.sw1.SetContent(d3dvMass);
                    this.UpdateViewer();
                    Bitmap bx3D = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bx3D, d3dvMass.Bounds);
                    bx3D.Dispose();
                    // 3D view after optimization, saved through ScreenCapture like the first
                    // capture.
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2_3D.png");

                    // Export Midres model for record purpose
                    XmlDocument xmlExport2 = new XmlDocument();
                    XmlNode xRootExport2 = xmlExport2.AppendChild(xmlExport2.CreateElement("MassBuildings"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        xRootExport2.AppendChild(mb.Save(xmlExport2, ofdOpen.FileName));
                    }
                    // The optimized buildings are saved in the same layout as the "_1" export, so
                    // the two can be compared.
                    xmlExport2.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2.xml");


                    // Frees memory and handles pending window messages before the next seeded run.
                    Application.DoEvents();
                    GC.Collect();
                }
            }


        }


        #endregion
    }
}
