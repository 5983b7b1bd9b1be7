// Plain stand-in for the host framework's UI controls, theming and helpers: the WinForms controls
// with the extra properties the plug-in's designer code sets.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Siemens.Automation.Basics;

namespace Siemens.Automation.UI.Controls
{
    public class DialogWindow : Form
    {
        public MultiLanguageString MultiLanguageText
        {
            set { Text = value.ToString(); }
        }
    }

    public class Button : System.Windows.Forms.Button
    {
        public MultiLanguageString MultiLanguageText
        {
            set { Text = value.ToString(); }
        }

        /// <summary>
        /// The host's buttons paint their own text, so that it shows on low buttons too.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoClipping);
        }
    }

    public class Label : System.Windows.Forms.Label
    {
        public bool SourceDrag { get; set; }

        public MultiLanguageString MultiLanguageText
        {
            set { Text = value.ToString(); }
        }
    }

    public class GroupBox : System.Windows.Forms.GroupBox
    {
        public object ActiveWindowlessChild { get; set; }
        public Size AutoScrollMinSize { get; set; }
        public Point AutoScrollPosition { get; set; }
        public bool MouseEnteredInContainer { get; set; }

        public MultiLanguageString MultiLanguageText
        {
            set { Text = value.ToString(); }
        }
    }

    public class TextBox : System.Windows.Forms.TextBox, ISupportInitialize
    {
        public bool ShouldValidateValue { get; set; }
        public bool SourceDrag { get; set; }

        /// <summary>
        /// Without a context menu, the shortcuts go too.
        /// </summary>
        public bool DisplayContextMenu
        {
            set { ShortcutsEnabled = value; }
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

    public enum MessageBoxIcon
    {
        Hand = System.Windows.Forms.MessageBoxIcon.Hand,
        Error = System.Windows.Forms.MessageBoxIcon.Error
    }

    public static class MessageBox
    {
        public static DialogResult Show(string text, IWin32Window owner, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, (System.Windows.Forms.MessageBoxIcon)icon);
        }
    }

    public class CancelButtonClickedEventArgs : CancelEventArgs
    {
        public CancelButtonClickedEventArgs(bool cancel)
            : base(cancel)
        {
        }
    }
}

namespace Siemens.Automation.UI.Controls.Utils
{
    /// <summary>
    /// Lets a common dialog come to the front: the open windows that stay on top give that up
    /// until the helper is disposed.
    /// </summary>
    public class InterceptHelper : System.IDisposable
    {
        private readonly List<Form> m_TopMostForms = new List<Form>();

        public InterceptHelper()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.TopMost)
                {
                    m_TopMostForms.Add(form);
                }
            }
            m_TopMostForms.ForEach(form => form.TopMost = false);
        }

        public void Dispose()
        {
            m_TopMostForms.ForEach(form => form.TopMost = true);
        }
    }
}

namespace Siemens.Automation.UI.Theming
{
    public class ThemeColors
    {
        public Color PortalContent
        {
            get { return SystemColors.Control; }
        }
    }

    public class Theme
    {
        private readonly ThemeColors m_Color = new ThemeColors();

        public ThemeColors Color
        {
            get { return m_Color; }
        }
    }

    public class ThemeManager
    {
        private static readonly ThemeManager s_Instance = new ThemeManager();
        private readonly Theme m_Theme = new Theme();

        public static ThemeManager Instance
        {
            get { return s_Instance; }
        }

        public Theme GetTheme()
        {
            return m_Theme;
        }
    }
}
