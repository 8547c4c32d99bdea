/*
 * Lists the variable constraints of a ConstraintCollection and filters them by constraint type and
 * by the types of their two elements, using three combo boxes. Normally the list shows the
 * collection's own constraints. New, with exactly two shapes selected, switches to candidate mode:
 * the collection proposes constraints for that pair, and Add moves chosen ones into the
 * collection. Symmetry appends candidates for a third selected shape after the pair candidates,
 * and Finish returns to the collection list. Every rebuild of the list goes through RefreshList,
 * which clears CurrentContraint and raises SelectedConstraintChanged. Collection and
 * SelectedShapes must be set before the form loads or New is pressed.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using ProceduralMass.Mass;
using ProceduralMass.Constraint;

namespace ProceduralMass.Editor
{
    public partial class ConstraintToolbox : Form
    {
        public ConstraintToolbox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// While true, the combo-box SelectedIndexChanged handlers return at once, so index changes
        /// made in code do not cascade into other handlers or trigger extra refreshes.
        /// </summary>
        private bool cbbIndexChange=false;
        private void ConstraintToolbox_Load(object sender, EventArgs e)
        {
            // The guard is raised before the indices are set, so the handlers stay silent and the
            // list is built only once, below.
            cbbIndexChange = true;
            cbbType.SelectedIndex = 0;
            cbbType1.SelectedIndex = 0;
            cbbType2.SelectedIndex = 0;
            cbbIndexChange = false;

            RefreshList(Collection.VariableConstraints);
        }
        public bool ParentClose { get; set; }
        /// <summary>
        /// Unless the owner is closing it, the close is cancelled and the form is hidden instead.
        /// It also leaves candidate mode, so it reopens showing the collection.
        /// </summary>
        private void ConstraintToolbox_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!ParentClose)
            {
                e.Cancel = true;
                btnFinish_Click(btnFinish, EventArgs.Empty);
                this.Hide();
            }
        }

        public ConstraintCollection Collection { get; set; }
        public List<MassShape> SelectedShapes { get; set; }

        public ElementType Element1Type { get; protected set; }
        public ElementType Element2Type { get; protected set; }
        public int Element1Index { get; protected set; }
        public int Element2Index { get; protected set; }

        MassShape Shape1;
        MassShape Shape2;
        /// <summary>
        /// Number of pair candidates at the front of Candidates. Entries from this index onward are
        /// symmetry candidates, which btnSymmetry_Click replaces.
        /// </summary>
        int CandidateNumber;

        List<VariableConstraint> Candidates;

        private void btnNew_Click(object sender, EventArgs e)
        {
            if (SelectedShapes.Count == 2)
            {
                btnSymmetry.Visible = true;
                btnAdd.Visible = true;
                btnFinish.Visible = true;

                btnNew.Enabled = false;

                Shape1 = SelectedShapes[0];
                Shape2 = SelectedShapes[1];

                // These assignments are not guarded, so the filter handlers may run here and
                // refresh the old list. The list is rebuilt from the candidates just below.
                cbbType.SelectedIndex = 0;
                cbbType1.SelectedIndex = 0;
                cbbType2.SelectedIndex = 0;

                Candidates = Collection.FindNewVariableConstraint(Shape1, Shape2);
                CandidateNumber = Candidates.Count;

                RefreshList(Candidates);

                // Colours element filter 1 with the first shape's colour and filter 2 with the
                // second's.
                cbbType1.ForeColor = Shape1.Color;
                cbbType2.ForeColor = Shape2.Color;
            }
        }

        private void btnSymmetry_Click(object sender, EventArgs e)
        {
            // Symmetry needs exactly one selected shape, the third. Earlier symmetry candidates
            // are cut off first, so pressing again replaces them rather than piling them up. For
            // example, with 5 pair and 3 symmetry candidates, RemoveRange(5, 3) keeps only the
            // pair candidates.
            if (SelectedShapes.Count == 1)
            {
                Candidates.RemoveRange(CandidateNumber, Candidates.Count - CandidateNumber);
                Candidates.AddRange(Collection.FindNewVariableConstraint(Shape1, Shape2, SelectedShapes[0]));
                RefreshList(Candidates);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (lbConstraint.SelectedItem != null)
            {
                Collection.VariableConstraints.Add(lbConstraint.SelectedItem as VariableConstraint);
                int candidateIndex = Candidates.IndexOf(lbConstraint.SelectedItem as VariableConstraint);
                // Keeps CandidateNumber on the pair/symmetry boundary. With CandidateNumber 5,
                // adding the candidate at index 2 makes it 4, and after the Remove the symmetry
                // candidates start at index 4.
                if (candidateIndex >= 0 && candidateIndex < CandidateNumber) CandidateNumber--;
                Candidates.Remove(lbConstraint.SelectedItem as VariableConstraint);
                // Called without a list, so the view stays on Candidates and keeps the current
                // filters.
                RefreshList();
            }
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            btnSymmetry.Visible = false;
            btnAdd.Visible = false;
            btnFinish.Visible = false;

            btnNew.Enabled = true;

            RefreshList(Collection.VariableConstraints);

            cbbType1.ForeColor = this.ForeColor;
            cbbType2.ForeColor = this.ForeColor;
        }

        public VariableConstraintType ConstraintType { get; set; }

        /// <summary>
        /// The index of cbbType equals the VariableConstraintType value plus 1, as RefreshList
        /// assumes. Parallel, Orthogonal and SameSize lock both element filters to Line. KeepSide
        /// locks them to Line and Point. All and Alignment leave both free. Symmetry frees only
        /// element 1.
        /// </summary>
        private void cbbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbbIndexChange) return;

            cbbIndexChange = true;

            switch (cbbType.SelectedIndex)
            { 
                case 0://all
                case 4://alignment
                    cbbType1.SelectedIndex = 0;
                    cbbType1.Enabled = true;
                    cbbType2.SelectedIndex = 0;
                    cbbType2.Enabled = true;
                    break;
                case 1://parallel
                case 2://orthogonal
                case 5://samesize
                    cbbType1.SelectedIndex = 1;
                    cbbType1.Enabled = false;
                    cbbType2.SelectedIndex = 1;
                    cbbType2.Enabled = false;
                    break;
                case 3:
                    cbbType1.SelectedIndex = 1;
                    cbbType1.Enabled = false;
                    cbbType2.SelectedIndex = 2;
                    cbbType2.Enabled = false;
                    break;
                case 6:
                    cbbType1.SelectedIndex = 0;
                    cbbType1.Enabled = true;
                    cbbType2.SelectedIndex = 0;
                    cbbType2.Enabled = false;
                    break;
            }

            cbbIndexChange = false;

            RefreshList();
        }

        private void cbbType1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbbIndexChange) return;

            cbbIndexChange = true;

            // Under Symmetry, the disabled element 2 filter mirrors element 1.
            if (cbbType.SelectedIndex == 6)
                cbbType2.SelectedIndex = cbbType1.SelectedIndex;

            cbbIndexChange = false;

            RefreshList();
        }

        private void cbbType2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbbIndexChange) return;

            RefreshList();
        }

        /// <summary>
        /// Rebuilds the list box from currentList. In any filter, index 0 means no filter, and
        /// element filters apply only while their combo box is enabled. Alignment and Symmetry
        /// compare their own element types, offset by 1. Other constraint types pass element 1 only
        /// as Line (1). For element 2, Symmetry always passes, KeepSide passes only as Point (2),
        /// and the others only as Line. For example, with cbbType1 set to Point, a Parallel
        /// constraint is skipped.
        /// </summary>
        private void RefreshList()
        {
            lbConstraint.BeginUpdate();
            lbConstraint.Items.Clear();

            foreach (var c in currentList)
            {
                if (cbbType.SelectedIndex > 0 && (int)c.ConstraintType + 1 != cbbType.SelectedIndex)
                    continue;
                if (cbbType1.Enabled && cbbType1.SelectedIndex > 0)
                {
                    switch (c.ConstraintType)
                    {
                        case VariableConstraintType.Alignment:
                            if ((int)(c as AlignmentConstraint).Element1Type + 1 != cbbType1.SelectedIndex)
                                continue;
                            break;
                        case VariableConstraintType.Symmetry:
                            if ((int)(c as SymmetryConstraint).Element12Type + 1 != cbbType1.SelectedIndex)
                                continue;
                            break;
                        default:
                            if (cbbType1.SelectedIndex != 1)
                                continue;
                            break;
                    }
                }
                if (cbbType2.Enabled && cbbType2.SelectedIndex > 0)
                {
                    switch (c.ConstraintType)
                    {
                        case VariableConstraintType.Symmetry:
                            break;
                        case VariableConstraintType.KeepSide:
                            if (cbbType2.SelectedIndex != 2)
                                continue;
                            break;
                        case VariableConstraintType.Alignment:
                            if ((int)(c as AlignmentConstraint).Element2Type + 1 != cbbType2.SelectedIndex)
                                continue;
                            break;
                        default:
                            if (cbbType2.SelectedIndex != 1)
                                continue;
                            break;
                    }
                }

                lbConstraint.Items.Add(c);
            }

            lbConstraint.EndUpdate();

            // Clearing the items drops the selection, so the current constraint is reset and
            // listeners are told.
            CurrentContraint = null;
            if (selectedConstraintChanged != null) selectedConstraintChanged(this, EventArgs.Empty);
        }

        private List<VariableConstraint> currentList;
        private void RefreshList(List<VariableConstraint> list)
        {
            currentList = list;
            RefreshList();
        }

        /// <summary>
        /// The list box is owner-drawn with fixed 64-pixel rows, and each constraint draws its own
        /// thumbnail. A negative index arrives when there is no item to draw.
        /// </summary>
        private void lbConstraint_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;

            e.DrawBackground();

            var vc = lbConstraint.Items[e.Index] as VariableConstraint;
            vc.DrawThumbnail(e.Graphics, e.Bounds, e.Font);
            e.DrawFocusRectangle();
        }

        public VariableConstraint CurrentContraint { get; protected set; }
        private void lbConstraint_SelectedIndexChanged(object sender, EventArgs e)
        {
            CurrentContraint = lbConstraint.SelectedItem as VariableConstraint;
            if (selectedConstraintChanged != null) selectedConstraintChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Backing delegate for the event, so the class can invoke it directly.
        /// </summary>
        private EventHandler<EventArgs> selectedConstraintChanged;
        public event EventHandler<EventArgs> SelectedConstraintChanged
        {
            add
            {
                selectedConstraintChanged += value;
            }
            remove
            {
                selectedConstraintChanged -= value;
            }
        }

        /// <summary>
        /// Removes the selected constraint from the collection, then rebuilds whichever list is
        /// shown.
        /// </summary>
        private void tsmiDelete_Click(object sender, EventArgs e)
        {
            if (lbConstraint.SelectedItem != null)
            {
                Collection.VariableConstraints.Remove(lbConstraint.SelectedItem as VariableConstraint);
                RefreshList();
            }
        }

        /// <summary>
        /// Drops the candidate state and returns to showing the collection. btnFinish_Click
        /// rebuilds the list and hides the candidate buttons.
        /// </summary>
        public void ResetToolbox()
        {
            Candidates = null;
            CandidateNumber = 0;
            currentList = Collection.VariableConstraints;
            btnFinish_Click(btnFinish, EventArgs.Empty);
        }
    }
}
