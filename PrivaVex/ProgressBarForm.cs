using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenviVo
{
    /// <summary>
    /// Progress window shown while the CT series is built from the TIFF frames: one step per
    /// frame.
    /// </summary>
    public class ProgressBarForm : Form
    {
        private ProgressBar progressBar1;

        public ProgressBarForm(int count)
        {
            progressBar1 = new ProgressBar();
            progressBar1.Minimum = 0;
            progressBar1.Maximum = count;
            progressBar1.Step = 1;
            progressBar1.Dock = DockStyle.Fill;
            Text = "Importing frames";
            ClientSize = new Size(300, 24);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            Controls.Add(progressBar1);
        }

        /// <summary>
        /// Advances by one frame and repaints at once, since the caller's thread pumps no messages
        /// while it works.
        /// </summary>
        public void Add1()
        {
            progressBar1.PerformStep();
            Refresh();
        }
    }
}
