using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ProceduralMass.Properties;
using ProceduralMass.UI;
using SlimDX;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.cmsViewer = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiViewerReset = new System.Windows.Forms.ToolStripMenuItem();
            this.tsToolbar = new System.Windows.Forms.ToolStrip();
            this.tsbNew = new System.Windows.Forms.ToolStripButton();
            this.tsbOpen = new System.Windows.Forms.ToolStripButton();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.tss1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbUndo = new System.Windows.Forms.ToolStripButton();
            this.tss2 = new System.Windows.Forms.ToolStripSeparator();
            this.tssbAdd = new System.Windows.Forms.ToolStripSplitButton();
            this.tsmiAddRectangle = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAddGeneralTriangle = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRightTriangle = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAddParallelogram = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRhombus = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSquare = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiEquilateralTriangle = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbRemove = new System.Windows.Forms.ToolStripButton();
            this.tsbEdit = new System.Windows.Forms.ToolStripButton();
            this.tsbClone = new System.Windows.Forms.ToolStripButton();
            this.tss3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbMoveUp = new System.Windows.Forms.ToolStripButton();
            this.tsbMoveDown = new System.Windows.Forms.ToolStripButton();
            this.tsbRegeneID = new System.Windows.Forms.ToolStripButton();
            this.tss4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsddbSnap = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiSnapGrid = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSnapPoint = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSnapLine = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbShowGrid = new System.Windows.Forms.ToolStripButton();
            this.tsddbLockDirection = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiLockDirectionAll = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLockDirectionHorizontalWorld = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLockDirectionVerticalWorld = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLockDirectionHorizontalLocal = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLockDirectionVerticalLocal = new System.Windows.Forms.ToolStripMenuItem();
            this.tss5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbImportRef = new System.Windows.Forms.ToolStripButton();
            this.tsbResizeRef = new System.Windows.Forms.ToolStripButton();
            this.tsbShowRef = new System.Windows.Forms.ToolStripButton();
            this.tss6 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbShowAll = new System.Windows.Forms.ToolStripButton();
            this.tsbFill = new System.Windows.Forms.ToolStripButton();
            this.tsbShowParcel = new System.Windows.Forms.ToolStripButton();
            this.tsbAllBuildings = new System.Windows.Forms.ToolStripButton();
            this.tss7 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbOptions = new System.Windows.Forms.ToolStripButton();
            this.tcViewer = new System.Windows.Forms.TabControl();
            this.tpTopView = new System.Windows.Forms.TabPage();
            this.pcMass = new ProceduralMass.UI.PaintCanvas();
            this.tp3DView = new System.Windows.Forms.TabPage();
            this.d3dvMass = new D3DViewer.D3DViewer();
            this.tpGrpah = new System.Windows.Forms.TabPage();
            this.pcGraph = new ProceduralMass.UI.PaintCanvas();
            this.tpHierarchyGraph = new System.Windows.Forms.TabPage();
            this.pcHierarchyGraph = new ProceduralMass.UI.PaintCanvas();
            this.ssInfo = new System.Windows.Forms.StatusStrip();
            this.tssbWin = new System.Windows.Forms.ToolStripSplitButton();
            this.tsmi1Win = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi2Win = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi3Win1 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi3Win2 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi4Win = new System.Windows.Forms.ToolStripMenuItem();
            this.ofdOpen = new System.Windows.Forms.OpenFileDialog();
            this.sfdSave = new System.Windows.Forms.SaveFileDialog();
            this.cdColor = new System.Windows.Forms.ColorDialog();
            this.ofdImage = new System.Windows.Forms.OpenFileDialog();
            this.pgShape = new System.Windows.Forms.PropertyGrid();
            this.tsVariation = new System.Windows.Forms.ToolStrip();
            this.tsbGenerateGraph = new System.Windows.Forms.ToolStripButton();
            this.tsbLoadGraph = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveGraph = new System.Windows.Forms.ToolStripButton();
            this.tssVar1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbConstraint = new System.Windows.Forms.ToolStripButton();
            this.tsbOpenConstraints = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveConstraints = new System.Windows.Forms.ToolStripButton();
            this.tssVar2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbGenerateTree = new System.Windows.Forms.ToolStripButton();
            this.tsbOpenTree = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveTree = new System.Windows.Forms.ToolStripButton();
            this.tsbGroup = new System.Windows.Forms.ToolStripButton();
            this.tsbUngroup = new System.Windows.Forms.ToolStripButton();
            this.tsbGenerateHierarchyGraph = new System.Windows.Forms.ToolStripButton();
            this.tssVar3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbLoadParcel = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveParcel = new System.Windows.Forms.ToolStripButton();
            this.tssVar4 = new System.Windows.Forms.ToolStripSeparator();
            this.tslLevel = new System.Windows.Forms.ToolStripLabel();
            this.tscbLevel = new System.Windows.Forms.ToolStripComboBox();
            this.tsbCreateCity = new System.Windows.Forms.ToolStripButton();
            this.tsbCreateCity0 = new System.Windows.Forms.ToolStripButton();
            this.tsbCreateCity2 = new System.Windows.Forms.ToolStripButton();
            this.tsbCreateCity12 = new System.Windows.Forms.ToolStripButton();
            this.tssVar5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbConvertScreenShots = new System.Windows.Forms.ToolStripButton();
            this.tsbConvertUnions = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.tsbBuildingToTxt = new System.Windows.Forms.ToolStripButton();
            this.tsbGetInfo = new System.Windows.Forms.ToolStripButton();
            this.tsbCreateCityHigh = new System.Windows.Forms.ToolStripButton();
            this.tsbSnapAll = new System.Windows.Forms.ToolStripButton();
            this.tsbCreateParis = new System.Windows.Forms.ToolStripButton();
            this.tsbSkyscraper = new System.Windows.Forms.ToolStripButton();
            this.scMain = new System.Windows.Forms.SplitContainer();
            this.scLeft = new System.Windows.Forms.SplitContainer();
            this.sw1 = new ProceduralMass.UI.SubWindow();
            this.sw3 = new ProceduralMass.UI.SubWindow();
            this.scRight = new System.Windows.Forms.SplitContainer();
            this.sw2 = new ProceduralMass.UI.SubWindow();
            this.sw4 = new ProceduralMass.UI.SubWindow();
            this.fbdOutput = new System.Windows.Forms.FolderBrowserDialog();
            this.ofdInput = new System.Windows.Forms.OpenFileDialog();
            this.tcShapeList = new System.Windows.Forms.TabControl();
            this.tpList = new System.Windows.Forms.TabPage();
            this.tvShape = new System.Windows.Forms.TreeView();
            this.tpTree = new System.Windows.Forms.TabPage();
            this.tvShapeTree = new System.Windows.Forms.TreeView();
            this.tsExperiment = new System.Windows.Forms.ToolStrip();
            this.tsbInitMatlab = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveAllBuildings = new System.Windows.Forms.ToolStripButton();
            this.tsbLoadAllBuildings = new System.Windows.Forms.ToolStripButton();
            this.tsbLoadFixedBuildings = new System.Windows.Forms.ToolStripButton();
            this.tsbOptimizeTest = new System.Windows.Forms.ToolStripButton();
            this.tstbParam1 = new System.Windows.Forms.ToolStripTextBox();
            this.tstbParam2 = new System.Windows.Forms.ToolStripTextBox();
            this.tstbParam3 = new System.Windows.Forms.ToolStripTextBox();
            this.tsbTangent = new System.Windows.Forms.ToolStripButton();
            this.tsbTangentLog = new System.Windows.Forms.ToolStripButton();
            this.tstbEnergy = new System.Windows.Forms.ToolStripTextBox();
            this.tsbScreenShot = new System.Windows.Forms.ToolStripButton();
            this.tsbShadow = new System.Windows.Forms.ToolStripButton();
            this.tsbOptimizeShadow = new System.Windows.Forms.ToolStripButton();
            this.tstbShadow1 = new System.Windows.Forms.ToolStripTextBox();
            this.tstbShadow2 = new System.Windows.Forms.ToolStripTextBox();
            this.tsbSimulatedAnnealing = new System.Windows.Forms.ToolStripButton();
            this.tsbSimulatedAnnealingLog = new System.Windows.Forms.ToolStripButton();
            this.tsbOptimizeItem = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveUnion = new System.Windows.Forms.ToolStripButton();
            this.tsbShowThickness = new System.Windows.Forms.ToolStripButton();
            this.tsbGeneCorner = new System.Windows.Forms.ToolStripButton();
            this.tsbDiff = new System.Windows.Forms.ToolStripButton();
            this.tsbCluster = new System.Windows.Forms.ToolStripButton();
            this.tsbSample = new System.Windows.Forms.ToolStripButton();
            this.tsbSampleSimiar = new System.Windows.Forms.ToolStripButton();
            this.tsbRemoveSame = new System.Windows.Forms.ToolStripButton();
            this.tsbRandomVariation = new System.Windows.Forms.ToolStripButton();
            this.tsbFindNewVariation = new System.Windows.Forms.ToolStripButton();
            this.tsbValid = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.tsbShrink = new System.Windows.Forms.ToolStripButton();
            this.tsbTimeLapes = new System.Windows.Forms.ToolStripButton();
            this.tsbCompare = new System.Windows.Forms.ToolStripButton();
            this.tsbCompare2 = new System.Windows.Forms.ToolStripButton();
            this.tsbEnergy = new System.Windows.Forms.ToolStripButton();
            this.tsbCourtyard = new System.Windows.Forms.ToolStripButton();
            this.tsbOptimizeCourtyard = new System.Windows.Forms.ToolStripButton();
            this.tsbOptimizeHeat = new System.Windows.Forms.ToolStripButton();
            this.tsbOptimizeBuildingArea = new System.Windows.Forms.ToolStripButton();
            this.tsbOptimizeFloorspaceArea = new System.Windows.Forms.ToolStripButton();
            this.tsbOptimizeAll = new System.Windows.Forms.ToolStripButton();
            this.tsbRandGene = new System.Windows.Forms.ToolStripButton();
            this.tsbOutline = new System.Windows.Forms.ToolStripButton();
            this.tsbRand2Gene = new System.Windows.Forms.ToolStripButton();
            this.tsbRand3Gene = new System.Windows.Forms.ToolStripButton();
            this.tsbRand4Gene = new System.Windows.Forms.ToolStripButton();
            this.tsbUnionBuild = new System.Windows.Forms.ToolStripButton();
            this.tsbRandValue = new System.Windows.Forms.ToolStripButton();
            this.tsbConnectivity = new System.Windows.Forms.ToolStripButton();
            this.tsbBuild = new System.Windows.Forms.ToolStripButton();
            this.tsbOutput = new System.Windows.Forms.ToolStripButton();
            this.tsbInputOpt = new System.Windows.Forms.ToolStripButton();
            this.tsbSolve = new System.Windows.Forms.ToolStripButton();
            this.tsbInitGraph = new System.Windows.Forms.ToolStripButton();
            this.tsbSplitGraph = new System.Windows.Forms.ToolStripButton();
            this.btnStatEtc = new System.Windows.Forms.ToolStripButton();
            this.tsbBatchStat = new System.Windows.Forms.ToolStripButton();
            this.ofdMulti = new System.Windows.Forms.OpenFileDialog();
            this.tsbCountConstraints = new System.Windows.Forms.ToolStripButton();
            this.cmsViewer.SuspendLayout();
            this.tsToolbar.SuspendLayout();
            this.tcViewer.SuspendLayout();
            this.tpTopView.SuspendLayout();
            this.tp3DView.SuspendLayout();
            this.tpGrpah.SuspendLayout();
            this.tpHierarchyGraph.SuspendLayout();
            this.ssInfo.SuspendLayout();
            this.tsVariation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).BeginInit();
            this.scMain.Panel1.SuspendLayout();
            this.scMain.Panel2.SuspendLayout();
            this.scMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scLeft)).BeginInit();
            this.scLeft.Panel1.SuspendLayout();
            this.scLeft.Panel2.SuspendLayout();
            this.scLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scRight)).BeginInit();
            this.scRight.Panel1.SuspendLayout();
            this.scRight.Panel2.SuspendLayout();
            this.scRight.SuspendLayout();
            this.tcShapeList.SuspendLayout();
            this.tpList.SuspendLayout();
            this.tpTree.SuspendLayout();
            this.tsExperiment.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmsViewer
            // 
            this.cmsViewer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiViewerReset});
            this.cmsViewer.Name = "cmsViewer";
            this.cmsViewer.Size = new System.Drawing.Size(103, 26);
            // 
            // tsmiViewerReset
            // 
            this.tsmiViewerReset.Name = "tsmiViewerReset";
            this.tsmiViewerReset.Size = new System.Drawing.Size(102, 22);
            this.tsmiViewerReset.Text = "Reset";
            this.tsmiViewerReset.Click += new System.EventHandler(this.tsmiViewerReset_Click);
            // 
            // tsToolbar
            // 
            this.tsToolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbNew,
            this.tsbOpen,
            this.tsbSave,
            this.tss1,
            this.tsbUndo,
            this.tss2,
            this.tssbAdd,
            this.tsbRemove,
            this.tsbEdit,
            this.tsbClone,
            this.tss3,
            this.tsbMoveUp,
            this.tsbMoveDown,
            this.tsbRegeneID,
            this.tss4,
            this.tsddbSnap,
            this.tsbShowGrid,
            this.tsddbLockDirection,
            this.tss5,
            this.tsbImportRef,
            this.tsbResizeRef,
            this.tsbShowRef,
            this.tss6,
            this.tsbShowAll,
            this.tsbFill,
            this.tsbShowParcel,
            this.tsbAllBuildings,
            this.tss7,
            this.tsbOptions});
            this.tsToolbar.Location = new System.Drawing.Point(0, 0);
            this.tsToolbar.Name = "tsToolbar";
            this.tsToolbar.Size = new System.Drawing.Size(1264, 25);
            this.tsToolbar.TabIndex = 0;
            this.tsToolbar.Text = "Toolbar";
            // 
            // tsbNew
            // 
            this.tsbNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbNew.Image = ((System.Drawing.Image)(resources.GetObject("tsbNew.Image")));
            this.tsbNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbNew.Name = "tsbNew";
            this.tsbNew.Size = new System.Drawing.Size(23, 22);
            this.tsbNew.Text = "New Building";
            this.tsbNew.Click += new System.EventHandler(this.tsbNew_Click);
            // 
            // tsbOpen
            // 
            this.tsbOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbOpen.Image = ((System.Drawing.Image)(resources.GetObject("tsbOpen.Image")));
            this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpen.Name = "tsbOpen";
            this.tsbOpen.Size = new System.Drawing.Size(23, 22);
            this.tsbOpen.Text = "Open Building";
            this.tsbOpen.Click += new System.EventHandler(this.tsbOpen_Click);
            // 
            // tsbSave
            // 
            this.tsbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSave.Image = ((System.Drawing.Image)(resources.GetObject("tsbSave.Image")));
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(23, 22);
            this.tsbSave.Text = "Save Building";
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            // 
            // tss1
            // 
            this.tss1.Name = "tss1";
            this.tss1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbUndo
            // 
            this.tsbUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbUndo.Image = ((System.Drawing.Image)(resources.GetObject("tsbUndo.Image")));
            this.tsbUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUndo.Name = "tsbUndo";
            this.tsbUndo.Size = new System.Drawing.Size(23, 22);
            this.tsbUndo.Text = "Undo";
            this.tsbUndo.Click += new System.EventHandler(this.tsbUndo_Click);
            // 
            // tss2
            // 
            this.tss2.Name = "tss2";
            this.tss2.Size = new System.Drawing.Size(6, 25);
            // 
            // tssbAdd
            // 
            this.tssbAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tssbAdd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiAddRectangle,
            this.tsmiAddGeneralTriangle,
            this.tsmiRightTriangle,
            this.tsmiAddParallelogram,
            this.tsmiRhombus,
            this.tsmiSquare,
            this.tsmiEquilateralTriangle});
            this.tssbAdd.Image = ((System.Drawing.Image)(resources.GetObject("tssbAdd.Image")));
            this.tssbAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tssbAdd.Name = "tssbAdd";
            this.tssbAdd.Size = new System.Drawing.Size(32, 22);
            this.tssbAdd.Text = "Add Shape";
            this.tssbAdd.ButtonClick += new System.EventHandler(this.tssbAdd_ButtonClick);
            // 
            // tsmiAddRectangle
            // 
            this.tsmiAddRectangle.Name = "tsmiAddRectangle";
            this.tsmiAddRectangle.Size = new System.Drawing.Size(175, 22);
            this.tsmiAddRectangle.Text = "Rectangle";
            this.tsmiAddRectangle.Click += new System.EventHandler(this.tsmiAddRectangle_Click);
            // 
            // tsmiAddGeneralTriangle
            // 
            this.tsmiAddGeneralTriangle.Name = "tsmiAddGeneralTriangle";
            this.tsmiAddGeneralTriangle.Size = new System.Drawing.Size(175, 22);
            this.tsmiAddGeneralTriangle.Text = "General Triangle";
            this.tsmiAddGeneralTriangle.Click += new System.EventHandler(this.tsmiAddGeneralTriangle_Click);
            // 
            // tsmiRightTriangle
            // 
            this.tsmiRightTriangle.Name = "tsmiRightTriangle";
            this.tsmiRightTriangle.Size = new System.Drawing.Size(175, 22);
            this.tsmiRightTriangle.Text = "Right Triangle";
            this.tsmiRightTriangle.Click += new System.EventHandler(this.tsmiRightTriangle_Click);
            // 
            // tsmiAddParallelogram
            // 
            this.tsmiAddParallelogram.Name = "tsmiAddParallelogram";
            this.tsmiAddParallelogram.Size = new System.Drawing.Size(175, 22);
            this.tsmiAddParallelogram.Text = "Parallelogram";
            this.tsmiAddParallelogram.Click += new System.EventHandler(this.tsmiAddParallelogram_Click);
            // 
            // tsmiRhombus
            // 
            this.tsmiRhombus.Name = "tsmiRhombus";
            this.tsmiRhombus.Size = new System.Drawing.Size(175, 22);
            this.tsmiRhombus.Text = "Rhombus";
            this.tsmiRhombus.Click += new System.EventHandler(this.tsmiRhombus_Click);
            // 
            // tsmiSquare
            // 
            this.tsmiSquare.Name = "tsmiSquare";
            this.tsmiSquare.Size = new System.Drawing.Size(175, 22);
            this.tsmiSquare.Text = "Square";
            this.tsmiSquare.Click += new System.EventHandler(this.tsmiSquare_Click);
            // 
            // tsmiEquilateralTriangle
            // 
            this.tsmiEquilateralTriangle.Name = "tsmiEquilateralTriangle";
            this.tsmiEquilateralTriangle.Size = new System.Drawing.Size(175, 22);
            this.tsmiEquilateralTriangle.Text = "Equilateral Triangle";
            this.tsmiEquilateralTriangle.Click += new System.EventHandler(this.tsmiEquilateralTriangle_Click);
            // 
            // tsbRemove
            // 
            this.tsbRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRemove.Image = ((System.Drawing.Image)(resources.GetObject("tsbRemove.Image")));
            this.tsbRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRemove.Name = "tsbRemove";
            this.tsbRemove.Size = new System.Drawing.Size(23, 22);
            this.tsbRemove.Text = "Remove Shape";
            this.tsbRemove.Click += new System.EventHandler(this.tsbRemove_Click);
            // 
            // tsbEdit
            // 
            this.tsbEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbEdit.Image = ((System.Drawing.Image)(resources.GetObject("tsbEdit.Image")));
            this.tsbEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbEdit.Name = "tsbEdit";
            this.tsbEdit.Size = new System.Drawing.Size(23, 22);
            this.tsbEdit.Text = "Edit Shape";
            this.tsbEdit.Click += new System.EventHandler(this.tsbEdit_Click);
            // 
            // tsbClone
            // 
            this.tsbClone.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbClone.Image = ((System.Drawing.Image)(resources.GetObject("tsbClone.Image")));
            this.tsbClone.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClone.Name = "tsbClone";
            this.tsbClone.Size = new System.Drawing.Size(23, 22);
            this.tsbClone.Text = "Clone";
            this.tsbClone.Click += new System.EventHandler(this.tsbClone_Click);
            // 
            // tss3
            // 
            this.tss3.Name = "tss3";
            this.tss3.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbMoveUp
            // 
            this.tsbMoveUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbMoveUp.Image = ((System.Drawing.Image)(resources.GetObject("tsbMoveUp.Image")));
            this.tsbMoveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbMoveUp.Name = "tsbMoveUp";
            this.tsbMoveUp.Size = new System.Drawing.Size(23, 22);
            this.tsbMoveUp.Text = "Move Up";
            this.tsbMoveUp.Click += new System.EventHandler(this.tsbMoveUp_Click);
            // 
            // tsbMoveDown
            // 
            this.tsbMoveDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbMoveDown.Image = ((System.Drawing.Image)(resources.GetObject("tsbMoveDown.Image")));
            this.tsbMoveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbMoveDown.Name = "tsbMoveDown";
            this.tsbMoveDown.Size = new System.Drawing.Size(23, 22);
            this.tsbMoveDown.Text = "Move Down";
            this.tsbMoveDown.Click += new System.EventHandler(this.tsbMoveDown_Click);
            // 
            // tsbRegeneID
            // 
            this.tsbRegeneID.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRegeneID.Image = ((System.Drawing.Image)(resources.GetObject("tsbRegeneID.Image")));
            this.tsbRegeneID.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRegeneID.Name = "tsbRegeneID";
            this.tsbRegeneID.Size = new System.Drawing.Size(23, 22);
            this.tsbRegeneID.Text = "Regenerate ID";
            this.tsbRegeneID.Click += new System.EventHandler(this.tsbRegeneID_Click);
            // 
            // tss4
            // 
            this.tss4.Name = "tss4";
            this.tss4.Size = new System.Drawing.Size(6, 25);
            // 
            // tsddbSnap
            // 
            this.tsddbSnap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsddbSnap.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSnapGrid,
            this.tsmiSnapPoint,
            this.tsmiSnapLine});
            this.tsddbSnap.Image = ((System.Drawing.Image)(resources.GetObject("tsddbSnap.Image")));
            this.tsddbSnap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsddbSnap.Name = "tsddbSnap";
            this.tsddbSnap.Size = new System.Drawing.Size(29, 22);
            this.tsddbSnap.Text = "Snap";
            // 
            // tsmiSnapGrid
            // 
            this.tsmiSnapGrid.CheckOnClick = true;
            this.tsmiSnapGrid.Name = "tsmiSnapGrid";
            this.tsmiSnapGrid.Size = new System.Drawing.Size(132, 22);
            this.tsmiSnapGrid.Text = "Grid";
            this.tsmiSnapGrid.Click += new System.EventHandler(this.tsmiSnapGrid_Click);
            // 
            // tsmiSnapPoint
            // 
            this.tsmiSnapPoint.CheckOnClick = true;
            this.tsmiSnapPoint.Name = "tsmiSnapPoint";
            this.tsmiSnapPoint.Size = new System.Drawing.Size(132, 22);
            this.tsmiSnapPoint.Text = "Point (X/Y)";
            this.tsmiSnapPoint.Click += new System.EventHandler(this.tsmiSnapPoint_Click);
            // 
            // tsmiSnapLine
            // 
            this.tsmiSnapLine.CheckOnClick = true;
            this.tsmiSnapLine.Name = "tsmiSnapLine";
            this.tsmiSnapLine.Size = new System.Drawing.Size(132, 22);
            this.tsmiSnapLine.Text = "Line";
            this.tsmiSnapLine.Click += new System.EventHandler(this.tsmiSnapLine_Click);
            // 
            // tsbShowGrid
            // 
            this.tsbShowGrid.Checked = true;
            this.tsbShowGrid.CheckOnClick = true;
            this.tsbShowGrid.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbShowGrid.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbShowGrid.Image = ((System.Drawing.Image)(resources.GetObject("tsbShowGrid.Image")));
            this.tsbShowGrid.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowGrid.Name = "tsbShowGrid";
            this.tsbShowGrid.Size = new System.Drawing.Size(23, 22);
            this.tsbShowGrid.Text = "Show Grid";
            this.tsbShowGrid.Click += new System.EventHandler(this.tsbShowGrid_Click);
            // 
            // tsddbLockDirection
            // 
            this.tsddbLockDirection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsddbLockDirection.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiLockDirectionAll,
            this.tsmiLockDirectionHorizontalWorld,
            this.tsmiLockDirectionVerticalWorld,
            this.tsmiLockDirectionHorizontalLocal,
            this.tsmiLockDirectionVerticalLocal});
            this.tsddbLockDirection.Image = ((System.Drawing.Image)(resources.GetObject("tsddbLockDirection.Image")));
            this.tsddbLockDirection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsddbLockDirection.Name = "tsddbLockDirection";
            this.tsddbLockDirection.Size = new System.Drawing.Size(29, 22);
            this.tsddbLockDirection.Text = "Lock Direction";
            // 
            // tsmiLockDirectionAll
            // 
            this.tsmiLockDirectionAll.Checked = true;
            this.tsmiLockDirectionAll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiLockDirectionAll.Name = "tsmiLockDirectionAll";
            this.tsmiLockDirectionAll.Size = new System.Drawing.Size(247, 22);
            this.tsmiLockDirectionAll.Text = "All";
            this.tsmiLockDirectionAll.Click += new System.EventHandler(this.tsmiLockDirectionAll_Click);
            // 
            // tsmiLockDirectionHorizontalWorld
            // 
            this.tsmiLockDirectionHorizontalWorld.Name = "tsmiLockDirectionHorizontalWorld";
            this.tsmiLockDirectionHorizontalWorld.Size = new System.Drawing.Size(247, 22);
            this.tsmiLockDirectionHorizontalWorld.Text = "Horizontal (In World Coordinate)";
            this.tsmiLockDirectionHorizontalWorld.Click += new System.EventHandler(this.tsmiLockDirectionHorizontalWorld_Click);
            // 
            // tsmiLockDirectionVerticalWorld
            // 
            this.tsmiLockDirectionVerticalWorld.Name = "tsmiLockDirectionVerticalWorld";
            this.tsmiLockDirectionVerticalWorld.Size = new System.Drawing.Size(247, 22);
            this.tsmiLockDirectionVerticalWorld.Text = "Vertical (In World Coordinate)";
            this.tsmiLockDirectionVerticalWorld.Click += new System.EventHandler(this.tsmiLockDirectionVerticalWorld_Click);
            // 
            // tsmiLockDirectionHorizontalLocal
            // 
            this.tsmiLockDirectionHorizontalLocal.Name = "tsmiLockDirectionHorizontalLocal";
            this.tsmiLockDirectionHorizontalLocal.Size = new System.Drawing.Size(247, 22);
            this.tsmiLockDirectionHorizontalLocal.Text = "Horizontal (In Local Coordinate)";
            this.tsmiLockDirectionHorizontalLocal.Click += new System.EventHandler(this.tsmiLockDirectionHorizontalLocal_Click);
            // 
            // tsmiLockDirectionVerticalLocal
            // 
            this.tsmiLockDirectionVerticalLocal.Name = "tsmiLockDirectionVerticalLocal";
            this.tsmiLockDirectionVerticalLocal.Size = new System.Drawing.Size(247, 22);
            this.tsmiLockDirectionVerticalLocal.Text = "Vertical (In Local Coordinate)";
            this.tsmiLockDirectionVerticalLocal.Click += new System.EventHandler(this.tsmiLockDirectionVerticalLocal_Click);
            // 
            // tss5
            // 
            this.tss5.Name = "tss5";
            this.tss5.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbImportRef
            // 
            this.tsbImportRef.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbImportRef.Image = ((System.Drawing.Image)(resources.GetObject("tsbImportRef.Image")));
            this.tsbImportRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbImportRef.Name = "tsbImportRef";
            this.tsbImportRef.Size = new System.Drawing.Size(23, 22);
            this.tsbImportRef.Text = "Import Reference Image";
            this.tsbImportRef.Click += new System.EventHandler(this.tsbImportRef_Click);
            // 
            // tsbResizeRef
            // 
            this.tsbResizeRef.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbResizeRef.Image = ((System.Drawing.Image)(resources.GetObject("tsbResizeRef.Image")));
            this.tsbResizeRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbResizeRef.Name = "tsbResizeRef";
            this.tsbResizeRef.Size = new System.Drawing.Size(23, 22);
            this.tsbResizeRef.Text = "Resize Reference Image";
            this.tsbResizeRef.Click += new System.EventHandler(this.tsbResizeRef_Click);
            // 
            // tsbShowRef
            // 
            this.tsbShowRef.Checked = true;
            this.tsbShowRef.CheckOnClick = true;
            this.tsbShowRef.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbShowRef.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbShowRef.Image = ((System.Drawing.Image)(resources.GetObject("tsbShowRef.Image")));
            this.tsbShowRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowRef.Name = "tsbShowRef";
            this.tsbShowRef.Size = new System.Drawing.Size(23, 22);
            this.tsbShowRef.Text = "Show Reference Image";
            this.tsbShowRef.Click += new System.EventHandler(this.tsbShowRef_Click);
            // 
            // tss6
            // 
            this.tss6.Name = "tss6";
            this.tss6.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbShowAll
            // 
            this.tsbShowAll.Checked = true;
            this.tsbShowAll.CheckOnClick = true;
            this.tsbShowAll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbShowAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbShowAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbShowAll.Image")));
            this.tsbShowAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowAll.Name = "tsbShowAll";
            this.tsbShowAll.Size = new System.Drawing.Size(23, 22);
            this.tsbShowAll.Text = "Show All Blocks";
            this.tsbShowAll.Click += new System.EventHandler(this.tsbShowAll_Click);
            // 
            // tsbFill
            // 
            this.tsbFill.CheckOnClick = true;
            this.tsbFill.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbFill.Image = ((System.Drawing.Image)(resources.GetObject("tsbFill.Image")));
            this.tsbFill.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbFill.Name = "tsbFill";
            this.tsbFill.Size = new System.Drawing.Size(23, 22);
            this.tsbFill.Text = "Fill Color";
            this.tsbFill.Click += new System.EventHandler(this.tsbFill_Click);
            // 
            // tsbShowParcel
            // 
            this.tsbShowParcel.CheckOnClick = true;
            this.tsbShowParcel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbShowParcel.Image = ((System.Drawing.Image)(resources.GetObject("tsbShowParcel.Image")));
            this.tsbShowParcel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowParcel.Name = "tsbShowParcel";
            this.tsbShowParcel.Size = new System.Drawing.Size(23, 22);
            this.tsbShowParcel.Text = "Show Parcel";
            this.tsbShowParcel.Click += new System.EventHandler(this.tsbShowParcel_Click);
            // 
            // tsbAllBuildings
            // 
            this.tsbAllBuildings.CheckOnClick = true;
            this.tsbAllBuildings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbAllBuildings.Image = ((System.Drawing.Image)(resources.GetObject("tsbAllBuildings.Image")));
            this.tsbAllBuildings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAllBuildings.Name = "tsbAllBuildings";
            this.tsbAllBuildings.Size = new System.Drawing.Size(23, 22);
            this.tsbAllBuildings.Text = "All Buildings";
            this.tsbAllBuildings.Click += new System.EventHandler(this.tsbAllBuildings_Click);
            // 
            // tss7
            // 
            this.tss7.Name = "tss7";
            this.tss7.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbOptions
            // 
            this.tsbOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbOptions.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptions.Image")));
            this.tsbOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptions.Name = "tsbOptions";
            this.tsbOptions.Size = new System.Drawing.Size(23, 22);
            this.tsbOptions.Text = "Options";
            this.tsbOptions.Click += new System.EventHandler(this.tsbOptions_Click);
            // 
            // tcViewer
            // 
            this.tcViewer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tcViewer.Controls.Add(this.tpTopView);
            this.tcViewer.Controls.Add(this.tp3DView);
            this.tcViewer.Controls.Add(this.tpGrpah);
            this.tcViewer.Controls.Add(this.tpHierarchyGraph);
            this.tcViewer.Location = new System.Drawing.Point(153, 53);
            this.tcViewer.Name = "tcViewer";
            this.tcViewer.SelectedIndex = 0;
            this.tcViewer.Size = new System.Drawing.Size(854, 663);
            this.tcViewer.TabIndex = 1;
            // 
            // tpTopView
            // 
            this.tpTopView.Controls.Add(this.pcMass);
            this.tpTopView.Location = new System.Drawing.Point(4, 22);
            this.tpTopView.Name = "tpTopView";
            this.tpTopView.Padding = new System.Windows.Forms.Padding(3);
            this.tpTopView.Size = new System.Drawing.Size(846, 637);
            this.tpTopView.TabIndex = 0;
            this.tpTopView.Text = "Top View";
            this.tpTopView.UseVisualStyleBackColor = true;
            // 
            // pcMass
            // 
            this.pcMass.BackColor = System.Drawing.Color.White;
            this.pcMass.Center = ((System.Drawing.PointF)(resources.GetObject("pcMass.Center")));
            this.pcMass.ContextMenuStrip = this.cmsViewer;
            this.pcMass.DefaultZoom = 0F;
            this.pcMass.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pcMass.Location = new System.Drawing.Point(3, 3);
            this.pcMass.Name = "pcMass";
            this.pcMass.Size = new System.Drawing.Size(840, 631);
            this.pcMass.TabIndex = 0;
            this.pcMass.Zoom = 0F;
            // 
            // tp3DView
            // 
            this.tp3DView.Controls.Add(this.d3dvMass);
            this.tp3DView.Location = new System.Drawing.Point(4, 22);
            this.tp3DView.Name = "tp3DView";
            this.tp3DView.Padding = new System.Windows.Forms.Padding(3);
            this.tp3DView.Size = new System.Drawing.Size(846, 637);
            this.tp3DView.TabIndex = 1;
            this.tp3DView.Text = "3D View";
            this.tp3DView.UseVisualStyleBackColor = true;
            // 
            // d3dvMass
            // 
            this.d3dvMass.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.d3dvMass.ContextMenuStrip = this.cmsViewer;
            this.d3dvMass.Dock = System.Windows.Forms.DockStyle.Fill;
            this.d3dvMass.Location = new System.Drawing.Point(3, 3);
            this.d3dvMass.Name = "d3dvMass";
            this.d3dvMass.Size = new System.Drawing.Size(840, 631);
            this.d3dvMass.TabIndex = 0;
            // 
            // tpGrpah
            // 
            this.tpGrpah.Controls.Add(this.pcGraph);
            this.tpGrpah.Location = new System.Drawing.Point(4, 22);
            this.tpGrpah.Name = "tpGrpah";
            this.tpGrpah.Padding = new System.Windows.Forms.Padding(3);
            this.tpGrpah.Size = new System.Drawing.Size(846, 637);
            this.tpGrpah.TabIndex = 2;
            this.tpGrpah.Text = "Graph";
            this.tpGrpah.UseVisualStyleBackColor = true;
            // 
            // pcGraph
            // 
            this.pcGraph.BackColor = System.Drawing.Color.White;
            this.pcGraph.Center = ((System.Drawing.PointF)(resources.GetObject("pcGraph.Center")));
            this.pcGraph.ContextMenuStrip = this.cmsViewer;
            this.pcGraph.DefaultZoom = 0F;
            this.pcGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pcGraph.Location = new System.Drawing.Point(3, 3);
            this.pcGraph.Name = "pcGraph";
            this.pcGraph.Size = new System.Drawing.Size(840, 631);
            this.pcGraph.TabIndex = 0;
            this.pcGraph.Zoom = 0F;
            // 
            // tpHierarchyGraph
            // 
            this.tpHierarchyGraph.Controls.Add(this.pcHierarchyGraph);
            this.tpHierarchyGraph.Location = new System.Drawing.Point(4, 22);
            this.tpHierarchyGraph.Name = "tpHierarchyGraph";
            this.tpHierarchyGraph.Padding = new System.Windows.Forms.Padding(3);
            this.tpHierarchyGraph.Size = new System.Drawing.Size(846, 637);
            this.tpHierarchyGraph.TabIndex = 3;
            this.tpHierarchyGraph.Text = "Hierarchy Graph";
            this.tpHierarchyGraph.UseVisualStyleBackColor = true;
            // 
            // pcHierarchyGraph
            // 
            this.pcHierarchyGraph.BackColor = System.Drawing.Color.White;
            this.pcHierarchyGraph.Center = ((System.Drawing.PointF)(resources.GetObject("pcHierarchyGraph.Center")));
            this.pcHierarchyGraph.ContextMenuStrip = this.cmsViewer;
            this.pcHierarchyGraph.DefaultZoom = 0F;
            this.pcHierarchyGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pcHierarchyGraph.Location = new System.Drawing.Point(3, 3);
            this.pcHierarchyGraph.Name = "pcHierarchyGraph";
            this.pcHierarchyGraph.Size = new System.Drawing.Size(840, 631);
            this.pcHierarchyGraph.TabIndex = 1;
            this.pcHierarchyGraph.Zoom = 0F;
            // 
            // ssInfo
            // 
            this.ssInfo.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tssbWin});
            this.ssInfo.Location = new System.Drawing.Point(0, 719);
            this.ssInfo.Name = "ssInfo";
            this.ssInfo.Size = new System.Drawing.Size(1264, 22);
            this.ssInfo.TabIndex = 5;
            this.ssInfo.Text = "statusStrip1";
            // 
            // tssbWin
            // 
            this.tssbWin.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tssbWin.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tssbWin.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmi1Win,
            this.tsmi2Win,
            this.tsmi3Win1,
            this.tsmi3Win2,
            this.tsmi4Win});
            this.tssbWin.Image = ((System.Drawing.Image)(resources.GetObject("tssbWin.Image")));
            this.tssbWin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tssbWin.Name = "tssbWin";
            this.tssbWin.Size = new System.Drawing.Size(32, 20);
            this.tssbWin.Text = "toolStripSplitButton1";
            // 
            // tsmi1Win
            // 
            this.tsmi1Win.Name = "tsmi1Win";
            this.tsmi1Win.Size = new System.Drawing.Size(163, 22);
            this.tsmi1Win.Text = "1 Window";
            this.tsmi1Win.Click += new System.EventHandler(this.tsmi1Win_Click);
            // 
            // tsmi2Win
            // 
            this.tsmi2Win.Name = "tsmi2Win";
            this.tsmi2Win.Size = new System.Drawing.Size(163, 22);
            this.tsmi2Win.Text = "2 Windows";
            this.tsmi2Win.Click += new System.EventHandler(this.tsmi2Win_Click);
            // 
            // tsmi3Win1
            // 
            this.tsmi3Win1.Name = "tsmi3Win1";
            this.tsmi3Win1.Size = new System.Drawing.Size(163, 22);
            this.tsmi3Win1.Text = "3 Windows (1+2)";
            this.tsmi3Win1.Click += new System.EventHandler(this.tsmi3Win1_Click);
            // 
            // tsmi3Win2
            // 
            this.tsmi3Win2.Name = "tsmi3Win2";
            this.tsmi3Win2.Size = new System.Drawing.Size(163, 22);
            this.tsmi3Win2.Text = "3 Windows (2+1)";
            this.tsmi3Win2.Click += new System.EventHandler(this.tsmi3Win2_Click);
            // 
            // tsmi4Win
            // 
            this.tsmi4Win.Name = "tsmi4Win";
            this.tsmi4Win.Size = new System.Drawing.Size(163, 22);
            this.tsmi4Win.Text = "4 Windows";
            this.tsmi4Win.Click += new System.EventHandler(this.tsmi4Win_Click);
            // 
            // ofdOpen
            // 
            this.ofdOpen.DefaultExt = "xml";
            this.ofdOpen.Filter = "XML File|*.xml";
            // 
            // sfdSave
            // 
            this.sfdSave.DefaultExt = "xml";
            this.sfdSave.Filter = "XML File|*.xml";
            // 
            // pgShape
            // 
            this.pgShape.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pgShape.Location = new System.Drawing.Point(1013, 373);
            this.pgShape.Name = "pgShape";
            this.pgShape.Size = new System.Drawing.Size(239, 343);
            this.pgShape.TabIndex = 4;
            this.pgShape.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgShape_PropertyValueChanged);
            // 
            // tsVariation
            // 
            this.tsVariation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbGenerateGraph,
            this.tsbLoadGraph,
            this.tsbSaveGraph,
            this.tssVar1,
            this.tsbConstraint,
            this.tsbOpenConstraints,
            this.tsbSaveConstraints,
            this.tssVar2,
            this.tsbGenerateTree,
            this.tsbOpenTree,
            this.tsbSaveTree,
            this.tsbGroup,
            this.tsbUngroup,
            this.tsbGenerateHierarchyGraph,
            this.tssVar3,
            this.tsbLoadParcel,
            this.tsbSaveParcel,
            this.tssVar4,
            this.tslLevel,
            this.tscbLevel,
            this.tsbCreateCity,
            this.tsbCreateCity0,
            this.tsbCreateCity2,
            this.tsbCreateCity12,
            this.tssVar5,
            this.tsbConvertScreenShots,
            this.tsbConvertUnions,
            this.toolStripButton2,
            this.tsbBuildingToTxt,
            this.tsbGetInfo,
            this.tsbCreateCityHigh,
            this.tsbSnapAll,
            this.tsbCreateParis,
            this.tsbSkyscraper});
            this.tsVariation.Location = new System.Drawing.Point(0, 25);
            this.tsVariation.Name = "tsVariation";
            this.tsVariation.Size = new System.Drawing.Size(1264, 25);
            this.tsVariation.TabIndex = 1;
            this.tsVariation.Text = "Variation";
            // 
            // tsbGenerateGraph
            // 
            this.tsbGenerateGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbGenerateGraph.Image = ((System.Drawing.Image)(resources.GetObject("tsbGenerateGraph.Image")));
            this.tsbGenerateGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGenerateGraph.Name = "tsbGenerateGraph";
            this.tsbGenerateGraph.Size = new System.Drawing.Size(23, 22);
            this.tsbGenerateGraph.Text = "Generate Graph";
            this.tsbGenerateGraph.Click += new System.EventHandler(this.tsbGenerateGraph_Click);
            // 
            // tsbLoadGraph
            // 
            this.tsbLoadGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbLoadGraph.Image = ((System.Drawing.Image)(resources.GetObject("tsbLoadGraph.Image")));
            this.tsbLoadGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbLoadGraph.Name = "tsbLoadGraph";
            this.tsbLoadGraph.Size = new System.Drawing.Size(23, 22);
            this.tsbLoadGraph.Text = "Load Graph";
            this.tsbLoadGraph.Click += new System.EventHandler(this.tsbLoadGraph_Click);
            // 
            // tsbSaveGraph
            // 
            this.tsbSaveGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSaveGraph.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveGraph.Image")));
            this.tsbSaveGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveGraph.Name = "tsbSaveGraph";
            this.tsbSaveGraph.Size = new System.Drawing.Size(23, 22);
            this.tsbSaveGraph.Text = "Save Graph";
            this.tsbSaveGraph.Click += new System.EventHandler(this.tsbSaveGraph_Click);
            // 
            // tssVar1
            // 
            this.tssVar1.Name = "tssVar1";
            this.tssVar1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbConstraint
            // 
            this.tsbConstraint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbConstraint.Image = ((System.Drawing.Image)(resources.GetObject("tsbConstraint.Image")));
            this.tsbConstraint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbConstraint.Name = "tsbConstraint";
            this.tsbConstraint.Size = new System.Drawing.Size(23, 22);
            this.tsbConstraint.Text = "Constraint";
            this.tsbConstraint.Click += new System.EventHandler(this.tsbConstraint_Click);
            // 
            // tsbOpenConstraints
            // 
            this.tsbOpenConstraints.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbOpenConstraints.Image = ((System.Drawing.Image)(resources.GetObject("tsbOpenConstraints.Image")));
            this.tsbOpenConstraints.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpenConstraints.Name = "tsbOpenConstraints";
            this.tsbOpenConstraints.Size = new System.Drawing.Size(23, 22);
            this.tsbOpenConstraints.Text = "Open Constraints";
            this.tsbOpenConstraints.Click += new System.EventHandler(this.tsbOpenConstraints_Click);
            // 
            // tsbSaveConstraints
            // 
            this.tsbSaveConstraints.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSaveConstraints.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveConstraints.Image")));
            this.tsbSaveConstraints.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveConstraints.Name = "tsbSaveConstraints";
            this.tsbSaveConstraints.Size = new System.Drawing.Size(23, 22);
            this.tsbSaveConstraints.Text = "Save Constraints";
            this.tsbSaveConstraints.Click += new System.EventHandler(this.tsbSaveConstraints_Click);
            // 
            // tssVar2
            // 
            this.tssVar2.Name = "tssVar2";
            this.tssVar2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbGenerateTree
            // 
            this.tsbGenerateTree.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbGenerateTree.Image = ((System.Drawing.Image)(resources.GetObject("tsbGenerateTree.Image")));
            this.tsbGenerateTree.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGenerateTree.Name = "tsbGenerateTree";
            this.tsbGenerateTree.Size = new System.Drawing.Size(23, 22);
            this.tsbGenerateTree.Text = "Generate Tree";
            this.tsbGenerateTree.Click += new System.EventHandler(this.tsbGenerateTree_Click);
            // 
            // tsbOpenTree
            // 
            this.tsbOpenTree.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbOpenTree.Image = ((System.Drawing.Image)(resources.GetObject("tsbOpenTree.Image")));
            this.tsbOpenTree.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpenTree.Name = "tsbOpenTree";
            this.tsbOpenTree.Size = new System.Drawing.Size(23, 22);
            this.tsbOpenTree.Text = "Open Tree";
            this.tsbOpenTree.Click += new System.EventHandler(this.tsbOpenTree_Click);
            // 
            // tsbSaveTree
            // 
            this.tsbSaveTree.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSaveTree.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveTree.Image")));
            this.tsbSaveTree.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveTree.Name = "tsbSaveTree";
            this.tsbSaveTree.Size = new System.Drawing.Size(23, 22);
            this.tsbSaveTree.Text = "SaveTree";
            this.tsbSaveTree.Click += new System.EventHandler(this.tsbSaveTree_Click);
            // 
            // tsbGroup
            // 
            this.tsbGroup.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbGroup.Image = ((System.Drawing.Image)(resources.GetObject("tsbGroup.Image")));
            this.tsbGroup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGroup.Name = "tsbGroup";
            this.tsbGroup.Size = new System.Drawing.Size(23, 22);
            this.tsbGroup.Text = "Group";
            this.tsbGroup.Click += new System.EventHandler(this.tsbGroup_Click);
            // 
            // tsbUngroup
            // 
            this.tsbUngroup.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbUngroup.Image = ((System.Drawing.Image)(resources.GetObject("tsbUngroup.Image")));
            this.tsbUngroup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUngroup.Name = "tsbUngroup";
            this.tsbUngroup.Size = new System.Drawing.Size(23, 22);
            this.tsbUngroup.Text = "Ungroup";
            this.tsbUngroup.Click += new System.EventHandler(this.tsbUngroup_Click);
            // 
            // tsbGenerateHierarchyGraph
            // 
            this.tsbGenerateHierarchyGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbGenerateHierarchyGraph.Image = ((System.Drawing.Image)(resources.GetObject("tsbGenerateHierarchyGraph.Image")));
            this.tsbGenerateHierarchyGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGenerateHierarchyGraph.Name = "tsbGenerateHierarchyGraph";
            this.tsbGenerateHierarchyGraph.Size = new System.Drawing.Size(23, 22);
            this.tsbGenerateHierarchyGraph.Text = "Generate Hierarchy Graph";
            this.tsbGenerateHierarchyGraph.Click += new System.EventHandler(this.tsbGenerateHierarchyGraph_Click);
            // 
            // tssVar3
            // 
            this.tssVar3.Name = "tssVar3";
            this.tssVar3.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbLoadParcel
            // 
            this.tsbLoadParcel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbLoadParcel.Image = ((System.Drawing.Image)(resources.GetObject("tsbLoadParcel.Image")));
            this.tsbLoadParcel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbLoadParcel.Name = "tsbLoadParcel";
            this.tsbLoadParcel.Size = new System.Drawing.Size(23, 22);
            this.tsbLoadParcel.Text = "Load Parcel";
            this.tsbLoadParcel.Click += new System.EventHandler(this.tsbLoadParcel_Click);
            // 
            // tsbSaveParcel
            // 
            this.tsbSaveParcel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSaveParcel.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveParcel.Image")));
            this.tsbSaveParcel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveParcel.Name = "tsbSaveParcel";
            this.tsbSaveParcel.Size = new System.Drawing.Size(23, 22);
            this.tsbSaveParcel.Text = "Save Parcel";
            this.tsbSaveParcel.Click += new System.EventHandler(this.tsbSaveParcel_Click);
            // 
            // tssVar4
            // 
            this.tssVar4.Name = "tssVar4";
            this.tssVar4.Size = new System.Drawing.Size(6, 25);
            // 
            // tslLevel
            // 
            this.tslLevel.Name = "tslLevel";
            this.tslLevel.Size = new System.Drawing.Size(34, 22);
            this.tslLevel.Text = "Level";
            // 
            // tscbLevel
            // 
            this.tscbLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscbLevel.Items.AddRange(new object[] {
            "2",
            "1",
            "0"});
            this.tscbLevel.Name = "tscbLevel";
            this.tscbLevel.Size = new System.Drawing.Size(75, 25);
            this.tscbLevel.SelectedIndexChanged += new System.EventHandler(this.tscbLevel_SelectedIndexChanged);
            // 
            // tsbCreateCity
            // 
            this.tsbCreateCity.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCreateCity.Image = ((System.Drawing.Image)(resources.GetObject("tsbCreateCity.Image")));
            this.tsbCreateCity.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCreateCity.Name = "tsbCreateCity";
            this.tsbCreateCity.Size = new System.Drawing.Size(23, 22);
            this.tsbCreateCity.Text = "Create City";
            this.tsbCreateCity.Click += new System.EventHandler(this.tsbCreateCity_Click);
            // 
            // tsbCreateCity0
            // 
            this.tsbCreateCity0.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCreateCity0.Image = ((System.Drawing.Image)(resources.GetObject("tsbCreateCity0.Image")));
            this.tsbCreateCity0.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCreateCity0.Name = "tsbCreateCity0";
            this.tsbCreateCity0.Size = new System.Drawing.Size(23, 22);
            this.tsbCreateCity0.Text = "Create City 0";
            this.tsbCreateCity0.Click += new System.EventHandler(this.tsbCreateCity0_Click);
            // 
            // tsbCreateCity2
            // 
            this.tsbCreateCity2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCreateCity2.Image = ((System.Drawing.Image)(resources.GetObject("tsbCreateCity2.Image")));
            this.tsbCreateCity2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCreateCity2.Name = "tsbCreateCity2";
            this.tsbCreateCity2.Size = new System.Drawing.Size(23, 22);
            this.tsbCreateCity2.Text = "Create City 2";
            this.tsbCreateCity2.Click += new System.EventHandler(this.tsbCreateCity2_Click);
            // 
            // tsbCreateCity12
            // 
            this.tsbCreateCity12.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCreateCity12.Image = ((System.Drawing.Image)(resources.GetObject("tsbCreateCity12.Image")));
            this.tsbCreateCity12.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCreateCity12.Name = "tsbCreateCity12";
            this.tsbCreateCity12.Size = new System.Drawing.Size(23, 22);
            this.tsbCreateCity12.Text = "Create City 1.2";
            this.tsbCreateCity12.Click += new System.EventHandler(this.tsbCreateCity12_Click);
            // 
            // tssVar5
            // 
            this.tssVar5.Name = "tssVar5";
            this.tssVar5.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbConvertScreenShots
            // 
            this.tsbConvertScreenShots.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbConvertScreenShots.Image = ((System.Drawing.Image)(resources.GetObject("tsbConvertScreenShots.Image")));
            this.tsbConvertScreenShots.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbConvertScreenShots.Name = "tsbConvertScreenShots";
            this.tsbConvertScreenShots.Size = new System.Drawing.Size(23, 22);
            this.tsbConvertScreenShots.Text = "Convert Screenshots";
            this.tsbConvertScreenShots.Click += new System.EventHandler(this.tsbConvertScreenShots_Click);
            // 
            // tsbConvertUnions
            // 
            this.tsbConvertUnions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbConvertUnions.Image = ((System.Drawing.Image)(resources.GetObject("tsbConvertUnions.Image")));
            this.tsbConvertUnions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbConvertUnions.Name = "tsbConvertUnions";
            this.tsbConvertUnions.Size = new System.Drawing.Size(23, 22);
            this.tsbConvertUnions.Text = "Convert Unions";
            this.tsbConvertUnions.Click += new System.EventHandler(this.tsbConvertUnions_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton2.Text = "toolStripButton2";
            // 
            // tsbBuildingToTxt
            // 
            this.tsbBuildingToTxt.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbBuildingToTxt.Image = ((System.Drawing.Image)(resources.GetObject("tsbBuildingToTxt.Image")));
            this.tsbBuildingToTxt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbBuildingToTxt.Name = "tsbBuildingToTxt";
            this.tsbBuildingToTxt.Size = new System.Drawing.Size(23, 22);
            this.tsbBuildingToTxt.Text = "BuildingToTxt";
            this.tsbBuildingToTxt.Click += new System.EventHandler(this.tsbBuildingToTxt_Click);
            // 
            // tsbGetInfo
            // 
            this.tsbGetInfo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbGetInfo.Image = ((System.Drawing.Image)(resources.GetObject("tsbGetInfo.Image")));
            this.tsbGetInfo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGetInfo.Name = "tsbGetInfo";
            this.tsbGetInfo.Size = new System.Drawing.Size(23, 22);
            this.tsbGetInfo.Text = "GetInfo";
            this.tsbGetInfo.Click += new System.EventHandler(this.tsbGetInfo_Click);
            // 
            // tsbCreateCityHigh
            // 
            this.tsbCreateCityHigh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCreateCityHigh.Image = ((System.Drawing.Image)(resources.GetObject("tsbCreateCityHigh.Image")));
            this.tsbCreateCityHigh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCreateCityHigh.Name = "tsbCreateCityHigh";
            this.tsbCreateCityHigh.Size = new System.Drawing.Size(23, 22);
            this.tsbCreateCityHigh.Text = "Create City High";
            this.tsbCreateCityHigh.Click += new System.EventHandler(this.tsbCreateCityHigh_Click);
            // 
            // tsbSnapAll
            // 
            this.tsbSnapAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSnapAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbSnapAll.Image")));
            this.tsbSnapAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSnapAll.Name = "tsbSnapAll";
            this.tsbSnapAll.Size = new System.Drawing.Size(23, 22);
            this.tsbSnapAll.Text = "Snap All";
            this.tsbSnapAll.Click += new System.EventHandler(this.tsbSnapAll_Click);
            // 
            // tsbCreateParis
            // 
            this.tsbCreateParis.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCreateParis.Image = ((System.Drawing.Image)(resources.GetObject("tsbCreateParis.Image")));
            this.tsbCreateParis.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCreateParis.Name = "tsbCreateParis";
            this.tsbCreateParis.Size = new System.Drawing.Size(23, 22);
            this.tsbCreateParis.Text = "Create Paris";
            this.tsbCreateParis.Click += new System.EventHandler(this.tsbCreateParis_Click);
            // 
            // tsbSkyscraper
            // 
            this.tsbSkyscraper.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSkyscraper.Image = ((System.Drawing.Image)(resources.GetObject("tsbSkyscraper.Image")));
            this.tsbSkyscraper.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSkyscraper.Name = "tsbSkyscraper";
            this.tsbSkyscraper.Size = new System.Drawing.Size(23, 22);
            this.tsbSkyscraper.Text = "Skyscraper";
            this.tsbSkyscraper.Click += new System.EventHandler(this.tsbSkyscraper_Click);
            // 
            // scMain
            // 
            this.scMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scMain.Location = new System.Drawing.Point(153, 50);
            this.scMain.Name = "scMain";
            // 
            // scMain.Panel1
            // 
            this.scMain.Panel1.Controls.Add(this.scLeft);
            // 
            // scMain.Panel2
            // 
            this.scMain.Panel2.Controls.Add(this.scRight);
            this.scMain.Panel2Collapsed = true;
            this.scMain.Size = new System.Drawing.Size(854, 666);
            this.scMain.SplitterDistance = 501;
            this.scMain.TabIndex = 2;
            // 
            // scLeft
            // 
            this.scLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scLeft.Location = new System.Drawing.Point(0, 0);
            this.scLeft.Name = "scLeft";
            this.scLeft.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scLeft.Panel1
            // 
            this.scLeft.Panel1.Controls.Add(this.sw1);
            // 
            // scLeft.Panel2
            // 
            this.scLeft.Panel2.Controls.Add(this.sw3);
            this.scLeft.Panel2Collapsed = true;
            this.scLeft.Size = new System.Drawing.Size(854, 666);
            this.scLeft.SplitterDistance = 340;
            this.scLeft.TabIndex = 0;
            // 
            // sw1
            // 
            this.sw1.Active = false;
            this.sw1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sw1.Location = new System.Drawing.Point(0, 0);
            this.sw1.Name = "sw1";
            this.sw1.Size = new System.Drawing.Size(852, 664);
            this.sw1.TabIndex = 0;
            this.sw1.PageChanged += new System.EventHandler<ProceduralMass.UI.SubWindow.PageChangedEventArgs>(this.sw_PageChanged);
            // 
            // sw3
            // 
            this.sw3.Active = false;
            this.sw3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sw3.Location = new System.Drawing.Point(0, 0);
            this.sw3.Name = "sw3";
            this.sw3.Size = new System.Drawing.Size(148, 44);
            this.sw3.TabIndex = 0;
            this.sw3.PageChanged += new System.EventHandler<ProceduralMass.UI.SubWindow.PageChangedEventArgs>(this.sw_PageChanged);
            // 
            // scRight
            // 
            this.scRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scRight.Location = new System.Drawing.Point(0, 0);
            this.scRight.Name = "scRight";
            this.scRight.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scRight.Panel1
            // 
            this.scRight.Panel1.Controls.Add(this.sw2);
            // 
            // scRight.Panel2
            // 
            this.scRight.Panel2.Controls.Add(this.sw4);
            this.scRight.Panel2Collapsed = true;
            this.scRight.Size = new System.Drawing.Size(96, 100);
            this.scRight.SplitterDistance = 75;
            this.scRight.TabIndex = 0;
            // 
            // sw2
            // 
            this.sw2.Active = false;
            this.sw2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sw2.Location = new System.Drawing.Point(0, 0);
            this.sw2.Name = "sw2";
            this.sw2.Size = new System.Drawing.Size(94, 98);
            this.sw2.TabIndex = 0;
            this.sw2.PageChanged += new System.EventHandler<ProceduralMass.UI.SubWindow.PageChangedEventArgs>(this.sw_PageChanged);
            // 
            // sw4
            // 
            this.sw4.Active = false;
            this.sw4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sw4.Location = new System.Drawing.Point(0, 0);
            this.sw4.Name = "sw4";
            this.sw4.Size = new System.Drawing.Size(148, 44);
            this.sw4.TabIndex = 0;
            this.sw4.PageChanged += new System.EventHandler<ProceduralMass.UI.SubWindow.PageChangedEventArgs>(this.sw_PageChanged);
            // 
            // fbdOutput
            // 
            this.fbdOutput.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // ofdInput
            // 
            this.ofdInput.FileName = "X.txt";
            // 
            // tcShapeList
            // 
            this.tcShapeList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tcShapeList.Controls.Add(this.tpList);
            this.tcShapeList.Controls.Add(this.tpTree);
            this.tcShapeList.Location = new System.Drawing.Point(1012, 50);
            this.tcShapeList.Name = "tcShapeList";
            this.tcShapeList.SelectedIndex = 0;
            this.tcShapeList.Size = new System.Drawing.Size(240, 317);
            this.tcShapeList.TabIndex = 6;
            // 
            // tpList
            // 
            this.tpList.Controls.Add(this.tvShape);
            this.tpList.Location = new System.Drawing.Point(4, 22);
            this.tpList.Name = "tpList";
            this.tpList.Padding = new System.Windows.Forms.Padding(3);
            this.tpList.Size = new System.Drawing.Size(232, 291);
            this.tpList.TabIndex = 0;
            this.tpList.Text = "List View";
            this.tpList.UseVisualStyleBackColor = true;
            // 
            // tvShape
            // 
            this.tvShape.CheckBoxes = true;
            this.tvShape.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvShape.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.tvShape.ItemHeight = 64;
            this.tvShape.Location = new System.Drawing.Point(3, 3);
            this.tvShape.Name = "tvShape";
            this.tvShape.Size = new System.Drawing.Size(226, 285);
            this.tvShape.TabIndex = 4;
            this.tvShape.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvShape_AfterCheck);
            this.tvShape.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.tvShape_DrawNode);
            this.tvShape.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvShape_AfterSelect);
            this.tvShape.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvShape_MouseDown);
            this.tvShape.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.tvShape_PreviewKeyDown);
            // 
            // tpTree
            // 
            this.tpTree.Controls.Add(this.tvShapeTree);
            this.tpTree.Location = new System.Drawing.Point(4, 22);
            this.tpTree.Name = "tpTree";
            this.tpTree.Padding = new System.Windows.Forms.Padding(3);
            this.tpTree.Size = new System.Drawing.Size(232, 291);
            this.tpTree.TabIndex = 1;
            this.tpTree.Text = "Tree View";
            this.tpTree.UseVisualStyleBackColor = true;
            // 
            // tvShapeTree
            // 
            this.tvShapeTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvShapeTree.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.tvShapeTree.ItemHeight = 64;
            this.tvShapeTree.Location = new System.Drawing.Point(3, 3);
            this.tvShapeTree.Name = "tvShapeTree";
            this.tvShapeTree.Size = new System.Drawing.Size(226, 285);
            this.tvShapeTree.TabIndex = 5;
            this.tvShapeTree.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.tvShapeTree_DrawNode);
            this.tvShapeTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvShapeTree_AfterSelect);
            this.tvShapeTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvShapeTree_MouseDown);
            this.tvShapeTree.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.tvShapeTree_PreviewKeyDown);
            // 
            // tsExperiment
            // 
            this.tsExperiment.Dock = System.Windows.Forms.DockStyle.Left;
            this.tsExperiment.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbInitMatlab,
            this.tsbSaveAllBuildings,
            this.tsbLoadAllBuildings,
            this.tsbLoadFixedBuildings,
            this.tsbOptimizeTest,
            this.tstbParam1,
            this.tstbParam2,
            this.tstbParam3,
            this.tsbTangent,
            this.tsbTangentLog,
            this.tstbEnergy,
            this.tsbScreenShot,
            this.tsbShadow,
            this.tsbOptimizeShadow,
            this.tstbShadow1,
            this.tstbShadow2,
            this.tsbSimulatedAnnealing,
            this.tsbSimulatedAnnealingLog,
            this.tsbOptimizeItem,
            this.tsbSaveUnion,
            this.tsbShowThickness,
            this.tsbGeneCorner,
            this.tsbDiff,
            this.tsbCluster,
            this.tsbSample,
            this.tsbSampleSimiar,
            this.tsbRemoveSame,
            this.tsbCountConstraints,
            this.tsbRandomVariation,
            this.tsbFindNewVariation,
            this.tsbValid,
            this.toolStripButton1,
            this.tsbShrink,
            this.tsbTimeLapes,
            this.tsbCompare,
            this.tsbCompare2,
            this.tsbEnergy,
            this.tsbCourtyard,
            this.tsbOptimizeCourtyard,
            this.tsbOptimizeHeat,
            this.tsbOptimizeBuildingArea,
            this.tsbOptimizeFloorspaceArea,
            this.tsbOptimizeAll,
            this.tsbRandGene,
            this.tsbOutline,
            this.tsbRand2Gene,
            this.tsbRand3Gene,
            this.tsbRand4Gene,
            this.tsbUnionBuild,
            this.tsbRandValue,
            this.tsbConnectivity,
            this.tsbBuild,
            this.tsbOutput,
            this.tsbInputOpt,
            this.tsbSolve,
            this.tsbInitGraph,
            this.tsbSplitGraph,
            this.btnStatEtc,
            this.tsbBatchStat});
            this.tsExperiment.Location = new System.Drawing.Point(0, 50);
            this.tsExperiment.Name = "tsExperiment";
            this.tsExperiment.Size = new System.Drawing.Size(150, 669);
            this.tsExperiment.TabIndex = 7;
            this.tsExperiment.Text = "Experiment";
            // 
            // tsbInitMatlab
            // 
            this.tsbInitMatlab.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbInitMatlab.Image = ((System.Drawing.Image)(resources.GetObject("tsbInitMatlab.Image")));
            this.tsbInitMatlab.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbInitMatlab.Name = "tsbInitMatlab";
            this.tsbInitMatlab.Size = new System.Drawing.Size(147, 19);
            this.tsbInitMatlab.Text = "Init Matlab";
            this.tsbInitMatlab.Click += new System.EventHandler(this.tsbInitMatlab_Click);
            // 
            // tsbSaveAllBuildings
            // 
            this.tsbSaveAllBuildings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSaveAllBuildings.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveAllBuildings.Image")));
            this.tsbSaveAllBuildings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveAllBuildings.Name = "tsbSaveAllBuildings";
            this.tsbSaveAllBuildings.Size = new System.Drawing.Size(147, 19);
            this.tsbSaveAllBuildings.Text = "Save All Buildings";
            this.tsbSaveAllBuildings.Click += new System.EventHandler(this.tsbSaveAllBuildings_Click);
            // 
            // tsbLoadAllBuildings
            // 
            this.tsbLoadAllBuildings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbLoadAllBuildings.Image = ((System.Drawing.Image)(resources.GetObject("tsbLoadAllBuildings.Image")));
            this.tsbLoadAllBuildings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbLoadAllBuildings.Name = "tsbLoadAllBuildings";
            this.tsbLoadAllBuildings.Size = new System.Drawing.Size(147, 19);
            this.tsbLoadAllBuildings.Text = "Load All Buildings";
            this.tsbLoadAllBuildings.Click += new System.EventHandler(this.tsbLoadAllBuildings_Click);
            // 
            // tsbLoadFixedBuildings
            // 
            this.tsbLoadFixedBuildings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbLoadFixedBuildings.Image = ((System.Drawing.Image)(resources.GetObject("tsbLoadFixedBuildings.Image")));
            this.tsbLoadFixedBuildings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbLoadFixedBuildings.Name = "tsbLoadFixedBuildings";
            this.tsbLoadFixedBuildings.Size = new System.Drawing.Size(147, 19);
            this.tsbLoadFixedBuildings.Text = "Load Fixed Buildings";
            this.tsbLoadFixedBuildings.Click += new System.EventHandler(this.tsbLoadFixedBuildings_Click);
            // 
            // tsbOptimizeTest
            // 
            this.tsbOptimizeTest.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOptimizeTest.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptimizeTest.Image")));
            this.tsbOptimizeTest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptimizeTest.Name = "tsbOptimizeTest";
            this.tsbOptimizeTest.Size = new System.Drawing.Size(147, 19);
            this.tsbOptimizeTest.Text = "Optimize Test";
            this.tsbOptimizeTest.Click += new System.EventHandler(this.tsbOptimizeTest_Click);
            // 
            // tstbParam1
            // 
            this.tstbParam1.Name = "tstbParam1";
            this.tstbParam1.Size = new System.Drawing.Size(145, 23);
            this.tstbParam1.Text = "0.375";
            // 
            // tstbParam2
            // 
            this.tstbParam2.Name = "tstbParam2";
            this.tstbParam2.Size = new System.Drawing.Size(145, 23);
            this.tstbParam2.Text = "0.25";
            // 
            // tstbParam3
            // 
            this.tstbParam3.Name = "tstbParam3";
            this.tstbParam3.Size = new System.Drawing.Size(145, 23);
            this.tstbParam3.Text = "0.375";
            // 
            // tsbTangent
            // 
            this.tsbTangent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbTangent.Image = ((System.Drawing.Image)(resources.GetObject("tsbTangent.Image")));
            this.tsbTangent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTangent.Name = "tsbTangent";
            this.tsbTangent.Size = new System.Drawing.Size(147, 19);
            this.tsbTangent.Text = "Tangent";
            this.tsbTangent.Click += new System.EventHandler(this.tsbTangent_Click);
            // 
            // tsbTangentLog
            // 
            this.tsbTangentLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbTangentLog.Image = ((System.Drawing.Image)(resources.GetObject("tsbTangentLog.Image")));
            this.tsbTangentLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTangentLog.Name = "tsbTangentLog";
            this.tsbTangentLog.Size = new System.Drawing.Size(147, 19);
            this.tsbTangentLog.Text = "Tangent Log";
            this.tsbTangentLog.Click += new System.EventHandler(this.tsbTangentLog_Click);
            // 
            // tstbEnergy
            // 
            this.tstbEnergy.Name = "tstbEnergy";
            this.tstbEnergy.Size = new System.Drawing.Size(145, 23);
            // 
            // tsbScreenShot
            // 
            this.tsbScreenShot.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbScreenShot.Image = ((System.Drawing.Image)(resources.GetObject("tsbScreenShot.Image")));
            this.tsbScreenShot.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbScreenShot.Name = "tsbScreenShot";
            this.tsbScreenShot.Size = new System.Drawing.Size(147, 19);
            this.tsbScreenShot.Text = "Screen Shot";
            this.tsbScreenShot.Click += new System.EventHandler(this.tsbScreenShot_Click);
            // 
            // tsbShadow
            // 
            this.tsbShadow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbShadow.Image = ((System.Drawing.Image)(resources.GetObject("tsbShadow.Image")));
            this.tsbShadow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShadow.Name = "tsbShadow";
            this.tsbShadow.Size = new System.Drawing.Size(147, 19);
            this.tsbShadow.Text = "Shadow";
            this.tsbShadow.Click += new System.EventHandler(this.tsbShadow_Click);
            // 
            // tsbOptimizeShadow
            // 
            this.tsbOptimizeShadow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOptimizeShadow.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptimizeShadow.Image")));
            this.tsbOptimizeShadow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptimizeShadow.Name = "tsbOptimizeShadow";
            this.tsbOptimizeShadow.Size = new System.Drawing.Size(147, 19);
            this.tsbOptimizeShadow.Text = "Optimize Shadow";
            this.tsbOptimizeShadow.Click += new System.EventHandler(this.tsbOptimizeShadow_Click);
            // 
            // tstbShadow1
            // 
            this.tstbShadow1.Name = "tstbShadow1";
            this.tstbShadow1.Size = new System.Drawing.Size(145, 23);
            this.tstbShadow1.Text = "45";
            // 
            // tstbShadow2
            // 
            this.tstbShadow2.Name = "tstbShadow2";
            this.tstbShadow2.Size = new System.Drawing.Size(145, 23);
            this.tstbShadow2.Text = "45";
            // 
            // tsbSimulatedAnnealing
            // 
            this.tsbSimulatedAnnealing.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSimulatedAnnealing.Image = ((System.Drawing.Image)(resources.GetObject("tsbSimulatedAnnealing.Image")));
            this.tsbSimulatedAnnealing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSimulatedAnnealing.Name = "tsbSimulatedAnnealing";
            this.tsbSimulatedAnnealing.Size = new System.Drawing.Size(147, 19);
            this.tsbSimulatedAnnealing.Text = "Simulated Annealing";
            this.tsbSimulatedAnnealing.Click += new System.EventHandler(this.tsbSimulatedAnnealing_Click);
            // 
            // tsbSimulatedAnnealingLog
            // 
            this.tsbSimulatedAnnealingLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSimulatedAnnealingLog.Image = ((System.Drawing.Image)(resources.GetObject("tsbSimulatedAnnealingLog.Image")));
            this.tsbSimulatedAnnealingLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSimulatedAnnealingLog.Name = "tsbSimulatedAnnealingLog";
            this.tsbSimulatedAnnealingLog.Size = new System.Drawing.Size(147, 19);
            this.tsbSimulatedAnnealingLog.Text = "Simulated Annealing Log";
            this.tsbSimulatedAnnealingLog.Click += new System.EventHandler(this.tsbSimulatedAnnealingLog_Click);
            // 
            // tsbOptimizeItem
            // 
            this.tsbOptimizeItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOptimizeItem.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptimizeItem.Image")));
            this.tsbOptimizeItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptimizeItem.Name = "tsbOptimizeItem";
            this.tsbOptimizeItem.Size = new System.Drawing.Size(147, 19);
            this.tsbOptimizeItem.Text = "Optimize Item";
            this.tsbOptimizeItem.Click += new System.EventHandler(this.tsbOptimizeItem_Click);
            // 
            // tsbSaveUnion
            // 
            this.tsbSaveUnion.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSaveUnion.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveUnion.Image")));
            this.tsbSaveUnion.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveUnion.Name = "tsbSaveUnion";
            this.tsbSaveUnion.Size = new System.Drawing.Size(147, 19);
            this.tsbSaveUnion.Text = "Save Union";
            this.tsbSaveUnion.Click += new System.EventHandler(this.tsbSaveUnion_Click);
            // 
            // tsbShowThickness
            // 
            this.tsbShowThickness.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbShowThickness.Image = ((System.Drawing.Image)(resources.GetObject("tsbShowThickness.Image")));
            this.tsbShowThickness.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowThickness.Name = "tsbShowThickness";
            this.tsbShowThickness.Size = new System.Drawing.Size(147, 19);
            this.tsbShowThickness.Text = "Show Thickness";
            this.tsbShowThickness.Click += new System.EventHandler(this.tsbShowThickness_Click);
            // 
            // tsbGeneCorner
            // 
            this.tsbGeneCorner.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbGeneCorner.Image = ((System.Drawing.Image)(resources.GetObject("tsbGeneCorner.Image")));
            this.tsbGeneCorner.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGeneCorner.Name = "tsbGeneCorner";
            this.tsbGeneCorner.Size = new System.Drawing.Size(147, 19);
            this.tsbGeneCorner.Text = "Gene Corner";
            this.tsbGeneCorner.Click += new System.EventHandler(this.tsbGeneCorner_Click);
            // 
            // tsbDiff
            // 
            this.tsbDiff.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbDiff.Image = ((System.Drawing.Image)(resources.GetObject("tsbDiff.Image")));
            this.tsbDiff.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDiff.Name = "tsbDiff";
            this.tsbDiff.Size = new System.Drawing.Size(147, 19);
            this.tsbDiff.Text = "Diff";
            this.tsbDiff.Click += new System.EventHandler(this.tsbDiff_Click);
            // 
            // tsbCluster
            // 
            this.tsbCluster.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbCluster.Image = ((System.Drawing.Image)(resources.GetObject("tsbCluster.Image")));
            this.tsbCluster.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCluster.Name = "tsbCluster";
            this.tsbCluster.Size = new System.Drawing.Size(147, 19);
            this.tsbCluster.Text = "Cluster";
            this.tsbCluster.Click += new System.EventHandler(this.tsbCluster_Click);
            // 
            // tsbSample
            // 
            this.tsbSample.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSample.Image = ((System.Drawing.Image)(resources.GetObject("tsbSample.Image")));
            this.tsbSample.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSample.Name = "tsbSample";
            this.tsbSample.Size = new System.Drawing.Size(147, 19);
            this.tsbSample.Text = "Sample";
            this.tsbSample.Click += new System.EventHandler(this.tsbSample_Click);
            // 
            // tsbSampleSimiar
            // 
            this.tsbSampleSimiar.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSampleSimiar.Image = ((System.Drawing.Image)(resources.GetObject("tsbSampleSimiar.Image")));
            this.tsbSampleSimiar.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSampleSimiar.Name = "tsbSampleSimiar";
            this.tsbSampleSimiar.Size = new System.Drawing.Size(147, 19);
            this.tsbSampleSimiar.Text = "Sample Similar";
            this.tsbSampleSimiar.Click += new System.EventHandler(this.tsbSampleSimiar_Click);
            // 
            // tsbRemoveSame
            // 
            this.tsbRemoveSame.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbRemoveSame.Image = ((System.Drawing.Image)(resources.GetObject("tsbRemoveSame.Image")));
            this.tsbRemoveSame.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRemoveSame.Name = "tsbRemoveSame";
            this.tsbRemoveSame.Size = new System.Drawing.Size(147, 19);
            this.tsbRemoveSame.Text = "Remove Same";
            this.tsbRemoveSame.Click += new System.EventHandler(this.tsbRemoveSame_Click);
            // 
            // tsbRandomVariation
            // 
            this.tsbRandomVariation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbRandomVariation.Image = ((System.Drawing.Image)(resources.GetObject("tsbRandomVariation.Image")));
            this.tsbRandomVariation.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRandomVariation.Name = "tsbRandomVariation";
            this.tsbRandomVariation.Size = new System.Drawing.Size(106, 19);
            this.tsbRandomVariation.Text = "Random Variation";
            this.tsbRandomVariation.Click += new System.EventHandler(this.tsbRandomVariation_Click);
            // 
            // tsbFindNewVariation
            // 
            this.tsbFindNewVariation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbFindNewVariation.Image = ((System.Drawing.Image)(resources.GetObject("tsbFindNewVariation.Image")));
            this.tsbFindNewVariation.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbFindNewVariation.Name = "tsbFindNewVariation";
            this.tsbFindNewVariation.Size = new System.Drawing.Size(111, 19);
            this.tsbFindNewVariation.Text = "Find New Variation";
            this.tsbFindNewVariation.Click += new System.EventHandler(this.tsbFindNewVariation_Click);
            // 
            // tsbValid
            // 
            this.tsbValid.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbValid.Image = ((System.Drawing.Image)(resources.GetObject("tsbValid.Image")));
            this.tsbValid.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbValid.Name = "tsbValid";
            this.tsbValid.Size = new System.Drawing.Size(37, 19);
            this.tsbValid.Text = "Valid";
            this.tsbValid.Click += new System.EventHandler(this.tsbValid_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(23, 20);
            this.toolStripButton1.Text = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // tsbShrink
            // 
            this.tsbShrink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbShrink.Image = ((System.Drawing.Image)(resources.GetObject("tsbShrink.Image")));
            this.tsbShrink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShrink.Name = "tsbShrink";
            this.tsbShrink.Size = new System.Drawing.Size(44, 19);
            this.tsbShrink.Text = "Shrink";
            this.tsbShrink.Click += new System.EventHandler(this.tsbShrink_Click);
            // 
            // tsbTimeLapes
            // 
            this.tsbTimeLapes.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbTimeLapes.Image = ((System.Drawing.Image)(resources.GetObject("tsbTimeLapes.Image")));
            this.tsbTimeLapes.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTimeLapes.Name = "tsbTimeLapes";
            this.tsbTimeLapes.Size = new System.Drawing.Size(71, 19);
            this.tsbTimeLapes.Text = "Time Lapse";
            this.tsbTimeLapes.Click += new System.EventHandler(this.tsbTimeLapes_Click);
            // 
            // tsbCompare
            // 
            this.tsbCompare.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbCompare.Image = ((System.Drawing.Image)(resources.GetObject("tsbCompare.Image")));
            this.tsbCompare.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCompare.Name = "tsbCompare";
            this.tsbCompare.Size = new System.Drawing.Size(60, 19);
            this.tsbCompare.Text = "Compare";
            this.tsbCompare.Click += new System.EventHandler(this.tsbCompare_Click);
            // 
            // tsbCompare2
            // 
            this.tsbCompare2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbCompare2.Image = ((System.Drawing.Image)(resources.GetObject("tsbCompare2.Image")));
            this.tsbCompare2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCompare2.Name = "tsbCompare2";
            this.tsbCompare2.Size = new System.Drawing.Size(66, 19);
            this.tsbCompare2.Text = "Compare2";
            this.tsbCompare2.Click += new System.EventHandler(this.tsbCompare2_Click);
            // 
            // tsbEnergy
            // 
            this.tsbEnergy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbEnergy.Image = ((System.Drawing.Image)(resources.GetObject("tsbEnergy.Image")));
            this.tsbEnergy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbEnergy.Name = "tsbEnergy";
            this.tsbEnergy.Size = new System.Drawing.Size(47, 19);
            this.tsbEnergy.Text = "Energy";
            this.tsbEnergy.Click += new System.EventHandler(this.tsbEnergy_Click);
            // 
            // tsbCourtyard
            // 
            this.tsbCourtyard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbCourtyard.Image = ((System.Drawing.Image)(resources.GetObject("tsbCourtyard.Image")));
            this.tsbCourtyard.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCourtyard.Name = "tsbCourtyard";
            this.tsbCourtyard.Size = new System.Drawing.Size(64, 19);
            this.tsbCourtyard.Text = "Courtyard";
            this.tsbCourtyard.Click += new System.EventHandler(this.tsbCourtyard_Click);
            // 
            // tsbOptimizeCourtyard
            // 
            this.tsbOptimizeCourtyard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOptimizeCourtyard.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptimizeCourtyard.Image")));
            this.tsbOptimizeCourtyard.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptimizeCourtyard.Name = "tsbOptimizeCourtyard";
            this.tsbOptimizeCourtyard.Size = new System.Drawing.Size(115, 19);
            this.tsbOptimizeCourtyard.Text = "Optimize Courtyard";
            this.tsbOptimizeCourtyard.Click += new System.EventHandler(this.tsbOptimizeCourtyard_Click);
            // 
            // tsbOptimizeHeat
            // 
            this.tsbOptimizeHeat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOptimizeHeat.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptimizeHeat.Image")));
            this.tsbOptimizeHeat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptimizeHeat.Name = "tsbOptimizeHeat";
            this.tsbOptimizeHeat.Size = new System.Drawing.Size(87, 19);
            this.tsbOptimizeHeat.Text = "Optimize Heat";
            this.tsbOptimizeHeat.Click += new System.EventHandler(this.tsbOptimizeHeat_Click);
            // 
            // tsbOptimizeBuildingArea
            // 
            this.tsbOptimizeBuildingArea.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOptimizeBuildingArea.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptimizeBuildingArea.Image")));
            this.tsbOptimizeBuildingArea.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptimizeBuildingArea.Name = "tsbOptimizeBuildingArea";
            this.tsbOptimizeBuildingArea.Size = new System.Drawing.Size(133, 19);
            this.tsbOptimizeBuildingArea.Text = "Optimize Building Area";
            this.tsbOptimizeBuildingArea.Click += new System.EventHandler(this.tsbOptimizeBuildingArea_Click);
            // 
            // tsbOptimizeFloorspaceArea
            // 
            this.tsbOptimizeFloorspaceArea.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOptimizeFloorspaceArea.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptimizeFloorspaceArea.Image")));
            this.tsbOptimizeFloorspaceArea.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptimizeFloorspaceArea.Name = "tsbOptimizeFloorspaceArea";
            this.tsbOptimizeFloorspaceArea.Size = new System.Drawing.Size(146, 19);
            this.tsbOptimizeFloorspaceArea.Text = "Optimize Floorspace Area";
            this.tsbOptimizeFloorspaceArea.Click += new System.EventHandler(this.tsbOptimizeFloorspaceArea_Click);
            // 
            // tsbOptimizeAll
            // 
            this.tsbOptimizeAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOptimizeAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptimizeAll.Image")));
            this.tsbOptimizeAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptimizeAll.Name = "tsbOptimizeAll";
            this.tsbOptimizeAll.Size = new System.Drawing.Size(76, 19);
            this.tsbOptimizeAll.Text = "Optimize All";
            this.tsbOptimizeAll.Click += new System.EventHandler(this.tsbOptimizeAll_Click);
            // 
            // tsbRandGene
            // 
            this.tsbRandGene.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbRandGene.Image = ((System.Drawing.Image)(resources.GetObject("tsbRandGene.Image")));
            this.tsbRandGene.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRandGene.Name = "tsbRandGene";
            this.tsbRandGene.Size = new System.Drawing.Size(68, 19);
            this.tsbRandGene.Text = "Rand Gene";
            this.tsbRandGene.Click += new System.EventHandler(this.tsbRandGene_Click);
            // 
            // tsbOutline
            // 
            this.tsbOutline.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOutline.Image = ((System.Drawing.Image)(resources.GetObject("tsbOutline.Image")));
            this.tsbOutline.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOutline.Name = "tsbOutline";
            this.tsbOutline.Size = new System.Drawing.Size(50, 19);
            this.tsbOutline.Text = "Outline";
            this.tsbOutline.Click += new System.EventHandler(this.tsbOutline_Click);
            // 
            // tsbRand2Gene
            // 
            this.tsbRand2Gene.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbRand2Gene.Image = ((System.Drawing.Image)(resources.GetObject("tsbRand2Gene.Image")));
            this.tsbRand2Gene.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRand2Gene.Name = "tsbRand2Gene";
            this.tsbRand2Gene.Size = new System.Drawing.Size(74, 19);
            this.tsbRand2Gene.Text = "Rand2 Gene";
            this.tsbRand2Gene.Click += new System.EventHandler(this.tsbRand2Gene_Click);
            // 
            // tsbRand3Gene
            // 
            this.tsbRand3Gene.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbRand3Gene.Image = ((System.Drawing.Image)(resources.GetObject("tsbRand3Gene.Image")));
            this.tsbRand3Gene.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRand3Gene.Name = "tsbRand3Gene";
            this.tsbRand3Gene.Size = new System.Drawing.Size(74, 19);
            this.tsbRand3Gene.Text = "Rand3 Gene";
            this.tsbRand3Gene.Click += new System.EventHandler(this.tsbRand3Gene_Click);
            // 
            // tsbRand4Gene
            // 
            this.tsbRand4Gene.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbRand4Gene.Image = ((System.Drawing.Image)(resources.GetObject("tsbRand4Gene.Image")));
            this.tsbRand4Gene.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRand4Gene.Name = "tsbRand4Gene";
            this.tsbRand4Gene.Size = new System.Drawing.Size(74, 19);
            this.tsbRand4Gene.Text = "Rand4 Gene";
            this.tsbRand4Gene.Click += new System.EventHandler(this.tsbRand4Gene_Click);
            // 
            // tsbUnionBuild
            // 
            this.tsbUnionBuild.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbUnionBuild.Image = ((System.Drawing.Image)(resources.GetObject("tsbUnionBuild.Image")));
            this.tsbUnionBuild.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUnionBuild.Name = "tsbUnionBuild";
            this.tsbUnionBuild.Size = new System.Drawing.Size(73, 19);
            this.tsbUnionBuild.Text = "Union Build";
            this.tsbUnionBuild.Click += new System.EventHandler(this.tsbUnionBuild_Click);
            // 
            // tsbRandValue
            // 
            this.tsbRandValue.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbRandValue.Image = ((System.Drawing.Image)(resources.GetObject("tsbRandValue.Image")));
            this.tsbRandValue.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRandValue.Name = "tsbRandValue";
            this.tsbRandValue.Size = new System.Drawing.Size(70, 19);
            this.tsbRandValue.Text = "Rand Value";
            this.tsbRandValue.Click += new System.EventHandler(this.tsbRandValue_Click);
            // 
            // tsbConnectivity
            // 
            this.tsbConnectivity.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbConnectivity.Image = ((System.Drawing.Image)(resources.GetObject("tsbConnectivity.Image")));
            this.tsbConnectivity.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbConnectivity.Name = "tsbConnectivity";
            this.tsbConnectivity.Size = new System.Drawing.Size(78, 19);
            this.tsbConnectivity.Text = "Connectivity";
            this.tsbConnectivity.Click += new System.EventHandler(this.tsbConnectivity_Click);
            // 
            // tsbBuild
            // 
            this.tsbBuild.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbBuild.Image = ((System.Drawing.Image)(resources.GetObject("tsbBuild.Image")));
            this.tsbBuild.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbBuild.Name = "tsbBuild";
            this.tsbBuild.Size = new System.Drawing.Size(38, 19);
            this.tsbBuild.Text = "Build";
            this.tsbBuild.Click += new System.EventHandler(this.tsbBuild_Click);
            // 
            // tsbOutput
            // 
            this.tsbOutput.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbOutput.Image = ((System.Drawing.Image)(resources.GetObject("tsbOutput.Image")));
            this.tsbOutput.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOutput.Name = "tsbOutput";
            this.tsbOutput.Size = new System.Drawing.Size(72, 19);
            this.tsbOutput.Text = "Output Opt";
            this.tsbOutput.Click += new System.EventHandler(this.tsbOutput_Click);
            // 
            // tsbInputOpt
            // 
            this.tsbInputOpt.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbInputOpt.Image = ((System.Drawing.Image)(resources.GetObject("tsbInputOpt.Image")));
            this.tsbInputOpt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbInputOpt.Name = "tsbInputOpt";
            this.tsbInputOpt.Size = new System.Drawing.Size(62, 19);
            this.tsbInputOpt.Text = "Input Opt";
            this.tsbInputOpt.Click += new System.EventHandler(this.tsbInputOpt_Click);
            // 
            // tsbSolve
            // 
            this.tsbSolve.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSolve.Image = ((System.Drawing.Image)(resources.GetObject("tsbSolve.Image")));
            this.tsbSolve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSolve.Name = "tsbSolve";
            this.tsbSolve.Size = new System.Drawing.Size(39, 19);
            this.tsbSolve.Text = "Solve";
            this.tsbSolve.Click += new System.EventHandler(this.tsbSolve_Click);
            // 
            // tsbInitGraph
            // 
            this.tsbInitGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbInitGraph.Image = ((System.Drawing.Image)(resources.GetObject("tsbInitGraph.Image")));
            this.tsbInitGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbInitGraph.Name = "tsbInitGraph";
            this.tsbInitGraph.Size = new System.Drawing.Size(63, 19);
            this.tsbInitGraph.Text = "Init Graph";
            this.tsbInitGraph.Click += new System.EventHandler(this.tsbInitGraph_Click);
            // 
            // tsbSplitGraph
            // 
            this.tsbSplitGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSplitGraph.Image = ((System.Drawing.Image)(resources.GetObject("tsbSplitGraph.Image")));
            this.tsbSplitGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSplitGraph.Name = "tsbSplitGraph";
            this.tsbSplitGraph.Size = new System.Drawing.Size(69, 19);
            this.tsbSplitGraph.Text = "Split Graph";
            this.tsbSplitGraph.Click += new System.EventHandler(this.tsbSplitGraph_Click);
            // 
            // btnStatEtc
            // 
            this.btnStatEtc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnStatEtc.Image = ((System.Drawing.Image)(resources.GetObject("btnStatEtc.Image")));
            this.btnStatEtc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStatEtc.Name = "btnStatEtc";
            this.btnStatEtc.Size = new System.Drawing.Size(149, 19);
            this.btnStatEtc.Text = "Graph+Stat+Bitmap+Save";
            this.btnStatEtc.Click += new System.EventHandler(this.btnStatEtc_Click);
            // 
            // tsbBatchStat
            // 
            this.tsbBatchStat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbBatchStat.Image = ((System.Drawing.Image)(resources.GetObject("tsbBatchStat.Image")));
            this.tsbBatchStat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbBatchStat.Name = "tsbBatchStat";
            this.tsbBatchStat.Size = new System.Drawing.Size(64, 19);
            this.tsbBatchStat.Text = "Batch Stat";
            this.tsbBatchStat.Click += new System.EventHandler(this.tsbBatchStat_Click);
            // 
            // ofdMulti
            // 
            this.ofdMulti.DefaultExt = "xml";
            this.ofdMulti.Filter = "XML File|*.xml";
            this.ofdMulti.Multiselect = true;
            // 
            // tsbCountConstraints
            // 
            this.tsbCountConstraints.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbCountConstraints.Image = ((System.Drawing.Image)(resources.GetObject("tsbCountConstraints.Image")));
            this.tsbCountConstraints.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCountConstraints.Name = "tsbCountConstraints";
            this.tsbCountConstraints.Size = new System.Drawing.Size(147, 19);
            this.tsbCountConstraints.Text = "Count Constraints";
            this.tsbCountConstraints.Click += new System.EventHandler(this.tsbCountConstraints_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 741);
            this.Controls.Add(this.scMain);
            this.Controls.Add(this.tcShapeList);
            this.Controls.Add(this.tsExperiment);
            this.Controls.Add(this.tsVariation);
            this.Controls.Add(this.tcViewer);
            this.Controls.Add(this.pgShape);
            this.Controls.Add(this.ssInfo);
            this.Controls.Add(this.tsToolbar);
            this.Name = "FormMain";
            this.Text = "Mass Variation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.cmsViewer.ResumeLayout(false);
            this.tsToolbar.ResumeLayout(false);
            this.tsToolbar.PerformLayout();
            this.tcViewer.ResumeLayout(false);
            this.tpTopView.ResumeLayout(false);
            this.tp3DView.ResumeLayout(false);
            this.tpGrpah.ResumeLayout(false);
            this.tpHierarchyGraph.ResumeLayout(false);
            this.ssInfo.ResumeLayout(false);
            this.ssInfo.PerformLayout();
            this.tsVariation.ResumeLayout(false);
            this.tsVariation.PerformLayout();
            this.scMain.Panel1.ResumeLayout(false);
            this.scMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).EndInit();
            this.scMain.ResumeLayout(false);
            this.scLeft.Panel1.ResumeLayout(false);
            this.scLeft.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scLeft)).EndInit();
            this.scLeft.ResumeLayout(false);
            this.scRight.Panel1.ResumeLayout(false);
            this.scRight.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scRight)).EndInit();
            this.scRight.ResumeLayout(false);
            this.tcShapeList.ResumeLayout(false);
            this.tpList.ResumeLayout(false);
            this.tpTree.ResumeLayout(false);
            this.tsExperiment.ResumeLayout(false);
            this.tsExperiment.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
