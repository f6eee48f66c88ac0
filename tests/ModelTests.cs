using System.Windows.Forms;
using Power_BI_Helper_Application;
using Xunit;

namespace PowerBIHelper.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ConnectListsTheOpenFileAndLoadsItsModel()
        {
            string pbix = TestFiles.Pbix("Sales.pbix", model: TestFiles.Model());
            using (new StandIn("desktop.py", pbix))
            {
                Form1 form = Ui.NewForm();
                Ui.Click(form, "btnModel");
                Ui.Run(() =>
                {
                    Assert.Equal("Sales.pbix", Ui.Get<ComboBox>(form, "cmbModelsList").Text);
                    Assert.Equal("Import", Ui.Get<Label>(form, "lblConnectionMode").Text);
                    Assert.Equal(3, Ui.Get<DataGridView>(form, "dgvTables").Rows.Count);
                    Assert.Equal(2, Ui.Get<DataGridView>(form, "dgvMeasures").Rows.Count);
                    Assert.Equal(2, Ui.Get<DataGridView>(form, "dgvPages").Rows.Count);
                    form.Close();
                });
            }
        }
    }
}
