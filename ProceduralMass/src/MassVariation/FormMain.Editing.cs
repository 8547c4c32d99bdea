/*
 * Handles the editing side of the main form: opening and saving a building as XML, keeping a shape
 * list tree view, a property grid, a 2D canvas and a 3D view in step with one shared selection,
 * adding, removing and reordering shapes, switching canvas modes, and arranging the sub-windows.
 * The list selectedShapes is the selection model that the handlers share; tree events change it,
 * and the canvas shapes, VisualManager.SelectedIDs and the property grid are refilled from it.
 * Before a change to the building, a clone is kept in undoBuilding. Canvas drags also use
 * restoreBuilding, so a press that changes nothing gives back the earlier snapshot. UpdateViewer
 * is the common redraw step after changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using ProceduralMass.Constraint;
using ProceduralMass.Variation;
using ProceduralMass.Common;
using ProceduralMass.Editor;
using ProceduralMass.UI;
using static ProceduralMass.UI.SubWindow;
using static ProceduralMass.UI.PaintCanvas;
using ProceduralMass.Mass;
using System.IO;

namespace ProceduralMass.MassVariation
{
    public partial class FormMain : Form
    {
        // 開く
        private void tsbOpen_Click(object sender, EventArgs e)
        {
            // 対話框を表示する
            if (ofdOpen.ShowDialog() == DialogResult.OK)
            {
                // ドキュメント作成
                XmlDocument xml = new XmlDocument();
                // XmlDocument.Load reads and parses the chosen file before anything else changes,
                // so a load that throws leaves the current building in place.
                xml.Load(ofdOpen.FileName);

                // ロードする
                if (building != null) building.Dispose();
                // The old building is disposed only after the file has parsed, and the canvas is
                // then pointed at the new one.
                building = MassBuilding.Load(xml.DocumentElement, ofdOpen.FileName);
                // If the loaded building has shapes, the static ID counter is seeded with their
                // largest ID. The Count check keeps Enumerable.Max from running on an empty list.
                canvasDraw.Building = building;   // ビルの更新

                // IDを再生成
                if (building.Shapes.Count > 0) MassShape.ResetID(building.Shapes.Max(s => s.ID));

                // 図形情報のリセット
                selectedShapes.Clear();
                // Everything that still refers to shapes of the disposed building is cleared: the
                // selection list, the canvas shapes, the highlighted IDs, the selected tree nodes
                // and the property grid.
                canvasDraw.Shapes.Clear();
                VisualManager.SelectedIDs.Clear();
                VisualManager.UpdateIDs();
                selectedTreeNodes.Clear();
                pgShape.SelectedObjects = null;

                // 図変更操作を中断
                SetCanvasMode(CanvasMode.Normal);

                // グラフ削除
                graph = null;

                // ツリー削除
                tree = null;

                // 制約集合削除
                constraintCollection = new ConstraintCollection();
                // A fresh, empty constraint collection is handed to the toolbox and the toolbox is
                // reset, so no constraint from the earlier building is left behind.
                constraintToolbox.Collection = constraintCollection;
                constraintToolbox.ResetToolbox();

                // 更新
                UpdateViewer();
                // The viewers are refreshed first, then the tree list is rebuilt, then the shape
                // tree; the shape tree is given null.
                RefreshTreeView();

                RefreshShapeTree(null);
            }
        }

        // 保存
        private void tsbSave_Click(object sender, EventArgs e)
        {
            // 対話フォームを表示する
            if (sfdSave.ShowDialog() == DialogResult.OK)
            {
                // ドキュメント作成
                XmlDocument xml = new XmlDocument();
                // building.Save builds the element inside this document, and that element becomes
                // the document root before the document is written to the chosen path.
                xml.AppendChild(building.Save(xml, sfdSave.FileName));
                xml.Save(sfdSave.FileName);
            }
        }

        // ノード描画
        private void tvShape_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // チェック
            Rectangle bounds = new Rectangle(e.Node.Bounds.Location, TreeNodeSize);

            // 選択状態
            if (selectedShapes.Contains(e.Node.Tag as MassShape))
            {
                // A node whose shape is in selectedShapes gets a highlight background. The check
                // uses selectedShapes and not the tree's own SelectedNode, so every shape in a
                // multi-selection is drawn as selected.
                using (Brush bgBrush = new SolidBrush(SystemColors.Highlight))
                {
                    e.Graphics.FillRectangle(bgBrush, bounds);
                }
            }

            // サムネイル描画
            MassShape shape = e.Node.Tag as MassShape;
            // Each node draws a thumbnail of its shape instead of text, which is why new nodes are
            // added with empty text.
            shape.DrawThumbnail(e.Graphics, bounds, tvShape.Font);

            // フォーカス
            if ((e.State & TreeNodeStates.Focused) != 0)
            {
                using (Pen p = new Pen(Color.Black))
                {
                    p.DashStyle = DashStyle.Dot;
                    Rectangle rect = bounds;
                    // Graphics.DrawRectangle covers Width+1 by Height+1 pixels, so the size is cut
                    // by one to keep the dotted focus outline inside the node box.
                    rect.Size = new Size(rect.Width - 1, rect.Height - 1);
                    e.Graphics.DrawRectangle(p, rect);
                }
            }
        }

        // 今編集図形
        private MassShape CurrentShape
        {
            get
            {
                // Gives the shape added to the selection most recently, or null when nothing is
                // selected. Ctrl and Shift clicks append to the list, so this is the shape the
                // user touched last.
                if (selectedShapes.Count == 0)
                {
                    return null;
                }
                else
                {
                    return (selectedShapes.Last() as MassShape);
                }
            }
        }

        // ノード選択
        private void tvShape_MouseDown(object sender, MouseEventArgs e)
        {
            // クリック位置にノードがあるか
            TreeNode t = tvShape.GetNodeAt(e.X, e.Y);
            // A click counts as a node click only inside the TreeNodeSize box that starts at the
            // node's location. A click anywhere else falls through and clears the tree selection.
            if (t != null)
            {
                // チェック領域
                Rectangle bounds = t.Bounds;
                // Example: with a TreeNodeSize 64 wide, a click 70 pixels right of a node's left
                // edge misses the box, so it deselects even though GetNodeAt found a node.
                if (new Rectangle(bounds.Location, TreeNodeSize).Contains(e.X, e.Y))
                {
                    // 強制選択
                    if (tvShape.SelectedNode == t)
                    {
                        // The TreeView does not raise AfterSelect when the node being selected is
                        // already selected, so the handler is called directly. This lets a
                        // Ctrl-click on the current node take it out of the selection.
                        tvShape_AfterSelect(tvShape, new TreeViewEventArgs(t));

                    }
                    // 選択
                    else
                    {
                        // Assigning a different node raises AfterSelect, which updates
                        // selectedShapes. The return then skips the deselect below.
                        tvShape.SelectedNode = t;
                    }
                    return;
                }
            }

            // 外部領域クリック
            tvShape.SelectedNode = null;
        }

        // ノード選択
        private void tvShape_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // 選択状態更新
            if (tvShape.SelectedNode != null)
            {
                // 複数選択
                if (Control.ModifierKeys == Keys.Control)
                {
                    // Ctrl toggles membership. Ctrl-clicking a shape that is already selected
                    // removes it; Ctrl-clicking any other shape appends it, which makes it
                    // CurrentShape.
                    if (selectedShapes.Contains(tvShape.SelectedNode.Tag as MassShape))
                    {
                        selectedShapes.Remove(tvShape.SelectedNode.Tag as MassShape);
                    }
                    else
                    {
                        selectedShapes.Add(tvShape.SelectedNode.Tag as MassShape);
                    }
                }
                // Shift選択
                else if (Control.ModifierKeys == Keys.Shift && selectedShapes.Count > 0)
                {
                    // 前回の選択のインデックス
                    int last = -1;
                    // The anchor for a Shift range is the node of the most recently selected
                    // shape. If that shape has no node, last stays -1, and a downward range then
                    // starts at node 0.
                    for (int i = 0; i < tvShape.Nodes.Count; ++i)
                    {
                        if ((tvShape.Nodes[i].Tag as MassShape) == selectedShapes.Last())
                        {
                            last = i;
                            break;
                        }
                    }

                    // このインデックス
                    int current = tvShape.Nodes.IndexOf(tvShape.SelectedNode);

                    // Shiftで選択した範囲の図形のリスト
                    if (last < current) // 下に
                    {
                        // Downward range: with the anchor at node 2 and a click on node 5, nodes
                        // 3, 4 and 5 are appended in that order, so node 5 becomes the new last
                        // shape. Shapes already selected are not added again.
                        for (int i = last + 1; i <= current; ++i)
                        {
                            if (!selectedShapes.Contains(tvShape.Nodes[i].Tag as MassShape))
                            {
                                selectedShapes.Add(tvShape.Nodes[i].Tag as MassShape);
                            }
                        }
                    }
                    else if (current < last)  // 上に
                    {
                        // Upward range: with the anchor at node 5 and a click on node 2, nodes 4,
                        // 3 and 2 are appended, so the clicked node 2 ends up last. When current
                        // equals last, nothing is added.
                        for (int i = last - 1; i >= current; --i)
                        {
                            if (!selectedShapes.Contains(tvShape.Nodes[i].Tag as MassShape))
                            {
                                selectedShapes.Add(tvShape.Nodes[i].Tag as MassShape);
                            }
                        }
                    } 
                }
                // 普通の選択
                else
                {
                    // A plain click replaces the whole selection with the clicked shape.
                    selectedShapes.Clear();
                    selectedShapes.Add(tvShape.SelectedNode.Tag as MassShape);
                }

                // 編集図形セット
                canvasDraw.Shapes.Clear();
                // The canvas gets the whole selection in selection order.
                canvasDraw.Shapes.AddRange(selectedShapes);
            }
            else
            {
                selectedShapes.Clear();
                canvasDraw.Shapes.Clear();
            }

            // 表示だけチェックしてきたところの補正
            if (selectedShapes.Count > 0)
            {
                // The tree's selected node is moved onto the node of the last selected shape.
                // After a Ctrl-click removes a shape, the tree's cursor then points at a shape
                // that is still selected, or at nothing.
                foreach (TreeNode t in tvShape.Nodes)
                {
                    if (t.Tag as MassShape == selectedShapes.Last())
                    {
                        // The handler is detached while SelectedNode is assigned. Otherwise the
                        // assignment would raise AfterSelect again and run this selection logic a
                        // second time on a click that did not happen.
                        tvShape.AfterSelect -= tvShape_AfterSelect;
                        tvShape.SelectedNode = t;
                        tvShape.AfterSelect += tvShape_AfterSelect;
                        break;
                    }
                }
            }
            else
            {
                tvShape.AfterSelect -= tvShape_AfterSelect;
                tvShape.SelectedNode = null;
                tvShape.AfterSelect += tvShape_AfterSelect;
            }

            // 選択IDのセット
            VisualManager.SelectedIDs.Clear();
            // The viewer highlight IDs are rebuilt from scratch, so they always match
            // selectedShapes after this handler.
            foreach (MassShape shape in selectedShapes)
            {
                VisualManager.SelectedIDs.Add(shape.ID);
            }
            VisualManager.UpdateIDs();

            // プロパティ
            pgShape.SelectedObjects = selectedShapes.ToArray();

            // ツリー表示更新
            tvShape.Invalidate();

            // 更新
            UpdateViewer();
        }

        // ノードチェック
        private void tvShape_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // 表示状態
            VisualManager.GetStyle((e.Node.Tag as MassShape).ID).Visible = e.Node.Checked;

            // 更新
            UpdateViewer();
        }

        // 上下矢印押下
        private void tvShape_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // 上
            if (e.KeyData == Keys.Up)
            {
                // 選択インデックス
                List<int> indices = new List<int>();
                // Up folds a multi-selection into the topmost selected node, by tree order. With
                // nothing selected the key does nothing.
                for (int i = 0; i < tvShape.Nodes.Count; ++i)
                {
                    if (selectedShapes.Contains(tvShape.Nodes[i].Tag as MassShape))
                    {
                        indices.Add(i);
                    }
                }
                if (indices.Count == 0) return;

                // 一番上を選択
                int topIndex = indices.First();
                // Assigning SelectedNode may raise AfterSelect, but the lines after it overwrite
                // the selection with this single shape anyway, and the canvas ends up showing just
                // that shape.
                tvShape.SelectedNode = tvShape.Nodes[topIndex];
                selectedShapes.Clear();
                selectedShapes.Add(tvShape.SelectedNode.Tag as MassShape);
                canvasDraw.Shapes.Clear();
                canvasDraw.Shapes.Add(CurrentShape);
            }
            // 下
            else if (e.KeyData == Keys.Down)
            {
                // 選択インデックス
                List<int> indices = new List<int>();
                for (int i = 0; i < tvShape.Nodes.Count; ++i)
                {
                    if (selectedShapes.Contains(tvShape.Nodes[i].Tag as MassShape))
                    {
                        indices.Add(i);
                    }
                }
                if (indices.Count == 0) return;

                // 一番下を選択
                int bottomIndex = indices.Last();
                // Down does the same as Up, but keeps the bottommost selected node.
                tvShape.SelectedNode = tvShape.Nodes[bottomIndex];
                selectedShapes.Clear();
                selectedShapes.Add(tvShape.SelectedNode.Tag as MassShape);
                canvasDraw.Shapes.Clear();
                canvasDraw.Shapes.Add(CurrentShape);
            }
        }

        // 図形プロパティ値変更
        private void pgShape_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // 前回の図形とらいぶらりキャッシュを削除
            if (undoBuilding != null) undoBuilding.Dispose();

            // キャッシュ生成
            // The grid raises this after writing the new value, so the edited shapes of the
            // snapshot get the old value back; the grid reports none (null) for values that
            // several selected shapes did not share.
            undoBuilding = building.Clone() as MassBuilding;
            // The snapshot shape is found by position: the index of the edited shape in
            // building.Shapes picks its clone in undoBuilding. This relies on Clone keeping shape
            // order.
            if (e.OldValue != null)
                foreach (MassShape shape in pgShape.SelectedObjects.OfType<MassShape>())
                    e.ChangedItem.PropertyDescriptor.SetValue(undoBuilding.Shapes[building.Shapes.IndexOf(shape)], e.OldValue);

            // 更新
            UpdateViewer();

            // ツリー表示更新
            tvShape.Invalidate();
        }

        // 更新
        public void UpdateViewer()
        {
            // マスをを描画
            pcMass.Invalidate();

            // 3D描画の更新
            building.Dispose3DRendering();
            // The 3D data of the current building is thrown away and rebuilt on the viewer's
            // device on every update, so any change to a shape shows up in the 3D view.
            building.Create3DRendering(d3dvMass.Device);

            // 3D描画の更新
            foreach (MassBuilding building in allBuildings)
            {
                // Inside this loop, building is the loop variable and not the field, so each
                // building in allBuildings gets its 3D data rebuilt too.
                building.Dispose3DRendering();
                building.Create3DRendering(d3dvMass.Device);
            }            

            // The 3D view is repainted only after all rebuilds are done, followed by the two graph
            // canvases.
            d3dvMass.Invalidate();

            // グラフ描画
            pcGraph.Invalidate();

            pcHierarchyGraph.Invalidate();
        }

        // 図全表示ボタン
        private void tsbShowAll_Click(object sender, EventArgs e)
        {
            // The show-all state comes from the toolbar button's Checked value, and a full redraw
            // follows.
            VisualManager.ShowAll = tsbShowAll.Checked;
            UpdateViewer();
        }

        // 図形追加
        protected void AddShape(MassShapeType type)
        {
            // キャッシュ生成
            if (undoBuilding != null) undoBuilding.Dispose();
            // The snapshot is taken before the new shape is added, so it holds the building as it
            // was without that shape.
            undoBuilding = building.Clone() as MassBuilding;

            // オブジェクトの生成
            MassShape shape = MassShape.Create(type);
            building.AddShape(shape, false);

            // ツリーID追加
            tvShape.BeginUpdate();
            TreeNode t = tvShape.Nodes.Add(string.Empty);
            t.Tag = shape;
            t.Checked = true;
            // The node is added inside BeginUpdate/EndUpdate and then selected. Selecting it
            // raises AfterSelect, which puts the new shape on the canvas before SetCanvasMode,
            // since that method returns early for Edit while the canvas has no shape.
            tvShape.EndUpdate();

            // 追加した図形を選択
            tvShape.SelectedNode = t;

            // 図編集開始
            SetCanvasMode(CanvasMode.Edit);

            // 最後に追加した図形種
            LastAddedShape = type;
        }

        // 最後に追加した図形で
        private void tssbAdd_ButtonClick(object sender, EventArgs e)
        {
            // The split button's main face repeats the shape type that AddShape stored last.
            AddShape(LastAddedShape);
        }

        // 四角形追加
        private void tsmiAddRectangle_Click(object sender, EventArgs e)
        {
            AddShape(MassShapeType.Rectangle);
        }

        // 三角形追加
        private void tsmiAddGeneralTriangle_Click(object sender, EventArgs e)
        {
            AddShape(MassShapeType.GeneralTriangle);
        }

        // 直角二等辺三角形追加
        private void tsmiRightTriangle_Click(object sender, EventArgs e)
        {
            AddShape(MassShapeType.RightTriangle);
        }

        // 平行四辺形追加
        private void tsmiAddParallelogram_Click(object sender, EventArgs e)
        {
            AddShape(MassShapeType.Parallelogram);
        }

        // ひし形追加
        private void tsmiRhombus_Click(object sender, EventArgs e)
        {
            AddShape(MassShapeType.Rhombus);
        }

        // 正方形追加
        private void tsmiSquare_Click(object sender, EventArgs e)
        {
            AddShape(MassShapeType.Square);
        }

        // 正三角形追加
        private void tsmiEquilateralTriangle_Click(object sender, EventArgs e)
        {
            AddShape(MassShapeType.EquilateralTriangle);
        }

        // 図形削除
        private void tsbRemove_Click(object sender, EventArgs e)
        {
            // 選択中の図形を削除
            if (CurrentShape != null)
            {
                // キャッシュ生成
                if (undoBuilding != null) undoBuilding.Dispose();
                // The snapshot holds the building with all the selected shapes still in it, so one
                // undo step covers a multi-shape delete.
                undoBuilding = building.Clone() as MassBuilding;

                // ビルから除去
                List<MassShape> tempShape = new List<MassShape>(selectedShapes);
                // The shapes are removed from a copy of the selection, so that later changes to
                // selectedShapes cannot shift which shapes the loop visits.
                for (int i = 0; i < selectedShapes.Count; ++i)
                {
                    building.RemoveShape(tempShape[i]);
                }

                // ツリーから除去
                tvShape.BeginUpdate();
                for (int i = 0; i < tvShape.Nodes.Count; ++i)
                {
                    if (tempShape.Contains(tvShape.Nodes[i].Tag as MassShape))
                    {
                        tvShape.Nodes.Remove(tvShape.Nodes[i]);
                        // Removing node i moves the next node into slot i, so i is stepped back to
                        // look at that slot again instead of skipping it.
                        i--;
                    }
                }
                tvShape.EndUpdate();

                // 選択カーソルが残ってしまうので反選択
                tvShape.SelectedNode = null;

                // 選択リスト削除
                selectedShapes.Clear();

                // 図編集中断
                SetCanvasMode(CanvasMode.Normal);
            }
        }

        // キャンバスモード変更
        protected void SetCanvasMode(CanvasMode mode)
        {
            // 図形が選択されていない場合は何もしない
            if ((canvasDraw.Shape == null && mode != CanvasMode.Normal) &&
                (mode != CanvasMode.RefEdit || building.Bitmap == null))
            {
                // Normal always passes. Edit needs a shape on the canvas. RefEdit passes with
                // either a shape or a reference bitmap. Example: no shape with a bitmap loaded
                // lets RefEdit start but returns early for Edit.
                return;
            }

            // 前のモードの終了処理
            switch (CurrentCanvasMode)
            {
                // 図の編集
                case CanvasMode.Edit:
                    // The old mode is always closed before the new one opens, so EditEnd or
                    // RefEditEnd runs even when the same mode is chosen again.
                    canvasDraw.EditEnd();
                    break;

                // 参照画像の編集
                case CanvasMode.RefEdit:
                    canvasDraw.RefEditEnd();
                    break;
            }

            // Both mode buttons are cleared first and only the button of the new mode is checked
            // again, which keeps the two buttons from showing at once.
            tsbEdit.Checked = false;
            tsbResizeRef.Checked = false;

            // 新しいモードの開始処理
            switch (mode)
            {
                // 図の編集
                case CanvasMode.Edit:
                    tsbEdit.Checked = true;
                    canvasDraw.EditBegin();
                    break;

                // 参照画像の編集
                case CanvasMode.RefEdit:
                    tsbResizeRef.Checked = true;
                    canvasDraw.RefEditBegin();
                    break;

                // 通常
                case CanvasMode.Normal:
                    break;

            }

            // モードを変更
            CurrentCanvasMode = mode;

            // 更新
            UpdateViewer();
        }

        // 編集モードボタン
        private void tsbEdit_Click(object sender, EventArgs e)
        {
            // 通常モードに
            if (tsbEdit.Checked)
            {
                // The button's Checked state still shows the old mode here, so a checked button
                // means editing is on and the click turns it off.
                SetCanvasMode(CanvasMode.Normal);
            }
            // 編集モードに
            else
            {
                SetCanvasMode(CanvasMode.Edit);
            }
        }

        // キャンバスへのマウスダウン
        private void pcMass_MouseDownCanvas(object sender, MouseCanvasEventArgs e)
        {
            switch (CurrentCanvasMode)
            {
                // 編集
                case CanvasMode.Edit:
                    // 前回のキャッシュを復元
                    if (restoreBuilding != null) restoreBuilding.Dispose();
                    // The snapshot from the last change moves to restoreBuilding and a new one is
                    // taken. Only the mouse-up decides which of the two survives.
                    restoreBuilding = undoBuilding;

                    // キャッシュを生成
                    undoBuilding = building.Clone() as MassBuilding;

                    // 編集開始
                    canvasDraw.EditDown(e.Location);
                    break;

                // 参照画像の編集
                case CanvasMode.RefEdit:
                    // 前回のキャッシュを復元
                    if (restoreBuilding != null) restoreBuilding.Dispose();
                    // The reference-image drag uses the same two-snapshot handling as shape
                    // editing.
                    restoreBuilding = undoBuilding;

                    // キャッシュを生成
                    undoBuilding = building.Clone() as MassBuilding;

                    // 編集開始
                    canvasDraw.RefEditDown(e.Location);
                    break;
            }
        }

        // キャンバスへのマウスムーブ
        private void pcMass_MouseMoveCanvas(object sender, MouseCanvasEventArgs e)
        {
            switch (CurrentCanvasMode)
            {
                // 図の編集
                case CanvasMode.Edit:
                    canvasDraw.EditMove(e.Location);
                    break;

                // 参照画像の編集
                case CanvasMode.RefEdit:
                    canvasDraw.RefEditMove(e.Location);
                    break;
            }
        }

        // キャンバスへのマウスアップ
        private void pcMass_MouseUpCanvas(object sender, MouseCanvasEventArgs e)
        {
            switch (CurrentCanvasMode)
            {
                // 図の編集
                case CanvasMode.Edit:
                    // If EditUp reports a change, undoBuilding, taken at mouse-down, is the state
                    // before this drag, and the older snapshot is dropped. If nothing changed, the
                    // fresh snapshot is dropped and the older one comes back. A plain click then
                    // does not use up the undo state.
                    if (canvasDraw.EditUp())
                    {
                        // 変更があるので、前回のキャッシュを削除
                        if (restoreBuilding != null) restoreBuilding.Dispose();
                        restoreBuilding = null;
                    }
                    else
                    {
                        // 変更がないのでキャッシュを読み戻す
                        if (undoBuilding != null) undoBuilding.Dispose();
                        undoBuilding = restoreBuilding;
                        restoreBuilding = null;
                    }

                    // The 3D data is rebuilt only when the canvas says the edit needs it, but the
                    // 3D view is repainted either way.
                    if (canvasDraw.NeedCreate3D)
                    {
                        building.Dispose3DRendering();
                        building.Create3DRendering(d3dvMass.Device);
                    }
                    d3dvMass.Invalidate();
                    break;

                // 参照画像の編集
                case CanvasMode.RefEdit:
                    // Same outcome handling as Edit, but without touching the 3D data.
                    if (canvasDraw.RefEditUp())
                    {
                        // 変更があるので、前回のキャッシュを削除
                        if (restoreBuilding != null) restoreBuilding.Dispose();
                        restoreBuilding = null;
                    }
                    else
                    {
                        // 変更がないのでキャッシュを読み戻す
                        if (undoBuilding != null) undoBuilding.Dispose();
                        undoBuilding = restoreBuilding;
                        restoreBuilding = null;
                    }
                    break;
            }
        }

        // ESCキー
        private void pcMass_EscapePress(object sender, EventArgs e)
        {
            switch (CurrentCanvasMode)
            {
                // 図の編集
                case CanvasMode.Edit:
                    // Escape goes to the canvas for the current mode. Edit mode may also need the
                    // 3D data rebuilt. Escape does not touch undoBuilding or restoreBuilding.
                    canvasDraw.EditEscape();
                    if (canvasDraw.NeedCreate3D)
                    {
                        building.Dispose3DRendering();
                        building.Create3DRendering(d3dvMass.Device);
                        d3dvMass.Invalidate();
                    }
                    break;

                // 参照画像の編集
                case CanvasMode.RefEdit:
                    canvasDraw.RefEditEscape();
                    break;
            }
        }

        // グリッド表示
        private void tsbShowGrid_Click(object sender, EventArgs e)
        {
            // 更新
            UpdateViewer();
        }

        // グリッドスナップ
        private void tsmiSnapGrid_Click(object sender, EventArgs e)
        {
            if (tsmiSnapGrid.Checked)
            {
                // The three snap menu items act as a radio group: checking one unchecks the other
                // two, and unchecking the active one sets the snap mode to None.
                canvasDraw.CurrentSnapMode = CanvasSnapMode.Grid;

                // 他を外す
                tsmiSnapPoint.Checked = false;
                tsmiSnapLine.Checked = false;
            }
            else
            {
                canvasDraw.CurrentSnapMode = CanvasSnapMode.None;
            }
        }

        // 点スナップ
        private void tsmiSnapPoint_Click(object sender, EventArgs e)
        {
            if (tsmiSnapPoint.Checked)
            {
                canvasDraw.CurrentSnapMode = CanvasSnapMode.Point;

                // 他を外す
                tsmiSnapGrid.Checked = false;
                tsmiSnapLine.Checked = false;
            }
            else
            {
                canvasDraw.CurrentSnapMode = CanvasSnapMode.None;
            }
        }

        // 線スナップ
        private void tsmiSnapLine_Click(object sender, EventArgs e)
        {
            if (tsmiSnapLine.Checked)
            {
                canvasDraw.CurrentSnapMode = CanvasSnapMode.Line;

                // 他を外す
                tsmiSnapGrid.Checked = false;
                tsmiSnapPoint.Checked = false;
            }
            else
            {
                canvasDraw.CurrentSnapMode = CanvasSnapMode.None;
            }
        }

        // 参照画像ボタン
        private void tsbImportRef_Click(object sender, EventArgs e)
        {
            // 画像選択
            if (ofdImage.ShowDialog() == DialogResult.OK)
            {
                // 画像読み込み
                building.BitmapFilename = ofdImage.FileName;
                building.BitmapZoom = Settings.DefaultRefImageZoom;
                // The image is centred in the visible area: the world point under the canvas
                // centre minus half the scaled image size. Example: centre at x 100, width 200,
                // zoom 0.5 gives 100 - 100*0.5 = 50. ClientSize / 2 is integer division.
                building.BitmapPosition = new PointF(pcMass.ScreenToX(pcMass.ClientSize.Width / 2) - building.Bitmap.Width / 2 * building.BitmapZoom, pcMass.ScreenToY(pcMass.ClientSize.Height / 2) - building.Bitmap.Height / 2 * building.BitmapZoom);

                // 再描画
                pcMass.Invalidate();
            }
        }

        // 参照画像編集ボタン
        private void tsbResizeRef_Click(object sender, EventArgs e)
        {
            // 通常モードに
            if (tsbResizeRef.Checked)
            {
                // Same toggle logic as the edit button, for reference-image mode.
                SetCanvasMode(CanvasMode.Normal);
            }
            // 編集モードに
            else
            {
                SetCanvasMode(CanvasMode.RefEdit);
            }
        }

        // 参照画像表示ボタン
        private void tsbShowRef_Click(object sender, EventArgs e)
        {
            // 再描画
            pcMass.Invalidate();
        }

        // オプションボタン
        private void tsbOptions_Click(object sender, EventArgs e)
        {
            // オプション設定フォーム
            using (FormOptions form = new FormOptions())
            {
                // After the modal options dialog closes, the grid bitmap is disposed and set to
                // null, so the old grid image is not drawn again, and the views are refreshed.
                form.ShowDialog();

                // グリッドビットマップを削除
                bmpGrid.Dispose();
                bmpGrid = null;

                // 更新
                UpdateViewer();
            }
        }

        // ロックなし
        private void tsmiLockDirectionAll_Click(object sender, EventArgs e)
        {
            // The five lock-direction items work as a radio group: each handler sets the canvas
            // lock and checks only its own item.
            canvasDraw.LockDirection = CanvasLockDirection.All;

            tsmiLockDirectionAll.Checked = true;
            tsmiLockDirectionHorizontalWorld.Checked = false;
            tsmiLockDirectionVerticalWorld.Checked = false;
            tsmiLockDirectionHorizontalLocal.Checked = false;
            tsmiLockDirectionVerticalLocal.Checked = false;
        }

        // ロック大地に横
        private void tsmiLockDirectionHorizontalWorld_Click(object sender, EventArgs e)
        {
            canvasDraw.LockDirection = CanvasLockDirection.HorizontalWorld;

            tsmiLockDirectionAll.Checked = false;
            tsmiLockDirectionHorizontalWorld.Checked = true;
            tsmiLockDirectionVerticalWorld.Checked = false;
            tsmiLockDirectionHorizontalLocal.Checked = false;
            tsmiLockDirectionVerticalLocal.Checked = false;
        }

        // ロック大地に縦
        private void tsmiLockDirectionVerticalWorld_Click(object sender, EventArgs e)
        {
            canvasDraw.LockDirection = CanvasLockDirection.VerticalWorld;

            tsmiLockDirectionAll.Checked = false;
            tsmiLockDirectionHorizontalWorld.Checked = false;
            tsmiLockDirectionVerticalWorld.Checked = true;
            tsmiLockDirectionHorizontalLocal.Checked = false;
            tsmiLockDirectionVerticalLocal.Checked = false;
        }

        // ロック局所に横
        private void tsmiLockDirectionHorizontalLocal_Click(object sender, EventArgs e)
        {
            canvasDraw.LockDirection = CanvasLockDirection.HorizontalLocal;

            tsmiLockDirectionAll.Checked = false;
            tsmiLockDirectionHorizontalWorld.Checked = false;
            tsmiLockDirectionVerticalWorld.Checked = false;
            tsmiLockDirectionHorizontalLocal.Checked = true;
            tsmiLockDirectionVerticalLocal.Checked = false;
        }

        // ロック局所に縦
        private void tsmiLockDirectionVerticalLocal_Click(object sender, EventArgs e)
        {
            canvasDraw.LockDirection = CanvasLockDirection.VerticalLocal;

            tsmiLockDirectionAll.Checked = false;
            tsmiLockDirectionHorizontalWorld.Checked = false;
            tsmiLockDirectionVerticalWorld.Checked = false;
            tsmiLockDirectionHorizontalLocal.Checked = false;
            tsmiLockDirectionVerticalLocal.Checked = true;
        }

        // 上へ移動
        private void tsbMoveUp_Click(object sender, EventArgs e)
        {
            // Collects the tree indices of the selected shapes in ascending order. The swaps below
            // use them as indices into building.Shapes, so tree node i has to match
            // building.Shapes[i].
            List<int> indices = new List<int>();
            for (int i = 0; i < tvShape.Nodes.Count; ++i)
            {
                if (selectedShapes.Contains(tvShape.Nodes[i].Tag as MassShape))
                {
                    indices.Add(i);
                }
            }

            // 選択中の図形がないまたは先頭の図形の場合は何もしない
            if (indices.Count == 0 || indices.First() == 0) return;

            // 要素入れ替え
            for (int i = 0; i < indices.Count; ++i)
            {
                // Each selected shape moves one slot up, in ascending order, so a block keeps its
                // shape. Example: indices 2 and 3 move to 1 and 2, and the shape that was at 1
                // goes to 3. The guard above keeps index 0 from moving to -1.
                MassShape shape = building.Shapes[indices[i]];
                building.Shapes.RemoveAt(indices[i]);
                building.Shapes.Insert(indices[i] - 1, shape);
            }

            // The tree is refreshed because the list order was changed directly on
            // building.Shapes.
            RefreshTreeView();
        }

        // 下へ移動
        private void tsbMoveDown_Click(object sender, EventArgs e)
        {
            List<int> indices = new List<int>();
            for (int i = 0; i < tvShape.Nodes.Count; ++i)
            {
                if (selectedShapes.Contains(tvShape.Nodes[i].Tag as MassShape))
                {
                    indices.Add(i);
                }
            }

            // 選択中の図形がないまたは最後の図形の場合は何もしない
            if (indices.Count == 0 || indices.Last() == building.Shapes.Count - 1) return;

            // Moving down runs from the highest index to the lowest, the mirror of moving up. This
            // way a shape never moves into the slot of a selected neighbour that has not moved
            // yet. The guard stops a shape in the last slot from being moved past the end.
            for (int i = indices.Count - 1; i >= 0; --i)
            {
                MassShape shape = building.Shapes[indices[i]];
                building.Shapes.RemoveAt(indices[i]);
                building.Shapes.Insert(indices[i] + 1, shape);
            }

            RefreshTreeView();
        }

        private void sw_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Each view control exists only once. The control is taken from its current parent and
            // placed in the sub-window that switched pages, so choosing a view in one window moves
            // it away from any window that showed it before.
            if (e.PageName == "Top View")
            {
                if (pcMass.Parent != null) pcMass.Parent.Controls.Remove(pcMass);
                (sender as SubWindow).SetContent(pcMass);
            }
            else if (e.PageName == "3D View")
            {
                if (d3dvMass.Parent != null) d3dvMass.Parent.Controls.Remove(d3dvMass);
                (sender as SubWindow).SetContent(d3dvMass);
            }
            else if (e.PageName == "Graph")
            {
                if (pcGraph.Parent != null) pcGraph.Parent.Controls.Remove(pcGraph);
                (sender as SubWindow).SetContent(pcGraph);
            }
            else if (e.PageName == "Hierarchy Graph")
            {
                if (pcHierarchyGraph.Parent != null) pcHierarchyGraph.Parent.Controls.Remove(pcHierarchyGraph);
                (sender as SubWindow).SetContent(pcHierarchyGraph);
            }
        }

        // 1ウィンドウ
        private void tsmi1Win_Click(object sender, EventArgs e)
        {
            // One window: all three split containers collapse their second panel and sub-windows 2
            // to 4 are set inactive.
            scMain.Panel2Collapsed = true;
            scLeft.Panel2Collapsed = true;
            scRight.Panel2Collapsed = true;

            sw2.Active = false;
            sw3.Active = false;
            sw4.Active = false;
        }

        // 2ウィンドウ
        private void tsmi2Win_Click(object sender, EventArgs e)
        {
            scMain.Panel2Collapsed = false;
            // The splitter is set to half the space left once the splitter is taken out. Example:
            // width 804 and splitter 4 give 400. The left and right containers split by height in
            // the same way.
            scMain.SplitterDistance = (scMain.Width - scMain.SplitterWidth) / 2;

            scLeft.Panel2Collapsed = true;
            scRight.Panel2Collapsed = true;

            sw2.Active = true;
            sw3.Active = false;
            sw4.Active = false;
        }

        // 3ウィンドウ横
        private void tsmi3Win1_Click(object sender, EventArgs e)
        {
            scMain.Panel2Collapsed = false;
            scMain.SplitterDistance = (scMain.Width - scMain.SplitterWidth) / 2;

            scLeft.Panel2Collapsed = true;
            scRight.Panel2Collapsed = false;
            // This three-window layout opens the right-hand lower pane, so sub-windows 2 and 4 are
            // active.
            scRight.SplitterDistance = (scRight.Height - scRight.SplitterWidth) / 2;

            sw2.Active = true;
            sw3.Active = false;
            sw4.Active = true;
        }

        // 3ウィンドウ横
        private void tsmi3Win2_Click(object sender, EventArgs e)
        {
            scMain.Panel2Collapsed = false;
            scMain.SplitterDistance = (scMain.Width - scMain.SplitterWidth) / 2;

            scLeft.Panel2Collapsed = false;
            scLeft.SplitterDistance = (scLeft.Height - scLeft.SplitterWidth) / 2;
            scRight.Panel2Collapsed = true;

            sw2.Active = true;
            sw3.Active = true;
            sw4.Active = false;
        }

        // 4ウィンドウ
        private void tsmi4Win_Click(object sender, EventArgs e)
        {
            scMain.Panel2Collapsed = false;
            scMain.SplitterDistance = (scMain.Width - scMain.SplitterWidth) / 2;

            scLeft.Panel2Collapsed = false;
            scLeft.SplitterDistance = (scLeft.Height - scLeft.SplitterWidth) / 2;
            scRight.Panel2Collapsed = false;
            scRight.SplitterDistance = (scRight.Height - scRight.SplitterWidth) / 2;

            sw2.Active = true;
            sw3.Active = true;
            sw4.Active = true;
        }

        /// <summary>
        /// Builds a new graph from the current building's shapes, replacing any earlier graph, and
        /// asks the graph canvas to repaint.
        /// </summary>
        private void tsbGenerateGraph_Click(object sender, EventArgs e)
        {
            // 階層グラフの生成
            graph = new ShapeGraph(building);

            // グラフ描画
            pcGraph.Invalidate();
        }

        /// <summary>
        /// Draws nothing until a graph has been generated. The level passed to Render2D is the
        /// combo box text parsed as an integer.
        /// </summary>
        private void pcGraph_Render(object sender, PaintCanvasEventArgs e)
        {
            if (graph != null)
            {
                // 隣接行列など
                graph.Render2D(e.Graphics, int.Parse(tscbLevel.SelectedItem as string));
            }
        }

        /// <summary>
        /// The editor is given the canvas and the current graph on each press, so it picks up a
        /// graph that was generated after the last press.
        /// </summary>
        private void pcGraph_MouseDownCanvas(object sender, MouseCanvasEventArgs e)
        {
            // 選択処理と移動開始処理
            canvasGraphEditor.Canvas = pcGraph;
            canvasGraphEditor.Graph = graph;
            canvasGraphEditor.MouseDown(e.Location);
        }

        /// <summary>
        /// Move and up events go straight to the graph editor with the state that the last
        /// mouse-down set.
        /// </summary>
        private void pcGraph_MouseMoveCanvas(object sender, MouseCanvasEventArgs e)
        {
            canvasGraphEditor.MouseMove(e.Location);
        }

        private void pcGraph_MouseUpCanvas(object sender, MouseCanvasEventArgs e)
        {
            canvasGraphEditor.MouseUp();
        }

		/// <summary>
        /// IDの再生成とpropertyGridの更新
        /// </summary>
        private void tsbRegeneID_Click(object sender, EventArgs e)
        {
            // The property grid is refreshed so it shows the newly generated IDs of the shapes it
            // is displaying.
            building.GeneShapeID();
            pgShape.Refresh();
        }
	}
}
