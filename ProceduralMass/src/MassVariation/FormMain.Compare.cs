/*
 * Runs batch experiments that generate and optimize mass buildings and record how they score. The
 * compare handler loads three files in turn: a sample parcel, a target parcel list and a clean
 * sample building. It then runs 100 trials, each of which reseeds the random generators, rebuilds
 * the generator's energy terms from the parcel config, generates one building, scores it with the
 * height, area and courtyard items, optimizes it, scores it again and appends one CSV row.
 * InitCGOEventSimple registers the per-building handler that rebuilds item expressions and resets
 * base weights before each optimizer step. The energy handler rescores saved building files
 * against parcels[0]. All handlers share the form's generator, optimizer, item fields,
 * allBuildings and parcels.
 */
using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.Utility;
using ProceduralMass.Utility.Geometry;
using ProceduralMass.Variation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ProceduralMass.MassVariation
{
	public partial class FormMain : Form
	{
		/// <summary>
		/// Nothing is written until all three dialogs succeed. Each trial appends ten columns to
		/// stat.csv: three weighted item scores and a total before optimization, the same four
		/// after it, then generation and optimization times in seconds.
		/// </summary>
		private void tsbCompare_Click(object sender, EventArgs e)
		{
			Stopwatch stopwatchGenerate = new Stopwatch();
			Stopwatch stopwatchOptimize = new Stopwatch();

			// Asked once for the whole run. When yes, every trial saves a top view, a 3D capture
			// and the building XML both before (_1) and after (_2) optimization.
			bool save = MessageBox.Show("Save?", "Save?", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;

			// Cancelling any of the three dialogs returns early. Only the first parcel of the
			// sample and target files is used for generation, but the full target list is kept in
			// parcels for the optimizer.
			if (ofdOpen.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			XmlDocument docSample = new XmlDocument();
			docSample.Load(ofdOpen.FileName);
			Parcel parcelSample = Parcel.LoadList(docSample.DocumentElement)[0];

			if (ofdOpen.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			XmlDocument docParcel = new XmlDocument();
			docParcel.Load(ofdOpen.FileName);
			parcels = Parcel.LoadList(docParcel.DocumentElement);
			Parcel parcel = parcels[0];

			tsbShowParcel.Checked = true;
			VisualManager.ShowParcel = true;
			UpdateViewer();

			if (ofdOpen.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			XmlDocument docClean = new XmlDocument();
			docClean.Load(ofdOpen.FileName);
			MassBuilding buildingClean = MassBuilding.Load(docClean.DocumentElement, ofdOpen.FileName);

			tei.BaseEnergy = 0.2f;

			// ofdOpen.FileName now holds the third selection, so stat.csv and every saved image
			// and XML land beside the clean building file.
			StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), "stat.csv"));
			for (int i = 0; i < 100; i++)
			{
				stopwatchGenerate.Restart();
				// Restarts shape ids each trial so generated shapes are numbered the same way in
				// every run.
				MassShape.ResetID(-1);

				int seedSA;
				int seedOptions;

				// New seeds are drawn from the current generators and then replace them, so each
				// trial's randomness follows from the state left by the previous one.
				seedSA = sa.rand.Next();
				seedOptions = RandomGenerator.rand.Next();
				sa.rand = new Random(seedSA);
				RandomGenerator.rand = new Random(seedOptions);

				allBuildings.Clear();

				float areaRatio = 0f;
				float thickMin = 0f;
				float thickMax = 0f;

				// The energy list is rebuilt every trial. Unknown names are ignored, and a parcel
				// without a config node leaves the list empty. A repeated name adds the same
				// shared instance again with the last weight read.
				sa.Energies.Clear();
				if (parcel.ConfigNode != null)
				{
					XmlNodeList eList = parcel.ConfigNode.SelectNodes("Energy");

					foreach (XmlNode eleE in eList)
					{
						float weight = XmlIO.GetAttributeFloat(eleE, "Weight");
						string name = XmlIO.GetAttribute(eleE, "Name");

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
							ohnei.HoleWeight = XmlIO.GetAttributeFloat(eleE, "HoleWeight", 0.5f);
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
						else if (name == "Heat")
						{
							heatei.Weight = weight;
							sa.Energies.Add(heatei);
						}
						else if (name == "Courtyard")
						{
							cyei.Weight = weight;
							sa.Energies.Add(cyei);
						}
					}
				}
				// Called after the energy list is filled, so the sample is set against the terms
				// just configured.
				sa.SetSample(buildingClean, parcelSample);

				// The area ratio and thickness bounds are taken only when those terms are enabled.
				// Otherwise they stay 0, and the fallbacks 0.6, 0.3 and 1.2 apply below.
				if (sa.Energies.Contains(aei))
				{
					areaRatio = aei.Ratio;
				}
				if (sa.Energies.Contains(tei))
				{
					thickMin = tei.Min;
					thickMax = tei.Max;
				}

				MassBuilding building = null;
				// Generate can return null, so it is called again with the advancing random state
				// until it yields a building.
				while (building == null)
				{
					building = sa.Generate(parcel);
				}
				allBuildings.Add(building);

				stopwatchGenerate.Stop();

				// Each view is removed from its current parent and placed into sw1 before being
				// drawn. For a clean file named b.xml and i = 7, this produces b_07_1_TopView.png,
				// b_07_1_3D.png and b_07_1.xml.
				if (save)
				{
					if (pcMass.Parent != null)
					{
						pcMass.Parent.Controls.Remove(pcMass);
					}
					sw1.SetContent(pcMass);
					SetCanvasMode(CanvasMode.Normal);
					Bitmap image = new Bitmap(pcMass.Width, pcMass.Height);
					UpdateViewer();
					pcMass.DrawToBitmap(image, pcMass.Bounds);
					image.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1_TopView.png");
					image.Dispose();

					if (d3dvMass.Parent != null)
					{
						d3dvMass.Parent.Controls.Remove(d3dvMass);
					}
					sw1.SetContent(d3dvMass);
					UpdateViewer();
					image = new Bitmap(d3dvMass.Width, d3dvMass.Height);
					d3dvMass.DrawToBitmap(image, d3dvMass.Bounds);
					image.Dispose();
					d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1_3D.png");

					XmlDocument doc = new XmlDocument();
					XmlNode ele = doc.AppendChild(doc.CreateElement("MassBuildings"));

					foreach (MassBuilding b in allBuildings)
					{
						ele.AppendChild(b.Save(doc, ofdOpen.FileName));
					}

					doc.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_1.xml");

					Application.DoEvents();
					GC.Collect();
				}

				stopwatchOptimize.Restart();

				// The order of Items fixes the row order of CalCurrentEnergy, which is why results
				// are looked up with IndexOf.
				cgo.Buildings = allBuildings;
				cgo.Parcels = parcels;

				cgo.Items.Clear();
				cgo.Items.Add(hi);	//Total height
				cgo.Items.Add(ai);	//BuildingTotalArea
				cgo.Items.Add(ci);	//Courtyard shape
				cgo.Items.Add(ti);	//Thickness constraint

				ti.IsHardConstraint = true;

				// Clears the handlers left by the previous trial, so they don't pile up. Handlers
				// then run in registration order: the first sets the target and thickness bounds,
				// the second rebuilds expressions and base weights, and the third multiplies those
				// weights by the text box factors.
				cgo.ClearAllEvent();

				cgo.BeforeEachStepBuilding += (o, arg) =>
				{
					if (areaRatio > 0f)
					{
						ai.TargetRatio = areaRatio;
					}
					else
					{
						ai.TargetRatio = 0.6f;
					}

					if (thickMin > 0f)
					{
						ti.ThicknessMin = thickMin;
					}
					else
					{
						ti.ThicknessMin = 0.3f;
					}

					if (thickMax > 0f)
					{
						ti.ThicknessMax = thickMax;
					}
					else
					{
						ti.ThicknessMax = 1.2f;
					}
				};

				InitCGOEventSimple();

				cgo.BeforeEachStepBuilding += (o, arg) =>
				{
					// The factors are re-parsed on every step. Because the preceding handler
					// resets the weights first, this multiplication does not compound across
					// steps.
					hi.Weight *= float.Parse(tstbParam1.Text);
					ai.Weight *= float.Parse(tstbParam2.Text);
					ci.Weight *= float.Parse(tstbParam3.Text);
				};


				// The same fallbacks are applied here directly, so the pre-optimization score uses
				// them before any handler has run.
				if (areaRatio > 0f)
				{
					ai.TargetRatio = areaRatio;
				}
				else
				{
					ai.TargetRatio = 0.6f;
				}

				if (thickMin > 0f)
				{
					ti.ThicknessMin = thickMin;
				}
				else
				{
					ti.ThicknessMin = 0.3f;
				}

				if (thickMax > 0f)
				{
					ti.ThicknessMax = thickMax;
				}
				else
				{
					ti.ThicknessMax = 1.2f;
				}



				float areaParcel1 = parcel.Area();

				// Mirrors the per-step handler, but for allBuildings[0] only, so the initial score
				// is measured under the settings the optimizer starts from.
				if (cgo.Items.Contains(hi))
				{
					hi.Building = allBuildings[0];
					hi.PrepareExpression();
				}
				if (cgo.Items.Contains(ai))
				{
					ai.Building = allBuildings[0];
					ai.ParcelArea = areaParcel1;
					ai.BaseOnly = true;
					ai.GenerateExpression();
					ai.GenerateGradient();
					ai.GenerateHessian();
				}
				if (cgo.Items.Contains(ci))
				{
					ci.Building = allBuildings[0];

					// The text box holds degrees; for example, 45 becomes about 0.785 radians.
					ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) / 180 * Math.PI);

					ci.GenerateExpression();
					ci.GenerateGradient();
					ci.GenerateHessian();
				}

				if (cgo.Items.Contains(hi))
				{
					// The weight is scaled by the cube root of mean height times parcel area. With
					// a mean height of 10, an area of 100 and a factor of 1, this gives 5 /
					// cbrt(1000) = 0.5.
					hi.Weight = float.Parse(tstbParam1.Text) * 5f / (float)Math.Pow(allBuildings[0].Shapes.Average(ms => ms.Height) * areaParcel1, 1.0 / 3);
				}
				if (cgo.Items.Contains(ai))
				{
					ai.Weight = float.Parse(tstbParam2.Text) * 1f;
				}
				if (cgo.Items.Contains(ci))
				{
					ci.Weight = float.Parse(tstbParam3.Text) * 1f;
				}

				if (cgo.Items.Contains(ti))
				{
					ti.Building = allBuildings[0];
					ti.GenerateExpression();
				}

				// Each item yields a list of values, and only its first value is written.
				List<List<float>> energyR0 = cgo.CalCurrentEnergy();

				if (cgo.Items.Contains(hi))
				{
					sw.Write(energyR0[cgo.Items.IndexOf(hi)][0] * hi.Weight + 1f);
					sw.Write(",");
				}
				if (cgo.Items.Contains(ai))
				{
					sw.Write(energyR0[cgo.Items.IndexOf(ai)][0] * ai.Weight);
					sw.Write(",");
				}
				if (cgo.Items.Contains(ci))
				{
					sw.Write(energyR0[cgo.Items.IndexOf(ci)][0] * ci.Weight);
					sw.Write(",");
				}

				// Adds the same +1 that the height column carries and divides by 3. When the total
				// is the weighted sum of the three terms, this column is the mean of the three
				// columns before it.
				sw.Write((cgo.CalCurrentTotalEnergy(false) + 1f) / 3f);
				sw.Write(",");


				// The scoring below reads allBuildings[0] again after this call.
				cgo.Optimize();





				// Repeats the setup so the result is scored with base settings, not with whatever
				// the step handlers left in place.
				if (areaRatio > 0f)
				{
					ai.TargetRatio = areaRatio;
				}
				else
				{
					ai.TargetRatio = 0.6f;
				}

				if (thickMin > 0f)
				{
					ti.ThicknessMin = thickMin;
				}
				else
				{
					ti.ThicknessMin = 0.3f;
				}

				if (thickMax > 0f)
				{
					ti.ThicknessMax = thickMax;
				}
				else
				{
					ti.ThicknessMax = 1.2f;
				}

				float areaParcelClean = parcel.Area();

				if (cgo.Items.Contains(hi))
				{
					hi.Building = allBuildings[0];
					hi.PrepareExpression();
				}
				if (cgo.Items.Contains(ai))
				{
					ai.Building = allBuildings[0];
					ai.ParcelArea = areaParcelClean;
					ai.BaseOnly = true;
					ai.GenerateExpression();
					ai.GenerateGradient();
					ai.GenerateHessian();
				}
				if (cgo.Items.Contains(ci))
				{
					ci.Building = allBuildings[0];

					ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) / 180 * Math.PI);

					ci.GenerateExpression();
					ci.GenerateGradient();
					ci.GenerateHessian();
				}

				if (cgo.Items.Contains(hi))
				{
					hi.Weight = float.Parse(tstbParam1.Text) * 5f / (float)Math.Pow(allBuildings[0].Shapes.Average(ms => ms.Height) * areaParcelClean, 1.0 / 3);
				}
				if (cgo.Items.Contains(ai))
				{
					ai.Weight = float.Parse(tstbParam2.Text) * 1f;
				}
				if (cgo.Items.Contains(ci))
				{
					ci.Weight = float.Parse(tstbParam3.Text) * 1f;
				}

				if (cgo.Items.Contains(ti))
				{
					ti.Building = allBuildings[0];
					ti.GenerateExpression();
				}

				List<List<float>> energyR1 = cgo.CalCurrentEnergy();

				if (cgo.Items.Contains(hi))
				{
					sw.Write(energyR1[cgo.Items.IndexOf(hi)][0] * hi.Weight + 1f);
					sw.Write(",");
				}
				if (cgo.Items.Contains(ai))
				{
					sw.Write(energyR1[cgo.Items.IndexOf(ai)][0] * ai.Weight);
					sw.Write(",");
				}
				if (cgo.Items.Contains(ci))
				{
					sw.Write(energyR1[cgo.Items.IndexOf(ci)][0] * ci.Weight);
					sw.Write(",");
				}

				sw.Write((cgo.CalCurrentTotalEnergy(false) + 1f) / 3f);
				sw.Write(",");

				// The optimize time covers both scoring passes and Optimize but not image saving.
				// The generate time stopped earlier, before the first save block.
				stopwatchOptimize.Stop();

				if (save)
				{
					if (pcMass.Parent != null)
					{
						pcMass.Parent.Controls.Remove(pcMass);
					}
					sw1.SetContent(pcMass);
					SetCanvasMode(CanvasMode.Normal);

					Bitmap image = new Bitmap(pcMass.Width, pcMass.Height);
					UpdateViewer();
					pcMass.DrawToBitmap(image, pcMass.Bounds);
					image.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2_TopView.png");
					image.Dispose();

					if (d3dvMass.Parent != null)
					{
						d3dvMass.Parent.Controls.Remove(d3dvMass);
					}
					sw1.SetContent(d3dvMass);
					UpdateViewer();
					image = new Bitmap(d3dvMass.Width, d3dvMass.Height);
					d3dvMass.DrawToBitmap(image, d3dvMass.Bounds);
					image.Dispose();
					d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2_3D.png");

					XmlDocument doc = new XmlDocument();
					XmlNode ele = doc.AppendChild(doc.CreateElement("MassBuildings"));

					foreach (MassBuilding b in allBuildings)
					{
						ele.AppendChild(b.Save(doc, ofdOpen.FileName));
					}

					doc.Save(Path.Combine(Path.GetDirectoryName(ofdOpen.FileName), Path.GetFileNameWithoutExtension(ofdOpen.FileName)) + "_" + i.ToString("00") + "_2.xml");
				}

				// Unlike in the first save block, these run every trial whether or not saving is
				// on.
				Application.DoEvents();
				GC.Collect();

				sw.Write(stopwatchGenerate.ElapsedMilliseconds / 1000f);
				sw.Write(",");
				sw.Write(stopwatchOptimize.ElapsedMilliseconds / 1000f);
				// Flushing each row keeps the rows written so far in the file even if a later
				// trial throws.
				sw.Write("\r\n");
				sw.Flush();
			}
			sw.Close();
		}

		/// <summary>
		/// arg.Building indexes both parcels and allBuildings, so the two lists must line up by
		/// position. Item Building properties are not reassigned here; they keep whatever was last
		/// set. Weights are reset to bases with no text box factor.
		/// </summary>
		private void InitCGOEventSimple()
		{
			cgo.BeforeEachStepBuilding += (o, arg) =>
			{
				float areaParcel1 = parcels[arg.Building].Area();

				if (cgo.Items.Contains(hi))
				{
					hi.PrepareExpression();
				}
				if (cgo.Items.Contains(ai))
				{
					ai.ParcelArea = areaParcel1;
					ai.BaseOnly = true;
					ai.GenerateExpression();
					ai.GenerateGradient();
					ai.GenerateHessian();
				}
				if (cgo.Items.Contains(ci))
				{
					ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) / 180 * Math.PI);

					ci.GenerateExpression();
					ci.GenerateGradient();
					ci.GenerateHessian();
				}

				if (cgo.Items.Contains(hi))
				{
					hi.Weight = 5f / (float)Math.Pow(allBuildings[arg.Building].Shapes.Average(ms => ms.Height) * areaParcel1, 1.0 / 3);
				}
				if (cgo.Items.Contains(ai))
				{
					ai.Weight = 1f;
				}
				if (cgo.Items.Contains(ci))
				{
					ci.Weight = 1f;
				}

				if (cgo.Items.Contains(ti))
				{
					ti.GenerateExpression();
				}
			};
		}

		/// <summary>
		/// Rescores saved building files against parcels[0], which must already hold a parcel.
		/// energy.txt goes beside the first selected file, and its rows follow the files sorted by
		/// path.
		/// </summary>
		private void tsbEnergy_Click(object sender, EventArgs e)
		{
			if(ofdMulti.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			var filenames = ofdMulti.FileNames.OrderBy(f => f);

			using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(ofdMulti.FileNames[0]), "energy.txt")))
			{
				foreach (var fileXML in filenames)
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(fileXML);
					XmlNode ele = doc.DocumentElement;

					// Only the first child of the root is loaded, which matches the
					// single-building MassBuildings files the compare run saves.
					MassBuilding building = MassBuilding.Load(ele.ChildNodes[0], fileXML);

					UnionShape shape = new UnionShape { Building = building };
					var boundariesM = shape.GetBoundaryUnion(true)[0];
					var areaM = Area.CalArea(boundariesM.Item1, boundariesM.Item2);
					var ratio = areaM / parcels[0].Area();

					StringBuilder sb = new StringBuilder();

					// The target ratio falls back to 0.6 for each file. If there is no Thickness
					// node, the thickness bounds keep their previous values. These come from
					// TargetArea and Thickness nodes, not Energy nodes.
					ai.TargetRatio = 0.6f;
					if (parcels[0].ConfigNode != null)
					{
						XmlNode eleP = parcels[0].ConfigNode.SelectSingleNode("TargetArea");
						if (eleP != null)
						{
							ai.TargetRatio = XmlIO.GetAttributeFloat(eleP, "Value");
						}

						eleP = parcels[0].ConfigNode.SelectSingleNode("Thickness");
						if (eleP != null)
						{
							ti.ThicknessMin = XmlIO.GetAttributeFloat(eleP, "Min");
							ti.ThicknessMax = XmlIO.GetAttributeFloat(eleP, "Max");
						}
					}

					float areaParcelClean = parcels[0].Area();

					hi.Building = building;
					hi.PrepareExpression();

					ai.Building = building;
					ai.ParcelArea = areaParcelClean;
					ai.BaseOnly = true;
					ai.GenerateExpression();
					ai.GenerateGradient();
					ai.GenerateHessian();

					ci.Building = building;

					ci.HeightAngle = (float)(double.Parse(tstbShadow1.Text) / 180 * Math.PI);

					ci.GenerateExpression();
					ci.GenerateGradient();
					ci.GenerateHessian();

					// Uses the same weight formulas as the compare scoring, so the three
					// tab-separated columns correspond to its first three score columns. No total
					// is written.
					hi.Weight = float.Parse(tstbParam1.Text) * 5f / (float)Math.Pow(building.Shapes.Average(ms => ms.Height) * areaParcelClean, 1.0 / 3);
					ai.Weight = float.Parse(tstbParam2.Text) * 1f;
					ci.Weight = float.Parse(tstbParam3.Text) * 1f;

					sb.Append(hi.CalCurrentValue()[0] * hi.Weight + 1f);
					sb.Append("\t");
					sb.Append(ai.CalCurrentValue()[0] * ai.Weight);
					sb.Append("\t");
					sb.Append(ci.CalCurrentValue()[0] * ci.Weight);

					sw.WriteLine(sb.ToString());
				}
			}
		}
	}
}
