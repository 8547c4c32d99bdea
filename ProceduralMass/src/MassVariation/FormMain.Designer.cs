using D3DViewer;
using ProceduralMass.Editor;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using ProceduralMass.Variation;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        private System.ComponentModel.IContainer components;

        private ContextMenuStrip cmsViewer;
        private ToolStripMenuItem tsmiViewerReset;
        private ToolStrip tsToolbar;
        private ToolStripButton tsbRemove;
        private ToolStripSeparator tss1;
        private ToolStripButton tsbEdit;
        private ToolStripButton tsbShowAll;
        private TabControl tcViewer;
        private TabPage tpTopView;
        private TabPage tp3DView;
        private StatusStrip ssInfo;
        private PaintCanvas pcMass;
        private ToolStripButton tsbNew;
        private ToolStripButton tsbOpen;
        private ToolStripButton tsbSave;
        private ToolStripSeparator tss3;
        private OpenFileDialog ofdOpen;
        private SaveFileDialog sfdSave;
        private ColorDialog cdColor;
        private ToolStripButton tsbShowGrid;
        private ToolStripSeparator tss4;
        private ToolStripButton tsbImportRef;
        private ToolStripButton tsbResizeRef;
        private ToolStripSeparator tss5;
        private ToolStripButton tsbShowRef;
        private ToolStripButton tsbOptions;
        private ToolStripDropDownButton tsddbSnap;
        private ToolStripMenuItem tsmiSnapGrid;
        private ToolStripMenuItem tsmiSnapPoint;
        private ToolStripMenuItem tsmiSnapLine;
        private OpenFileDialog ofdImage;
        private ToolStripSeparator tss2;
        private ToolStripSplitButton tssbAdd;
        private ToolStripMenuItem tsmiAddRectangle;
        private D3DViewer.D3DViewer d3dvMass;
        private PropertyGrid pgShape;
        private ToolStripMenuItem tsmiAddGeneralTriangle;
        private ToolStripMenuItem tsmiRightTriangle;
        private ToolStripMenuItem tsmiAddParallelogram;
        private ToolStripMenuItem tsmiRhombus;
        private ToolStripDropDownButton tsddbLockDirection;
        private ToolStripMenuItem tsmiLockDirectionAll;
        private ToolStripMenuItem tsmiLockDirectionHorizontalWorld;
        private ToolStripMenuItem tsmiLockDirectionVerticalWorld;
        private ToolStripMenuItem tsmiLockDirectionHorizontalLocal;
        private ToolStripMenuItem tsmiLockDirectionVerticalLocal;
        private ToolStrip tsVariation;
        private TabPage tpGrpah;
        private ToolStripButton tsbGenerateGraph;
        private PaintCanvas pcGraph;
        private ToolStripButton tsbMoveUp;
        private ToolStripButton tsbMoveDown;
        private ToolStripButton tsbRegeneID;
        private ToolStripSeparator tss6;
        private ToolStripButton tsbLoadGraph;
        private ToolStripButton tsbSaveGraph;
        private ToolStripLabel tslLevel;
        private ToolStripComboBox tscbLevel;
        private ToolStripSplitButton tssbWin;
        private ToolStripMenuItem tsmi4Win;
        private ToolStripMenuItem tsmi3Win1;
        private ToolStripMenuItem tsmi2Win;
        private ToolStripMenuItem tsmi1Win;
        private TabPage tpHierarchyGraph;
        private SplitContainer scMain;
        private SplitContainer scLeft;
        private SplitContainer scRight;
        private SubWindow sw1;
        private SubWindow sw3;
        private SubWindow sw2;
        private SubWindow sw4;
        private ToolStripMenuItem tsmi3Win2;
        private ToolStripMenuItem tsmiSquare;
        private ToolStripMenuItem tsmiEquilateralTriangle;
        private FolderBrowserDialog fbdOutput;
        private OpenFileDialog ofdInput;
        private ToolStripButton tsbConstraint;
        private ToolStripButton tsbOpenConstraints;
        private ToolStripButton tsbSaveConstraints;
        private TabControl tcShapeList;
        private TabPage tpList;
        private TreeView tvShape;
        private TabPage tpTree;
        private ToolStripSeparator tssVar1;
        private ToolStripSeparator tssVar2;
        private ToolStripButton tsbGenerateTree;
        private ToolStripButton tsbOpenTree;
        private ToolStripButton tsbSaveTree;
        private ToolStripButton tsbGroup;
        private ToolStripButton tsbUngroup;
        private ToolStripSeparator tssVar3;
        private TreeView tvShapeTree;
        private ToolStripButton tsbGenerateHierarchyGraph;
        private PaintCanvas pcHierarchyGraph;
        private ToolStripButton tsbUndo;
        private ToolStripButton tsbClone;
        private ToolStripSeparator tss7;
        private ToolStripButton tsbFill;
        private ToolStrip tsExperiment;
        private ToolStripButton tsbConnectivity;
        private ToolStripButton tsbBuild;
        private ToolStripButton tsbOutput;
        private ToolStripButton tsbInputOpt;
        private ToolStripButton tsbSolve;
        private ToolStripButton tsbInitMatlab;
        private ToolStripButton tsbInitGraph;
        private ToolStripButton tsbSplitGraph;
        private ToolStripButton btnStatEtc;
        private ToolStripButton tsbBatchStat;
        private ToolStripButton tsbRandGene;
        private ToolStripButton tsbOutline;
        private ToolStripButton tsbRand2Gene;
        private ToolStripButton tsbLoadParcel;
        private ToolStripButton tsbSaveParcel;
        private ToolStripSeparator tssVar4;
        private ToolStripButton tsbShowParcel;
        private ToolStripButton tsbAllBuildings;
        private ToolStripButton tsbRand3Gene;
        private ToolStripButton tsbRand4Gene;
        private ToolStripButton tsbUnionBuild;
        private ToolStripButton tsbRandValue;
        private ToolStripButton tsbCourtyard;
        private ToolStripButton tsbOptimizeCourtyard;
        private ToolStripButton tsbSaveAllBuildings;
        private ToolStripButton tsbLoadAllBuildings;
        private ToolStripButton tsbOptimizeHeat;
        private ToolStripButton tsbOptimizeBuildingArea;
        private ToolStripButton tsbOptimizeFloorspaceArea;
        private ToolStripButton tsbOptimizeAll;
        private ToolStripButton tsbOptimizeTest;
        private ToolStripTextBox tstbParam1;
        private ToolStripTextBox tstbParam2;
        private ToolStripTextBox tstbParam3;
        private ToolStripButton tsbTangent;
        private ToolStripTextBox tstbEnergy;
        private ToolStripButton toolStripButton1;
        private ToolStripButton tsbScreenShot;
        private ToolStripButton tsbShadow;
        private ToolStripTextBox tstbShadow1;
        private ToolStripTextBox tstbShadow2;
        private ToolStripButton tsbOptimizeShadow;
        private ToolStripButton tsbSimulatedAnnealing;
        private ToolStripButton tsbSimulatedAnnealingLog;
        private ToolStripButton tsbOptimizeItem;
        private ToolStripButton tsbSaveUnion;
        private ToolStripButton tsbShowThickness;
        private ToolStripButton tsbTangentLog;
        private ToolStripButton tsbLoadFixedBuildings;
        private ToolStripButton tsbCreateCity;
        private ToolStripButton tsbCreateCity2;
        private ToolStripButton tsbCreateCity0;
        private ToolStripButton tsbShrink;
        private ToolStripButton tsbCreateCity12;
        private ToolStripButton tsbTimeLapes;
        private ToolStripButton tsbCompare;
        private ToolStripButton tsbEnergy;
        private ToolStripButton tsbCompare2;
        private ToolStripSeparator tssVar5;
        private ToolStripButton tsbConvertScreenShots;
        private ToolStripButton tsbConvertUnions;
        private OpenFileDialog ofdMulti;
        private ToolStripButton tsbGeneCorner;
        private ToolStripButton tsbDiff;
        private ToolStripButton tsbCluster;
        private ToolStripButton toolStripButton2;
        private ToolStripButton tsbSample;
        private ToolStripButton tsbRandomVariation;
        private ToolStripButton tsbBuildingToTxt;
        private ToolStripButton tsbFindNewVariation;
        private ToolStripButton tsbValid;
        private ToolStripButton tsbGetInfo;
        private ToolStripButton tsbSampleSimiar;
        private ToolStripButton tsbCreateCityHigh;
        private ToolStripButton tsbSnapAll;
        private ToolStripButton tsbCreateParis;
        private ToolStripButton tsbSkyscraper;
        private ToolStripButton tsbRemoveSame;
        private ToolStripButton tsbCountConstraints;

        private float pcMassZoom;

        private PointF pcMassCenter;

        private MassShapeType LastAddedShape;

        private Bitmap bmpGrid;

        protected CanvasMode CurrentCanvasMode;

        private CanvasDraw canvasDraw;

        private MassBuilding restoreBuilding;

        private ShapeGraph graph;

        private CanvasGraphEditor canvasGraphEditor;

        private Optimization.QCQP qcqp;

        private Optimization.QP qp;

        private double[] x0;

        private bool closing;

        private ShapeTree tree;

        private MassBuilding undoBuilding;

        private PointF[][] outline;

        private List<Parcel> parcels;

        private List<PointF> currentCourtyard;

        private System.IO.StreamWriter swot;

        private bool renderShadow;

        private bool showThickness;

        private double[] XforInterpolate;

        private double[] XforLineSearch;

        private TangentVariation tvlog;

        private float[] areaRatios;

        private float[] thicknessMin;

        private float[] thicknessMax;

        private float[] heightRatio;

        private float[] areaBaseRatios;

        private float[] areaTowerRatios;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
