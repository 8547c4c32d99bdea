/*
 * Runs a batch that builds a high-rise city layout and snapshots it before and after optimization,
 * plus a button that snaps the first building to its parcel. The batch handler asks for three XML
 * files in turn: sample parcels, target lots, and seed buildings that pair by index with the
 * sample parcels. For each of ten seed runs it reseeds both random generators, fills every target
 * lot with a building generated from a randomly picked sample, then hands all buildings and lots
 * to the constrained gradient optimizer. Images, XML and CSV files are written next to the
 * building file at each stage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Only the first three dialogs can abort the batch, and each returns early on anything but
        /// OK. Cancelling the third still leaves the new lots loaded and shown. Every output path
        /// is built from ofdOpen.FileName after the third dialog, so all files land beside the
        /// seed-building file and share its base name. For example, "city.xml" with seed run 3
        /// gives "city_03_Idx.txt", "city_03_1.xml" and "city_03_2.xml".
        /// </summary>
        private void tsbCreateCityHigh_Click(object sender, System.EventArgs e)
        {
            if (ofdOpen.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            System.Xml.XmlDocument xmlParcel = new System.Xml.XmlDocument();
            xmlParcel.Load(ofdOpen.FileName);
            // These sample parcels are kept in a local list and only used as templates. Index k
            // here goes with entry k of buildingsSeed.
            List<Parcel> parcelConfigs = Parcel.LoadList(xmlParcel.DocumentElement);

            if (ofdOpen.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            System.Xml.XmlDocument xmlLot = new System.Xml.XmlDocument();
            xmlLot.Load(ofdOpen.FileName);
            // These lots go into the form-level parcels field. Buildings are generated for them
            // and the optimizer works on them, so allBuildings[i] ends up on parcels[i].
            parcels = Parcel.LoadList(xmlLot.DocumentElement);

            tsbShowParcel.Checked = true;
            Common.VisualManager.ShowParcel = true;
            UpdateViewer();

            if (ofdOpen.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            List<MassBuilding> buildingsSeed = new List<MassBuilding>();
            System.Xml.XmlDocument xmlBuilding = new System.Xml.XmlDocument();
            xmlBuilding.Load(ofdOpen.FileName);
            System.Xml.XmlNode xmlBuildings = xmlBuilding.DocumentElement;
            foreach (System.Xml.XmlNode xmlBase in xmlBuildings.ChildNodes)
            {
                // Every child of the root element becomes one seed building, in document order.
                // That order must match the sample parcel list, because both lists are read with
                // the same random index.
                buildingsSeed.Add(MassBuilding.Load(xmlBase, ofdOpen.FileName));
            }

            /////////////////////////
            // initialization energies
            teiHigh.BaseEnergy = 0.2f;
            // Seed.txt gets one line per run, like "3:\t<seed1>\t<seed2>". Feeding those two seeds
            // back into the generators replays that run.
            using (System.IO.StreamWriter seedWriter = new System.IO.StreamWriter(
                System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(ofdOpen.FileName), "Seed.txt")))
            {
                // Each run is independent: ID counter, buildings, per-lot arrays and output files
                // all start fresh. Only the random state carries over, through the recorded seeds.
                for (int seedOpt = 0; seedOpt < 10; seedOpt++)
                {
                    // reset the base id of MassShape
                    ProceduralMass.Mass.MassShape.ResetID(-1);
                    ///////////////////////////
                    // generate the seed solutions
                    int randSeed1 = saHigh.rand.Next();
                    // Both seeds are drawn from the generators' current state before those
                    // generators are replaced. Each run is therefore seeded from the run before
                    // it.
                    int randSeed2 = ProceduralMass.Utility.RandomGenerator.rand.Next();
                    seedWriter.WriteLine("{0}:\t{1}\t{2}", seedOpt, randSeed1, randSeed2);
                    // The flush puts each seed pair on disk at once, so it survives even if a
                    // later step of the run throws.
                    seedWriter.Flush();

                    saHigh.rand = new Random(randSeed1);
                    // The generation and optimization code reads these shared generators.
                    // Replacing them here makes the rest of the run depend only on the two
                    // recorded seeds.
                    ProceduralMass.Utility.RandomGenerator.rand = new Random(randSeed2);

                    allBuildings.Clear();
                    // The five per-lot arrays start at zero. Zero means "no value from the
                    // sample", and the optimizer handler below swaps in a default for any entry
                    // that is not above zero.
                    areaBaseRatios = new float[parcels.Count];
                    areaTowerRatios = new float[parcels.Count];
                    thicknessMin = new float[parcels.Count];
                    thicknessMax = new float[parcels.Count];
                    heightRatio = new float[parcels.Count];
                    using (System.IO.StreamWriter idWriter = new System.IO.StreamWriter(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(ofdOpen.FileName),
                            System.IO.Path.GetFileNameWithoutExtension(ofdOpen.FileName)) +
                        "_" + seedOpt.ToString("00") + "_Idx.txt"))
                    {
                        // Each index drawn here is written to the _Idx file, one per lot in lot
                        // order. This records which sample template each lot used.
                        for (int i = 0; i < parcels.Count; i++)
                        {
                            // The upper bound is parcelConfigs.Count. For example, with 4 samples
                            // idx is 0 to 3, so buildingsSeed needs at least that many entries.
                            int idx = saHigh.rand.Next(parcelConfigs.Count);
                            idWriter.WriteLine(idx);

                            Parcel oldParcel = parcels[i];
                            MassBuilding oldBuilding = buildingsSeed[idx];
                            Parcel newParcel = parcelConfigs[idx];

                            // init weight and algorithms
                            saHigh.Energies.Clear();
                            // A sample with its own XML configuration uses its Energy child
                            // elements. Without one, the energies come from config.ini, opened by
                            // a relative path, so it is looked up in the process working
                            // directory.
                            if (newParcel.ConfigNode != null)
                            {
                                System.Xml.XmlNodeList xmlEnergyList =
                                    newParcel.ConfigNode.SelectNodes("Energy");
                                foreach (System.Xml.XmlElement xmlEnergy in xmlEnergyList)
                                {
                                    float weight = ProceduralMass.Utility.XmlIO.GetAttributeFloat(xmlEnergy, "Weight");
                                    string energyName = ProceduralMass.Utility.XmlIO.GetAttribute(xmlEnergy, "Name");
                                    // Names not listed here are skipped without error. A name that
                                    // appears twice calls Add again on the same object, and its
                                    // weight ends up as the last one read.
                                    if (energyName == "ShapeNumber")
                                    {
                                        sneiHigh.Weight = weight;
                                        saHigh.Energies.Add(sneiHigh);
                                    }
                                    else if (energyName == "BoundaryEdgeNumber")
                                    {
                                        beneiHigh.Weight = weight;
                                        saHigh.Energies.Add(beneiHigh);
                                    }
                                    else if (energyName == "OutlineHoleNumber")
                                    {
                                        ohneiHigh.Weight = weight;
                                        // HoleWeight falls back to 0.5 when the attribute is
                                        // absent.
                                        ohneiHigh.HoleWeight = ProceduralMass.Utility.XmlIO.GetAttributeFloat(xmlEnergy, "HoleWeight", 0.5f);
                                        saHigh.Energies.Add(ohneiHigh);
                                    }
                                    else if (energyName == "Height")
                                    {
                                        heiHigh.Weight = weight;
                                        saHigh.Energies.Add(heiHigh);
                                    }
                                    else if (energyName == "Parcel")
                                    {
                                        peiHigh.Weight = weight;
                                        saHigh.Energies.Add(peiHigh);
                                    }
                                    else if (energyName == "CourtyardNumber")
                                    {
                                        cneiHigh.Weight = weight;
                                        saHigh.Energies.Add(cneiHigh);
                                    }
                                    else if (energyName == "Area")
                                    {
                                        aeiHigh.Weight = weight;
                                        saHigh.Energies.Add(aeiHigh);
                                    }
                                    else if (energyName == "Thickness")
                                    {
                                        teiHigh.Weight = weight;
                                        saHigh.Energies.Add(teiHigh);
                                    }
                                    else if (energyName == "HeightRatio")
                                    {
                                        hreiHigh.Weight = weight;
                                        saHigh.Energies.Add(hreiHigh);
                                    }
                                }
                            }
                            else
                            {
                                using (System.IO.StreamReader sr = new System.IO.StreamReader("config.ini"))
                                {
                                    while (!sr.EndOfStream)
                                    {
                                        string line = sr.ReadLine();
                                        // Each config.ini line must look like "Name<TAB>number". A
                                        // line without a tab throws on recordArray[1], and
                                        // float.Parse reads the number with the current culture.
                                        string[] recordArray = line.Split('\t');
                                        float value = float.Parse(recordArray[1]);
                                        if (recordArray[0] == "ShapeNumber")
                                        {
                                            sneiHigh.Weight = value;
                                            saHigh.Energies.Add(sneiHigh);
                                        }
                                        else if (recordArray[0] == "BoundaryEdgeNumber")
                                        {
                                            beneiHigh.Weight = value;
                                            saHigh.Energies.Add(beneiHigh);
                                        }
                                        else if (recordArray[0] == "OutlineHoleNumber")
                                        {
                                            // Only Weight is set on this path, so
                                            // ohneiHigh.HoleWeight keeps whatever value the object
                                            // already has.
                                            ohneiHigh.Weight = value;
                                            saHigh.Energies.Add(ohneiHigh);
                                        }
                                        else if (recordArray[0] == "Height")
                                        {
                                            heiHigh.Weight = value;
                                            saHigh.Energies.Add(heiHigh);
                                        }
                                        else if (recordArray[0] == "Parcel")
                                        {
                                            peiHigh.Weight = value;
                                            saHigh.Energies.Add(peiHigh);
                                        }
                                        else if (recordArray[0] == "CourtyardNumber")
                                        {
                                            cneiHigh.Weight = value;
                                            saHigh.Energies.Add(cneiHigh);
                                        }
                                        else if (recordArray[0] == "Area")
                                        {
                                            aeiHigh.Weight = value;
                                            saHigh.Energies.Add(aeiHigh);
                                        }
                                        else if (recordArray[0] == "Thickness")
                                        {
                                            teiHigh.Weight = value;
                                            saHigh.Energies.Add(teiHigh);
                                        }
                                        else if (recordArray[0] == "HeightRatio")
                                        {
                                            hreiHigh.Weight = value;
                                            saHigh.Energies.Add(hreiHigh);
                                        }
                                    }
                                }
                            }
                            // SetSample takes the seed building and its paired sample parcel, so
                            // that saHigh.Generate can then build for the target lot. The ratio
                            // reads below come after this call and pick up whatever it leaves on
                            // the energy objects.
                            saHigh.SetSample(oldBuilding, newParcel);

                            // Values are copied only for energies active for this lot. Any other
                            // lot keeps zero in that slot and later gets the optimizer default.
                            if (saHigh.Energies.Contains(aeiHigh))
                            {
                                areaBaseRatios[i] = aeiHigh.BaseRatio;
                                areaTowerRatios[i] = aeiHigh.TowerRatio;
                            }
                            if (saHigh.Energies.Contains(teiHigh))
                            {
                                thicknessMin[i] = teiHigh.Min;
                                thicknessMax[i] = teiHigh.Max;
                            }
                            if (saHigh.Energies.Contains(hreiHigh))
                            {
                                heightRatio[i] = hreiHigh.Ratio;
                            }

                            MassBuilding newBuilding = null;
                            // Generate is retried until it returns a building. Each retry draws
                            // further values from the shared generators, and that is still
                            // reproducible from the recorded seeds.
                            while (newBuilding == null)
                            {
                                newBuilding = saHigh.Generate(oldParcel);
                            }
                            allBuildings.Add(newBuilding);
                            // DoEvents lets the window process pending messages between lots. The
                            // forced collection then frees memory left over from that lot's
                            // generation.
                            System.Windows.Forms.Application.DoEvents();
                            System.GC.Collect();
                        }
                    }

                    // The shadow item is switched to real values and the shadow map is rebuilt
                    // before the first captures.
                    si.ForceRealValue = true;
                    renderShadow = true;
                    UpdateShadowMap(false);

                    // The 2D canvas is detached from whatever container holds it and placed into
                    // sw1 in normal mode, so it can be drawn to a bitmap at its current size.
                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                    SetCanvasMode(Editor.CanvasMode.Normal);

                    // Stage 1 images (_1_) show the generated layout before optimization.
                    System.Drawing.Bitmap pmBitmap = new System.Drawing.Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(pmBitmap, pcMass.Bounds);
                    pmBitmap.Save(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(ofdOpen.FileName),
                            System.IO.Path.GetFileNameWithoutExtension(ofdOpen.FileName)) +
                        "_" + seedOpt.ToString("00") + "_1_TopView.png");
                    pmBitmap.Dispose();

                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    // The 3D view is swapped into the same container. Its saved image comes from
                    // ScreenCapture, not from the bitmap drawn just before.
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    pmBitmap = new System.Drawing.Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(pmBitmap, d3dvMass.Bounds);
                    pmBitmap.Dispose();
                    d3dvMass.ScreenCapture(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(ofdOpen.FileName),
                            System.IO.Path.GetFileNameWithoutExtension(ofdOpen.FileName)) +
                        "_" + seedOpt.ToString("00") + "_1_3D.png");

                    /////////////////////////
                    // save the intermediate results
                    System.Xml.XmlDocument xmlBuilding1 = new System.Xml.XmlDocument();
                    // The XML has a "MassBuildings" root with one child per building in lot order.
                    // Save gets the same file name that MassBuilding.Load was given, so the result
                    // can be reloaded the same way as the seed file.
                    System.Xml.XmlNode xmlBuildings1 = xmlBuilding1.AppendChild(xmlBuilding1.CreateElement("MassBuildings"));
                    foreach (MassBuilding building in allBuildings)
                    {
                        xmlBuildings1.AppendChild(building.Save(xmlBuilding1, ofdOpen.FileName));
                    }
                    xmlBuilding1.Save(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(ofdOpen.FileName),
                            System.IO.Path.GetFileNameWithoutExtension(ofdOpen.FileName)) +
                        "_" + seedOpt.ToString("00") + "_1.xml");
                    System.Windows.Forms.Application.DoEvents();
                    System.GC.Collect();

                    /////////////////////////
                    // start optimize
                    cgo.Buildings = allBuildings;
                    cgo.Parcels = parcels;
                    cgo.Items.Clear();
                    cgo.Items.Add(hi);
                    cgo.Items.Add(aiHigh);
                    cgo.Items.Add(ci);
                    cgo.Items.Add(si);
                    cgo.Items.Add(ti);
                    cgo.Items.Add(hri);
                    // Thickness is enforced as a hard constraint, and its bounds come from the
                    // per-lot arrays through the handler below.
                    ti.IsHardConstraint = true;
                    // Handlers are re-registered on every seed run. Clearing first drops the ones
                    // added during earlier runs, so they do not stack.
                    cgo.ClearAllEvent();

                    // arg.Building is used as an index into the per-lot arrays, which relies on
                    // buildings being in lot order. For example, a lot whose sample had no Area
                    // energy has areaBaseRatios at 0, so its target base ratio becomes 0.6.
                    cgo.BeforeEachStepBuilding += delegate(object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg)
                    {
                        if (areaBaseRatios[arg.Building] > 0) aiHigh.TargetBaseRatio = areaBaseRatios[arg.Building];
                        else aiHigh.TargetBaseRatio = 0.6f;
                        if (areaTowerRatios[arg.Building] > 0) aiHigh.TargetTowerRatio = areaTowerRatios[arg.Building];
                        else aiHigh.TargetTowerRatio = 0.3f;

                        if (thicknessMin[arg.Building] > 0) ti.ThicknessMin = thicknessMin[arg.Building];
                        else ti.ThicknessMin = 0.3f;
                        if (thicknessMax[arg.Building] > 0) ti.ThicknessMax = thicknessMax[arg.Building];
                        else ti.ThicknessMax = 1.2f;

                        if (heightRatio[arg.Building] > 0) hri.Ratio = heightRatio[arg.Building];
                        else hri.Ratio = 10;
                    };
                    // InitCGOEvent's handlers are registered after the per-lot targets and before
                    // the weight scaling. Handlers run in registration order, so scaling applies
                    // to whatever weights exist after those handlers have run.
                    InitCGOEvent(true, false, true, false);
                    cgo.BeforeEachStepBuilding += delegate(object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg)
                    {
                        // Before each building step, these three weights are multiplied by the
                        // numbers in the toolbar text boxes. Unless something resets them between
                        // steps, the factors compound: weight 1 with factor 2 reaches 8 after
                        // three steps. Text that is not a number makes float.Parse throw inside
                        // the optimizer.
                        hi.Weight *= float.Parse(tstbParam1.Text);
                        aiHigh.Weight *= float.Parse(tstbParam2.Text);
                        ci.Weight *= float.Parse(tstbParam3.Text);
                        si.Weight *= 1;
                        hri.Weight *= 1;
                    };

                    // swot is a form field rather than a local, so other methods of the form can
                    // reach it while Optimize runs. It is closed and set back to null right after.
                    swot = new System.IO.StreamWriter(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(ofdOpen.FileName),
                            System.IO.Path.GetFileNameWithoutExtension(ofdOpen.FileName)) +
                            "_" + seedOpt.ToString("00") + "_Function.csv");
                    // The header has six columns per building, separated by commas and ended with
                    // CRLF. For example, two buildings give 12 columns, Heat_B0 through
                    // Overall_B1. With no buildings, no header is written.
                    for (int i = 0; i < allBuildings.Count; i++)
                    {
                        swot.Write("Heat_B" + i.ToString());
                        swot.Write(",");
                        swot.Write("Area_B" + i.ToString());
                        swot.Write(",");
                        swot.Write("Courtyard_B" + i.ToString());
                        swot.Write(",");
                        swot.Write("Shadow_B" + i.ToString());
                        swot.Write(",");
                        swot.Write("HeightRatio_B" + i.ToString());
                        swot.Write(",");
                        swot.Write("Overall_B" + i.ToString());
                        if (i != allBuildings.Count - 1)
                            swot.Write(",");
                        else
                            swot.Write("\r\n");
                    }
                    // This is the step that changes the buildings between the stage 1 and stage 2
                    // outputs.
                    cgo.Optimize();
                    swot.Close();
                    swot = null;

                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                    SetCanvasMode(Editor.CanvasMode.Normal);

                    // Stage 2 images (_2_) repeat the stage 1 capture steps on the optimized
                    // layout.
                    pmBitmap = new System.Drawing.Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(pmBitmap, pcMass.Bounds);
                    pmBitmap.Save(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(ofdOpen.FileName),
                            System.IO.Path.GetFileNameWithoutExtension(ofdOpen.FileName)) +
                        "_" + seedOpt.ToString("00") + "_2_TopView.png");
                    pmBitmap.Dispose();

                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    pmBitmap = new System.Drawing.Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(pmBitmap, d3dvMass.Bounds);
                    pmBitmap.Dispose();
                    d3dvMass.ScreenCapture(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(ofdOpen.FileName),
                            System.IO.Path.GetFileNameWithoutExtension(ofdOpen.FileName)) +
                        "_" + seedOpt.ToString("00") + "_2_3D.png");

                    /////////////////////////
                    // save the intermediate results
                    System.Xml.XmlDocument xmlBuilding2 = new System.Xml.XmlDocument();
                    // The optimized buildings are saved in the same format as the stage 1 file,
                    // under the _2.xml name.
                    System.Xml.XmlNode xmlBuildings2 = xmlBuilding2.AppendChild(xmlBuilding2.CreateElement("MassBuildings"));
                    foreach (MassBuilding building in allBuildings)
                    {
                        xmlBuildings2.AppendChild(building.Save(xmlBuilding2, ofdOpen.FileName));
                    }
                    xmlBuilding2.Save(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(ofdOpen.FileName),
                            System.IO.Path.GetFileNameWithoutExtension(ofdOpen.FileName)) +
                        "_" + seedOpt.ToString("00") + "_2.xml");
                    System.Windows.Forms.Application.DoEvents();
                    System.GC.Collect();
                }
            }
        }

        /// <summary>
        /// Works only on the first building and first lot, so it throws when either list is empty.
        /// Corners are analysed and removed before snapping and regenerated after it, so SnapAll
        /// sees the building without its corner pieces.
        /// </summary>
        private void tsbSnapAll_Click(object sender, System.EventArgs e)
        {
            CornerGenerator cornerGenerator = new CornerGenerator();
            cornerGenerator.Building = allBuildings[0];
            cornerGenerator.Parcel = parcels[0];
            cornerGenerator.AnalysisParcel();
            cornerGenerator.RemoveCorner();

            // This uses the sa instance, not saHigh, and sets its sizeMax just before SnapAll.
            sa.sizeMax = 3;

            sa.SnapAll(allBuildings[0], parcels[0]);
            cornerGenerator.GenerateCorner();

            UpdateViewer();
        }
    }
}
