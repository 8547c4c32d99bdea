/*
 * Turns mouse input on a paint canvas into edits of mass shapes and of a building's reference
 * bitmap. In Edit mode, EditDown decides what the press hit: an anchor point, the shape's center,
 * a ring around the center for rotation, or nothing. EditMove then drags that part with snapping
 * and direction locks, and EditUp ends the drag and reports whether anything moved. The last entry
 * of the shapes list is the edited shape, and the earlier entries follow it when it is moved or
 * rotated. RefEdit mode runs the same press, move and release cycle on the reference bitmap,
 * either moving it or scaling it from a corner. The Begin and End calls switch the mode, and each
 * Down, Move or Up call returns at once when the mode does not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ProceduralMass.Common;
using ProceduralMass.Mass;
using ProceduralMass.UI;
using System.Windows.Forms;

namespace ProceduralMass.Editor
{
    public class CanvasDraw
    {
        /// <summary>
        /// Set to Edit or RefEdit by the Begin methods and back to Normal by the End methods. Each
        /// pointer handler checks it first and returns early when it does not match.
        /// </summary>
        CanvasMode currentMode;

        /// <summary>
        /// True from EditDown until EditUp. SnapLocation's Line mode also reads it, so line
        /// snapping happens only during a press.
        /// </summary>
        bool isEditDown;
        PointF editDownPoint;
        bool isMoved;
        /// <summary>
        /// When 0 or more, an index into Shape.GetAncherPoints(). -1 means a center move, -2 means
        /// a rotation and -3 means nothing is selected.
        /// </summary>
        int editAncherIdx;
        /// <summary>
        /// The position and rotation captured at the press. Each move is computed from these plus
        /// the total pointer offset, so repeated move events do not build up error.
        /// </summary>
        PointF editOldLocation;
        float editOldRotation;

        /// <summary>
        /// The same press state as the edit fields, kept for the reference bitmap in RefEdit mode.
        /// refEditOldPosition and refEditOldZoom are captured at the press, and every move measures
        /// from them.
        /// </summary>
        bool isRefEditDown;
        PointF refEditDownPoint;
        PointF refEditOldPosition;
        float refEditOldZoom;
        /// <summary>
        /// -1 drags the whole bitmap. 0 is the corner at BitmapPosition, 1 adds width*zoom to X, 2
        /// adds height*zoom to Y and 3 adds both.
        /// </summary>
        int refEditCorner; // ltrt

        public PaintCanvas Canvas { get; protected set; }
        public TreeView Tree { get; protected set; }
        public PropertyGrid PropertyGrid { get; protected set; }

        /// <summary>
        /// Constrains center moves and anchor drags. The world values pin one axis to the press
        /// point, and the local values restrict movement to the shape's rotated axes.
        /// </summary>
        public CanvasLockDirection LockDirection { get; set; }

        public CanvasDraw(PaintCanvas canvas, TreeView tree, PropertyGrid propertyGrid)
        {
            Canvas = canvas;
            Tree = tree;
            PropertyGrid = propertyGrid;
        }

        /// <summary>
        /// Euclidean distance in world units, for example (0,0) to (3,4) gives 5. Callers pass it
        /// through Canvas.LengthToScreen before comparing it with the pixel thresholds in Settings.
        /// </summary>
        public float GetLength(PointF pt1, PointF pt2)
        {
            return (float)Math.Sqrt((pt2.X - pt1.X) * (pt2.X - pt1.X) + (pt2.Y - pt1.Y) * (pt2.Y - pt1.Y));
        }

        /// <summary>
        /// Angle in radians from pt1 to pt2, taken from Atan2, so the result lies in -π..π.
        /// </summary>
        public float GetDirection(PointF pt1, PointF pt2)
        {
            return (float)Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
        }

        /// <summary>
        /// Holds the shape being edited as its last element. Any earlier elements are carried along
        /// as children when that shape is moved or rotated.
        /// </summary>
        public List<MassShape> _shapes = new List<MassShape>();

        /// <summary>
        /// Returns null when the list is empty. The edit handlers check for that null before
        /// touching the shape.
        /// </summary>
        public MassShape Shape
        {
            get
            {
                if (_shapes.Count == 0)
                    return null;
                return _shapes.Last();
            }
        }

        public List<MassShape> Shapes
        {
            get
            {
                return _shapes;
            }
        }

        /// <summary>
        /// Source of the reference bitmap together with its position and zoom. The RefEdit handlers
        /// read and write these and expect Building and its Bitmap to be set.
        /// </summary>
        public MassBuilding Building { get; set; }

        public CanvasSnapMode CurrentSnapMode { get; set; }

        /// <summary>
        /// Chooses the drag handler for anchor edits: 1 is OnDrag, 2 is OnDragSecondary and 3 is
        /// OnDragTertiary. EditDown sets it from the modifier keys, and it keeps that value until
        /// the next press.
        /// </summary>
        private int order = 1;

        /// <summary>
        /// The last pointer position after snapping, and after any pull onto an anchor or center
        /// during hover or press.
        /// </summary>
        public PointF MouseLocation { get; protected set; }

        /// <summary>
        /// Returns pt adjusted by CurrentSnapMode, or pt unchanged when the snapped point would lie
        /// farther than Settings.SnapThreshold screen pixels away. Point and Line modes read
        /// Shape.Building, so they need a non-null Shape.
        /// </summary>
        protected PointF SnapLocation(PointF pt)
        {
            float min = float.MaxValue;
            PointF newpt = pt;
            switch (CurrentSnapMode)
            {
                case CanvasSnapMode.Grid:
                    // Rounds each axis to the nearer grid line. With GridSize 10 and X 23, x1 is
                    // 20 and x2 is 30, and since 3 < 7 X becomes 20. If X lies exactly halfway, or
                    // already on a line, both tests fail and X stays as it is.
                    float x1 = (float)Math.Floor(pt.X / Settings.GridSize) * Settings.GridSize;
                    float x2 = (float)Math.Ceiling(pt.X / Settings.GridSize) * Settings.GridSize;
                    if (pt.X - x1 < x2 - pt.X)
                    {
                        newpt.X = x1;
                    }
                    else if (x2 - pt.X < pt.X - x1)
                    {
                        newpt.X = x2;
                    }

                    float y1 = (float)Math.Floor(pt.Y / Settings.GridSize) * Settings.GridSize;
                    float y2 = (float)Math.Ceiling(pt.Y / Settings.GridSize) * Settings.GridSize;
                    if (pt.Y - y1 < y2 - pt.Y)
                    {
                        newpt.Y = y1;
                    }
                    else if (y2 - pt.Y < pt.Y - y1)
                    {
                        newpt.Y = y2;
                    }

                    // Both axes are judged by one combined distance, so the point either snaps on
                    // both axes or on neither.
                    min = GetLength(newpt, pt);

                    if (Canvas.LengthToScreen(min) <= Settings.SnapThreshold)
                    {
                        return newpt;
                    }
                    else
                    {
                        return pt;
                    }
                // Picks the anchor X nearest to pt.X and, separately, the anchor Y nearest to pt.Y
                // across all visible shapes, including the edited ones. The result can therefore
                // combine the X of one anchor with the Y of another.
                case CanvasSnapMode.Point:
                    float distanceX1 = float.MaxValue;
                    float distanceX = float.MaxValue;
                    foreach (var shape in Shape.Building.Shapes)
                    {
                        if (VisualManager.GetStyle(shape.ID).Visible)
                        {
                            var ancherpts = shape.GetAncherPoints();
                            foreach (var apt in ancherpts)
                            {
                                PointF apt2 = apt;
                                if (distanceX1 > Math.Abs(apt2.X - pt.X))
                                {
                                    distanceX1 = Math.Abs(apt2.X - pt.X);
                                    newpt.X = apt2.X;
                                }
                                if (distanceX > Math.Abs(apt2.Y - pt.Y))
                                {
                                    distanceX = Math.Abs(apt2.Y - pt.Y);
                                    newpt.Y = apt2.Y;
                                }
                            }
                            // Recomputed after each visible shape, so it ends as the distance to
                            // the final combined point. With no visible shapes min stays
                            // float.MaxValue.
                            min = GetLength(newpt, pt);
                        }
                    }
                    if (Canvas.LengthToScreen(min) <= Settings.SnapThreshold)
                    {
                        return newpt;
                    }
                    else
                    {
                        return pt;
                    }
                // Active only while an anchor is being dragged. Shapes in _shapes are skipped so
                // the edited group does not snap to its own lines.
                case CanvasSnapMode.Line:
                    if (isEditDown && editAncherIdx >= 0)
                    {
                        PointF lastDeltaPt = PointF.Empty;
                        MassLine newLine = null;
                        foreach (var shape in Shape.Building.Shapes)
                        {
                            if (VisualManager.GetStyle(shape.ID).Visible && !_shapes.Contains(shape))
                            {
                                var lines = shape.GetLines();
                                foreach (var line in lines)
                                {
                                    MassVector newDeltaPt;
                                    // SnapLine gives the distance from pt to the line and the
                                    // offset that would place pt on it. The nearest line and its
                                    // offset are kept.
                                    float v1 = MassLine.SnapLine(pt, line, out newDeltaPt);
                                    if (v1 < min)
                                    {
                                        min = v1;
                                        lastDeltaPt = newDeltaPt;
                                        newLine = line;
                                    }
                                }
                            }
                        }
                        if (Canvas.LengthToScreen(min) <= Settings.SnapThreshold)
                        {
                            // cross point
                            PointF crossPt = PointF.Empty;
                            float shortestDistance = float.MaxValue;

                            // Looks for intersections between the chosen line and every
                            // non-parallel line of the other visible shapes. When the nearest
                            // intersection is within the threshold, it wins over the plain line
                            // snap.
                            foreach (var shape in Shape.Building.Shapes)
                            {
                                if (VisualManager.GetStyle(shape.ID).Visible && !_shapes.Contains(shape))
                                {
                                    var lines = shape.GetLines();
                                    foreach (var line in lines)
                                    {
                                        if (!MassLine.IsSameDirection(line, newLine))
                                        {
                                            MassPoint p = MassLine.Intersect(newLine, line);
                                            var tmpDistance = GetLength(pt, p);
                                            if (tmpDistance < shortestDistance)
                                            {
                                                shortestDistance = tmpDistance;
                                                crossPt = p;
                                            }
                                        }
                                    }
                                }
                            }

                            if (Canvas.LengthToScreen(shortestDistance) <= Settings.SnapThreshold)
                            {
                                return crossPt;
                            }

                            // parallel
                            MassVector snapDeltaPt;
                            // When the MassLine.SnapPoint result against the chosen line is within
                            // the threshold, its offset replaces the line offset. Otherwise the
                            // line offset from the first pass is used.
                            min = MassLine.SnapPoint(pt, newLine, out snapDeltaPt);
                            if (Canvas.LengthToScreen(min) <= Settings.SnapThreshold)
                            {
                                lastDeltaPt = snapDeltaPt;
                            }

                            return new PointF(pt.X + lastDeltaPt.X, pt.Y + lastDeltaPt.Y);
                        }
                        else
                        {
                            return pt;
                        }
                    }
                    else
                        return pt;
                default:
                    return pt;
            }
        }

        /// <summary>
        /// Returns an offset to add to the shape's position while its center is dragged, or a zero
        /// point when nothing is close enough. It compares only the last shape's own lines with
        /// visible lines of shapes outside _shapes, and only pairs that SnapLine reports as the
        /// same direction.
        /// </summary>
        protected PointF SnapMove()
        {
            if (CurrentSnapMode != CanvasSnapMode.Line)
                return PointF.Empty;
            float min = float.MaxValue;
            PointF newDeltaPt = PointF.Empty;
            float minPoint = float.MaxValue;
            PointF newDeltaPtPoint = PointF.Empty;
            var currentLines = Shape.GetLines();
            PointF lastDeltaPt = PointF.Empty;
            MassLine snappedLine1 = null;
            MassLine snappedLine2 = null;
            foreach (var shape in Shape.Building.Shapes)
            {
                if (VisualManager.GetStyle(shape.ID).Visible && !_shapes.Contains(shape))
                {
                    var lines = shape.GetLines();
                    foreach (var line in lines)
                    {
                        foreach (var currentLine in currentLines)
                        {
                            if (MassLine.IsSameDirection(currentLine, line))
                            {
                                MassVector deltaPt;
                                float v2 = MassLine.SnapLine(currentLine, line, out deltaPt);
                                // A nearer parallel pair replaces the best one as the plain
                                // parallel snap. Before the replacement, if a previous pair exists
                                // whose other line runs in another direction, the four-argument
                                // SnapLine combines that pair with the new offset. That call
                                // overwrites the point candidate without comparing it.
                                if (v2 < min)  // parallel
                                {
                                    MassVector deltaPt2;
                                    if (snappedLine1 != null && snappedLine2 != null && !MassLine.IsSameDirection(snappedLine2, line))  // cross point
                                    {
                                        minPoint = MassLine.SnapLine(snappedLine1, deltaPt, snappedLine2, out deltaPt2);
                                        newDeltaPtPoint = deltaPt2;
                                    }

                                    min = v2;
                                    lastDeltaPt = deltaPt;
                                    newDeltaPt = deltaPt;
                                    snappedLine1 = currentLine;
                                    snappedLine2 = line;

                                    // The point candidate from SnapPoint on the new pair replaces
                                    // the stored one when it is no larger.
                                    float v1 = MassLine.SnapPoint(snappedLine1, snappedLine2, out deltaPt2);
                                    if (v1 <= minPoint)
                                    {
                                        minPoint = v1;
                                        newDeltaPtPoint = deltaPt2;
                                    }
                                }
                                else if(snappedLine1 != null && snappedLine2 != null && !MassLine.IsSameDirection(snappedLine2, line)) // cross point
                                {
                                    MassVector deltaPt2;
                                    float v1 = MassLine.SnapLine(currentLine, lastDeltaPt, line, out deltaPt2);
                                    if(v1 < minPoint)
                                    {
                                        minPoint = v1;
                                        newDeltaPtPoint = deltaPt2;
                                    }

                                }
                            }
                        }
                    }
                }
            }

            // The cross-point or point candidate is checked first, so it takes priority when both
            // candidates fall within the threshold.
            if (Canvas.LengthToScreen(minPoint) <= Settings.SnapThreshold)
                return newDeltaPtPoint;
            if (Canvas.LengthToScreen(min) <= Settings.SnapThreshold)
                return newDeltaPt;
            return PointF.Empty;
        }

        /// <summary>
        /// Returns a rotation correction in radians, or 0 when none applies. EditMove adds it to
        /// the raw rotation it has already written to Shape.Rotation.
        /// </summary>
        protected float SnapRotate()
        {
            if (CurrentSnapMode == CanvasSnapMode.Line)
            {
                float min = float.MaxValue;
                var currentLines = Shape.GetLines();
                foreach (var shape in Shape.Building.Shapes)
                {
                    if (VisualManager.GetStyle(shape.ID).Visible && !_shapes.Contains(shape))
                    {
                        var lines = shape.GetLines();
                        foreach (var line in lines)
                        {
                            foreach (var currentLine in currentLines)
                            {
                                // The difference is folded into [-π/2, π/2], so lines are treated
                                // as undirected. For example, directions 3.0 and 0.1 give 2.9,
                                // which becomes 2.9 − π ≈ −0.24. The smallest absolute difference
                                // found is kept.
                                var v1 = line.Dir - currentLine.Dir;
                                while (v1 > Math.PI / 2)
                                    v1 -= (float)Math.PI;
                                while (v1 < -Math.PI / 2)
                                    v1 += (float)Math.PI;

                                if (Math.Abs(v1) < Math.Abs(min))
                                {
                                    min = v1;
                                }
                            }
                        }
                    }
                }
                if (Math.Abs(min) <= Settings.SnapDirectionThreshold)
                {
                    return min;
                }
            }
            else if (CurrentSnapMode == CanvasSnapMode.Grid)
            {
                // Rounds the rotation to the nearest multiple of π/12 (15°). A rotation of 0.27
                // gives 0.27 / 0.2618 ≈ 1.03, which rounds to 1 and so to 0.2618. The correction
                // −0.0082 is returned only if it is under SnapDirectionThreshold.
                var v1 = (float)(Math.Round(Shape.Rotation / (Math.PI / 12)) * Math.PI / 12);
                if (Math.Abs(v1 - Shape.Rotation) < Settings.SnapDirectionThreshold)
                {
                    return v1 - Shape.Rotation;
                }
            }

            return 0;
        }

        /// <summary>
        /// Enters Edit mode with no press in progress and no part selected.
        /// </summary>
        public void EditBegin()
        {
            isEditDown = false;
            isMoved = false;
            currentMode = CanvasMode.Edit;
            editAncherIdx = -3; // not selected
        }

        /// <summary>
        /// Only switches the mode back. The press fields keep their values until the next EditBegin
        /// or EditDown.
        /// </summary>
        public void EditEnd()
        {
            currentMode = CanvasMode.Normal;
        }

        /// <summary>
        /// Handles a press. The point is snapped first, and FindAncherPoint may then move it onto
        /// an anchor or the center. editDownPoint is stored after both steps, so every later offset
        /// is measured from that adjusted point.
        /// </summary>
        public void EditDown(PointF pt)
        {
            if (currentMode != CanvasMode.Edit || Shape == null)
                return;
            pt = SnapLocation(pt);
            editAncherIdx = FindAncherPoint(ref pt);
            MouseLocation = pt;
            editDownPoint = pt;

            // FindAncherPoint returns -1 both when the center is nearest and when nothing is near,
            // so the distance to the center is tested again in world units. Within UIRadius the
            // press starts a move, and within MouseRotationSize beyond that it starts a rotation.
            // With UIRadius 5 and MouseRotationSize 3, a distance of 4 moves, 7 rotates and 9
            // selects nothing.
            if (editAncherIdx < 0)  // center
            {
                if (GetLength(new PointF(Shape.X, Shape.Y), pt) <= Shape.UIRadius)
                {
                    editAncherIdx = -1;  // center
                    editOldLocation = new PointF(Shape.X, Shape.Y);
                    Cursor.Current = Cursors.SizeAll;
                }
                else if (GetLength(new PointF(Shape.X, Shape.Y), pt) <= Shape.UIRadius + Settings.MouseRotationSize)
                {
                    editAncherIdx = -2; // rotation
                    editOldRotation = Shape.Rotation;
                    Cursor.Current = GetRotateCursor((float)Math.Atan2(pt.Y - Shape.Y, pt.X - Shape.X));
                }
                else
                {
                    editAncherIdx = -3; // not selected
                    Cursor.Current = Cursors.Default;
                }
            }
            else // corners
            {
                // The modifier keys are compared with ==, so the combination must match exactly.
                // For example, Alt+Shift falls through to order 1.
                if (Control.ModifierKeys == Keys.Alt)
                {
                    order = 2;
                }
                else if (Control.ModifierKeys == (Keys.Alt | Keys.Control))
                {
                    order = 3;
                }
                else
                {
                    order = 1;
                }

                // The shape learns which anchor is dragged and which drag variant applies before
                // any move event reaches it.
                Shape.OnDragBegin(editAncherIdx, order);
                Cursor.Current = Cursors.Hand;
            }

            isEditDown = true;
            isMoved = false;
        }

        /// <summary>
        /// Returns the index of the nearest anchor and replaces pt with it when the anchor lies
        /// within MouseThreshold screen pixels. If the center is nearer than every anchor, or there
        /// are no anchors, it returns -1 and moves pt onto the center only when the center is
        /// within that threshold. Because pt is passed by ref, the caller's point changes.
        /// </summary>
        private int FindAncherPoint(ref PointF pt)
        {
            float nearest = float.MaxValue;
            int idx = -1;

            var ancherPts = Shape.GetAncherPoints();
            for (int i = 0; i < ancherPts.Length; i++)
            {
                float len = GetLength(pt, ancherPts[i]);
                if (len < nearest)
                {
                    nearest = len;
                    idx = i;
                }
            }

            float lenCenter = GetLength(pt, new PointF(Shape.X, Shape.Y));
            if (lenCenter < nearest)
            {
                if (Canvas.LengthToScreen(lenCenter) < Settings.MouseThreshold)
                {
                    pt = new PointF(Shape.X, Shape.Y);
                }
                return -1;
            }
            else
            {
                if (Canvas.LengthToScreen(nearest) < Settings.MouseThreshold)
                {
                    pt = ancherPts[idx];
                    return idx;
                }
                else
                {
                    return -1;
                }
            }
        }
        /// <summary>
        /// While pressed, the drag takes effect only after the pointer has moved MouseThreshold
        /// screen pixels from the press. After that isMoved stays true until the next press.
        /// Without a press, the method only updates the hover cursor. The canvas is repainted in
        /// every case.
        /// </summary>
        public void EditMove(PointF pt)
        {
            if (currentMode != CanvasMode.Edit || Shape == null)
                return;
            pt = SnapLocation(pt);
            MouseLocation = pt;

            if (isEditDown)
            {
                if (!isMoved)
                {
                    var v = Canvas.LengthToScreen(GetLength(pt, editDownPoint));
                    isMoved = v >= Settings.MouseThreshold;
                }
                if (isMoved)
                {
                    switch (editAncherIdx)
                    {
                        case -3: // not selected
                            break;
                        case -1:  // center
                            PointF oldPt = new PointF(Shape.X, Shape.Y);
                            switch (LockDirection)
                            {
                                case CanvasLockDirection.All:
                                    // The position is set first, and then SnapMove measures the
                                    // shape's lines at that position and returns a correction to
                                    // add.
                                    Shape.X = editOldLocation.X + pt.X - editDownPoint.X;
                                    Shape.Y = editOldLocation.Y + pt.Y - editDownPoint.Y;
                                    {
                                        var dpt = SnapMove();
                                        Shape.X += dpt.X;
                                        Shape.Y += dpt.Y;
                                    }
                                    break;
                                // Only X follows the pointer, and only the X part of the snap
                                // correction is applied.
                                case CanvasLockDirection.HorizontalWorld:
                                    Shape.X = editOldLocation.X + pt.X - editDownPoint.X;
                                    {
                                        var dpt = SnapMove();
                                        Shape.X += dpt.X;
                                    }
                                    break;
                                case CanvasLockDirection.VerticalWorld:
                                    Shape.Y = editOldLocation.Y + pt.Y - editDownPoint.Y;
                                    {
                                        var dpt = SnapMove();
                                        Shape.Y += dpt.Y;
                                    }
                                    break;
                                case CanvasLockDirection.HorizontalLocal:
                                    {
                                        // Projects the pointer offset onto the shape's local X
                                        // axis (cos r, sin r) and moves along that axis only. At r
                                        // = π/2 an offset of (3,4) gives v = 4, so the shape moves
                                        // by (0,4). The snap correction is projected onto the same
                                        // axis.
                                        var v = (pt.X - editDownPoint.X) * (float)Math.Cos(Shape.Rotation) + (pt.Y - editDownPoint.Y) * (float)Math.Sin(Shape.Rotation);
                                        Shape.X = editOldLocation.X + v * (float)Math.Cos(Shape.Rotation);
                                        Shape.Y = editOldLocation.Y + v * (float)Math.Sin(Shape.Rotation);
                                        var dpt = SnapMove();
                                        v = (float)(dpt.X * Math.Cos(Shape.Rotation) + dpt.Y * Math.Sin(Shape.Rotation));
                                        Shape.X += v * (float)Math.Cos(Shape.Rotation);
                                        Shape.Y += v * (float)Math.Sin(Shape.Rotation);
                                    }
                                    break;
                                case CanvasLockDirection.VerticalLocal:
                                    {
                                        // Uses the local Y axis (−sin r, cos r). At r = 0 an
                                        // offset of (3,4) gives v = 4, so the shape moves by
                                        // (0,4).
                                        var v = (float)(-(pt.X - editDownPoint.X) * Math.Sin(Shape.Rotation) + (pt.Y - editDownPoint.Y) * Math.Cos(Shape.Rotation));
                                        Shape.X = editOldLocation.X - v * (float)Math.Sin(Shape.Rotation);
                                        Shape.Y = editOldLocation.Y + v * (float)Math.Cos(Shape.Rotation);
                                        var dpt = SnapMove();
                                        v = (float)(-dpt.X * Math.Sin(Shape.Rotation) + dpt.Y * Math.Cos(Shape.Rotation));
                                        Shape.X -= v * (float)Math.Sin(Shape.Rotation);
                                        Shape.Y += v * (float)Math.Cos(Shape.Rotation);
                                    }
                                    break;
                            }

                            // oldPt becomes the edited shape's net displacement in this call. That
                            // displacement is added to every other entry in the list, and the
                            // Count − 1 bound leaves out the edited shape itself.
                            oldPt = new PointF(Shape.X - oldPt.X, Shape.Y - oldPt.Y);
                            // update children
                            for (int i = 0; i < _shapes.Count - 1; i++)
                            {
                                _shapes[i].X += oldPt.X;
                                _shapes[i].Y += oldPt.Y;
                            }
                            break;
                        case -2: // rotation
                            
                            float oldRot = Shape.Rotation;
                            // The new rotation is the rotation at the press plus the angle the
                            // pointer has swept around the center. If the press was at angle 0 and
                            // the pointer is now at π/2, a starting rotation of 0.3 becomes 0.3 +
                            // π/2.
                            float newRot = editOldRotation + (float)Math.Atan2(pt.Y - Shape.Y, pt.X - Shape.X) - (float)Math.Atan2(editDownPoint.Y - Shape.Y, editDownPoint.X - Shape.X);

                            // Shifted by one full turn toward (−π, π], and −π is mapped to π.
                            if (newRot <= -Math.PI)
                                newRot += (float)(2 * Math.PI);
                            else if (newRot > Math.PI)
                                newRot -= (float)(2 * Math.PI);
                            if (newRot == -Math.PI)
                                newRot = (float)Math.PI;

                            // Written before SnapRotate because Grid snapping reads
                            // Shape.Rotation.
                            Shape.Rotation = newRot;

                            var v1 = SnapRotate();

                            newRot += v1;

                            if (newRot <= -Math.PI)
                                newRot += (float)(2 * Math.PI);
                            else if (newRot > Math.PI)
                                newRot -= (float)(2 * Math.PI);
                            if (newRot == -Math.PI)
                                newRot = (float)Math.PI;

                            Shape.Rotation = newRot;

                            // oldRot becomes the actual rotation change after snapping and
                            // wrapping. Each child turns by that amount and its offset from the
                            // parent center is rotated with it. A change of π/2 turns a child
                            // offset of (2,0) into (0,2).
                            oldRot = Shape.Rotation - oldRot;
                            // update children
                            for (int i = 0; i < _shapes.Count - 1; i++)
                            {
                                float rot = _shapes[i].Rotation + oldRot;
                                if (rot <= -Math.PI)
                                    rot += (float)(2 * Math.PI);
                                else if (rot > Math.PI)
                                    rot -= (float)(2 * Math.PI);
                                if (rot == -Math.PI)
                                    rot = (float)Math.PI;

                                _shapes[i].Rotation = rot;

                                var v = new PointF(_shapes[i].X - Shape.X, _shapes[i].Y - Shape.Y);
                                _shapes[i].X = Shape.X + (float)Math.Cos(oldRot) * v.X - (float)Math.Sin(oldRot) * v.Y;
                                _shapes[i].Y = Shape.Y + (float)Math.Sin(oldRot) * v.X + (float)Math.Cos(oldRot) * v.Y;
                            }

                            Cursor.Current = GetRotateCursor((float)Math.Atan2(pt.Y - Shape.Y, pt.X - Shape.X));
                            break;
                        // Anchor drags go to the handler chosen at the press. World locks pin one
                        // coordinate to the press point. For orders 2 and 3, local locks project
                        // the pointer offset onto the rotated axis and add it to the press point.
                        // For order 1, the local lock is passed to OnDrag with the unchanged
                        // point.
                        default:
                            switch (order)
                            {
                                case 2: // alt so up/down
                                    switch (LockDirection)
                                    {
                                        case CanvasLockDirection.All:
                                            Shape.OnDragSecondary(pt);
                                            break;
                                        case CanvasLockDirection.HorizontalWorld:
                                            Shape.OnDragSecondary(new PointF(pt.X, editDownPoint.Y));
                                            break;
                                        case CanvasLockDirection.VerticalWorld:
                                            Shape.OnDragSecondary(new PointF(editDownPoint.X, pt.Y));
                                            break;
                                        case CanvasLockDirection.HorizontalLocal:
                                            {
                                                var v = (pt.X - editDownPoint.X) * Math.Cos(Shape.Rotation) + (pt.Y - editDownPoint.Y) * Math.Sin(Shape.Rotation);
                                                Shape.OnDragSecondary(new PointF((float)(v * Math.Cos(Shape.Rotation)) + editDownPoint.X, (float)(v * Math.Sin(Shape.Rotation)) + editDownPoint.Y));
                                            }
                                            break;
                                        case CanvasLockDirection.VerticalLocal:
                                            {
                                                var v = -(pt.X - editDownPoint.X) * Math.Sin(Shape.Rotation) + (pt.Y - editDownPoint.Y) * Math.Cos(Shape.Rotation);
                                                Shape.OnDragSecondary(new PointF((float)(-v * Math.Sin(Shape.Rotation)) + editDownPoint.X, (float)(v * Math.Cos(Shape.Rotation)) + editDownPoint.Y));
                                            }
                                            break;
                                    }
                                    break;
                                case 3: // tert
                                    switch (LockDirection)
                                    {
                                        case CanvasLockDirection.All:
                                            Shape.OnDragTertiary(pt);
                                            break;
                                        case CanvasLockDirection.HorizontalWorld:
                                            Shape.OnDragTertiary(new PointF(pt.X, editDownPoint.Y));
                                            break;
                                        case CanvasLockDirection.VerticalWorld:
                                            Shape.OnDragTertiary(new PointF(editDownPoint.X, pt.Y));
                                            break;
                                        case CanvasLockDirection.HorizontalLocal:
                                            {
                                                var v = (pt.X - editDownPoint.X) * Math.Cos(Shape.Rotation) + (pt.Y - editDownPoint.Y) * Math.Sin(Shape.Rotation);
                                                Shape.OnDragTertiary(new PointF((float)(v * Math.Cos(Shape.Rotation)) + editDownPoint.X, (float)(v * Math.Sin(Shape.Rotation)) + editDownPoint.Y));
                                            }
                                            break;
                                        case CanvasLockDirection.VerticalLocal:
                                            {
                                                var v = -(pt.X - editDownPoint.X) * Math.Sin(Shape.Rotation) + (pt.Y - editDownPoint.Y) * Math.Cos(Shape.Rotation);
                                                Shape.OnDragTertiary(new PointF((float)(-v * Math.Sin(Shape.Rotation)) + editDownPoint.X, (float)(v * Math.Cos(Shape.Rotation)) + editDownPoint.Y));
                                            }
                                            break;
                                    }
                                    break;
                                case 1: // normal edit
                                default:
                                    switch (LockDirection)
                                    {
                                        case CanvasLockDirection.All:
                                            Shape.OnDrag(pt, CanvasLockDirection.All);
                                            break;
                                        case CanvasLockDirection.HorizontalWorld:
                                            Shape.OnDrag(new PointF(pt.X, editDownPoint.Y), CanvasLockDirection.All);
                                            break;
                                        case CanvasLockDirection.VerticalWorld:
                                            Shape.OnDrag(new PointF(editDownPoint.X, pt.Y), CanvasLockDirection.All);
                                            break;
                                        case CanvasLockDirection.HorizontalLocal:
                                            Shape.OnDrag(pt, CanvasLockDirection.HorizontalLocal);
                                            break;
                                        case CanvasLockDirection.VerticalLocal:
                                            Shape.OnDrag(pt, CanvasLockDirection.VerticalLocal);
                                            break;
                                    }
                                    break;
                            }
                            break;
                    }
                }
            }
            else
            {
                // During hover, FindAncherPoint may pull MouseLocation onto an anchor or the
                // center. The cursor then shows what a press at this spot would select.
                var idx = FindAncherPoint(ref pt);
                MouseLocation = pt;
                if (idx >= 0)
                {
                    Cursor.Current = Cursors.Hand;
                }
                else if (GetLength(new PointF(Shape.X, Shape.Y), pt) <= Shape.UIRadius)
                {
                    Cursor.Current = Cursors.SizeAll;
                }
                else if (GetLength(new PointF(Shape.X, Shape.Y), pt) <= Shape.UIRadius + Settings.MouseRotationSize)
                {
                    Cursor.Current = GetRotateCursor((float)Math.Atan2(pt.Y - Shape.Y, pt.X - Shape.X));
                }
                else
                {
                    Cursor.Current = Cursors.Default;
                }
            }
            Canvas.Invalidate();
        }

        /// <summary>
        /// Maps an angle to one of four resize cursors. Negative angles are shifted by π, so
        /// opposite directions share a cursor. Within π/8 of the X axis gives SizeNS, and between
        /// 3π/8 and 5π/8 gives SizeWE. The rest gives SizeNWSE below π/2 and SizeNESW above. For
        /// example, −π/2 becomes π/2 and gives SizeWE.
        /// </summary>
        private Cursor GetRotateCursor(float angle)
        {
            if (angle < 0)
            {
                angle += (float)Math.PI;
            }
            if (angle <= Math.PI / 8 || angle >= (Math.PI - Math.PI / 8))
            {
                return Cursors.SizeNS;
            }
            else if (angle >= Math.PI / 8 * 3 && angle <= Math.PI / 8 * 5)
            {
                return Cursors.SizeWE;
            }
            else if (angle < Math.PI / 2)
            {
                return Cursors.SizeNWSE;
            }
            return Cursors.SizeNESW;
        }

        /// <summary>
        /// Cleared on every EditUp call. It becomes true only when an anchor drag actually moved,
        /// not after center moves or rotations.
        /// </summary>
        public bool NeedCreate3D { get; protected set; }

        /// <summary>
        /// Returns whether the press turned into a drag. The tree and the property grid are
        /// refreshed after any press in Edit mode, while OnDragEnd runs only for anchor drags and
        /// pairs with OnDragBegin in EditDown.
        /// </summary>
        public bool EditUp()
        {
            NeedCreate3D = false;
            if (currentMode != CanvasMode.Edit || Shape == null)
                return false;
            if (!isEditDown)
                return false;
            if (editAncherIdx >= 0)
            {
                Shape.OnDragEnd();
                if (isMoved)
                {
                    NeedCreate3D = true;
                }
            }
            Tree.Invalidate();
            PropertyGrid.Refresh();
            isEditDown = false;
            return isMoved;
        }

        /// <summary>
        /// Replays a move to the press point, which every drag case measures from, and then
        /// releases the press.
        /// </summary>
        public void EditEscape()
        {
            EditMove(editDownPoint);
            EditUp();
        }

        /// <summary>
        /// Enters RefEdit mode with no press in progress.
        /// </summary>
        public void RefEditBegin()
        {
            isRefEditDown = false;
            currentMode = CanvasMode.RefEdit;
        }

        public void RefEditEnd()
        {
            currentMode = CanvasMode.Normal;
        }

        /// <summary>
        /// Handles a press on the reference bitmap without snapping. The four corners are tested in
        /// order 0 to 3 and the first within MouseThreshold screen pixels wins; otherwise the whole
        /// bitmap is dragged. The position and zoom at the press are recorded for later moves.
        /// </summary>
        public void RefEditDown(PointF pt)
        {
            if (currentMode != CanvasMode.RefEdit)
                return;
            MouseLocation = pt;
            isRefEditDown = true;
            isMoved = false;
            refEditDownPoint = pt;
            refEditCorner = -1;
            if (Canvas.LengthToScreen(GetLength(Building.BitmapPosition, pt)) < Settings.MouseThreshold)
            {
                refEditCorner = 0;
            }
            else if (Canvas.LengthToScreen(GetLength(
                new PointF(Building.BitmapPosition.X + Building.Bitmap.Width * Building.BitmapZoom, Building.BitmapPosition.Y),
                pt)) < Settings.MouseThreshold)
            {
                refEditCorner = 1;
            }
            else if (Canvas.LengthToScreen(GetLength(
                new PointF(Building.BitmapPosition.X, Building.BitmapPosition.Y + Building.Bitmap.Height * Building.BitmapZoom),
                pt)) < Settings.MouseThreshold)
            {
                refEditCorner = 2;
            }
            else if (Canvas.LengthToScreen(GetLength(
                new PointF(Building.BitmapPosition.X + Building.Bitmap.Width * Building.BitmapZoom,
                    Building.BitmapPosition.Y + Building.Bitmap.Height * Building.BitmapZoom), 
                    pt)) < Settings.MouseThreshold)
            {
                refEditCorner = 3;
            }

            refEditOldPosition = Building.BitmapPosition;
            refEditOldZoom = Building.BitmapZoom;
        }

        public void RefEditMove(PointF pt)
        {
            if (currentMode != CanvasMode.RefEdit)
                return;
            // Snaps only when a shape exists or the mode is Grid, because Point and Line snapping
            // read Shape.Building.
            if (Shape != null || CurrentSnapMode == CanvasSnapMode.Grid)
                pt = SnapLocation(pt);
            MouseLocation = pt;
            if (isRefEditDown)
            {
                // Unlike EditMove, there is no dead zone: any move during a press counts as moved.
                isMoved = true;
                switch (refEditCorner)
                {
                    case -1:  // center
                        Building.BitmapPosition = new PointF(refEditOldPosition.X + pt.X - refEditDownPoint.X, refEditOldPosition.Y + pt.Y - refEditDownPoint.Y);
                        break;
                    case 0:
                        // The opposite corner stays fixed. The zoom is the smaller of the two axis
                        // ratios, so the aspect ratio is kept. For a 100×50 bitmap with the fixed
                        // corner at (200,100) and the pointer at (50,60), the ratios are 1.5 and
                        // 0.8, so the zoom is 0.8 and the position becomes (120,60).
                        var v1 = new PointF(refEditOldPosition.X + Building.Bitmap.Width * refEditOldZoom,
                            refEditOldPosition.Y + Building.Bitmap.Height * refEditOldZoom);
                        Building.BitmapZoom = (float)Math.Min((v1.X - pt.X) / Building.Bitmap.Width, (v1.Y - pt.Y) / Building.Bitmap.Height);
                        Building.BitmapPosition = new PointF(v1.X - Building.Bitmap.Width * Building.BitmapZoom, v1.Y - Building.Bitmap.Height * Building.BitmapZoom);
                        break;
                    case 1:
                        // Corner 1 keeps the corner at old position plus old height fixed. The
                        // width follows the pointer's X and the height grows upward from that
                        // fixed Y.
                        var v2 = new PointF(refEditOldPosition.X,
                            refEditOldPosition.Y + Building.Bitmap.Height * refEditOldZoom);
                        Building.BitmapZoom = (float)Math.Min((pt.X - v2.X) / Building.Bitmap.Width, (v2.Y - pt.Y) / Building.Bitmap.Height);
                        Building.BitmapPosition = new PointF(v2.X, v2.Y - Building.Bitmap.Height * Building.BitmapZoom);
                        break;
                    case 2:
                        // Corner 2 keeps the corner at old position plus old width fixed. The
                        // position's X is then recomputed from the new zoom.
                        var v3 = new PointF(refEditOldPosition.X + Building.Bitmap.Width * refEditOldZoom, refEditOldPosition.Y);
                        Building.BitmapZoom = (float)Math.Min((v3.X - pt.X) / Building.Bitmap.Width, (pt.Y - v3.Y) / Building.Bitmap.Height);
                        Building.BitmapPosition = new PointF(v3.X - Building.Bitmap.Width * Building.BitmapZoom, v3.Y);
                        break;
                    case 3:
                        // Corner 3 keeps BitmapPosition fixed and only the zoom changes.
                        var v4 = refEditOldPosition;
                        Building.BitmapZoom = (float)Math.Min((pt.X - v4.X) / Building.Bitmap.Width, (pt.Y - v4.Y) / Building.Bitmap.Height);
                        Building.BitmapPosition = v4;
                        break;
                }
            }
            Canvas.Invalidate();
        }

        public bool RefEditUp()
        {

            if (currentMode != CanvasMode.RefEdit)
                return false;
            if (!isRefEditDown)
                return false;
            // State is cleared so a later escape without a press has nothing left over; the return
            // value tells whether the image was dragged since the press.
            refEditCorner = -1;
            refEditDownPoint = PointF.Empty;
            refEditOldPosition = PointF.Empty;
            refEditOldZoom = 0;
            isRefEditDown = false;
            return isMoved;
        }

        /// <summary>
        /// Replays a move to the recorded press point, which the move cases measure from, and then
        /// clears the press state through RefEditUp.
        /// </summary>
        public void RefEditEscape()
        {
            RefEditMove(refEditDownPoint);
            RefEditUp();
        }
    }
}
