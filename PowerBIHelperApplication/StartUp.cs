/*
 * Builds a small welcome window entirely in code: a padded label filling the client area above a
 * docked Start button, which closes the form on click or Enter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Power_BI_Helper_Application
{
    /// <summary>
    /// The start-up form, shown before the main window while Settings.ShowStartup is set.
    /// </summary>
    public class StartUp : Form
    {
        private Button btnStart;

        public StartUp()
        {
            Text = "Power BI Helper";
            ClientSize = new Size(480, 220);
            StartPosition = FormStartPosition.CenterScreen;
            Label lblWelcome = new Label();
            lblWelcome.Text = "Welcome to Power BI Helper." + Environment.NewLine + Environment.NewLine +
                "Open a Power BI file or connect to a model, analyse it and export its documentation." + Environment.NewLine +
                "This window can be turned off on the Settings page.";
            lblWelcome.Dock = DockStyle.Fill;
            lblWelcome.Padding = new Padding(12);
            btnStart = new Button();
            btnStart.Name = "btnStart";
            btnStart.Text = "Start";
            btnStart.Dock = DockStyle.Bottom;
            btnStart.Height = 36;
            btnStart.Click += (o, e) => Close();
            // The Fill label is added before the Bottom button because docking lays out the
            // last-added control first, so the button keeps its 36-pixel strip and the label fills
            // the rest.
            Controls.Add(lblWelcome);
            Controls.Add(btnStart);
            AcceptButton = btnStart;
        }
    }
}
