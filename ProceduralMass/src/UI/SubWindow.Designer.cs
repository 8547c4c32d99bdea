namespace ProceduralMass.UI
{
    partial class SubWindow
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbPage = new System.Windows.Forms.ComboBox();
            this.pnContent = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // cbPage
            // 
            this.cbPage.Dock = System.Windows.Forms.DockStyle.Top;
            this.cbPage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPage.Name = "cbPage";
            this.cbPage.TabIndex = 0;
            this.cbPage.SelectedIndexChanged += new System.EventHandler(this.cbPage_SelectedIndexChanged);
            // 
            // pnContent
            // 
            this.pnContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnContent.Name = "pnContent";
            // 
            // SubWindow
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnContent);
            this.Controls.Add(this.cbPage);
            this.Name = "SubWindow";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ComboBox cbPage;
        private System.Windows.Forms.Panel pnContent;
    }
}
