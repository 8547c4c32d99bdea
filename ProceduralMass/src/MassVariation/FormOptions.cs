using System.Windows.Forms;

using ProceduralMass.Common;

namespace ProceduralMass.MassVariation
{
    /// <summary>
    /// Options dialog: edits the program's settings in a property grid. SettingsInstance writes
    /// each value through to Settings as it is entered, so the caller reads the new values once
    /// the dialog is closed.
    /// </summary>
    public partial class FormOptions : Form
    {
        public FormOptions()
        {
            InitializeComponent();
            pgSettings.SelectedObject = new SettingsInstance();
        }
    }
}
