using System.Drawing;
using System.Windows.Forms;

namespace Power_BI_Helper_Application
{
    /// <summary>
    /// A small window that shows the progress of a long task in a given number of steps, and its
    /// closing message once the task is done.
    /// </summary>
    public class Progress : Form
    {
        private Label lblText;
        private ProgressBar pbSteps;
        private Button btnClose;

        public Progress(int steps, string text)
        {
            Text = "Power BI Helper";
            ClientSize = new Size(420, 110);
            StartPosition = FormStartPosition.CenterScreen;
            lblText = new Label { Text = text, Dock = DockStyle.Top, Height = 30, Name = "lblText" };
            pbSteps = new ProgressBar { Maximum = steps, Dock = DockStyle.Top, Height = 24, Name = "pbSteps" };
            btnClose = new Button { Text = "Close", Dock = DockStyle.Bottom, Enabled = false, Name = "btnClose" };
            btnClose.Click += (o, e) => Close();
            Controls.Add(btnClose);
            Controls.Add(pbSteps);
            Controls.Add(lblText);
        }

        public void Increment(int step)
        {
            pbSteps.Increment(step);
        }

        /// <summary>
        /// Fills the bar, shows the message and lets the window be closed.
        /// </summary>
        public void Done(string message)
        {
            pbSteps.Value = pbSteps.Maximum;
            lblText.Text = message;
            btnClose.Enabled = true;
        }
    }
}
