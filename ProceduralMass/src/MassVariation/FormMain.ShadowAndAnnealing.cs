/*
 * Three toolbar handlers on the main form work over the shared fields allBuildings, parcels, the
 * shadow calculator sd, the generator sa and one reused instance of each weighted energy term. The
 * shadow handler projects every building's shadow under three light directions and merges, for
 * each building, the shadows of the buildings in front of it. It then runs 100 fixed-length
 * gradient steps per building, writing each building's shadow value to a CSV file and a top-view
 * image after every step. The annealing handler loads parcels from XML and runs 100 reseeded
 * generations, logging seeds and saving top view, 3D capture and building XML for each run. The
 * log handler does one such generation, taking its energy settings from the first parcel only.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Variation;
using ProceduralMass.Variation.EnergyItems;
using ProceduralMass.Variation.VariationItems;

namespace ProceduralMass.MassVariation {
	public partial class FormMain : Form {
		/// <summary>
		/// The lists shadowsByBuilding, shadowsInner and shadowsTotalArea are filled by position in
		/// allBuildings, and parcels is read at the same positions, so all of them must share one
		/// order and length.
		/// </summary>
		private void tsbOptimizeShadow_Click(object sender, EventArgs e) {
			renderShadow = true;

			// Indexed first by building position and then by light direction, this holds each
			// building's own cast shadow as polygons plus one flag per polygon.
			var baseShadow = new List<Tuple<PointF[][], bool[]>[]>();
			// Both text boxes hold degrees; double.Parse throws if either holds no number.
			double rad1 = double.Parse(tstbShadow1.Text) / 180 * Math.PI;
			double rad2 = double.Parse(tstbShadow2.Text) / 180 * Math.PI;
			// Each vector has z = 1 and a horizontal part of length cot(angle), so a lower angle
			// reaches further. For example, 45° and 0° give (1, 0, 1); the second vector uses 30°,
			// so cot is about 1.732, and it is turned 45° to about (1.225, 1.225, 1). The loops
			// below read lightDirs[i] for each i below ShadowItem.N, so this array must have at
			// least that many entries.
			SlimDX.Vector3[] lightDirs = new SlimDX.Vector3[] { 
				new SlimDX.Vector3((float)(1 / Math.Tan(rad1) * Math.Cos(rad2)), (float)(1 / Math.Tan(rad1) * Math.Sin(rad2)), 1),
				new SlimDX.Vector3((float)(1 / Math.Tan(rad1 * 2 / 3) * Math.Cos(rad2 + Math.PI / 4)), (float)(1 / Math.Tan(rad1 * 2 / 3) * Math.Sin(rad2 + Math.PI / 4)), 1),
				new SlimDX.Vector3((float)(1 / Math.Tan(rad1 * 2 / 3) * Math.Cos(rad2 - Math.PI / 4)), (float)(1 / Math.Tan(rad1 * 2 / 3) * Math.Sin(rad2 - Math.PI / 4)), 1),
			};
			sd.LightDirection = new SlimDX.Vector3((float)(1 / Math.Tan(rad1) * Math.Cos(rad2)), (float)(1 / Math.Tan(rad1) * Math.Sin(rad2)), 1);

			foreach (MassBuilding mb in allBuildings) {
				sd.Building = mb;
				var baseShadowB = new Tuple<PointF[][], bool[]>[ShadowItem.N];
				for (int i = 0; i < ShadowItem.N; i++) {
					sd.LightDirection = lightDirs[i];
					baseShadowB[i] = sd.GetShadow();
				}
				baseShadow.Add(baseShadowB);
			}

			this.shadowsByBuilding.Clear();
			shadowsByBuildingActual.Clear();
			this.shadowsInner.Clear();
			this.shadowsTotalArea.Clear();
			foreach (MassBuilding mb in allBuildings) {
				var shadowsB = new Tuple<PointF[][], bool[]>[ShadowItem.N];
				for (int i = 0; i < ShadowItem.N; i++) {
					sd.LightDirection = lightDirs[i];

					Tuple<PointF[][], bool[]> unionShadow = null;
					// Only buildings whose parcel IsInFront of this building's parcel, judged
					// along the light's horizontal bearing atan2(Y, X), add their shadow. Their
					// shadows are merged one at a time with UnionPolygon.
					for (int j = 0; j < baseShadow.Count; j++)
						if (allBuildings.IndexOf(mb) != j &&
							IsInFront(parcels[j], parcels[allBuildings.IndexOf(mb)], Math.Atan2(sd.LightDirection.Y, sd.LightDirection.X))) {
							if (unionShadow == null) unionShadow = baseShadow[j][i];
							else unionShadow = Utility.Geometry.BooleanShape.UnionPolygon(
								unionShadow, baseShadow[j][i]);
						}
					// With no building in front, an empty polygon set is stored so that later code
					// never sees null.
					if (unionShadow == null)
						unionShadow = new Tuple<PointF[][], bool[]>(new PointF[0][], new bool[0]);

					shadowsB[i] = unionShadow;
				}
				shadowsByBuilding.Add(shadowsB);
			}

			// Self-shadowing and the total area for each direction depend only on the building and
			// the light, so they are computed separately from the shadows of neighbours.
			foreach (MassBuilding mb in allBuildings) {
				sd.Building = mb;
				var innerShadowsB = new List<Shadow.InnerShadow>[ShadowItem.N];
				var totalAreasB = new float[ShadowItem.N];
				for (int i = 0; i < ShadowItem.N; i++) {
					sd.LightDirection = lightDirs[i];
					innerShadowsB[i] = sd.GetInnerShadow(out totalAreasB[i]);
				}

				shadowsInner.Add(innerShadowsB);
				shadowsTotalArea.Add(totalAreasB);
			}

			// Nothing is optimised unless a save path is chosen; all output files take their names
			// from that path.
			if (sfdSave.ShowDialog() == DialogResult.OK) {
				StreamWriter sw = new StreamWriter(Path.Combine(
					Path.GetDirectoryName(sfdSave.FileName),
					Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_Function.csv");

				GradientOptimizer go = new GradientOptimizer();
				ShadowItem si = new ShadowItem();

				// The CSV header has one column per building, Shadow_B0, Shadow_B1 and so on,
				// matching the value rows written below.
				for (int i = 0; i < allBuildings.Count; i++) {
					sw.Write("Shadow_B" + (i).ToString());
					if (i != allBuildings.Count - 1) sw.Write(",");
					else sw.Write("\r\n");
				}
				// The first row records each building's shadow value before any step. ShadowActual
				// is collected again so the viewer can draw the current state.
				this.shadowsByBuildingActual.Clear();
				foreach (MassBuilding mb in allBuildings) {
					go.Building = mb;
					si.Building = mb;
					si.Shadow = shadowsByBuilding[allBuildings.IndexOf(mb)];
					si.InnerShadows = shadowsInner[allBuildings.IndexOf(mb)];
					si.TotalArea = shadowsTotalArea[allBuildings.IndexOf(mb)];
					si.GenerateExpression();
					si.GenerateGradient();
					si.GenerateHessian();
					shadowsByBuildingActual.Add(si.ShadowActual);

					double cur = si.CalCurrentValue()[0];
					sw.Write(cur);
					if (mb != allBuildings.Last()) sw.Write(",");
					else sw.Write("\r\n");
				}
				// The double underscore keeps this starting image apart from the numbered per-step
				// images.
				Bitmap b0 = new Bitmap(pcMass.Width, pcMass.Height);
				this.UpdateViewer();
				pcMass.DrawToBitmap(b0, pcMass.Bounds);
				b0.Save(Path.Combine(
					Path.GetDirectoryName(sfdSave.FileName),
					Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "__TopView.png");
				b0.Dispose();

				// The shadows cast by other buildings are not recomputed inside this loop. Every
				// step measures against the occluders found before the optimisation started.
				for (int iter = 0; iter < 100; iter++) {
					this.shadowsByBuildingActual.Clear();
					foreach (MassBuilding mb in allBuildings) {
						go.Building = mb;
						si.Building = mb;
						si.Shadow = shadowsByBuilding[allBuildings.IndexOf(mb)];
						si.InnerShadows = shadowsInner[allBuildings.IndexOf(mb)];
						si.TotalArea = shadowsTotalArea[allBuildings.IndexOf(mb)];
						si.GenerateExpression();
						si.GenerateGradient();
						si.GenerateHessian();
						shadowsByBuildingActual.Add(si.ShadowActual);

						// Each shape contributes four values to the gradient, so the step vector
						// has Shapes.Count × 4 entries.
						double[] delta = new double[mb.Shapes.Count << 2];
						var gradient = si.CalCurrentGradient()[0];
						for (int i = 0; i < delta.Length; i++) delta[i] = -gradient[i];

						double norm = 0;
						for (int i = 0; i < delta.Length; i++)
							norm += delta[i] * delta[i];
						norm = Math.Sqrt(norm);
						// A zero gradient gives no direction to move in, so "-" is written in that
						// building's column and the building is left unchanged for this step.
						if (norm == 0) {
							sw.Write("-");
							if (mb != allBuildings.Last()) sw.Write(",");
							else sw.Write("\r\n");
							continue;
						}
						for (int i = 0; i < delta.Length; i++)
							delta[i] /= norm;

						// Steps have a fixed length of 0.05 along the unit direction. For example,
						// a gradient of (3, 4, 0, 0) has norm 5, gives the direction (-0.6, -0.8,
						// 0, 0) and the step (-0.03, -0.04, 0, 0).
						double[] delta1 = new double[delta.Length];
						for (int i = 0; i < delta1.Length; i++)
							delta1[i] = 0.05f * delta[i];
						// The step is passed along with the building's parcel, so
						// ApplyCorrectDelta can adjust it before changing the building.
						go.ApplyCorrectDelta(delta1, parcels[allBuildings.IndexOf(mb)]);

						double cur = si.CalCurrentValue()[0];
						sw.Write(cur);
						if (mb != allBuildings.Last()) sw.Write(",");
						else sw.Write("\r\n");
					}
					Bitmap b = new Bitmap(pcMass.Width, pcMass.Height);
					this.UpdateViewer();
					pcMass.DrawToBitmap(b, pcMass.Bounds);
					// The format "00" gives two-digit file names, _00_TopView.png to
					// _99_TopView.png, so they sort in step order.
					b.Save(Path.Combine(
						Path.GetDirectoryName(sfdSave.FileName),
						Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + iter.ToString("00") + "_TopView.png");
					b.Dispose();

					// DoEvents lets the form repaint and respond between steps of this long loop.
					// GC.Collect releases the memory of each step's bitmap and geometry.
					Application.DoEvents();
					GC.Collect();
				}


				sw.Close();
			}
			this.UpdateViewer();
		}

		/// <summary>
		/// These default Thickness settings are set once per click. A parcel whose config sets Min
		/// and Max leaves those values in place for the parcels and runs that follow.
		/// </summary>
		private void tsbSimulatedAnnealing_Click(object sender, EventArgs e) {
			tei.BaseEnergy = 0.2f; tei.Min = 0.2f; tei.Max = 1.5f;

			// The save dialog appears only after a file has been opened; cancelling either one
			// does nothing.
			if (ofdOpen.ShowDialog() == DialogResult.OK &&
				sfdSave.ShowDialog() == DialogResult.OK) {
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.Load(ofdOpen.FileName);
				parcels = Parcel.LoadList(doc.DocumentElement);
				tsbShowParcel.Checked = true;
				Common.VisualManager.ShowParcel = true;
				this.UpdateViewer();

				// Seed.txt sits in the save folder and gets one line per run: the run number and
				// the two seeds. Seeding both generators with these values reproduces that run.
				StreamWriter sw = new StreamWriter(Path.Combine(
					Path.GetDirectoryName(sfdSave.FileName),
					"Seed.txt"));
				for (int iter = 0; iter < 100; iter++) {
					if (building != null) building.Dispose();
					MassShape.ResetID();
					int seed0, seed1;
					// New seeds are drawn from the current generators and then used to reseed
					// them, so every run starts from a seed that has been logged.
					seed0 = sa.rand.Next(); seed1 = RandomGenerator.rand.Next();
					sw.WriteLine("{0}:\t{1}\t{2}", iter, seed0, seed1);
					sa.rand = new Random(seed0);
					RandomGenerator.rand = new Random(seed1);
					sa.SnapingThreshold = 0.1f;

					allBuildings.Clear();

					List<MassBuilding> resultBuildings = new List<MassBuilding>();
					foreach (Parcel pr in parcels) {
						// The energy terms are shared objects, so each parcel clears the list and
						// sets the weights again. Unknown names are ignored, and a name given
						// twice adds the same term twice, using the later weight.
						sa.Energies.Clear();
						if (pr.ConfigNode != null) {
							XmlNodeList xnl = pr.ConfigNode.SelectNodes("Energy");
							foreach (System.Xml.XmlNode xn in xnl) {
								float w = Utility.XmlIO.GetAttributeFloat(xn, "Weight");
								string name = Utility.XmlIO.GetAttribute(xn, "Name");
								if (name == "ShapeNumber") {
									snei.Weight = w;
									sa.Energies.Add(snei);
								}
								else if (name == "BoundaryEdgeNumber") {
									benei.Weight = w;
									sa.Energies.Add(benei);
								}
								else if (name == "OutlineHoleNumber") {
									ohnei.Weight = w;
									sa.Energies.Add(ohnei);
								}
								else if (name == "Height") {
									hei.Weight = w;
									sa.Energies.Add(hei);
								}
								else if (name == "Rotation") {
									rei.Weight = w;
									sa.Energies.Add(rei);
								}
								else if (name == "Parcel") {
									pei.Weight = w;
									sa.Energies.Add(pei);
								}
								else if (name == "CourtyardNumber") {
									cnei.Weight = w;
									sa.Energies.Add(cnei);
								}
								else if (name == "ConstructionLine") {
									clei.Weight = w;
									sa.Energies.Add(clei);
								}
								else if (name == "Area") {
									aei.Weight = w;
									sa.Energies.Add(aei);
								}
								else if (name == "Thickness") {
									tei.Weight = w;
									sa.Energies.Add(tei);
								}
							}
						}
						else {
							// config.ini is opened relative to the working directory. Each line
							// must be a name and a weight separated by a tab, and the weight is
							// parsed with the current culture.
							StreamReader sr = new StreamReader("config.ini");
							while (!sr.EndOfStream) {
								string ln = sr.ReadLine();
								string[] set = ln.Split('\t');
								float w = float.Parse(set[1]);
								if (set[0] == "ShapeNumber") {
									snei.Weight = w;
									sa.Energies.Add(snei);
								}
								else if (set[0] == "BoundaryEdgeNumber") {
									benei.Weight = w;
									sa.Energies.Add(benei);
								}
								else if (set[0] == "OutlineHoleNumber") {
									ohnei.Weight = w;
									sa.Energies.Add(ohnei);
								}
								else if (set[0] == "Height") {
									hei.Weight = w;
									sa.Energies.Add(hei);
								}
								else if (set[0] == "Rotation") {
									rei.Weight = w;
									sa.Energies.Add(rei);
								}
								else if (set[0] == "Parcel") {
									pei.Weight = w;
									sa.Energies.Add(pei);
								}
								else if (set[0] == "CourtyardNumber") {
									cnei.Weight = w;
									sa.Energies.Add(cnei);
								}
								else if (set[0] == "ConstructionLine") {
									clei.Weight = w;
									sa.Energies.Add(clei);
								}
								else if (set[0] == "Area") {
									aei.Weight = w;
									sa.Energies.Add(aei);
								}
								else if (set[0] == "Thickness") {
									tei.Weight = w;
									sa.Energies.Add(tei);
								}
							}
							sr.Close();
						}


						sa.SetSample(building, pr);
						// TargetArea and Thickness values stay on the shared terms, so a parcel
						// without them inherits the last values that were set.
						if (pr.ConfigNode != null) {
							System.Xml.XmlNode xn = pr.ConfigNode.SelectSingleNode("TargetArea");
							if (xn != null)
								aei.Ratio = Utility.XmlIO.GetAttributeFloat(xn, "Value");
							xn = pr.ConfigNode.SelectSingleNode("Thickness");
							if (xn != null) {
								tei.Min = Utility.XmlIO.GetAttributeFloat(xn, "Min");
								tei.Max = Utility.XmlIO.GetAttributeFloat(xn, "Max");
							}
						}

						// Generate returns null when an attempt fails, and it is called again
						// until it yields a building.
						MassBuilding mb = null;
						while (mb == null) mb = sa.Generate(pr);

						resultBuildings.Add(mb);
					}
					allBuildings.AddRange(resultBuildings);

					// A control has only one parent, so the canvas is detached before sw1 takes it
					// as its content.
					if (pcMass.Parent != null)
						pcMass.Parent.Controls.Remove(pcMass);
					sw1.SetContent(pcMass);
					SetCanvasMode(Editor.CanvasMode.Normal);

					Bitmap b0 = new Bitmap(pcMass.Width, pcMass.Height);
					this.UpdateViewer();
					pcMass.DrawToBitmap(b0, pcMass.Bounds);
					b0.Save(Path.Combine(
						Path.GetDirectoryName(sfdSave.FileName),
						Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + iter.ToString("00") + "_TopView.png");
					b0.Dispose();

					if (d3dvMass.Parent != null)
						d3dvMass.Parent.Controls.Remove(d3dvMass);
					sw1.SetContent(d3dvMass);
					this.UpdateViewer();
					Bitmap b = new Bitmap(d3dvMass.Width, d3dvMass.Height);
					d3dvMass.DrawToBitmap(b, d3dvMass.Bounds);
					b.Dispose();
					// The 3D image is saved through ScreenCapture, which writes the file
					// _NN_3D.png.
					d3dvMass.ScreenCapture(Path.Combine(
						Path.GetDirectoryName(sfdSave.FileName),
						Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + iter.ToString("00") + "_3D.png");

					// All buildings from this run go under one MassBuildings root in _NN.xml. Each
					// building is passed the save path when it writes itself.
					System.Xml.XmlDocument doc1 = new System.Xml.XmlDocument();
					System.Xml.XmlNode xnBuildings = doc1.AppendChild(doc1.CreateElement("MassBuildings"));
					foreach (MassBuilding mb in allBuildings)
						xnBuildings.AppendChild(mb.Save(doc1, sfdSave.FileName));
					doc1.Save(Path.Combine(
						Path.GetDirectoryName(sfdSave.FileName),
						Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + iter.ToString("00") + ".xml");
				}
				// Fill is restored from the toolbar button once all runs have finished.
				Common.VisualManager.Fill = tsbFill.Checked;

				sw.Close();
			}
		}

		/// <summary>
		/// This is a single generation run. The energy weights, target area and thickness come from
		/// the first parcel, or from config.ini, and are used for every parcel, so the parcel file
		/// must hold at least one parcel.
		/// </summary>
		private void tsbSimulatedAnnealingLog_Click(object sender, EventArgs e) {
			if (ofdOpen.ShowDialog() == DialogResult.OK &&
				sfdSave.ShowDialog() == DialogResult.OK) {
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.Load(ofdOpen.FileName);
				parcels = Parcel.LoadList(doc.DocumentElement);
				tsbShowParcel.Checked = true;
				Common.VisualManager.ShowParcel = true;
				this.UpdateViewer();

				sa.Energies.Clear();
				if (parcels[0].ConfigNode != null) {
					XmlNodeList xnl = parcels[0].ConfigNode.SelectNodes("Energy");
					foreach (System.Xml.XmlNode xn in xnl) {
						float w = Utility.XmlIO.GetAttributeFloat(xn, "Weight");
						string name = Utility.XmlIO.GetAttribute(xn, "Name");
						if (name == "ShapeNumber") {
							snei.Weight = w;
							sa.Energies.Add(snei);
						}
						else if (name == "BoundaryEdgeNumber") {
							benei.Weight = w;
							sa.Energies.Add(benei);
						}
						else if (name == "OutlineHoleNumber") {
							ohnei.Weight = w;
							sa.Energies.Add(ohnei);
						}
						else if (name == "Height") {
							hei.Weight = w;
							sa.Energies.Add(hei);
						}
						else if (name == "Rotation") {
							rei.Weight = w;
							sa.Energies.Add(rei);
						}
						else if (name == "Parcel") {
							pei.Weight = w;
							sa.Energies.Add(pei);
						}
						else if (name == "CourtyardNumber") {
							cnei.Weight = w;
							sa.Energies.Add(cnei);
						}
						else if (name == "ConstructionLine") {
							clei.Weight = w;
							sa.Energies.Add(clei);
						}
						else if (name == "Area") {
							aei.Weight = w;
							sa.Energies.Add(aei);
						}
						else if (name == "Thickness") {
							tei.Weight = w;
							sa.Energies.Add(tei);
						}
					}
				}
				else {
					StreamReader sr = new StreamReader("config.ini");
					while (!sr.EndOfStream) {
						string ln = sr.ReadLine();
						string[] set = ln.Split('\t');
						float w = float.Parse(set[1]);
						if (set[0] == "ShapeNumber") {
							snei.Weight = w;
							sa.Energies.Add(snei);
						}
						else if (set[0] == "BoundaryEdgeNumber") {
							benei.Weight = w;
							sa.Energies.Add(benei);
						}
						else if (set[0] == "OutlineHoleNumber") {
							ohnei.Weight = w;
							sa.Energies.Add(ohnei);
						}
						else if (set[0] == "Height") {
							hei.Weight = w;
							sa.Energies.Add(hei);
						}
						else if (set[0] == "Rotation") {
							rei.Weight = w;
							sa.Energies.Add(rei);
						}
						else if (set[0] == "Parcel") {
							pei.Weight = w;
							sa.Energies.Add(pei);
						}
						else if (set[0] == "CourtyardNumber") {
							cnei.Weight = w;
							sa.Energies.Add(cnei);
						}
						else if (set[0] == "ConstructionLine") {
							clei.Weight = w;
							sa.Energies.Add(clei);
						}
						else if (set[0] == "Area") {
							aei.Weight = w;
							sa.Energies.Add(aei);
						}
						else if (set[0] == "Thickness") {
							tei.Weight = w;
							sa.Energies.Add(tei);
						}
					}
					sr.Close();
				}

				sa.SetSample(building, parcels[0]);
				if (parcels[0].ConfigNode != null) {
					System.Xml.XmlNode xn = parcels[0].ConfigNode.SelectSingleNode("TargetArea");
					if (xn != null)
						aei.Ratio = Utility.XmlIO.GetAttributeFloat(xn, "Value");
					xn = parcels[0].ConfigNode.SelectSingleNode("Thickness");
					if (xn != null) {
						tei.Min = Utility.XmlIO.GetAttributeFloat(xn, "Min");
						tei.Max = Utility.XmlIO.GetAttributeFloat(xn, "Max");
					}
				}

				// The generator gets a log path made of the chosen name plus "_New".
				sa.logFilename = Path.Combine(
					Path.GetDirectoryName(sfdSave.FileName),
					Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_New";
				if (building != null) building.Dispose();

				MassShape.ResetID();
				// The generators are reseeded as in the annealing runs, but these seeds are not
				// written to any file.
				int seed0, seed1;
				seed0 = sa.rand.Next(); seed1 = RandomGenerator.rand.Next();
				sa.rand = new Random(seed0);
				RandomGenerator.rand = new Random(seed1);
				sa.SnapingThreshold = 0.1f;

				allBuildings.Clear();
				List<MassBuilding> resultBuildings = new List<MassBuilding>();
				// Each parcel is generated in turn, with Generate called again until it returns a
				// building. The images are saved without a run number, as _TopView.png and
				// _3D.png.
				foreach (Parcel pr in parcels) {
					MassBuilding mb = null;
					while (mb == null) mb = sa.Generate(pr);
					resultBuildings.Add(mb);
				}
				allBuildings.AddRange(resultBuildings);
				if (pcMass.Parent != null)
					pcMass.Parent.Controls.Remove(pcMass);
				sw1.SetContent(pcMass);
				SetCanvasMode(Editor.CanvasMode.Normal);

				Bitmap b0 = new Bitmap(pcMass.Width, pcMass.Height);
				this.UpdateViewer();
				pcMass.DrawToBitmap(b0, pcMass.Bounds);
				b0.Save(Path.Combine(
					Path.GetDirectoryName(sfdSave.FileName),
					Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_TopView.png");
				b0.Dispose();

				if (d3dvMass.Parent != null)
					d3dvMass.Parent.Controls.Remove(d3dvMass);
				sw1.SetContent(d3dvMass);
				this.UpdateViewer();
				Bitmap b = new Bitmap(d3dvMass.Width, d3dvMass.Height);
				d3dvMass.DrawToBitmap(b, d3dvMass.Bounds);
				b.Dispose();
				d3dvMass.ScreenCapture(Path.Combine(
					Path.GetDirectoryName(sfdSave.FileName),
					Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_3D.png");
				Common.VisualManager.Fill = tsbFill.Checked;
			}
		}
	}
}
