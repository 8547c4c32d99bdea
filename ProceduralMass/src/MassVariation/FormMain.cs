/*
 * Main window of a building-mass tool: it holds the building being edited, lists of generated and
 * fixed buildings, and their shadows, courtyards and thickness lines, and draws them in a top
 * view, a 3D view and two graph canvases. On load it wires each canvas's render and mouse events
 * and builds the edited building's 3D resources while the 3D tab is shown. The top view draws in
 * layers: reference image, a cached grid bitmap, shadows, buildings, thickness lines, courtyards,
 * a mode overlay, the current constraint and parcels. The grid bitmap is rebuilt only when zoom,
 * center or canvas size changes. Starting a new building disposes the old one and resets shape
 * IDs, selection, graphs and constraints before refreshing the views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using D3DViewer;
using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Variation;
using ProceduralMass.Constraint;
using ProceduralMass.Variation.VariationItems;
using ProceduralMass.Variation.EnergyItems;
using ProceduralMass.Variation.EnergyItems.High;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// The single building edited in the top view and drawn alone when not all buildings are
        /// shown; tsbNew_Click disposes and replaces it, and closing the form disposes it.
        /// </summary>
        MassBuilding building = new MassBuilding();
        /// <summary>
        /// The constraint toolbox is given this same list object on load, so it is always cleared
        /// and refilled in place, never reassigned.
        /// </summary>
        List<MassShape> selectedShapes = new List<MassShape>();
        Size TreeNodeSize = new Size(192, 64);

        ShapeVariation variation = new ShapeVariation();
        Random rand = new Random();

        ConstraintToolbox constraintToolbox = new ConstraintToolbox();
        ConstraintCollection constraintCollection = new ConstraintCollection();

        List<ShapeTreeNode> selectedTreeNodes = new List<ShapeTreeNode>();

        GraphGenerator gg = new GraphGenerator();
        ShapeRandomGenerator srg = new ShapeRandomGenerator();

        List<MassBuilding> allBuildings = new List<MassBuilding>();
        /// <summary>
        /// In the allshadows fallback, shadow positions cover fixedBuildings first, then
        /// allBuildings, so both lists must stay in step with that list.
        /// </summary>
        List<MassBuilding> fixedBuildings = new List<MassBuilding>();

        List<RandomUnionShapeValue> rusvs = new List<RandomUnionShapeValue>();
        /// <summary>
        /// Each entry is a courtyard polygon and a flag; only the polygon is drawn here.
        /// </summary>
        List<Tuple<List<PointF>, bool>> courtyards = new List<Tuple<List<PointF>, bool>>();

        HeatItem hi = new HeatItem();
        AreaItem ai = new AreaItem();
        CourtyardNewItem ci = new CourtyardNewItem();
        ShadowItem si = new ShadowItem();
        HeightRatioItem hri = new HeightRatioItem();
        ThicknessItem ti = new ThicknessItem();

        ConstrainedGradientOptimization cgo = new ConstrainedGradientOptimization();
        TangentVariation tv = new TangentVariation();
        

        /// <summary>
        /// One shadow entry per building, fixed buildings first, then allBuildings; null entries
        /// are skipped when drawing.
        /// </summary>
        List<Tuple<PointF[][], bool[]>> allshadows = new List<Tuple<PointF[][], bool[]>>();
        Shadow sd = new Shadow();

        bool shadowLastFace = true;

        List<Tuple<PointF[][], bool[]>[]> shadowsByBuilding = new List<Tuple<PointF[][], bool[]>[]>();
        /// <summary>
        /// At render time the list position is the index into allBuildings, and each array is read
        /// at positions 0 to ShadowItem.N - 1; every dictionary value is one set of shadow
        /// polygons.
        /// </summary>
        List<Dictionary<float, Tuple<PointF[][], bool[]>>[]> shadowsByBuildingActual = new List<Dictionary<float, Tuple<PointF[][], bool[]>>[]>(); // [angle][building]{rotation, <PointF[][], bool[]>}

        List<List<Shadow.InnerShadow>[]> shadowsInner = new List<List<Shadow.InnerShadow>[]>();

        List<float[]> shadowsTotalArea = new List<float[]>();


        SimulatedAnnealing sa = new SimulatedAnnealing();

        ShapeNumberEnergyItem snei = new ShapeNumberEnergyItem();
        BoundaryEdgeNumberEnergyItem benei = new BoundaryEdgeNumberEnergyItem();
        OutlineHoleNumberEnergyItem ohnei = new OutlineHoleNumberEnergyItem();
        HeightEnergyItem hei = new HeightEnergyItem();
        RotationEnergyItem rei = new RotationEnergyItem();
        ParcelEnergyItem pei = new ParcelEnergyItem();
        NeighborEnergyItem nei = new NeighborEnergyItem();
        CourtyardNumberEnergyItem cnei = new CourtyardNumberEnergyItem();
        ConstructionLineEnergyItem clei = new ConstructionLineEnergyItem();
        AreaEnergyItem aei = new AreaEnergyItem();
        ThicknessEnergyItem tei = new ThicknessEnergyItem();
        HeatIEnergyItem heatei = new HeatIEnergyItem();
        CourtyardEnergyItem cyei = new CourtyardEnergyItem();
        HeightRatioEnergyItem hrei = new HeightRatioEnergyItem();

        List<MassLine> thicknessLines = new List<MassLine>();
        List<MassLine> towerThicknessLines = new List<MassLine>();


        SimulatedAnnealingTime sat = new SimulatedAnnealingTime();
        RandomVariation rv = new RandomVariation();
        VariationInterpolation varInter = new VariationInterpolation();

        SimulatedAnnealingHigh saHigh = new SimulatedAnnealingHigh();
        ShapeNumberEnergyItemHigh sneiHigh = new ShapeNumberEnergyItemHigh();
        BoundaryEdgeNumberEnergyItemHigh beneiHigh = new BoundaryEdgeNumberEnergyItemHigh();
        OutlineHoleNumberEnergyItemHigh ohneiHigh = new OutlineHoleNumberEnergyItemHigh();
        HeightEnergyItemHigh heiHigh = new HeightEnergyItemHigh();
        ParcelEnergyItemHigh peiHigh = new ParcelEnergyItemHigh();
        CourtyardNumberEnergyItemHigh cneiHigh = new CourtyardNumberEnergyItemHigh();
        AreaEnergyItemHigh aeiHigh = new AreaEnergyItemHigh();
        ThicknessEnergyItemHigh teiHigh = new ThicknessEnergyItemHigh();
        HeightRatioEnergyItemHigh hreiHigh = new HeightRatioEnergyItemHigh();

        AreaItemHigh aiHigh = new AreaItemHigh();

        public FormMain()
        {
            // Designer controls must exist before any of the calls below touch them.
            InitializeComponent();
            tscbLevel.SelectedIndex = 0;
            // Sub windows and titles are paired by position, so both arrays must keep the same
            // order and length.
            SubWindow.Initialize(
                new SubWindow[] { sw1, sw2, sw3, sw4 },
                new string[] { "Top View", "3D View", "Graph", "Hierarchy Graph" });
            sw1.Active = true;
        }

        #region Main Menu

        #region View Menu

        private void tsmiViewerReset_Click(object sender, EventArgs e)
        {
            // One context menu serves all four viewers; SourceControl tells which one opened it,
            // and each branch resets that view and invalidates it so it repaints at once.
            if (cmsViewer.SourceControl == pcMass)
            {
                pcMass.ResetView();
                pcMass.Invalidate();
            }
            else if (cmsViewer.SourceControl == d3dvMass)
            {
                d3dvMass.Camera.Reset();
                d3dvMass.Invalidate();
            }
            else if (cmsViewer.SourceControl == pcGraph)
            {
                pcGraph.ResetView();
                pcGraph.Invalidate();
            }
            else if (cmsViewer.SourceControl == pcHierarchyGraph)
            {
                pcHierarchyGraph.ResetView();
                pcHierarchyGraph.Invalidate();
            }
        }

        #endregion

        #endregion

        #region Control Handling

        #region Form

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Looks up the PropertyGrid's own toolbar at its top-left corner. The item index is
            // fixed, so hiding the paste item depends on that toolbar's item order; Mono's toolbar
            // has no fifth item.
            Control pgv = pgShape.GetChildAtPoint(new Point(1, 1));
            if (pgv is ToolStrip && (pgv as ToolStrip).Items.Count > 4)
            {
                (pgv as ToolStrip).Items[4].Visible = false; // Hide paste menu item
            }
            // Adds the locked-properties tab to every selected object's property page.
            pgShape.PropertyTabs.AddTabType(typeof(LockedPropertyTab), PropertyTabScope.Static);

            // Created after the controls exist, because it binds to the canvas, tree view and
            // property grid; RefreshTreeView below uses it, so this must come first.
            canvasDraw = new CanvasDraw(pcMass, tvShape, pgShape);
            canvasDraw.Building = building;

            #region Mass Tab
            pcMass.DefaultZoom = 100;
            pcMass.ResetView();
            pcMass.Render += pcMass_Render;
            pcMass.MouseDownCanvas += pcMass_MouseDownCanvas;
            pcMass.MouseMoveCanvas += pcMass_MouseMoveCanvas;
            pcMass.MouseUpCanvas += pcMass_MouseUpCanvas;
            pcMass.EscapePress += pcMass_EscapePress;
            pcMass.Resize += pcMass_Resize;
            #endregion

            #region 3D Tab
            tcViewer.SelectedTab = tp3DView; // For creating 3D rendering
            building.Create3DRendering(d3dvMass.Device);

            d3dvMass.Render += d3dvMass_Render;
            // The radius is set before Reset so the reset camera picks it up.
            d3dvMass.Camera.DefaultRadius = 4;
            d3dvMass.Camera.Reset();
            // Switching back leaves the form opening on the top view after the 3D resources are
            // built.
            tcViewer.SelectedTab = tpTopView;
            #endregion

            canvasGraphEditor = new CanvasGraphEditor();

            pcGraph.DefaultZoom = 100;
            pcGraph.ResetView();
            pcGraph.Render += pcGraph_Render;
            pcGraph.MouseDownCanvas += pcGraph_MouseDownCanvas;
            pcGraph.MouseMoveCanvas += pcGraph_MouseMoveCanvas;
            pcGraph.MouseUpCanvas += pcGraph_MouseUpCanvas;

            #region Hierarchy Graph Tab
            pcHierarchyGraph.DefaultZoom = 100;
            pcHierarchyGraph.ResetView();
            pcHierarchyGraph.Render += pcHierarchyGraph_Render;
            pcHierarchyGraph.MouseDownCanvas += pcHierarchyGraph_MouseDownCanvas;
            pcHierarchyGraph.MouseMoveCanvas += pcHierarchyGraph_MouseMoveCanvas;
            pcHierarchyGraph.MouseUpCanvas += pcHierarchyGraph_MouseUpCanvas;
            #endregion

            #region Shape Tree
            RefreshTreeView();
            #endregion

            #region Constraint Toolbox
            // The toolbox shares the collection and the selection list by reference, so changes
            // made here are seen there directly.
            constraintToolbox.Collection = constraintCollection;
            constraintToolbox.SelectedShapes = selectedShapes;
            constraintToolbox.SelectedConstraintChanged += constraintToolbox_SelectedConstraintChanged;
            #endregion

            // Runs the same handler as the tsmi1Win menu item to apply its window layout at
            // startup.
            tsmi1Win_Click(tsmi1Win, EventArgs.Empty);
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Only the building currently being edited is disposed here.
            building.Dispose();
        }

        #endregion

        #region PaintCanvas - Top View

        /// <summary>
        /// Layers are drawn back to front, so each later block paints over the earlier ones.
        /// </summary>
        private void pcMass_Render(object sender, PaintCanvas.PaintCanvasEventArgs e)
        {
            if (tsbShowRef.Checked)
            {
                // The image is drawn in canvas units scaled by BitmapZoom; for example, a 400 by
                // 300 image at zoom 0.5 covers 200 by 150 from BitmapPosition.
                if (building.Bitmap != null)
                    e.Graphics.DrawImage(building.Bitmap, building.BitmapPosition.X, building.BitmapPosition.Y,
                        (float)building.Bitmap.Width * building.BitmapZoom, (float)building.Bitmap.Height * building.BitmapZoom);
            }
            // GenerateGrid stores the zoom and center it used, so a pan or zoom makes these differ
            // and forces a rebuild; otherwise the cached bitmap is reused.
            if (bmpGrid == null || pcMassZoom != pcMass.Zoom || pcMassCenter != pcMass.Center) GenerateGrid(false);
            if (tsbShowGrid.Checked)
            {
                // The grid bitmap is already in screen pixels, so it is drawn unscaled at the
                // top-left corner.
                e.Graphics.Graphics.DrawImageUnscaled(bmpGrid, Point.Empty);
            }

            // Show All
            if (VisualManager.ShowAllBuildings)
            {
                // Render Shadows
                if (renderShadow)
                {
                    // Per-building shadow sets are drawn when any exist; otherwise the flat
                    // allshadows list is used.
                    if (shadowsByBuildingActual != null && shadowsByBuildingActual.Count > 0)
                    {
                        foreach (Dictionary<float, Tuple<PointF[][], bool[]>>[] sbs in shadowsByBuildingActual)
                        {
                            if (sbs != null)
                            {
                                // The list position selects the building, so that building needs
                                // at least one shape; its first shape's colour at alpha 32 keeps
                                // overlapping shadows see-through.
                                Color color = Color.FromArgb(32, allBuildings[shadowsByBuildingActual.IndexOf(sbs)].Shapes[0].Color);
                                GraphicsPath gp = new GraphicsPath();
                                using (Pen pen = new Pen(color))
                                using (Brush brush = new SolidBrush(color))
                                {
                                    for (int j = 0; j < ShadowItem.N; j++)
                                    {
                                        foreach (Tuple<PointF[][], bool[]> shadowsTuple in sbs[j].Values)
                                        {
                                            // The path is reused, so it is cleared for each shadow
                                            // set; each set is filled on its own and its
                                            // translucency adds up where sets overlap.
                                            gp.Reset();
                                            for (int i = 0; i < shadowsTuple.Item1.Length; i++)
                                            {
                                                PointF[] pts = new PointF[shadowsTuple.Item1[i].Length];
                                                for (int ii = 0; ii < pts.Length; ii++)
                                                {
                                                    // Points are converted to screen space by hand
                                                    // because the path is drawn on the raw Graphics
                                                    // object.
                                                    pts[ii] = e.Graphics.PointToScreen(shadowsTuple.Item1[i][ii]);
                                                }
                                                gp.AddPolygon(pts);
                                                // Winding fill makes overlapping polygons in one set
                                                // fill as a union instead of cutting holes where
                                                // they cross.
                                                gp.FillMode = FillMode.Winding;
                                            }
                                            e.Graphics.Graphics.DrawPath(pen, gp);
                                            e.Graphics.Graphics.FillPath(brush, gp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (Tuple<PointF[][], bool[]> shadowsTuple in allshadows)
                        {
                            if (shadowsTuple != null)
                            {
                                Color color;
                                // With 2 fixed buildings, position 1 takes fixedBuildings[1] and
                                // position 3 takes allBuildings[1].
                                int index = allshadows.IndexOf(shadowsTuple);
                                if (index < fixedBuildings.Count)
                                    color = Color.FromArgb(32, fixedBuildings[index].Shapes[0].Color);
                                else
                                    color = Color.FromArgb(32, allBuildings[index - fixedBuildings.Count].Shapes[0].Color);
                                GraphicsPath gp = new GraphicsPath();
                                using (Pen pen = new Pen(color))
                                using (Brush brush = new SolidBrush(color))
                                {
                                    gp.Reset();
                                    for (int i = 0; i < shadowsTuple.Item1.Length; i++)
                                    {
                                        PointF[] pts = new PointF[shadowsTuple.Item1[i].Length];
                                        for (int ii = 0; ii < pts.Length; ii++)
                                        {
                                            pts[ii] = e.Graphics.PointToScreen(shadowsTuple.Item1[i][ii]);
                                        }
                                        gp.AddPolygon(pts);
                                        gp.FillMode = FillMode.Winding;
                                    }
                                    e.Graphics.Graphics.DrawPath(pen, gp);
                                    e.Graphics.Graphics.FillPath(brush, gp);
                                }
                            }
                        }
                    }
                }

                // Buildings are drawn after shadows so they sit on top; this loop variable hides
                // the building field inside the loop.
                foreach (MassBuilding building in allBuildings)
                {
                    building.Render2D(e.Graphics);
                }

                foreach (MassBuilding building in fixedBuildings)
                {
                    building.Render2D(e.Graphics);
                }

                // Ordinary thickness lines are drawn in purple and tower thickness lines in pink,
                // both half transparent and 3 pixels wide.
                if (showThickness)
                {
                    using (Pen pen = new Pen(Color.FromArgb(128, Color.Purple), 3))
                    {
                        foreach (MassLine ml in thicknessLines)
                        {
                            e.Graphics.DrawLine(pen, ml.Point1, ml.Point2);
                        }
                    }
                    using (Pen pen = new Pen(Color.FromArgb(128, Color.Pink), 3))
                    {
                        foreach (MassLine ml in towerThicknessLines)
                        {
                            e.Graphics.DrawLine(pen, ml.Point1, ml.Point2);
                        }
                    }
                }
            }
            else // One building rendering
            {
                // Only the edited building is drawn; the generated and fixed buildings, shadows
                // and thickness lines are skipped.
                building.Render2D(e.Graphics);
            }

            using (HatchBrush hb = new HatchBrush(HatchStyle.DiagonalCross, Color.Green, Color.Transparent))
            {
                foreach (Tuple<List<PointF>, bool> courtyard in courtyards)
                {
                    e.Graphics.FillPolygon(hb, courtyard.Item1.ToArray());
                }
            }
            // The current courtyard is drawn after the stored ones so its blue hatch lies on top.
            using (HatchBrush hb = new HatchBrush(HatchStyle.Cross, Color.Blue, Color.Transparent))
            {
                if (currentCourtyard != null)
                    e.Graphics.FillPolygon(hb, currentCourtyard.ToArray());
            }

            switch (CurrentCanvasMode)
            {
                case CanvasMode.Edit:
                    // Shows the current shape's anchor points plus a 16-pixel crosshair at the
                    // mouse, converted from canvas to screen coordinates.
                    if (CurrentShape != null)
                        CurrentShape.Render2DAncherPoints(e.Graphics);
                    using (Pen pen = new Pen(Color.Black))
                    {
                        PointF mouse = e.Graphics.Canvas.PointToScreen(canvasDraw.MouseLocation);
                        e.Graphics.Graphics.DrawLine(pen, mouse.X - 8, mouse.Y, mouse.X + 8, mouse.Y);
                        e.Graphics.Graphics.DrawLine(pen, mouse.X, mouse.Y - 8, mouse.X, mouse.Y + 8);
                    }
                    break;
                case CanvasMode.RefEdit:
                    using (Pen pen = new Pen(Color.Black))
                    {
                        // Marks the four corners of the scaled reference image; building.Bitmap is
                        // read here without a null check, so this mode needs a loaded image.
                        RenderHelper.RenderAncherPoint(e.Graphics, pen, new PointF(building.BitmapPosition.X, building.BitmapPosition.Y));
                        RenderHelper.RenderAncherPoint(e.Graphics, pen, new PointF(building.BitmapPosition.X,
                            building.BitmapPosition.Y + building.Bitmap.Height * building.BitmapZoom));
                        RenderHelper.RenderAncherPoint(e.Graphics, pen, new PointF(building.BitmapPosition.X + building.Bitmap.Width * building.BitmapZoom,
                            building.BitmapPosition.Y));
                        RenderHelper.RenderAncherPoint(e.Graphics, pen, new PointF(building.BitmapPosition.X + building.Bitmap.Width * building.BitmapZoom,
                            building.BitmapPosition.Y + building.Bitmap.Height * building.BitmapZoom));
                    }
                    break;
                default:
                    // Outline Rendering
                    if (outline != null)
                    {
                        using (Pen pen = new Pen(Color.Black, 2))
                        {
                            for (int i = 0; i < outline.Length; i++)
                            {
                                for (int j = 0; j < outline[i].Length; j++)
                                {
                                    // The modulo closes each ring; a 4-point ring draws edges 0-1,
                                    // 1-2, 2-3 and 3-0.
                                    e.Graphics.DrawLine(pen, outline[i][j], outline[i][(j + 1) % outline[i].Length]);
                                }
                            }
                        }
                    }
                    break;
            }

            // The current constraint is drawn only while the toolbox is visible.
            if (constraintToolbox.Visible && constraintToolbox.CurrentContraint != null)
            {
                constraintToolbox.CurrentContraint.Render2D(e.Graphics);
            }

            // Parcels are drawn last, above every other layer.
            if (parcels != null)
                foreach (Parcel p in parcels)
                {
                    p.Render2D(e.Graphics);
                }
        }

        private void pcMass_Resize(object sender, EventArgs e)
        {
            // A Bitmap cannot be made with a zero width or height, and the client area can shrink
            // to that while minimized, so the grid is rebuilt only otherwise.
            if (this.WindowState != FormWindowState.Minimized)
                GenerateGrid(true); // Re-generate the grid bitmap
        }

        /// <summary>
        /// With resize set, the old bitmap is disposed and a new one is made at the current client
        /// size; otherwise the existing bitmap is redrawn in place.
        /// </summary>
        private void GenerateGrid(bool resize)
        {
            if (resize)
            {
                if (bmpGrid != null) bmpGrid.Dispose();
                bmpGrid = new Bitmap(pcMass.ClientSize.Width, pcMass.ClientSize.Height);
            }
            if (bmpGrid == null) bmpGrid = new Bitmap(pcMass.ClientSize.Width, pcMass.ClientSize.Height);
            using (Graphics g = Graphics.FromImage(bmpGrid))
            {
                // A transparent clear lets the reference image beneath show through between grid
                // lines.
                g.Clear(Color.Transparent);
                using (Pen pen = new Pen(Color.FromArgb(16, Color.Black)))
                {
                    pen.DashStyle = DashStyle.Dash;
                    // These are the world coordinates of the visible edges: xs and ys at the
                    // top-left pixel, xe and ye at the bottom-right.
                    float xs = pcMass.ScreenToX(0), xe = pcMass.ScreenToX(pcMass.ClientSize.Width), ys = pcMass.ScreenToY(0), ye = pcMass.ScreenToY(pcMass.ClientSize.Height);
                    // Only grid multiples inside the view are drawn; with a grid size of 10, xs =
                    // -23 and xe = 47, x runs from -2 to 4, giving lines at -20 through 40.
                    for (int x = (int)Math.Ceiling(xs / Settings.GridSize); x <= (int)Math.Floor(xe / Settings.GridSize); x++)
                    {
                        g.DrawLine(pen, pcMass.XToScreen(x * Settings.GridSize), pcMass.YToScreen(ys), pcMass.XToScreen(x * Settings.GridSize), pcMass.YToScreen(ye));
                    }
                    // This loop draws lines only when ye is at most ys, that is, when world y
                    // grows toward the top of the screen.
                    for (int y = (int)Math.Ceiling(ye / Settings.GridSize); y <= (int)Math.Floor(ys / Settings.GridSize); y++)
                    {
                        g.DrawLine(pen, pcMass.XToScreen(xs), pcMass.YToScreen(y * Settings.GridSize), pcMass.XToScreen(xe), pcMass.YToScreen(y * Settings.GridSize));
                    }
                }
            }
            // Saved so pcMass_Render can tell when a pan or zoom has made the grid stale.
            pcMassZoom = pcMass.Zoom;
            pcMassCenter = pcMass.Center;
        }
        #endregion

        #region D3DViewer - 3D View

        private void d3dvMass_Render(object sender, D3DViewer.D3DViewer.D3DViewerEventArgs e)
        {
            // In the all-buildings mode only allBuildings are drawn in 3D, not fixedBuildings;
            // otherwise the edited building is drawn alone with the flag set.
            if (VisualManager.ShowAllBuildings)
            {
                foreach (MassBuilding building in allBuildings)
                {
                    building.Render3D(e, false);
                }
            }
            else
            {
                building.Render3D(e, true);
            }
        }

        #endregion

        #endregion

        #region Shape Tree

        /// <summary>
        /// Rebuilds one node per shape, each with empty text and the shape as its Tag, checked when
        /// the shape's style is visible, then drops selected shapes that are no longer in the
        /// building.
        /// </summary>
        public void RefreshTreeView()
        {
            List<TreeNode> selectedNodes = new List<TreeNode>();

            tvShape.BeginUpdate();
            tvShape.Nodes.Clear();
            foreach (MassShape shape in building.Shapes)
            {
                TreeNode node = tvShape.Nodes.Add(string.Empty);
                node.Tag = shape;
                node.Checked = VisualManager.GetStyle(shape.ID).Visible;
                // Matching is by reference, so a selected shape that was removed from the building
                // gets no node and leaves the selection; selecting A and C after C is deleted
                // leaves only A.
                foreach (MassShape selected in selectedShapes)
                {
                    if (selected == shape)
                    {
                        selectedNodes.Add(node);
                    }
                }
            }
            tvShape.EndUpdate();
            // Cleared in place because the constraint toolbox holds this same list.
            selectedShapes.Clear();
            foreach (TreeNode node in selectedNodes)
            {
                selectedShapes.Add(node.Tag as MassShape);
            }
            // The drawing tool's shape list is kept equal to the new selection.
            canvasDraw.Shapes.Clear();
            canvasDraw.Shapes.AddRange(selectedShapes);
        }

        #endregion

        #region New
        private void tsbNew_Click(object sender, EventArgs e)
        {
            // The old building's resources are released before it is replaced.
            if (building != null)
            {
                building.Dispose();
            }
            building = new MassBuilding();
            // Shape IDs are restarted through ResetID(-1) so the new building's shapes are
            // numbered afresh.
            MassShape.ResetID(-1);
            canvasDraw.Building = building;
            selectedShapes.Clear();
            canvasDraw.Shapes.Clear();
            // The shared visual selection is cleared and its IDs updated, so no styles stay tied
            // to the old building's shapes.
            VisualManager.SelectedIDs.Clear();
            VisualManager.UpdateIDs();
            selectedTreeNodes.Clear();
            // Clearing the property grid keeps it from editing a shape of the disposed building.
            pgShape.SelectedObjects = null;
            SetCanvasMode(CanvasMode.Normal);

            graph = null;
            tree = null;

            // A fresh collection is given to the toolbox because it still points to the old one.
            constraintCollection = new ConstraintCollection();
            constraintToolbox.Collection = constraintCollection;
            constraintToolbox.ResetToolbox();

            // The viewers, tree view and shape tree are refreshed only after all state above has
            // been reset.
            UpdateViewer();
            RefreshTreeView();
            RefreshShapeTree(null);
        }
        #endregion
    }
}
