/*
 * Event handlers for the main form's shape tree, hierarchy graph, clone, undo, statistics, batch
 * random generation and parcel tools, all working on the form's shared fields: building, tree,
 * graph, selectedShapes, selectedTreeNodes, parcels and allBuildings. Most handlers change one of
 * these fields and then call a refresh method (RefreshShapeTree, RefreshTreeView, UpdateViewer or
 * Invalidate) so the views match the new state. Clone and undo share undoBuilding: cloning stores
 * a snapshot there and undo swaps it with the live building. The random generation handlers each
 * run 100 iterations, reseeding generators and resetting shape IDs before each run, and write
 * numbered image, XML or seed files beside the path picked in the save dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using D3DViewer;
using ProceduralMass.Mass;
using ProceduralMass.Variation;
using System.Xml;
using ProceduralMass.UI;
using ProceduralMass.Statistics;
using ProceduralMass.Editor;
using ProceduralMass.Constraint;
using ProceduralMass.Common;
using ProceduralMass.Utility;
using ProceduralMass.Matlab;
using Shape = ProceduralMass.Mass.Shape;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Owner-draws one node of the shape tree as a thumbnail of its ShapeTreeNode's value,
        /// using the fixed TreeNodeSize rather than the node's own bounds so every thumbnail is the
        /// same size.
        /// </summary>
        private void tvShapeTree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            Rectangle bounds = new Rectangle(e.Node.Bounds.Location, TreeNodeSize);

            // Highlight if selected
            if(selectedTreeNodes.Contains(e.Node.Tag as ShapeTreeNode))
            {
                using(Brush brush = new SolidBrush(SystemColors.Highlight))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
            }

            ShapeTreeNode node = e.Node.Tag as ShapeTreeNode;
            node.Value.DrawThumbnail(e.Graphics, bounds, tvShapeTree.Font);

            // Focus/Hot
            if((e.State & TreeNodeStates.Focused) != 0)
            {
                using(Pen pen = new Pen(Color.Black))
                {
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    Rectangle rect = bounds;
                    // DrawRectangle covers width+1 by height+1 pixels, so shrinking by one keeps
                    // the dotted focus frame inside the highlighted area.
                    rect.Size = new Size(rect.Width - 1, rect.Height - 1);
                    e.Graphics.DrawRectangle(pen, rect);
                }
            }
        }

        /// <summary>
        /// Before the TreeView handles an arrow key, reduces a multi-selection to its last selected
        /// node and makes that the TreeView's SelectedNode, so keyboard navigation starts from the
        /// node the user picked last.
        /// </summary>
        private void tvShapeTree_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // With nothing selected there is no node to start from, and the TreeView handles the
            // key as usual.
            if (selectedTreeNodes.Count == 0) return;

            if (e.KeyData == Keys.Up || e.KeyData == Keys.Down || e.KeyData == Keys.Left || e.KeyData == Keys.Right)
            {  
                ShapeTreeNode lastSelectedTreeNode = selectedTreeNodes.Last();
                TreeNode selectedNode = FindTreeNode(tvShapeTree.Nodes, lastSelectedTreeNode);
                tvShapeTree.SelectedNode = selectedNode;
                selectedTreeNodes.Clear();
                selectedTreeNodes.Add(selectedNode.Tag as ShapeTreeNode);

                // selectedShapes is rebuilt from the one remaining tree node, so the editor and
                // the tree selection stay in step.
                selectedShapes.Clear();
                foreach(ShapeTreeNode node in selectedTreeNodes)
                {
                    selectedShapes.AddRange(node.GetAllShapes());
                }
                // The canvas then holds only CurrentShape instead of the earlier selected shapes.
                canvasDraw.Shapes.Clear();
                canvasDraw.Shapes.Add(CurrentShape);
            }
        }

        /// <summary>
        /// Depth-first search of the TreeView for the item whose Tag is the given ShapeTreeNode,
        /// compared by reference; returns the first match, or null when no item in any level has
        /// it.
        /// </summary>
        private TreeNode FindTreeNode(TreeNodeCollection treeNodes, ShapeTreeNode currentSTN)
        {
            foreach (TreeNode node in treeNodes)
            {
                if (node.Tag == currentSTN)
                {
                    return node;
                }

                TreeNode result = FindTreeNode(node.Nodes, currentSTN);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        #region Tree

        /// <summary>
        /// Builds a new hierarchy from the current building and shows it; the old selection is
        /// dropped because its nodes belong to the replaced tree.
        /// </summary>
        private void tsbGenerateTree_Click(object sender, EventArgs e)
        {
            tree = new ShapeTree(building);
            tree.Initialize();

            selectedTreeNodes.Clear();
            RefreshShapeTree(null);
        }

        private void tsbOpenTree_Click(object sender, EventArgs e)
        {
            // A building is required because the loaded tree is bound to it through
            // ShapeTree.Load.
            if (building != null && ofdOpen.ShowDialog() == DialogResult.OK)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ofdOpen.FileName);
                tree = ShapeTree.Load(doc.DocumentElement, building);

                selectedTreeNodes.Clear();
                RefreshShapeTree(null);
            } 
        }

        private void tsbSaveTree_Click(object sender, EventArgs e)
        {
            if (tree != null && sfdSave.ShowDialog() == DialogResult.OK)
            {
                XmlDocument doc = new XmlDocument();
                // tree.Save builds the root element from doc, and it is appended as the document
                // element before writing.
                doc.AppendChild(tree.Save(doc));

                doc.Save(sfdSave.FileName);
            }
        }

        /// <summary>
        /// Groups the selected tree nodes and redraws the tree, passing the first selected node's
        /// parent to RefreshShapeTree.
        /// </summary>
        private void tsbGroup_Click(object sender, EventArgs e)
        {
            if (selectedTreeNodes.Count > 0)
            {
                tree.Group(selectedTreeNodes);

                // The parent is read before Clear empties the list, since it is taken from
                // selectedTreeNodes[0].
                ShapeTreeNode parent = selectedTreeNodes[0].Parent as ShapeTreeNode;
                selectedTreeNodes.Clear();
                RefreshShapeTree(parent);               
            }
        }

        /// <summary>
        /// Ungroups each selected node in turn, then refreshes around the first node's parent as
        /// tsbGroup_Click does.
        /// </summary>
        private void tsbUngroup_Click(object sender, EventArgs e)
        {
            if (selectedTreeNodes.Count > 0)
            {
                foreach(ShapeTreeNode node in selectedTreeNodes)
                {
                    tree.UnGroup(node);
                }

                ShapeTreeNode parent = selectedTreeNodes[0].Parent as ShapeTreeNode;
                selectedTreeNodes.Clear();
                RefreshShapeTree(parent);
            }
        }

        private void tsbGenerateHierarchyGraph_Click(object sender, EventArgs e)
        {
            // Needs both a hierarchy tree and a shape graph; without either the click does
            // nothing.
            if (tree != null && graph != null)
            {
                tree.ApplyGraph(graph);
                pcHierarchyGraph.Invalidate();
            }
        }

        #region Hierarhcy Graph

        /// <summary>
        /// Draws the graph matching the one selected tree node's depth: Graphs[depth + 1], or the
        /// last graph when the node is one level above the root's height. With root height 3 and
        /// three graphs, depth 2 draws the last graph and depth 0 draws Graphs[1].
        /// </summary>
        private void pcHierarchyGraph_Render(object sender, PaintCanvas.PaintCanvasEventArgs e)
        {
            if (selectedTreeNodes.Count == 1 && tree.Graphs != null)
            {
                int depth = selectedTreeNodes[0].Depth;
                if (depth == tree.RootNode.Height - 1)
                {
                    // render graph of parent
                    tree.Graphs.Last().Render2D(e.Graphics, int.Parse(tscbLevel.SelectedItem as string));
                }
                else if (tree.Graphs.Count > depth + 1)
                {
                    // The level drawn is the number in the toolbar combo box, parsed with
                    // int.Parse on each paint.
                    tree.Graphs[depth + 1].Render2D(e.Graphics, int.Parse(tscbLevel.SelectedItem as string));
                }
            }
        }

        /// <summary>
        /// Chooses the graph to edit by the same depth rule as pcHierarchyGraph_Render, so the
        /// editor works on the graph on screen, then passes the press to it.
        /// </summary>
        private void pcHierarchyGraph_MouseDownCanvas(object sender, PaintCanvas.MouseCanvasEventArgs e)
        {
            canvasGraphEditor.Canvas = pcHierarchyGraph;
            // Cleared first so that, without a single selected node or any graphs, the editor gets
            // no graph from an earlier press.
            canvasGraphEditor.Graph = null;
            if (selectedTreeNodes.Count == 1 && tree.Graphs != null)
            {
                int depth = selectedTreeNodes[0].Depth;
                if (depth == tree.RootNode.Height - 1)
                {
                    // render graph of parent
                    canvasGraphEditor.Graph = tree.Graphs.Last();
                }
                else if (tree.Graphs.Count > depth + 1)
                {
                    canvasGraphEditor.Graph = tree.Graphs[depth + 1];
                }
            }
            canvasGraphEditor.MouseDown(e.Location);
        }

        private void pcHierarchyGraph_MouseMoveCanvas(object sender, PaintCanvas.MouseCanvasEventArgs e)
        {
            // Move and up events go to whichever graph the last mouse down chose.
            canvasGraphEditor.MouseMove(e.Location);
        }

        private void pcHierarchyGraph_MouseUpCanvas(object sender, PaintCanvas.MouseCanvasEventArgs e)
        {
            canvasGraphEditor.MouseUp();
        }

        #endregion

        #endregion

        #region Graph
        private void tsbInitMatlab_Click(object sender, EventArgs e)
        {
            Solver solver = new Solver();
            MathWorks.MATLAB.NET.Arrays.MWNumericArray 
                m = new MathWorks.MATLAB.NET.Arrays.MWNumericArray();
        }

        /// <summary>
        /// Replaces the shape graph with a fresh one from gg and redraws the graph page.
        /// </summary>
        private void tsbInitGraph_Click(object sender, EventArgs e)
        {
            graph = gg.InitGraph();
            pcGraph.Invalidate();
        }

        private void tsbSplitGraph_Click(object sender, EventArgs e)
        {
            ShapeGraph oldGraph = graph;
            graph = gg.SplitGraph(graph);
            // When SplitGraph returns null the previous graph stays, so the page always keeps a
            // graph to draw.
            if (graph == null)
            {
                graph = oldGraph;
            }
            pcGraph.Invalidate();
        }
        #endregion  

        #region Clone
        /// <summary>
        /// Duplicates every selected shape into the building, shows the copies in the shape list
        /// and selects them for editing. A snapshot of the building is taken first so tsbUndo_Click
        /// can restore the state from before the clone.
        /// </summary>
        private void tsbClone_Click(object sender, EventArgs e)
        {
            if (CurrentShape != null)
            {
                // Only one undo level is kept: the previous snapshot is disposed before a new one
                // replaces it.
                if(undoBuilding != null) undoBuilding.Dispose();
                undoBuilding = building.Clone() as MassBuilding;

                List<MassShape> shapes = new List<MassShape>();

                // Each copy is made with MassShape.Create for the same shape type, and the common
                // placement fields are then set on it.
                for (int i = 0; i < selectedShapes.Count; i++)
                {
                    // Copy shape
                    MassShape ss = MassShape.Create(selectedShapes[i].ShapeType); ;

                    ss.Color = selectedShapes[i].Color;
                    ss.X = selectedShapes[i].X;
                    ss.Y = selectedShapes[i].Y;
                    ss.Z = selectedShapes[i].Z;
                    ss.Height = selectedShapes[i].Height;
                    ss.Rotation = selectedShapes[i].Rotation;

                    // Size fields differ per shape type, so each listed type copies its own; a
                    // type not listed here gets only the common fields above.
                    switch (ss.ShapeType)
                    {
                        case MassShapeType.Rectangle:
                            (ss as Shape.MassRectangle).Size1 = (selectedShapes[i] as Shape.MassRectangle).Size1;
                            (ss as Shape.MassRectangle).Size2 = (selectedShapes[i] as Shape.MassRectangle).Size2;
                            break;
                        case MassShapeType.GeneralTriangle:
                            (ss as Shape.MassGeneralTriangle).Altitude =
                                (selectedShapes[i] as Shape.MassGeneralTriangle).Altitude;
                            (ss as Shape.MassGeneralTriangle).Base =
                                (selectedShapes[i] as Shape.MassGeneralTriangle).Base;
                            (ss as Shape.MassGeneralTriangle).Foot =
                                (selectedShapes[i] as Shape.MassGeneralTriangle).Foot;
                            break;
                        case MassShapeType.RightTriangle:
                            (ss as Shape.MassRightTriangle).Altitude =
                                (selectedShapes[i] as Shape.MassRightTriangle).Altitude;
                            (ss as Shape.MassRightTriangle).Base =
                                (selectedShapes[i] as Shape.MassRightTriangle).Base;
                            (ss as Shape.MassRightTriangle).Direction =
                                (selectedShapes[i] as Shape.MassRightTriangle).Direction;
                            break;
                        case MassShapeType.Parallelogram:
                            (ss as Shape.MassParallelogram).Altitude =
                                (selectedShapes[i] as Shape.MassParallelogram).Altitude;
                            (ss as Shape.MassParallelogram).Base =
                                (selectedShapes[i] as Shape.MassParallelogram).Base;
                            (ss as Shape.MassParallelogram).Offset =
                                (selectedShapes[i] as Shape.MassParallelogram).Offset;
                            break;
                        case MassShapeType.Rhombus:
                            (ss as Shape.MassRhombus).Diagonal1 =
                                (selectedShapes[i] as Shape.MassRhombus).Diagonal1;
                            (ss as Shape.MassRhombus).Diagonal2 =
                                (selectedShapes[i] as Shape.MassRhombus).Diagonal2;
                            break;
                        case MassShapeType.Square:
                            (ss as Shape.MassSquare).Size = (selectedShapes[i] as Shape.MassSquare).Size;
                            break;
                        case MassShapeType.EquilateralTriangle:
                            (ss as Shape.MassEquilateralTriangle).Side =
                                (selectedShapes[i] as Shape.MassEquilateralTriangle).Side;
                            break;
                    }

                    // Add to list
                    shapes.Add(ss);

                    // Add to current building
                    building.AddShape(ss, false);
                }

                // BeginUpdate/EndUpdate batch the node additions into a single redraw. Each node
                // has empty text and the shape as its Tag, and starts checked.
                tvShape.BeginUpdate();
                foreach (MassShape ss in shapes)
                {
                    TreeNode tn = tvShape.Nodes.Add(string.Empty);
                    tn.Tag = ss;
                    tn.Checked = true;
                }
                tvShape.EndUpdate();

                // Update editor
                selectedShapes.Clear();
                selectedShapes.AddRange(shapes);
                canvasDraw.Shapes.Clear();
                canvasDraw.Shapes.AddRange(selectedShapes);
                VisualManager.SelectedIDs.Clear();
                foreach(MassShape ss in selectedShapes)
                {
                    VisualManager.SelectedIDs.Add(ss.ID);
                }
                VisualManager.UpdateIDs();

                // Update Shape property
                pgShape.SelectedObjects = selectedShapes.ToArray();

                tvShape.Invalidate();

                // Edit mode lets the selected copies be dragged right away.
                SetCanvasMode(CanvasMode.Edit);
            }
        }
        #endregion

        #region Undo

        /// <summary>
        /// Swaps the live building with the snapshot instead of discarding it, so a second undo
        /// brings back the state that the first one replaced.
        /// </summary>
        private void tsbUndo_Click(object sender, EventArgs e)
        {
            if (undoBuilding != null)
            {
                MassBuilding temp = undoBuilding;
                undoBuilding = building;
                building = temp;
                // The canvas edits the shown building, and a canvas mode left on would draw the
                // reference image corners of a building that may have none.
                canvasDraw.Building = building;
                SetCanvasMode(CanvasMode.Normal);

                // Statistics are recomputed for the building now shown before the viewers and
                // shape list are rebuilt from it.
                building.UpdateStatistic(true);
                UpdateViewer();
                RefreshTreeView();
            }
        }
        #endregion

        #region Statistic Part
        /// <summary>
        /// Rebuilds the shape graph from the current building, computes its statistics, selects
        /// every shape and then writes three results next to the chosen path. For "out/a.xml" the
        /// base name is "out/a", giving "out/a_Snap.png" and "out/a_Stat.txt", and the building XML
        /// goes to "out/a.xml" itself.
        /// </summary>
        private void btnStatEtc_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                string baseName = Path.Combine(Path.GetDirectoryName(sfdSave.FileName), Path.GetFileNameWithoutExtension(sfdSave.FileName));

                graph = new ShapeGraph(building);
                pcGraph.Invalidate();

                GraphStat gs = GraphStatistics.CalStat(graph);

                // The view is reset and all shapes selected before the snapshot, so the saved
                // image shows the whole building in a standard view.
                pcMass.ResetView();
                pcMass.Invalidate();
                selectedShapes.Clear();
                selectedShapes.AddRange(building.Shapes);
                canvasDraw.Shapes.Clear();
                canvasDraw.Shapes.AddRange(selectedShapes);
                VisualManager.SelectedIDs.Clear();
                foreach (MassShape ss in selectedShapes)
                {
                    VisualManager.SelectedIDs.Add(ss.ID);
                }
                VisualManager.UpdateIDs();

                // Update Shape property
                pgShape.SelectedObjects = selectedShapes.ToArray();
                tvShape.Invalidate();
                SetCanvasMode(CanvasMode.Normal);

                #region Save Final Image
                Bitmap image = new Bitmap(pcMass.Width, pcMass.Height);
                pcMass.DrawToBitmap(image, pcMass.Bounds);
                image.Save(baseName + "_Snap.png");
                image.Dispose();
                #endregion

                #region Save Final Stat
                StreamWriter sw = new StreamWriter(baseName + "_Stat.txt");
                sw.Write(gs.ToString());
                sw.Close();
                #endregion

                #region Save Final Mass
                XmlDocument xd = new XmlDocument();
                xd.AppendChild(building.Save(xd, sfdSave.FileName)); 
                xd.Save(sfdSave.FileName);
                #endregion

                // The statistics shown here are the same text written to the _Stat.txt file.
                MessageBox.Show(gs.ToString());
            }
        }

        /// <summary>
        /// For each .xml file in the top level of the chosen folder, loads it as the current
        /// building, builds its shape graph and writes the statistics to "&lt;name&gt;_Stat.txt"
        /// beside it.
        /// </summary>
        private void tsbBatchStat_Click(object sender, EventArgs e)
        {
            if (fbdOutput.ShowDialog() == DialogResult.OK)
            {
                DirectoryInfo di = new DirectoryInfo(fbdOutput.SelectedPath);
                FileInfo[] allFiles = di.GetFiles("*.xml");

                foreach (FileInfo file in allFiles)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file.FullName);
                    // Each load replaces and disposes the previous building, so after the loop the
                    // building is the one from the last file read.
                    if (building != null) building.Dispose();
                    building = MassBuilding.Load(doc.DocumentElement, file.FullName);

                    graph = new ShapeGraph(building);
                    pcGraph.Invalidate();

                    GraphStat gs = GraphStatistics.CalStat(graph);
                    StreamWriter sw = new StreamWriter(Path.Combine(file.DirectoryName,
                        Path.GetFileNameWithoutExtension(file.Name)) + "_Stat.txt");
                    sw.Write(gs.ToString());
                    sw.Close();
                }
            }
        }
        #endregion
        
        #region Random Generation Part

        /// <summary>
        /// Generates 100 buildings from the current building as sample, clearing all editor state
        /// for each and saving a line image, a fill image and a 3D capture. Index i is written with
        /// format "00", so iteration 7 gives "&lt;base&gt;_07_Line.png".
        /// </summary>
        private void tsbRandGene_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                // The page shown before the loop is remembered, because the loop moves the viewers
                // into sw1 and the page is put back by name afterwards.
                string currentPage = sw1.CurrentPage;

                srg.SetSample(building);

                for (int i = 0; i < 100; i++)
                {
                    // Reset ID
                    if (building != null) building.Dispose();
                    // IDs restart before each generation, so the shapes of each result get fresh
                    // IDs from the same start.
                    MassShape.ResetID(-1);

                    building = srg.Generate();

                    canvasDraw.Building = building;
                    selectedShapes.Clear();
                    canvasDraw.Shapes.Clear();
                    VisualManager.SelectedIDs.Clear();
                    VisualManager.UpdateIDs();
                    selectedTreeNodes.Clear();
                    pgShape.SelectedObjects = null;
                    SetCanvasMode(CanvasMode.Normal);

                    // Graph, tree and constraints belonged to the previous building and are
                    // dropped, so no old state refers to the new shapes.
                    graph = null;
                    tree = null;
                    constraintCollection = new ConstraintCollection();
                    constraintToolbox.Collection = constraintCollection;
                    constraintToolbox.ResetToolbox();

                    UpdateViewer();

                    RefreshTreeView();
                    RefreshShapeTree(null);
                    // Only the Remove is guarded by the parent check; SetContent runs in every
                    // iteration and places pcMass in sw1 so it can be drawn to a bitmap.
                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                        sw1.SetContent(pcMass);

                    // Draw Line
                    SetCanvasMode(CanvasMode.Normal);
                    Bitmap image = new Bitmap(pcMass.Width, pcMass.Height);
                    // The same view is rendered twice, outline only and then filled, toggling
                    // VisualManager.Fill between the two captures.
                    VisualManager.Fill = false;
                    UpdateViewer();
                    pcMass.DrawToBitmap(image, pcMass.Bounds);
                    image.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName),
                        Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_Line.png");
                    image.Dispose();

                    // Draw Fill
                    image = new Bitmap(pcMass.Width, pcMass.Height);
                    VisualManager.Fill = true;
                    UpdateViewer();
                    pcMass.DrawToBitmap(image, pcMass.Bounds);
                    image.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName),
                        Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_Fill.png");
                    image.Dispose();

                    // Draw 3D
                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                        sw1.SetContent(d3dvMass);
                    UpdateViewer();
                    image = new Bitmap(d3dvMass.Width, d3dvMass.Height);
                    d3dvMass.DrawToBitmap(image, d3dvMass.Bounds);
                    image.Dispose();
                    d3dvMass.ScreenCapture(Path.Combine(Path.GetDirectoryName(sfdSave.FileName),
                        Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_3D.png");
                }

                // Fill goes back to the toolbar button's state after the loop left it set to true.
                VisualManager.Fill = tsbFill.Checked;
                // Recover
                if (currentPage == "Top View")
                {
                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                        sw1.SetContent(pcMass);
                }
                else if (currentPage == "3D View")
                {
                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                        sw1.SetContent(d3dvMass);
                }
                else if (currentPage == "Graph")
                {
                    if (pcGraph.Parent != null)
                        pcGraph.Parent.Controls.Remove(pcGraph);
                        sw1.SetContent(pcGraph);
                }
                else if (currentPage == "Hierarchy Graph")
                {
                    if (pcHierarchyGraph.Parent != null)
                        pcHierarchyGraph.Parent.Controls.Remove(pcHierarchyGraph);
                        sw1.SetContent(pcHierarchyGraph);
                }
            }
        }
        #endregion

        #region Misc
        private void tsbFill_Click(object sender, EventArgs e)
        {
            VisualManager.Fill = tsbFill.Checked;

            UpdateViewer();
        }
        /// <summary>
        /// Builds one polygon per shape from the first endpoint of each of its lines, so a shape
        /// with four lines gives four vertices in line order, and stores the first item of their
        /// union as the outline for the viewer.
        /// </summary>
        private void tsbOutline_Click(object sender, EventArgs e)
        {
            PointF[][] points = new PointF[building.Shapes.Count][];
            for (int i = 0; i < building.Shapes.Count; i++)
            {
                var query = building.Shapes[i].GetLines();
                points[i] =  new PointF[query.Count];
                for (int j = 0; j < query.Count; j++)
                {
                    points[i][j] = (PointF)query[j].Point1;
                }
            }
            outline = Utility.Geometry.BooleanShape.UnionPolygon(points).Item1;
            UpdateViewer();
        }

        /// <summary>
        /// Measures what snapping costs in generation steps: 100 runs of Generate2 are each done
        /// twice from the same seeds, once with SnapingThreshold 0.1 and once with 0, and the
        /// summed StepCount of both are shown.
        /// </summary>
        private void tsbRand2Gene_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                string currentPage = sw1.CurrentPage;

                srg.SetSample(building);
                StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName),
                        "Seed.txt")); 
                int stepWithSnap= 0, stepWithoutSnap = 0;                
                for (int i = 0; i < 100; i++)
                {
                    // Reset ID
                    if (building != null) building.Dispose();
                    MassShape.ResetID(-1);

                    // Get seed
                    int currentSRGSeed = srg.rand.Next();
                    int currentRGSeed = RandomGenerator.rand.Next();
                    sw.WriteLine("{0}:\t{1}\t{2}", i, currentSRGSeed, currentRGSeed);

                    // with snapping
                    srg.rand = new Random(currentSRGSeed);
                    RandomGenerator.rand = new Random(currentRGSeed);
                    srg.SnapingThreshold = 0.1f;
                    building = srg.Generate2();
                    stepWithSnap += srg.StepCount;

                    // IDs restart again so the second run numbers its shapes the same way as the
                    // first.
                    MassShape.ResetID(-1);
                    // without snapping
                    srg.rand = new Random(currentSRGSeed);
                    RandomGenerator.rand = new Random(currentRGSeed);
                    srg.SnapingThreshold = 0;
                    building = srg.Generate2();
                    stepWithoutSnap += srg.StepCount;
                }

                // No images are drawn here; after the loop the building is the last no-snap
                // result.
                VisualManager.Fill = tsbFill.Checked;

                // Recover
                if (currentPage == "Top View")
                {
                    if (pcMass.Parent != null)
                        pcMass.Parent.Controls.Remove(pcMass);
                    sw1.SetContent(pcMass);
                }
                else if (currentPage == "3D View")
                {
                    if (d3dvMass.Parent != null)
                        d3dvMass.Parent.Controls.Remove(d3dvMass);
                    sw1.SetContent(d3dvMass);
                }
                else if (currentPage == "Graph")
                {
                    if (pcGraph.Parent != null)
                        pcGraph.Parent.Controls.Remove(pcGraph);
                    sw1.SetContent(pcGraph);
                }
                else if (currentPage == "Hierarchy Graph")
                {
                    if (pcHierarchyGraph.Parent != null)
                        pcHierarchyGraph.Parent.Controls.Remove(pcHierarchyGraph);
                    sw1.SetContent(pcHierarchyGraph);
                }
                MessageBox.Show(string.Format("{0}\t{1}", stepWithSnap, stepWithoutSnap));
                sw.Close();
            }
        }
        #endregion


        #region Parcel
        /// <summary>
        /// Loads a parcel list and turns parcel display on, setting the toolbar button and
        /// VisualManager flag together so they agree.
        /// </summary>
        private void tsbLoadParcel_Click(object sender, EventArgs e)
        {
            if (ofdOpen.ShowDialog() == DialogResult.OK)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ofdOpen.FileName);
                parcels = Parcel.LoadList(doc.DocumentElement);
                tsbShowParcel.Checked = true;
                VisualManager.ShowParcel = true;
                UpdateViewer();
            }
        }

        /// <summary>
        /// Saves the current building's parcel as a one-item list in the same list format that
        /// tsbLoadParcel_Click reads.
        /// </summary>
        private void tsbSaveParcel_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                Parcel parcel = Parcel.Create(building);

                List<Parcel> parcels = new List<Parcel>();
                parcels.Add(parcel);

                XmlDocument doc = new XmlDocument();
                doc.AppendChild(Parcel.SaveList(parcels, doc));
                doc.Save(sfdSave.FileName);
            }
        }

        private void tsbShowParcel_Click(object sender, EventArgs e)
        {
            VisualManager.ShowParcel = tsbShowParcel.Checked;
            UpdateViewer();
        }

        private void tsbAllBuildings_Click(object sender, EventArgs e)
        {
            VisualManager.ShowAllBuildings = tsbAllBuildings.Checked;
            UpdateViewer();
        }

        /// <summary>
        /// For 100 iterations, generates one building per loaded parcel from logged seeds with
        /// snapping threshold 0.1, saves a fill image and writes all the buildings into one
        /// "&lt;base&gt;_ii.xml" file under a MassBuildings root.
        /// </summary>
        private void tsbRand3Gene_Click(object sender, EventArgs e)
        {
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                srg.SetSample(building);
                StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(sfdSave.FileName),
                        "Seed.txt"));
                for (int i = 0; i < 100; i++)
                {
                    // Reset ID
                    if (building != null) building.Dispose();
                    MassShape.ResetID(-1);

                    // Get seed
                    int currentSRGSeed = srg.rand.Next();
                    int currentRGSeed = RandomGenerator.rand.Next();
                    sw.WriteLine("{0}:\t{1}\t{2}", i, currentSRGSeed, currentRGSeed);

                    // with snapping
                    srg.rand = new Random(currentSRGSeed);
                    RandomGenerator.rand = new Random(currentRGSeed);
                    srg.SnapingThreshold = 0.1f;

                    // generate
                    allBuildings.Clear();
                    foreach (Parcel p in parcels)
                    {
                        MassBuilding result = null;
                        // Generate3 is tried again on the same parcel until it returns a building
                        // without throwing; any exception is discarded before the next try.
                        while (result == null)
                        {
                            try
                            {                                
                                result = srg.Generate3(p);
                            }
                            catch
                            {
                            }
                        }
                        allBuildings.Add(result);
                    }

                    // show
                    SetCanvasMode(CanvasMode.Normal);
                    Bitmap image = new Bitmap(pcMass.Width, pcMass.Height);
                    VisualManager.Fill = true;
                    UpdateViewer();
                    pcMass.DrawToBitmap(image, pcMass.Bounds);
                    image.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName),
                        Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + "_Fill.png");
                    image.Dispose();

                    // save
                    XmlDocument doc = new XmlDocument();
                    // Each building's Save result becomes a child of the single MassBuildings
                    // element.
                    XmlNode root = doc.AppendChild(doc.CreateElement("MassBuildings"));
                    foreach (MassBuilding mb in allBuildings)
                    {
                        root.AppendChild(mb.Save(doc, sfdSave.FileName));
                    }
                    doc.Save(Path.Combine(Path.GetDirectoryName(sfdSave.FileName),
                        Path.GetFileNameWithoutExtension(sfdSave.FileName)) + "_" + i.ToString("00") + ".xml");
                }

                // Fill goes back to the toolbar button's state after the loop forced it on for the
                // images.
                VisualManager.Fill = tsbFill.Checked;
                sw.Close();
                
            }
        }
        #endregion
    }
}
