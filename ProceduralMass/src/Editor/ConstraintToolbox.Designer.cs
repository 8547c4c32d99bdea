namespace ProceduralMass.Editor
{
    partial class ConstraintToolbox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cbbType = new System.Windows.Forms.ComboBox();
            this.cbbType1 = new System.Windows.Forms.ComboBox();
            this.cbbType2 = new System.Windows.Forms.ComboBox();
            this.lbConstraint = new System.Windows.Forms.ListBox();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnSymmetry = new System.Windows.Forms.Button();
            this.cmsConstraint = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsConstraint.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbbType
            // 
            this.cbbType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbType.FormattingEnabled = true;
            this.cbbType.Items.AddRange(new object[] {
            "(All)",
            "Parallel",
            "Orthogonal",
            "KeepSide",
            "Alignment",
            "SameSize",
            "Symmetry"});
            this.cbbType.Location = new System.Drawing.Point(12, 41);
            this.cbbType.Name = "cbbType";
            this.cbbType.Size = new System.Drawing.Size(320, 21);
            this.cbbType.TabIndex = 4;
            this.cbbType.SelectedIndexChanged += new System.EventHandler(this.cbbType_SelectedIndexChanged);
            // 
            // cbbType1
            // 
            this.cbbType1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbType1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbType1.FormattingEnabled = true;
            this.cbbType1.Items.AddRange(new object[] {
            "(All)",
            "Line",
            "Point",
            "LineCenterPoint",
            "ShapeCenterPoint"});
            this.cbbType1.Location = new System.Drawing.Point(12, 68);
            this.cbbType1.Name = "cbbType1";
            this.cbbType1.Size = new System.Drawing.Size(320, 21);
            this.cbbType1.TabIndex = 5;
            this.cbbType1.SelectedIndexChanged += new System.EventHandler(this.cbbType1_SelectedIndexChanged);
            // 
            // cbbType2
            // 
            this.cbbType2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbType2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbType2.FormattingEnabled = true;
            this.cbbType2.Items.AddRange(new object[] {
            "(All)",
            "Line",
            "Point",
            "LineCenterPoint",
            "ShapeCenterPoint"});
            this.cbbType2.Location = new System.Drawing.Point(12, 95);
            this.cbbType2.Name = "cbbType2";
            this.cbbType2.Size = new System.Drawing.Size(320, 21);
            this.cbbType2.TabIndex = 6;
            this.cbbType2.SelectedIndexChanged += new System.EventHandler(this.cbbType2_SelectedIndexChanged);
            // 
            // lbConstraint
            // 
            this.lbConstraint.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbConstraint.ContextMenuStrip = this.cmsConstraint;
            this.lbConstraint.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lbConstraint.FormattingEnabled = true;
            this.lbConstraint.ItemHeight = 64;
            this.lbConstraint.Location = new System.Drawing.Point(12, 122);
            this.lbConstraint.Name = "lbConstraint";
            this.lbConstraint.Size = new System.Drawing.Size(319, 580);
            this.lbConstraint.TabIndex = 7;
            this.lbConstraint.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lbConstraint_DrawItem);
            this.lbConstraint.SelectedIndexChanged += new System.EventHandler(this.lbConstraint_SelectedIndexChanged);
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(12, 12);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(75, 23);
            this.btnNew.TabIndex = 0;
            this.btnNew.Text = "New";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.Location = new System.Drawing.Point(175, 12);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Visible = false;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFinish.Location = new System.Drawing.Point(256, 12);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.TabIndex = 3;
            this.btnFinish.Text = "Finish";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Visible = false;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // btnSymmetry
            // 
            this.btnSymmetry.Location = new System.Drawing.Point(94, 12);
            this.btnSymmetry.Name = "btnSymmetry";
            this.btnSymmetry.Size = new System.Drawing.Size(75, 23);
            this.btnSymmetry.TabIndex = 1;
            this.btnSymmetry.Text = "Symmetry";
            this.btnSymmetry.UseVisualStyleBackColor = true;
            this.btnSymmetry.Visible = false;
            this.btnSymmetry.Click += new System.EventHandler(this.btnSymmetry_Click);
            // 
            // cmsConstraint
            // 
            this.cmsConstraint.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiDelete});
            this.cmsConstraint.Name = "cmsConstraint";
            this.cmsConstraint.Size = new System.Drawing.Size(108, 26);
            // 
            // tsmiDelete
            // 
            this.tsmiDelete.Name = "tsmiDelete";
            this.tsmiDelete.Size = new System.Drawing.Size(152, 22);
            this.tsmiDelete.Text = "Delete";
            this.tsmiDelete.Click += new System.EventHandler(this.tsmiDelete_Click);
            // 
            // ConstraintToolbox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 716);
            this.Controls.Add(this.btnSymmetry);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.lbConstraint);
            this.Controls.Add(this.cbbType2);
            this.Controls.Add(this.cbbType1);
            this.Controls.Add(this.cbbType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ConstraintToolbox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Constraint";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConstraintToolbox_FormClosing);
            this.Load += new System.EventHandler(this.ConstraintToolbox_Load);
            this.cmsConstraint.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox cbbType;
        private System.Windows.Forms.ComboBox cbbType1;
        private System.Windows.Forms.ComboBox cbbType2;
        private System.Windows.Forms.ListBox lbConstraint;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnSymmetry;
        private System.Windows.Forms.ContextMenuStrip cmsConstraint;
        private System.Windows.Forms.ToolStripMenuItem tsmiDelete;
    }
}
