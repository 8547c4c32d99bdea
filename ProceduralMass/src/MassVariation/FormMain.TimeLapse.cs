/*
 * Loads three XML files chosen in turn (orientation parcels, target parcels, sample buildings),
 * then runs ten rounds that each give every parcel one generated building. In each round the two
 * random generators are reseeded and the seeds are logged. Parcels are visited in random order.
 * For each parcel, the simulated annealer sa is set up from the parcel's Energy nodes and
 * generates a building, which is saved as images and XML. That building is then run alone through
 * cgo and saved again. The form fields parcels, allBuildings and swot, and the shared energy and
 * constraint items, are reused across every parcel and round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using System.Drawing;
using System.Xml;

using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.Variation;
using ProceduralMass.Variation.VariationItems;
using ProceduralMass.Variation.EnergyItems;
using ProceduralMass.Utility;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        #region Event
        /// <summary>
        /// Cancelling any of the three dialogs ends the handler, but loads already done stay in
        /// place. For example, the parcels field is already replaced after the second dialog. Every
        /// output path is built from ofdOpen.FileName, which from here on is the third file chosen.
        /// </summary>
        private void tsbTimeLapes_Click(object sender, EventArgs e)
        {
            #region Orientation
            // Only orientations[0] is used below, so the first file needs at least one parcel.
            if (ofdOpen.ShowDialog() != DialogResult.OK) return;

            XmlDocument xmlDocCoor = new XmlDocument();
            xmlDocCoor.Load(ofdOpen.FileName);
            List<Parcel> orientations = Parcel.LoadList(xmlDocCoor.DocumentElement);
            #endregion

            if (ofdOpen.ShowDialog() != DialogResult.OK) return;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(ofdOpen.FileName);
            // Replaces the form's parcels field, and the viewer shows the parcels at once. Every
            // later index ip refers to this list.
            parcels = Parcel.LoadList(xmlDoc.DocumentElement);
            tsbShowParcel.Checked = true;
            VisualManager.ShowParcel = true;
            UpdateViewer();

            if (ofdOpen.ShowDialog() != DialogResult.OK) return;
            List<MassBuilding> buildings = new List<MassBuilding>();
            XmlDocument xmlDoc1 = new XmlDocument();
            xmlDoc1.Load(ofdOpen.FileName);
            XmlNode dNode1 = xmlDoc1.DocumentElement;

            // Each child of the root becomes one MassBuilding. Only buildings[0] is used as the
            // sample, so the file needs at least one child.
            foreach (XmlNode node in dNode1.ChildNodes)
            {
                var building = MassBuilding.Load(node, ofdOpen.FileName);
                buildings.Add(building);
            }

            // Set once before the rounds. A parcel's Energy node updates only Weight on these
            // items, so this base value holds for every parcel.
            tei.BaseEnergy = 0.2f;
            nei.BaseEnergy = 0.2f;
            var neighborManager = new NeighborManager();
            neighborManager.Parcels = parcels;
            // One line per round goes to Seed.txt beside the buildings file.
            StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), "Seed.txt"));
            // Ten rounds, c = 0 to 9, appear as two digits in every output file name.
            for (int c = 0; c < 10; c++)
            {
                #region Rest Position
                // Clearing NeighborPos on every parcel starts each round without positions left
                // over from the previous round.
                for (int i = 0; i < parcels.Count; i++)
                {
                    parcels[i].NeighborPos.Clear();
                }
                MassShape.ResetID(-1);
                #endregion

                // New seeds are drawn from the current generators, written, flushed, and only then
                // used to reseed. Seeding both generators with the pair logged for a round gives
                // that round's random sequence again. A logged line looks like "3:\t12345\t67890".
                int rand1 = sa.rand.Next();
                int rand2 = RandomGenerator.rand.Next();
                sw.WriteLine("{0}:\t{1}\t{2}", c, rand1, rand2);
                sw.Flush();
                sa.rand = new Random(rand1);
                RandomGenerator.rand = new Random(rand2);

                // One empty placeholder per parcel lets a result be stored at its own index
                // whatever the visiting order. pos holds the indices not yet visited.
                allBuildings.Clear();
                List<int> pos = new List<int>();
                for (int i = 0; i < parcels.Count; i++)
                {
                    allBuildings.Add(new MassBuilding());
                    pos.Add(i);
                }

                // Each pass draws a remaining index at random and removes it, so each parcel is
                // visited once per round. With three parcels, pos starts as [0,1,2]; if Next(3)
                // returns 1, then ip = 1 and pos becomes [0,2].
                for (int i = 0; i < parcels.Count; i++)
                {
                    int ip = pos[sa.rand.Next(pos.Count)];
                    pos.Remove(ip);
                    // Zero here means "not configured". The optimizer handler below replaces zero
                    // with defaults.
                    float areaRatio = 0;
                    float thickMin = 0, thickMax = 0;
                    Parcel p = parcels[ip];
                    MassBuilding building = buildings[0];
                    Parcel orientation = orientations[0];


                    #region Simulated Annealing
                    // The energy list is rebuilt for each parcel, so a parcel without ConfigNode
                    // is generated with no energies.
                    sa.Energies.Clear();

                    #region Set Target
                    if (p.ConfigNode != null)
                    {

                        #region Energies
                        // Names must match exactly, and unknown names are skipped. A name given
                        // twice adds the same item twice, and the later weight wins.
                        XmlNodeList ens = p.ConfigNode.SelectNodes("Energy");
                        foreach (XmlNode en in ens)
                        {
                            float we = XmlIO.GetAttributeFloat(en, "Weight");
                            string es = XmlIO.GetAttribute(en, "Name");
                            if (es == "ShapeNumber")
                            {
                                snei.Weight = we;
                                sa.Energies.Add(snei);
                            }
                            else if (es == "BoundaryEdgeNumber")
                            {
                                benei.Weight = we;
                                sa.Energies.Add(benei);
                            }
                            else if (es == "OutlineHoleNumber")
                            {
                                ohnei.Weight = we;
                                // 0.5f is passed as the fallback when HoleWeight is absent.
                                ohnei.HoleWeight = XmlIO.GetAttributeFloat(en, "HoleWeight", 0.5f);
                                sa.Energies.Add(ohnei);
                            }
                            else if (es == "Height")
                            {
                                hei.Weight = we;
                                sa.Energies.Add(hei);
                            }
                            else if (es == "Rotation")
                            {
                                rei.Weight = we;
                                sa.Energies.Add(rei);
                            }
                            else if (es == "Parcel")
                            {
                                pei.Weight = we;
                                sa.Energies.Add(pei);
                            }
                            else if (es == "CourtyardNumber")
                            {
                                cnei.Weight = we;
                                sa.Energies.Add(cnei);
                            }
                            else if (es == "ConstructionLine")
                            {
                                clei.Weight = we;
                                sa.Energies.Add(clei);
                            }
                            else if (es == "Area")
                            {
                                aei.Weight = we;
                                sa.Energies.Add(aei);
                            }
                            else if (es == "Thickness")
                            {
                                tei.Weight = we;
                                sa.Energies.Add(tei);
                            }
                            else if (es == "Neighbor")
                            {
                                nei.Weight = we;
                                sa.Energies.Add(nei);
                            }
                        }
                        #endregion


                    }
                    #endregion

                    // Every parcel uses the same sample building and orientation, the first of
                    // each file.
                    sa.SetSample(building, orientation);


                    // The ratio and the thickness limits are copied only when the item is in this
                    // parcel's list. The handler below reads these locals.
                    if (sa.Energies.Contains(aei))
                    {
                        areaRatio = aei.Ratio;
                    }

                    if (sa.Energies.Contains(tei))
                    {
                        thickMin = tei.Min;
                        thickMax = tei.Max;
                    }


                    MassBuilding building2 = null;

                    // Generate is retried with no limit until it returns a building, so a parcel
                    // that always yields null keeps the loop running.
                    while (building2 == null)
                    {
                        building2 = sa.Generate(p);
                    }

                    // Storing the result at index ip keeps allBuildings in the same order as
                    // parcels.
                    allBuildings[ip] = building2;
                    #endregion

                    // Lets the form process its messages and repaint between the long steps.
                    Application.DoEvents();
                    GC.Collect();


                    #region Output
                    // The control is detached from its current parent before sw1.SetContent hosts
                    // it, then redrawn and captured.
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    sw1.SetContent(pcMass);
                    SetCanvasMode(CanvasMode.Normal);

                    var bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    // The name pattern is <buildings file>_cc_ii_1_TopView.png. For c = 3 and i =
                    // 7 with B.xml, this gives B_03_07_1_TopView.png. Here ii is the visit order,
                    // not the parcel index ip.
                    bmp.Save(Path.Combine(
                        Path.GetDirectoryName(ofdOpen.FileName),
                        Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + c.ToString("00") + "_" + i.ToString("00") + "_1_TopView.png");
                    bmp.Dispose();

                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    sw1.SetContent(d3dvMass);

                    //Draw 3D
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    // The 3D image file is written by ScreenCapture.
                    d3dvMass.ScreenCapture(Path.Combine(
                          Path.GetDirectoryName(ofdOpen.FileName),
                          Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + c.ToString("00") + "_" + i.ToString("00") + "_1_3D.png");

                    // Saves every building so far. Parcels not yet visited this round still hold
                    // empty placeholders.
                    XmlDocument xmlDoc2 = new XmlDocument();
                    XmlNode dNode = xmlDoc2.AppendChild(xmlDoc2.CreateElement("MassBuildings"));
                    foreach (MassBuilding building3 in allBuildings)
                    {
                        dNode.AppendChild(building3.Save(xmlDoc2, ofdOpen.FileName));
                    }
                    xmlDoc2.Save(Path.Combine(
                        Path.GetDirectoryName(ofdOpen.FileName),
                        Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + c.ToString("00") + "_" + i.ToString("00") + "_1.xml");
                    Application.DoEvents();
                    GC.Collect();
                    #endregion


                    #region CGO
                    // During optimization, allBuildings, cgo.Buildings and cgo.Parcels see only
                    // the new building and its parcel. The full list must be restored after
                    // Optimize so that the second output writes all parcels again.
                    List<MassBuilding> temp = new List<MassBuilding>() { building2 };
                    List<MassBuilding> old = allBuildings;
                    allBuildings = temp;
                    List<Parcel> temp1 = new List<Parcel>() { parcels[ip] };
                    cgo.Buildings = temp;
                    cgo.Parcels = temp1;
                    // The item list is refilled for each parcel, with the thickness item marked as
                    // a hard constraint.
                    cgo.Items.Clear();
                    cgo.Items.Add(hi);
                    cgo.Items.Add(ai);
                    cgo.Items.Add(ci);
                    cgo.Items.Add(ti);
                    ti.IsHardConstraint = true;
                    cgo.ClearAllEvent();
                    // Each time the handler runs, it sets targets from the parcel's configuration
                    // or falls back to 0.6, 0.3 and 1.2 when a value is not positive. For example,
                    // an Area energy with Ratio 0.45 gives a target of 0.45, while no Area energy
                    // gives 0.6.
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
                    // Handlers run in the order they are attached: the target handler, then
                    // whatever InitCGOEvent attaches, then the weight scaling below.
                    InitCGOEvent(false, false, false, false);

                    // The weights are multiplied on every call, so the factors compound. With a
                    // factor of 0.9 and a weight of 1, three calls leave 0.729. The text boxes are
                    // parsed on each call, and text that is not a number throws.
                    cgo.BeforeEachStepBuilding += (o, arg) =>
                    {
                        hi.Weight *= float.Parse(tstbParam1.Text);
                        ai.Weight *= float.Parse(tstbParam2.Text);
                        ci.Weight *= float.Parse(tstbParam3.Text);
                    };
                    // swot is a form field. It is opened here with a four-column header before
                    // Optimize, then closed and set back to null afterwards.
                    swot = new StreamWriter(Path.Combine(
                        Path.GetDirectoryName(ofdOpen.FileName),
                        Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + c.ToString("00") + "_" + i.ToString("00") + "_Function.csv");
                    swot.Write("Heat_B");
                    swot.Write(",");
                    swot.Write("Area_B");
                    swot.Write(",");
                    swot.Write("Courtyard_B");
                    swot.Write(",");
                    swot.Write("Overall_B");
                    swot.Write("\r\n");
                    cgo.Optimize();
                    allBuildings = old;
                    swot.Close();
                    swot = null;
                    #endregion

                    #region Output
                    // Repeats the first output after optimization, with _2 in the file names.
                    if (pcMass.Parent != null)
                    {
                        pcMass.Parent.Controls.Remove(pcMass);
                    }
                    sw1.SetContent(pcMass);
                    SetCanvasMode(CanvasMode.Normal);

                    bmp = new Bitmap(pcMass.Width, pcMass.Height);
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmp, pcMass.Bounds);
                    bmp.Save(Path.Combine(
                        Path.GetDirectoryName(ofdOpen.FileName),
                        Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + c.ToString("00") + "_" + i.ToString("00") + "_2_TopView.png");
                    bmp.Dispose();

                    if (d3dvMass.Parent != null)
                    {
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    }
                    sw1.SetContent(d3dvMass);

                    //Draw 3D
                    UpdateViewer();
                    bmp = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmp, d3dvMass.Bounds);
                    bmp.Dispose();
                    d3dvMass.ScreenCapture(Path.Combine(
                          Path.GetDirectoryName(ofdOpen.FileName),
                          Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + c.ToString("00") + "_" + i.ToString("00") + "_2_3D.png");

                    XmlDocument xmlDoc3 = new XmlDocument();
                    XmlNode dNode2 = xmlDoc3.AppendChild(xmlDoc3.CreateElement("MassBuildings"));
                    foreach (MassBuilding building3 in allBuildings)
                    {
                        dNode2.AppendChild(building3.Save(xmlDoc3, ofdOpen.FileName));
                    }
                    xmlDoc3.Save(Path.Combine(
                        Path.GetDirectoryName(ofdOpen.FileName),
                        Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + c.ToString("00") + "_" + i.ToString("00") + "_2.xml");
                    Application.DoEvents();
                    GC.Collect();
                    #endregion

                    // Passes the parcel index and its generated building to neighborManager, whose
                    // Parcels is the same list visited here.
                    neighborManager.AddResult(ip, building2);
                }
            }

            // The seed log closes only after all ten rounds. A return before the log is created
            // never opens it.
            sw.Close();
        }
        #endregion
    }
}
