/*
 * Toolbar handlers on the main form that create, check, optimize, save and load the building set
 * held in allBuildings. Generation calls srg.Generate4 on parcels until it returns a list. The
 * optimize handlers then run a GradientOptimizer over the set for a fixed number of rounds,
 * pairing building i with parcels[i] where a parcel is needed. They record values and images as
 * they go. Each capture places pcMass (2D) or d3dvMass (3D) into sw1 with SetContent, calls
 * UpdateViewer, then draws or screen-captures it. Courtyards are rebuilt with CourtyardFinder.Find
 * into the shared courtyards list. Every output name is built from the chosen save file's folder
 * and base name plus a suffix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Variation;

using D3DViewer;
using System.IO;
using ProceduralMass.Optimization;


namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Makes ten building sets from one sample. For run i it saves a filled top view and a 3D
        /// capture, named &lt;name&gt;_00_Fill.png to &lt;name&gt;_09_3D.png. It also writes the
        /// seed pair of each run to Seed.txt in the same folder.
        /// </summary>
        private void tsbRand4Gene_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                // The sample is set once, from the current building, before the loop starts
                // disposing buildings.
                srg.SetSample(building);

                StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), "Seed.txt"));
                for (int i = 0; i < 10; i++)
                {
                    if (building != null)
                        building.Dispose();

                    // Resets the MassShape ID state before every generation, as the union-build
                    // handler also does.
                    MassShape.ResetID(-1);

                    // Both seeds are drawn from the generators' current state, and then the
                    // generators are reseeded with them. Each Seed.txt line, "i:\tseed1\tseed2",
                    // therefore holds the exact starting seeds of srg.rand and
                    // RandomGenerator.rand for run i.
                    int randSeed1 = srg.rand.Next();
                    int randSeed2 = RandomGenerator.rand.Next();
                    sw.WriteLine("{0}:\t{1}\t{2}", i, randSeed1, randSeed2);

                    srg.rand = new Random(randSeed1);
                    RandomGenerator.rand = new Random(randSeed2);

                    srg.SnapingThreshold = 0.1f;
                    // Clearing first means the captures for run i show only the buildings
                    // generated in that run.
                    allBuildings.Clear();

                    List<MassBuilding> result = null;
                    // Repeat until success
                    while (result == null)
                    {
                        result = srg.Generate4(parcels); 
                    }

                    allBuildings.AddRange(result);

                    // pcMass is detached from any current parent before SetContent places it in
                    // sw1, so it is the shown content when it is drawn.
                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                    SetCanvasMode(CanvasMode.Normal);

                    Bitmap bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                    // The 2D capture is always taken with fill on, whatever the toolbar setting.
                    // The setting is restored after the loop.
                    VisualManager.Fill = true;
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                    bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_Fill.png");
                    bmpCapture.Dispose();

                    // 3D
                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    sw1.SetContent(d3dvMass);

                    UpdateViewer();
                    // This bitmap is drawn and then released without saving. The 3D file for run i
                    // comes from ScreenCapture below.
                    bmpCapture = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmpCapture, d3dvMass.Bounds);
                    bmpCapture.Dispose();

                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_3D.png");
                }
                VisualManager.Fill = tsbFill.Checked;

                sw.Close();
            }
        }

        /// <summary>
        /// Generates one building set and builds a RandomUnionShapeValue for each building. It
        /// checks every linear constraint of that value's QP at its X0 point. For each building
        /// with failed constraints, it lists them in a dialog.
        /// </summary>
        private void tsbUnionBuild_Click(object sender, EventArgs e)
        {
            srg.SetSample(building);
            if (building != null)
                building.Dispose();
            MassShape.ResetID(-1);
            srg.SnapingThreshold = 0.1f;
            allBuildings.Clear();
            // rusvs is rebuilt in step with allBuildings, so rusvs[i] belongs to allBuildings[i].
            // The random-value handler randomizes whatever this list holds.
            rusvs.Clear();
            List<MassBuilding> result = null;
            // Repeat until success
            while (result == null)
            {
                // Same unbounded retry as the batch handler: a null result is retried until a list
                // comes back.
                result = srg.Generate4(parcels); 
            }
            allBuildings.AddRange(result);
            UpdateViewer();

            for (int i = 0; i < allBuildings.Count; i++)
            {
                rusvs.Add(new RandomUnionShapeValue());
                RandomUnionShapeValue rusv = rusvs[i];
                // QP and X0 are read only after Building is assigned.
                rusv.Building = allBuildings[i];

                StringBuilder msg = new StringBuilder();

                // X0 follows the objective's variable order, so a variable's position in varList
                // is its index into X0. Example: objective variables [a, b, c] with X0 [1, 2, 3]
                // and a constraint on (c, a) give vals [3, 1]. A constraint variable that is
                // missing from the objective makes IndexOf return -1, and val[-1] then throws.
                List<string> varList = new List<string>(rusv.QP.Objective.Variables);
                double[] val = rusv.X0;

                foreach (LinearConstraint lc in rusv.QP.Constraints)
                {
                    string[] vars = lc.Variables;
                    double[] vals = new double[vars.Length];
                    for (int j = 0; j < vals.Length; j++)
                    {
                        int index = varList.IndexOf(vars[j]);
                        vals[j] = val[index];
                    }
                    double cval;
                    // Verify reports whether the constraint holds for vals and returns the
                    // constraint's value in cval. Only failures are appended. Each line holds b
                    // (False here), cval, "=" or "<", and the constraint text.
                    bool b = lc.Verify(out cval, vals);
                    if (!b)
                    {
                        msg.Append(string.Format("{0}\t{1}\t{2}\t{3}\n", b, cval, lc.IsEquality ? "=" : "<", lc));
                    }
                }

                if (msg.Length > 0)
                {
                    // One dialog appears per building that has failures. Answering Yes copies the
                    // same text to the clipboard.
                    if (MessageBox.Show(msg.ToString(), "Copy to clipboard?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        Clipboard.SetText(msg.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Saves the current state as line and fill top views. It then runs ten rounds, each
        /// randomizing every entry in rusvs and saving another line/fill pair, _00_ through _09_.
        /// rusvs is filled by the union-build handler. If it is empty, all ten pairs show the same
        /// unchanged state.
        /// </summary>
        private void tsbRandValue_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                // Init
                SetCanvasMode(CanvasMode.Normal);

                Bitmap bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                // With fill off the capture is saved as _Line.png, and with fill on as _Fill.png.
                // Each pair is taken from the same geometry.
                VisualManager.Fill = false;
                UpdateViewer();
                pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Line.png");
                bmpCapture.Dispose();

                bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                VisualManager.Fill = true;
                UpdateViewer();
                pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Fill.png");
                bmpCapture.Dispose();

                for (int i = 0; i < 10; i++)
                {
                    foreach (RandomUnionShapeValue rusv in rusvs)
                    {
                        // Every building's value is redrawn before the captures, so each numbered
                        // pair shows one new draw.
                        rusv.RandomValue();
                    }

                    UpdateViewer();
                    SetCanvasMode(CanvasMode.Normal);
                    bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                    VisualManager.Fill = false;
                    // UpdateViewer runs again after each change to the fill flag, so the capture
                    // reflects that flag.
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                    bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_Line.png");
                    bmpCapture.Dispose();

                    bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                    VisualManager.Fill = true;
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                    bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_Fill.png");
                    bmpCapture.Dispose();
                }
                // Restores the fill flag that the captures changed, taking its value from the
                // toolbar button.
                VisualManager.Fill = tsbFill.Checked;
            }
        }

        private void tsbCourtyard_Click(object sender, EventArgs e)
        {
            // The courtyards list is rebuilt from scratch, so repeated clicks do not pile up
            // duplicates.
            courtyards.Clear();
            for (int i = 0; i < allBuildings.Count; i++)
            {
                courtyards.AddRange(CourtyardFinder.Find(allBuildings[i]));
            }
            UpdateViewer();
        }

        /// <summary>
        /// Runs up to 100 rounds. Each round values every courtyard of every building and keeps the
        /// lowest. It saves a before image, _NN_1.png, and applies one OptimizeCourtyardStep to
        /// that courtyard. It then finds courtyards again and saves an after image, _NN_2.png.
        /// </summary>
        private void tsbOptimizeCourtyard_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                for (int i = 0; i < 100; i++)
                {
                    // Starting at MaxValue makes the first courtyard found the initial minimum; if
                    // no building has a courtyard, minBuilding and minCourtyard stay null and the
                    // rounds end: nothing is left to step.
                    double minValue = double.MaxValue;
                    MassBuilding minBuilding = null;
                    List<PointF> minCourtyard = null;
                    bool minFixWest = false;

                    // Each courtyard is valued while go.Building is set to the building it came
                    // from. The Find result pairs each courtyard polygon with a bool that is
                    // passed on as the fix-west flag.
                    GradientOptimizer go = new GradientOptimizer();
                    courtyards.Clear();
                    foreach(MassBuilding mb in allBuildings)
                    {
                        go.Building = mb;
                        List<Tuple<List<PointF>, bool>> cs = CourtyardFinder.Find(mb);
                        courtyards.AddRange(cs);

                        foreach (Tuple<List<PointF>, bool> tp in cs)
                        {
                            double currentValue = go.CalCurrentCourtyardValue(tp.Item1, tp.Item2);
                            // The comparison is strict, so among equal values the first one in
                            // allBuildings order is kept.
                            if (currentValue < minValue)
                            {
                                minValue = currentValue;
                                minBuilding = mb;
                                minCourtyard = tp.Item1;
                                minFixWest = tp.Item2;
                            }
                        }
                    }
                    if (minCourtyard == null)
                        break;
                    // currentCourtyard holds the chosen courtyard for the before image and is set
                    // back to null before the after image.
                    currentCourtyard = minCourtyard;

                    {
                        Bitmap bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                        VisualManager.Fill = true;
                        UpdateViewer();
                        pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                        bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_1.png");
                        bmpCapture.Dispose();

                        // The scan left go.Building on the last building in the list. It must
                        // point back to the building that owns the chosen courtyard before
                        // stepping.
                        go.Building = minBuilding;

                        // One step moves geometry, so the courtyard list is recomputed before the
                        // after capture.
                        go.OptimizeCourtyardStep(minCourtyard, minFixWest, 0.05f, 0.0f);
                        courtyards.Clear();
                        foreach (MassBuilding mb in allBuildings)
                        {
                            courtyards.AddRange(CourtyardFinder.Find(mb));
                        }
                        currentCourtyard = null;

                        bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                        VisualManager.Fill = true;
                        UpdateViewer();
                        pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                        bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_2.png");
                        bmpCapture.Dispose();

                        // DoEvents lets the form handle pending messages between rounds of this
                        // long click handler. GC.Collect runs a full collection after each round's
                        // captures.
                        Application.DoEvents();
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one MassBuildings root element with one child per building, in allBuildings
        /// order. Each building's Save also receives the target file name.
        /// </summary>
        private void tsbSaveAllBuildings_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                XmlDocument doc = new XmlDocument();
                XmlNode root = doc.AppendChild(doc.CreateElement("MassBuildings"));
                foreach (MassBuilding mb in allBuildings)
                {
                    root.AppendChild(mb.Save(doc, sfdSave.FileName));
                }

                doc.Save(sfdSave.FileName);
            }
        }

        /// <summary>
        /// Replaces allBuildings with one building per child of the root element, in order. It
        /// turns on the all-buildings view so the loaded set is shown. parcels is left as it is,
        /// but the optimize handlers match buildings to parcels by index.
        /// </summary>
        private void tsbLoadAllBuildings_Click(object sender, EventArgs e)
        {
            if (ofdOpen.ShowDialog() == DialogResult.OK)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ofdOpen.FileName);
                XmlNode root = doc.DocumentElement;

                allBuildings.Clear();
                foreach (XmlNode xn in root.ChildNodes)
                {
                    allBuildings.Add(MassBuilding.Load(xn, ofdOpen.FileName));
                }
                tsbAllBuildings.Checked = true;
                VisualManager.ShowAllBuildings = true;
                UpdateViewer();
            }
        }


        /// <summary>
        /// Runs 100 heat-step rounds over every building. The CSV gets one row for the starting
        /// values and one row per round, so 101 rows with one column per building. With three
        /// buildings, a row reads "v0,v1,v2" followed by CRLF. Images are __TopView.png and
        /// __3D.png for the start, then _00_ to _99_ for each round.
        /// </summary>
        private void tsbOptimizeHeat_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Function.csv");
                // Init
                if (pcMass.Parent != null)
                    pcMass.Parent.Controls.Remove(pcMass);
                sw1.SetContent(pcMass);
                Bitmap bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                VisualManager.Fill = true;
                UpdateViewer();
                pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
                bmpCapture.Dispose();

                if (d3dvMass.Parent != null)
                    d3dvMass.Parent.Controls.Remove(d3dvMass);
                sw1.SetContent(d3dvMass);
                UpdateViewer();
                bmpCapture = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                d3dvMass.DrawToBitmap(bmpCapture, d3dvMass.Bounds);
                bmpCapture.Dispose();

                d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__3D.png");

                GradientOptimizer go = new GradientOptimizer();
                for (int i = 0; i < allBuildings.Count; i++)
                {
                    go.Building = allBuildings[i];
                    // The heat value is computed on GetBoundaryUnion(false) for the building
                    // currently set on go.
                    sw.Write(go.CalCurrentHeatValue(go.GetBoundaryUnion(false)));
                    // Values are separated by commas, and the row ends with CRLF after the last
                    // building. If there are no buildings, the row gets no value and no line end.
                    if (i < allBuildings.Count - 1)
                    {
                        sw.Write(",");
                    }
                    else
                    {
                        sw.Write("\r\n");
                    }
                }

                for (int j = 0; j < 100; j++)
                {
                    for (int i = 0; i < allBuildings.Count; i++)
                    {
                        go.Building = allBuildings[i];

                        // Each building takes exactly one step per round before its new value is
                        // written, so row j+1 holds the values after round j.
                        go.OptimizeHeatStep(0.05f, 0.0f);

                        sw.Write(go.CalCurrentHeatValue(go.GetBoundaryUnion(false)));
                        if (i < allBuildings.Count - 1)
                        {
                            sw.Write(",");
                        }
                        else
                        {
                            sw.Write("\r\n");
                        }
                    }

                    // The 2D and 3D captures are taken once per round, after every building has
                    // stepped.
                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                    bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                    VisualManager.Fill = true;
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                    bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + j.ToString("00") + "_TopView.png");
                    bmpCapture.Dispose();

                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmpCapture = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmpCapture, d3dvMass.Bounds);
                    bmpCapture.Dispose();

                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + j.ToString("00") + "_3D.png");

                    Application.DoEvents();
                    GC.Collect();
                }

                sw.Close();
            }
        }

        /// <summary>
        /// Same round structure and outputs as the heat handler, but with the area step.
        /// targetLength 0.4 is passed with the flag set to true, both to the step and to the
        /// boundary union used for the value. parcels[i] is read for every building i, so parcels
        /// must have at least as many entries as allBuildings.
        /// </summary>
        private void tsbOptimizeBuildingArea_Click(object sender, EventArgs e)
        {
            float targetLength = 0.4f;

            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Function.csv");
                // Init
                if (pcMass.Parent != null)
                    pcMass.Parent.Controls.Remove(pcMass);
                sw1.SetContent(pcMass);
                Bitmap bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                VisualManager.Fill = true;
                UpdateViewer();
                pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
                bmpCapture.Dispose();

                if (d3dvMass.Parent != null)
                    d3dvMass.Parent.Controls.Remove(d3dvMass);
                sw1.SetContent(d3dvMass);
                UpdateViewer();
                bmpCapture = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                d3dvMass.DrawToBitmap(bmpCapture, d3dvMass.Bounds);
                bmpCapture.Dispose();

                d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__3D.png");

                GradientOptimizer go = new GradientOptimizer();
                for (int i = 0; i < allBuildings.Count; i++)
                {
                    go.Building = allBuildings[i];
                    // The value compares the building's boundary union with the area of its own
                    // parcel, paired by index.
                    double currentValue = go.CalCurrentAreaValue(go.GetBoundaryUnion(true), go.CalParcelArea(parcels[i]));
                    sw.Write(currentValue);
                    if (i < allBuildings.Count - 1)
                    {
                        sw.Write(",");
                    }
                    else
                    {
                        sw.Write("\r\n");
                    }
                }

                for (int j = 0; j < 100; j++)
                {
                    for (int i = 0; i < allBuildings.Count; i++)
                    {
                        go.Building = allBuildings[i];

                        // Step size 0.05, as in the heat and courtyard steps. The target and the
                        // flag are what set this run apart.
                        go.OptimizeAreaStep(0.05f, targetLength, parcels[i], true);

                        double currentValue = go.CalCurrentAreaValue(go.GetBoundaryUnion(true), go.CalParcelArea(parcels[i]));
                        sw.Write(currentValue);
                        if (i < allBuildings.Count - 1)
                        {
                            sw.Write(",");
                        }
                        else
                        {
                            sw.Write("\r\n");
                        }
                    }

                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                    bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                    VisualManager.Fill = true;
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                    bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + j.ToString("00") + "_TopView.png");
                    bmpCapture.Dispose();

                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmpCapture = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmpCapture, d3dvMass.Bounds);
                    bmpCapture.Dispose();

                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + j.ToString("00") + "_3D.png");

                    Application.DoEvents();
                    GC.Collect();
                }

                sw.Close();
            }
        }


        /// <summary>
        /// Same as the building-area handler except for two things: the target is 2, and the flag
        /// passed to GetBoundaryUnion and OptimizeAreaStep is false. Outputs and the CSV layout are
        /// the same: 101 rows, one column per building.
        /// </summary>
        private void tsbOptimizeFloorspaceArea_Click(object sender, EventArgs e)
        {
            float targetFloorSpace = 2;

            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Function.csv");
                // Init
                if (pcMass.Parent != null)
                    pcMass.Parent.Controls.Remove(pcMass);
                sw1.SetContent(pcMass);
                Bitmap bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                VisualManager.Fill = true;
                UpdateViewer();
                pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
                bmpCapture.Dispose();

                if (d3dvMass.Parent != null)
                    d3dvMass.Parent.Controls.Remove(d3dvMass);
                sw1.SetContent(d3dvMass);
                UpdateViewer();
                bmpCapture = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                d3dvMass.DrawToBitmap(bmpCapture, d3dvMass.Bounds);
                bmpCapture.Dispose();

                d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__3D.png");

                GradientOptimizer go = new GradientOptimizer();
                for (int i = 0; i < allBuildings.Count; i++)
                {
                    go.Building = allBuildings[i];
                    // The starting row uses the same flag, false, as the per-round values, so
                    // every row is computed the same way.
                    double currentValue = go.CalCurrentAreaValue(go.GetBoundaryUnion(false), go.CalParcelArea(parcels[i]));
                    sw.Write(currentValue);
                    if (i < allBuildings.Count - 1)
                    {
                        sw.Write(",");
                    }
                    else
                    {
                        sw.Write("\r\n");
                    }
                }

                for (int j = 0; j < 100; j++)
                {
                    for (int i = 0; i < allBuildings.Count; i++)
                    {
                        go.Building = allBuildings[i];
                        // One area step per building per round toward targetFloorSpace, using that
                        // building's parcel.
                        go.OptimizeAreaStep(0.05f, targetFloorSpace, parcels[i], false);
                        double currentValue = go.CalCurrentAreaValue(go.GetBoundaryUnion(false), go.CalParcelArea(parcels[i]));
                        sw.Write(currentValue);
                        if (i < allBuildings.Count - 1)
                        {
                            sw.Write(",");
                        }
                        else
                        {
                            sw.Write("\r\n");
                        }
                    }

                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                    bmpCapture = new Bitmap(pcMass.Width, pcMass.Height);
                    VisualManager.Fill = true;
                    UpdateViewer();
                    pcMass.DrawToBitmap(bmpCapture, pcMass.Bounds);
                    bmpCapture.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + j.ToString("00") + "_TopView.png");
                    bmpCapture.Dispose();

                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    bmpCapture = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(bmpCapture, d3dvMass.Bounds);
                    bmpCapture.Dispose();

                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + j.ToString("00") + "_3D.png");

                    // Same per-round DoEvents and collection as the other optimize handlers. The
                    // CSV is closed only after all 100 rounds.
                    Application.DoEvents();
                    GC.Collect();
                }

                sw.Close();
            }
        }
    }
}
