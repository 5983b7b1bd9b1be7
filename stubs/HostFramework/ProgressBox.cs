// Plain stand-in for the host framework's progress box: a form with a progress bar, its texts and
// a Cancel button that only reports the click; closing is left to the owner.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Siemens.Automation.UI.Controls
{
    public class ProgressBox : Form, ISupportInitialize
    {
        public delegate void CancelButtonClickedEventHandler(object sender, CancelButtonClickedEventArgs e);

        public event CancelButtonClickedEventHandler CancelButtonClicked;

        private readonly ProgressBar m_ProgressBar = new ProgressBar();
        private readonly System.Windows.Forms.Label m_ProgressText = new System.Windows.Forms.Label();
        private readonly System.Windows.Forms.Label m_ProgressCoreText = new System.Windows.Forms.Label();
        private readonly System.Windows.Forms.Button m_CancelButton = new System.Windows.Forms.Button();
        private bool m_ResultDeferred;

        public ProgressBox()
        {
            m_ProgressCoreText.Dock = DockStyle.Top;
            m_ProgressText.Dock = DockStyle.Top;
            m_ProgressBar.Dock = DockStyle.Top;
            m_CancelButton.Dock = DockStyle.Bottom;
            m_CancelButton.Text = "Cancel";
            m_CancelButton.Click += delegate { OnCancelButtonClicked(new CancelButtonClickedEventArgs(true)); };
            Controls.AddRange(new Control[] { m_CancelButton, m_ProgressBar, m_ProgressText, m_ProgressCoreText });
            StartPosition = FormStartPosition.CenterScreen;
        }

        public bool AutoClose { get; set; }
        public bool ShowTime { get; set; }

        public string Caption
        {
            set { Text = value; }
        }

        public string ProgressText
        {
            set { m_ProgressText.Text = value; }
        }

        public string ProgressCoreText
        {
            set { m_ProgressCoreText.Text = value; }
        }

        public int Minimum
        {
            set { m_ProgressBar.Minimum = value; }
        }

        public int Maximum
        {
            get { return m_ProgressBar.Maximum; }
            set { m_ProgressBar.Maximum = value; }
        }

        public int Value
        {
            get { return m_ProgressBar.Value; }
            set { m_ProgressBar.Value = value; }
        }

        protected virtual void OnCancelButtonClicked(CancelButtonClickedEventArgs e)
        {
            if (CancelButtonClicked != null)
            {
                CancelButtonClicked(this, e);
            }
        }

        /// <summary>
        /// As a modal form under .NET: a result set while the box shows closes it only once the
        /// current message is handled, and the box stays open when a FormClosing handler takes
        /// the result back.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            DialogResult result = DialogResult;
            if (Visible && result != DialogResult.None && !m_ResultDeferred)
            {
                m_ResultDeferred = true;
                e.Cancel = true;
                BeginInvoke(new Action(() => DialogResult = result));
                return;
            }
            m_ResultDeferred = false;
            base.OnFormClosing(e);
            e.Cancel |= Visible && result != DialogResult.None && DialogResult == DialogResult.None;
        }

        public void BeginInit()
        {
            SuspendLayout();
        }

        public void EndInit()
        {
            ResumeLayout();
        }
    }
}
