using System;
using System.Windows.Forms;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Modal info box with the add-in's name, its version and the Revit version, taken from the
    /// utilities that the add-in's start created.
    /// </summary>
    public partial class InfoForm : System.Windows.Forms.Form
    {
        public InfoForm()
        {
            InitializeComponent();
            IPitPlatformUtilsMgd utils = PlatformUtilsMgdFactory.GetPlatformUtilsMgd();
            labAddinName.Text = utils.GetActiveAddinName();
            labVersion.Text = "Version " + utils.GetPitISRevitInterfaceVersion();
            labRevitVersion.Text = "Revit " + utils.GetRevitVersion();
        }
    }
}
