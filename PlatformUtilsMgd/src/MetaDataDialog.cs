/*
 * Shows a metadata string as a read-only table: SharedParameter.GetMetaDataDataSet turns the
 * string into a DataSet, and the grid is bound to that set's first table.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlatformUtilsMgd
{
    public partial class MetaDataDialog : System.Windows.Forms.Form
    {
        public MetaDataDialog(string metaData)
        {
            InitializeComponent();
            this.Text = UILanguageStrings.GetUiString("UIMD_MetaData");
            this.Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);

            MetaDataGridView.DataSource = SharedParameter.GetMetaDataDataSet(metaData);
            // The DataMember is the first table's name, so the grid displays that table; the
            // DataSet must contain at least one table.
            MetaDataGridView.DataMember = ((System.Data.DataSet)MetaDataGridView.DataSource).Tables[0].TableName;
            MetaDataGridView.ReadOnly = true;
            MetaDataGridView.Refresh();
        }

        private void MetaDataDialog_Load(object sender, EventArgs e)
        {

        }
    }
}
