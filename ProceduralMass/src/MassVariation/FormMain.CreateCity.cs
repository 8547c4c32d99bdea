/*
 * Toolbar handlers that build a city of mass buildings in batches and then refine it.
 * tsbCreateCity asks for three XML files in turn: the basic parcel list, the parcel list and the
 * basic building list. It pairs them by index, generates one building per parcel through
 * sa.Generate, and writes images and an _NN_1.xml file beside the last file chosen. tsbCreateCity0
 * loads the same three files but only fills the per-parcel areaRatios, thicknessMin and
 * thicknessMax arrays. tsbCreateCity2 reloads each _NN_1.xml, runs cgo.Optimize with per-building
 * targets from those arrays, and writes _NN_2 outputs. tsbShrink runs cgo.OptimizeShrink on the
 * current buildings with fixed targets and shadows on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ProceduralMass.UI;
using System.IO;
using ProceduralMass.Common;
using System.Xml;
using ProceduralMass.Utility;
using ProceduralMass.Mass;
using ProceduralMass.Editor;
using ProceduralMass.Variation;
using System.Drawing.Printing;
using System.Diagnostics;
using ProceduralMass.Variation.VariationItems;
using ProceduralMass.Variation.EnergyItems;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        private void tsbCreateCity_Click(object sender, EventArgs e)
        {
            // The same ofdOpen dialog is shown three times, and cancelling any of them ends the
            // handler. ofdOpen.FileName is left pointing at the last file chosen, which sets where
            // every output of this handler and of tsbCreateCity2 is written.
            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            List<Parcel> basicParcels;
            XmlDocument doc0 = new XmlDocument();
            // XmlResolver is set to null on each document before Load, so external entities or
            // DTDs referenced by the chosen file are not fetched.
            doc0.XmlResolver = null;
            doc0.Load(ofdOpen.FileName);
            // The first file gives basicParcels. It is paired by index with parcels and
            // basicBuildings below, and each entry goes to sa.SetSample together with the matching
            // building.
            basicParcels = Parcel.LoadList(doc0.DocumentElement);

            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            XmlDocument doc1 = new XmlDocument();
            doc1.XmlResolver = null;
            doc1.Load(ofdOpen.FileName);
            // The second file replaces the parcels field. That field later sizes the per-parcel
            // arrays and is what tsbCreateCity2 hands to cgo.Parcels.
            parcels = Parcel.LoadList(doc1.DocumentElement);
            tsbShowParcel.Checked = true;
            VisualManager.ShowParcel = true;
            // Turning parcel display on and refreshing here shows the loaded parcels before the
            // third dialog opens.
            UpdateViewer();
            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            List<MassBuilding> basicBuildings = new List<MassBuilding>();
            XmlDocument doc2 = new XmlDocument();
            doc2.XmlResolver = null;
            doc2.Load(ofdOpen.FileName);
            XmlNode node2 = doc2.DocumentElement;
            // Each child element of the root becomes one MassBuilding, in document order, so
            // basicBuildings[j] pairs with basicParcels[j].
            foreach (XmlNode child in node2.ChildNodes)
            {
                basicBuildings.Add(MassBuilding.Load(child, ofdOpen.FileName));
            }

            //generate
            tei.BaseEnergy = 0.2f;
            // start.txt, holding the word start, is written beside the last chosen file before
            // generation begins and is overwritten on each run.
            using (StreamWriter t = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), "start.txt")))
            {
                t.Write("start");
            }
            // Seed.txt gets one tab-separated line per pass: the index, then the two seeds. Each
            // line is flushed at once, so it is on disk even if generation later throws.
            using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), "Seed.txt")))
            {
                float weight;
                string name;
                // The outer loop runs a single pass, i = 0, so this handler produces only the
                // _00_1 files, while tsbCreateCity2 probes indices 0 to 9.
                for (int i = 0; i < 1; i++)
                {
                    // MassShape.ResetID runs at the start of each pass, before any building is
                    // generated.
                    MassShape.ResetID();
                    int seed_i = sa.rand.Next();
                    int seed_j = RandomGenerator.rand.Next();
                    // The seeds drawn above are replaced by the fixed values assigned here. Those
                    // are what is logged and used to reseed sa.rand and RandomGenerator.rand, so
                    // both generators restart from the same state on every run.
                    seed_i = 1458792478;
                    seed_j = 44265588;
                    sw.WriteLine("{0}:\t{1}\t{2}", i, seed_i, seed_j);
                    sw.Flush();
                    sa.rand = new Random(seed_i);
                    RandomGenerator.rand = new Random(seed_j);
                    // allBuildings and the three per-parcel arrays are rebuilt at the start of
                    // each pass. The arrays are sized by parcels.Count, so entries for parcels
                    // beyond the paired range stay 0.
                    allBuildings.Clear();
                    areaRatios = new float[parcels.Count];
                    thicknessMin = new float[parcels.Count];
                    thicknessMax = new float[parcels.Count];
                    // Only the first min(parcels, basicParcels, basicBuildings) indices are
                    // processed. For example, 12 parcels, 10 basic parcels and 11 buildings give j
                    // = 0..9, leaving areaRatios[10] and [11] at 0, which tsbCreateCity2 treats as
                    // "use the default".
                    for (int j = 0; j < Math.Min(Math.Min(parcels.Count, basicParcels.Count), basicBuildings.Count); j++)
                    {
                        Parcel parcel = parcels[j];
                        MassBuilding mb = basicBuildings[j];
                        Parcel basicParcel = basicParcels[j];
                        // sa.Energies is cleared for every parcel, so each parcel's energy set
                        // comes only from its own ConfigNode or from config.ini.
                        sa.Energies.Clear();
                        // Energy settings come from the parcel's own ConfigNode when it has one;
                        // otherwise config.ini is read from the working directory.
                        if (parcel.ConfigNode != null)
                        {
                            // Each Energy child names one of ten known terms, and its Weight
                            // attribute is copied onto the matching shared item before that item
                            // is added to sa.Energies. Names that match none of them are ignored,
                            // and a name repeated in the list leaves the last weight read on the
                            // item.
                            XmlNodeList energies = parcel.ConfigNode.SelectNodes("Energy");
                            foreach (XmlNode energyNode in energies)
                            {
                                weight = XmlIO.GetAttributeFloat(energyNode, "Weight");
                                name = XmlIO.GetAttribute(energyNode, "Name");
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
                                    // Only this term takes a second attribute, HoleWeight, with
                                    // 0.5f passed as the default.
                                    ohnei.HoleWeight = XmlIO.GetAttributeFloat(energyNode, "HoleWeight", 0.5f);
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
                            }
                        }
                        else
                        {
                            // Each line of config.ini holds a name, a tab, then the weight. A line
                            // with no tab makes ss[1] throw IndexOutOfRangeException, and a
                            // non-numeric weight makes float.Parse throw; either ends the whole
                            // handler.
                            using (StreamReader configFile = new StreamReader("config.ini"))
                            {
                                while (!configFile.EndOfStream)
                                {
                                    string line = configFile.ReadLine();
                                    string[] ss = line.Split('\t');
                                    float wi = float.Parse(ss[1]);
                                    if (ss[0] == "ShapeNumber")
                                    {
                                        snei.Weight = wi;
                                        sa.Energies.Add(snei);
                                    }
                                    else if (ss[0] == "BoundaryEdgeNumber")
                                    {
                                        benei.Weight = wi;
                                        sa.Energies.Add(benei);
                                    }
                                    else if (ss[0] == "OutlineHoleNumber")
                                    {
                                        // Unlike the XML path, this branch does not set
                                        // HoleWeight, so ohnei keeps whatever HoleWeight an
                                        // earlier parcel set.
                                        ohnei.Weight = wi;
                                        sa.Energies.Add(ohnei);
                                    }
                                    else if (ss[0] == "Height")
                                    {
                                        hei.Weight = wi;
                                        sa.Energies.Add(hei);
                                    }
                                    else if (ss[0] == "Rotation")
                                    {
                                        rei.Weight = wi;
                                        sa.Energies.Add(rei);
                                    }
                                    else if (ss[0] == "Parcel")
                                    {
                                        pei.Weight = wi;
                                        sa.Energies.Add(pei);
                                    }
                                    else if (ss[0] == "CourtyardNumber")
                                    {
                                        cnei.Weight = wi;
                                        sa.Energies.Add(cnei);
                                    }
                                    else if (ss[0] == "ConstructionLine")
                                    {
                                        clei.Weight = wi;
                                        sa.Energies.Add(clei);
                                    }
                                    else if (ss[0] == "Area")
                                    {
                                        aei.Weight = wi;
                                        sa.Energies.Add(aei);
                                    }
                                    else if (ss[0] == "Thickness")
                                    {
                                        tei.Weight = wi;
                                        sa.Energies.Add(tei);
                                    }
                                }
                            }
                        }

                        // sa.SetSample gets the basic building and basic parcel of the same index,
                        // while sa.Generate below gets the parcel from the second file.
                        sa.SetSample(mb, basicParcel);
                        // The area ratio and thickness limits are recorded only when those terms
                        // are active for this parcel, and are read after SetSample has run.
                        // Otherwise the entry stays 0, and tsbCreateCity2 falls back to 0.6, 0.3
                        // and 1.2.
                        if (sa.Energies.Contains(aei))
                        {
                            areaRatios[j] = aei.Ratio;
                        }
                        if (sa.Energies.Contains(tei))
                        {
                            thicknessMin[j] = tei.Min;
                            thicknessMax[j] = tei.Max;
                        }
                        MassBuilding ugeneratebuilding = null;
                        // Generation is retried until sa.Generate returns a building, with no
                        // limit on attempts. Each attempt appends its elapsed milliseconds as an
                        // All: line to time.txt, whose path is set on sa.timefile before the call.
                        while (ugeneratebuilding == null)
                        {
                            Stopwatch sw1 = new Stopwatch();
                            sw1.Start();
                            sa.timefile = Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), "time.txt");
                            ugeneratebuilding = sa.Generate(parcel);
                            sw1.Stop();
                            using (StreamWriter sw2 = new StreamWriter(sa.timefile, true))
                            {
                                sw2.WriteLine("All:{0}", sw1.ElapsedMilliseconds);
                            }
                        }

                        // Buildings are appended in parcel order, so the saved XML lists them by
                        // parcel index.
                        allBuildings.Add(ugeneratebuilding);
                        // The whole batch runs on the UI thread. Application.DoEvents lets the
                        // window process pending messages between parcels, and GC.Collect then
                        // forces a full collection.
                        Application.DoEvents();
                        GC.Collect();
                    }
                    // The plan view control is detached from its current parent before it is
                    // placed with sw1.SetContent. UpdateViewer runs before DrawToBitmap so the
                    // capture shows the new buildings.
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    sw1.SetContent(pcMass);
                    SetCanvasMode(CanvasMode.Normal);
                    Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    // Output names join the folder and base name of the last chosen file with the
                    // pass index and a suffix. For city.xml and i = 0 this writes
                    // city_00_1_TopView.png next to it.
                    bmp.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1_TopView.png");
                    bmp.Dispose();
                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    // The bitmap drawn from the 3D control is disposed without being written; the
                    // 3D image file comes from ScreenCapture on the next line.
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1_3D.png");

                    // All generated buildings are saved under one MassBuildings root in _NN_1.xml,
                    // which is the file tsbCreateCity2 looks for.
                    XmlDocument doc = new XmlDocument();
                    XmlNode node = doc.AppendChild(doc.CreateElement("MassBuildings"));
                    foreach (MassBuilding b in allBuildings)
                    {
                        node.AppendChild(b.Save(doc, ofdOpen.FileName));
                    }
                    doc.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1.xml");

                    Application.DoEvents();
                    GC.Collect();
                }
                sw.Close();
            }
        }

        /// <summary>
        /// The second pass reuses ofdOpen.FileName and the areaRatios and thickness arrays filled
        /// by a first-pass run, so one must run first. It looks for the files _00_1.xml through
        /// _09_1.xml and skips any that are missing.
        /// </summary>
        private void tsbCreateCity2_Click(object sender, EventArgs e)
        {
            // start2.txt, holding start2, is written beside the file last chosen in ofdOpen before
            // any optimization starts.
            using (StreamWriter t = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), "start2.txt")))
            {
                t.Write("start2");
            }

            for (int i = 0; i < 10; i++)
            {
                string firstPassFile = Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1.xml";
                if (!File.Exists(firstPassFile))
                {
                    continue;
                }
                // Each file found replaces allBuildings with the first-pass result for that index.
                // Loading passes the XML file's own path, while saving below passes
                // ofdOpen.FileName.
                allBuildings.Clear();
                XmlDocument doc2 = new XmlDocument();
                doc2.XmlResolver = null;
                doc2.Load(firstPassFile);
                XmlNode node2 = doc2.DocumentElement;
                foreach (XmlNode child in node2.ChildNodes)
                {
                    allBuildings.Add(MassBuilding.Load(child, firstPassFile));
                }

                // cgo is pointed at the reloaded buildings and at the parcel list from the last
                // generation or setup run, and its items are rebuilt from hi, ai, ci and ti.
                cgo.Buildings = allBuildings;
                cgo.Parcels = parcels;

                cgo.Items.Clear();
                cgo.Items.Add(hi);
                cgo.Items.Add(ai);
                cgo.Items.Add(ci);
                cgo.Items.Add(ti);
                ti.IsHardConstraint = true;
                cgo.ClearAllEvent();
                // Before each building step, this handler loads that building's targets from the
                // per-parcel arrays, using arg.Building as the index, which must stay below
                // parcels.Count. A stored value of 0 or less applies the defaults 0.6, 0.3 and
                // 1.2. For example, areaRatios = {0.45, 0} gives TargetRatio 0.45 for building 0
                // and 0.6 for building 1.
                cgo.BeforeEachStepBuilding += delegate(object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg)
                {
                    if (areaRatios[arg.Building] > 0)
                    {
                        ai.TargetRatio = areaRatios[arg.Building];
                    }
                    else
                    {
                        ai.TargetRatio = 0.6f;
                    }
                    if (thicknessMin[arg.Building] > 0)
                    {
                        ti.ThicknessMin = thicknessMin[arg.Building];
                    }
                    else
                    {
                        ti.ThicknessMin = 0.3f;
                    }
                    if (thicknessMax[arg.Building] > 0)
                    {
                        ti.ThicknessMax = thicknessMax[arg.Building];
                    }
                    else
                    {
                        ti.ThicknessMax = 1.2f;
                    }
                };
                // Handlers are attached in this order: the per-building targets above, then
                // whatever InitCGOEvent adds, then the weight scaling below.
                InitCGOEvent(false, false, false, false);
                // Before each building step the three weights are multiplied by the numbers typed
                // in tstbParam1 to tstbParam3. The text is parsed with float.Parse under the
                // current culture, so a blank or non-numeric box throws during optimization.
                // Entering 1 leaves a weight unchanged.
                cgo.BeforeEachStepBuilding += delegate(object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg)
                {
                    hi.Weight *= float.Parse(tstbParam1.Text);
                    ai.Weight *= float.Parse(tstbParam2.Text);
                    ci.Weight *= float.Parse(tstbParam3.Text);
                };
                // swot is a field rather than a local. It is opened per file as _NN_Function.csv
                // and is closed and set to null only after Optimize returns.
                swot = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_Function.csv");
                // The header has four columns per building, comma separated, with CRLF after the
                // last. For two buildings it reads
                // Heat_B0,Area_B0,Courtyard_B0,Overall_B0,Heat_B1,Area_B1,Courtyard_B1,Overall_B1.
                // With no buildings, no header line is written.
                for (int j = 0; j < allBuildings.Count; j++)
                {
                    swot.Write("Heat_B" + j.ToString());
                    swot.Write(",");
                    swot.Write("Area_B" + j.ToString());
                    swot.Write(",");
                    swot.Write("Courtyard_B" + j.ToString());
                    swot.Write(",");
                    swot.Write("Overall_B" + j.ToString());
                    if (j != allBuildings.Count - 1)
                    {
                        swot.Write(",");
                    }
                    else
                    {
                        swot.Write("\r\n");
                    }
                }

                cgo.Optimize();

                swot.Close();
                swot = null;

                // Captures and XML for the optimized result follow the first pass but use the _2
                // suffix, so city_00_1.xml yields city_00_2.xml, city_00_2_TopView.png and
                // city_00_2_3D.png.
                if (pcMass.Parent != null)
                {
                    pcMass.Parent.Controls.Remove(pcMass);
                }
                sw1.SetContent(pcMass);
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
                sw1.SetContent(d3dvMass);
                UpdateViewer();
                bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                bmp.Dispose();
                d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2_3D.png");

                XmlDocument doc = new XmlDocument();
                XmlNode node = doc.AppendChild(doc.CreateElement("MassBuildings"));
                foreach (MassBuilding b in allBuildings)
                {
                    node.AppendChild(b.Save(doc, ofdOpen.FileName));
                }
                doc.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2.xml");

                // The UI is pumped and memory collected after each file, just as after each parcel
                // in the first pass.
                Application.DoEvents();
                GC.Collect();
            }
        }

        private void tsbCreateCity0_Click(object sender, EventArgs e)
        {
            // The same three files are loaded in the same order as in tsbCreateCity.
            // ofdOpen.FileName again ends at the building file, and tsbCreateCity2 later uses it
            // to find the _NN_1.xml files.
            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            List<Parcel> basicParcels;
            XmlDocument doc0 = new XmlDocument();
            doc0.XmlResolver = null;
            doc0.Load(ofdOpen.FileName);
            basicParcels = Parcel.LoadList(doc0.DocumentElement);

            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            XmlDocument doc1 = new XmlDocument();
            doc1.XmlResolver = null;
            doc1.Load(ofdOpen.FileName);
            parcels = Parcel.LoadList(doc1.DocumentElement);
            tsbShowParcel.Checked = true;
            VisualManager.ShowParcel = true;
            UpdateViewer();
            if (ofdOpen.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            List<MassBuilding> basicBuildings = new List<MassBuilding>();
            XmlDocument doc2 = new XmlDocument();
            doc2.XmlResolver = null;
            doc2.Load(ofdOpen.FileName);
            XmlNode node2 = doc2.DocumentElement;
            foreach (XmlNode child in node2.ChildNodes)
            {
                basicBuildings.Add(MassBuilding.Load(child, ofdOpen.FileName));
            }

            // BaseEnergy is set as in tsbCreateCity, though no generation follows here.
            tei.BaseEnergy = 0.2f;
            float weight;
            string name;
            // Only the per-parcel arrays are filled here; no building is generated, no seeds are
            // set and allBuildings is untouched. This prepares the targets for tsbCreateCity2 from
            // the chosen files alone.
            areaRatios = new float[parcels.Count];
            thicknessMin = new float[parcels.Count];
            thicknessMax = new float[parcels.Count];
            for (int j = 0; j < Math.Min(Math.Min(parcels.Count, basicParcels.Count), basicBuildings.Count); j++)
            {
                MassBuilding mb = basicBuildings[j];
                Parcel basicParcel = basicParcels[j];
                sa.Energies.Clear();
                // Unlike tsbCreateCity, the energy settings here come from the basic parcel's
                // ConfigNode, not from the parcel in the second file. The two handlers can
                // therefore record different targets for the same files.
                if (basicParcel.ConfigNode != null)
                {
                    XmlNodeList energies = basicParcel.ConfigNode.SelectNodes("Energy");
                    foreach (XmlNode energyNode in energies)
                    {
                        weight = XmlIO.GetAttributeFloat(energyNode, "Weight");
                        name = XmlIO.GetAttribute(energyNode, "Name");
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
                            ohnei.HoleWeight = XmlIO.GetAttributeFloat(energyNode, "HoleWeight", 0.5f);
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
                    }
                }
                else
                {
                    // config.ini uses the same name, tab, weight format as in tsbCreateCity, with
                    // the same exceptions on a line lacking a tab or holding a non-numeric weight.
                    using (StreamReader configFile = new StreamReader("config.ini"))
                    {
                        while (!configFile.EndOfStream)
                        {
                            string line = configFile.ReadLine();
                            string[] ss = line.Split('\t');
                            float wi = float.Parse(ss[1]);
                            if (ss[0] == "ShapeNumber")
                            {
                                snei.Weight = wi;
                                sa.Energies.Add(snei);
                            }
                            else if (ss[0] == "BoundaryEdgeNumber")
                            {
                                benei.Weight = wi;
                                sa.Energies.Add(benei);
                            }
                            else if (ss[0] == "OutlineHoleNumber")
                            {
                                ohnei.Weight = wi;
                                sa.Energies.Add(ohnei);
                            }
                            else if (ss[0] == "Height")
                            {
                                hei.Weight = wi;
                                sa.Energies.Add(hei);
                            }
                            else if (ss[0] == "Rotation")
                            {
                                rei.Weight = wi;
                                sa.Energies.Add(rei);
                            }
                            else if (ss[0] == "Parcel")
                            {
                                pei.Weight = wi;
                                sa.Energies.Add(pei);
                            }
                            else if (ss[0] == "CourtyardNumber")
                            {
                                cnei.Weight = wi;
                                sa.Energies.Add(cnei);
                            }
                            else if (ss[0] == "ConstructionLine")
                            {
                                clei.Weight = wi;
                                sa.Energies.Add(clei);
                            }
                            else if (ss[0] == "Area")
                            {
                                aei.Weight = wi;
                                sa.Energies.Add(aei);
                            }
                            else if (ss[0] == "Thickness")
                            {
                                tei.Weight = wi;
                                sa.Energies.Add(tei);
                            }
                        }
                    }
                }

                // Targets are recorded after SetSample exactly as in tsbCreateCity, leaving 0 for
                // terms that are not active.
                sa.SetSample(mb, basicParcel);
                if (sa.Energies.Contains(aei))
                {
                    areaRatios[j] = aei.Ratio;
                }
                if (sa.Energies.Contains(tei))
                {
                    thicknessMin[j] = tei.Min;
                    thicknessMax[j] = tei.Max;
                }
            }
        }

        private void tsbShrink_Click(object sender, EventArgs e)
        {
            // si.ForceRealValue is set before anything else and is not reset when the handler ends
            // or when the save dialog is cancelled.
            si.ForceRealValue = true;
            // The save dialog supplies only a folder and base name. For out.xml the outputs are
            // out_Function.csv, out__TopView.png and out__3D.png, with the double underscore part
            // of the literal suffix.
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                swot = new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Function.csv");

                // Shadow rendering is switched on and the shadow map updated before the captures,
                // so the images include shadows. The images show the buildings as they are before
                // OptimizeShrink runs.
                renderShadow = true;
                UpdateShadowMap(false);

                if (pcMass.Parent != null)
                {
                    pcMass.Parent.Controls.Remove(pcMass);
                }
                sw1.SetContent(pcMass);
                Bitmap bmp = new Bitmap(pcMass.Width, pcMass.Height);
                UpdateViewer();
                pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                bmp.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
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
                d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__3D.png");
                // The header has five columns per building, with Shadow added between Courtyard
                // and Overall compared with tsbCreateCity2.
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
                    swot.Write("Overall_B" + i.ToString());
                    if (i != allBuildings.Count - 1)
                    {
                        swot.Write(",");
                    }
                    else
                    {
                        swot.Write("\r\n");
                    }
                }


                // This works on whatever allBuildings and parcels currently hold, and adds si to
                // the four items used in tsbCreateCity2.
                cgo.Buildings = allBuildings;
                cgo.Parcels = parcels;

                cgo.Items.Clear();
                cgo.Items.Add(hi);
                cgo.Items.Add(ai);
                cgo.Items.Add(ci);
                cgo.Items.Add(si);
                cgo.Items.Add(ti);

                // Every building gets the same fixed targets, equal to the fallbacks in
                // tsbCreateCity2, because no handler here sets them per building.
                ai.TargetRatio = 0.6f;
                ti.IsHardConstraint = true;
                ti.ThicknessMin = 0.3f;
                ti.ThicknessMax = 1.2f;

                cgo.ClearAllEvent();
                // InitCGOEvent gets true for its first two flags here, while tsbCreateCity2 passes
                // false for all four.
                InitCGOEvent(true, true, false, false);
                cgo.BeforeEachStepBuilding += delegate(object o, ConstrainedGradientOptimization.StepBuildingEventArgs arg)
                {
                    hi.Weight *= float.Parse(tstbParam1.Text);
                    ai.Weight *= float.Parse(tstbParam2.Text);
                    ci.Weight *= float.Parse(tstbParam3.Text);
                    si.Weight *= 1f;
                };
                // OptimizeShrink is called in place of Optimize. swot stays open through it and is
                // closed and cleared afterward; no images or XML are written after this call.
                cgo.OptimizeShrink();

                swot.Close();
                swot = null;
            }
        }
    }
}
