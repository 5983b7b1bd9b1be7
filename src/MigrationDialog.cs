/*
 * Lets the user pick an existing project file and hands it to the converter's progress view.
 * Browse asks the MigrationManagerDlc for a file and splits the choice into directory, name and
 * extension. The two disabled boxes and m_SourceProjectFileExtension hold those parts, and a
 * usable choice enables Convert. Convert rebuilds the full path, refuses a file that doesn't
 * exist, then hides the form, runs StartMigration and closes. StartMigration passes the device
 * data, the source path and a same-named .xml path to the progress view, then keeps its
 * ConversionResult. On each Enter event, browsing is allowed only if the Mig\Meta folder holds
 * files and no project is open.
 */
using Siemens.Automation.UI.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.UI.Theming;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Conversion.UiPlugin;

using Siemens.Automation.ObjectFrame;
using Siemens.Automation.FrameApplication;

namespace Siemens.Automation.S7200Converter
{
    /// <summary>
    /// Provides the conversion interface to launch the migration.
    /// </summary>
    public class MigrationDialog : DialogWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// components is released only on an explicit Dispose call, not from a finalizer;
        /// base.Dispose still runs in both cases so the form frees its own window and child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_Migrate = new Siemens.Automation.UI.Controls.Button();
            this.m_SourceBox = new Siemens.Automation.UI.Controls.GroupBox();
            this.m_Cancel = new Siemens.Automation.UI.Controls.Button();
            this.m_SourceBrowse = new Siemens.Automation.UI.Controls.Button();
            this.m_SourceProjectNameTextBox = new Siemens.Automation.UI.Controls.TextBox();
            this.m_SourceProjectNameLabel = new Siemens.Automation.UI.Controls.Label();
            this.m_SourcePathTextBox = new Siemens.Automation.UI.Controls.TextBox();
            this.m_SourcePathLabel = new Siemens.Automation.UI.Controls.Label();
            this.m_SourceBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_SourceProjectNameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_SourcePathTextBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_Migrate
            // 
            this.m_Migrate.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.m_Migrate.DialogResult = DialogResult.OK;
            this.m_Migrate.Enabled = false;
            this.m_Migrate.Location = new System.Drawing.Point( 334, 93 );
            this.m_Migrate.Name = "m_Migrate";
            this.m_Migrate.Size = new Size(73, 19);
            this.m_Migrate.TabIndex = 2;
            this.m_Migrate.Text = "m_Migrate";
            this.m_Migrate.UseVisualStyleBackColor = true;
            this.m_Migrate.Click += new System.EventHandler(this.m_MigrateButton_Click);
            // 
            // m_SourceBox
            // 
            this.m_SourceBox.ActiveWindowlessChild = null;
            this.m_SourceBox.AutoScrollMinSize = new Size(0, 0);
            this.m_SourceBox.AutoScrollPosition = new Point(0, 0);
            this.m_SourceBox.BackColor = Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
            this.m_SourceBox.Controls.Add(this.m_Cancel);
            this.m_SourceBox.Controls.Add(this.m_SourceBrowse);
            this.m_SourceBox.Controls.Add(this.m_SourceProjectNameTextBox);
            this.m_SourceBox.Controls.Add(this.m_SourceProjectNameLabel);
            this.m_SourceBox.Controls.Add(this.m_Migrate);
            this.m_SourceBox.Controls.Add(this.m_SourcePathTextBox);
            this.m_SourceBox.Controls.Add(this.m_SourcePathLabel);
            this.m_SourceBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_SourceBox.Location = new System.Drawing.Point(0, 0);
            this.m_SourceBox.MouseEnteredInContainer = false;
            this.m_SourceBox.Name = "m_SourceBox";
            this.m_SourceBox.Size = new Size(496, 126);
            this.m_SourceBox.TabIndex = 14;
            this.m_SourceBox.TabStop = false;
            this.m_SourceBox.Text = "Source";
            // 
            // m_Cancel
            // 
            this.m_Cancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.m_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_Cancel.Location = new System.Drawing.Point(413, 93);
            this.m_Cancel.Name = "m_Cancel";
            this.m_Cancel.Size = new System.Drawing.Size(73, 19);
            this.m_Cancel.TabIndex = 11;
            this.m_Cancel.Text = "Cancel";
            this.m_Cancel.UseVisualStyleBackColor = true;
            this.m_Cancel.Click += new System.EventHandler(this.m_Cancel_Click);
            // 
            // m_SourceBrowse
            // 
            this.m_SourceBrowse.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.m_SourceBrowse.Location = new System.Drawing.Point(255, 93);
            this.m_SourceBrowse.Name = "m_SourceBrowse";
            this.m_SourceBrowse.Size = new System.Drawing.Size(73, 19);
            this.m_SourceBrowse.TabIndex = 10;
            this.m_SourceBrowse.Text = "m_SourceBrowse";
            this.m_SourceBrowse.UseVisualStyleBackColor = true;
            this.m_SourceBrowse.Click += new System.EventHandler(this.m_PathButton_Click);
            // 
            // m_SourceProjectNameTextBox
            // 
            this.m_SourceProjectNameTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.m_SourceProjectNameTextBox.DisplayContextMenu = false;
            this.m_SourceProjectNameTextBox.Enabled = false;
            this.m_SourceProjectNameTextBox.Location = new System.Drawing.Point(136, 37);
            this.m_SourceProjectNameTextBox.Name = "m_SourceProjectNameTextBox";
            this.m_SourceProjectNameTextBox.ShouldValidateValue = true;
            this.m_SourceProjectNameTextBox.Size = new Size(354, 18);
            this.m_SourceProjectNameTextBox.SourceDrag = false;
            this.m_SourceProjectNameTextBox.TabIndex = 6;
            this.m_SourceProjectNameTextBox.Text = "";
            // 
            // m_SourceProjectNameLabel
            // 
            this.m_SourceProjectNameLabel.Location = new System.Drawing.Point(7, 37);
            this.m_SourceProjectNameLabel.Name = "m_SourceProjectNameLabel";
            this.m_SourceProjectNameLabel.Size = new System.Drawing.Size(123, 18);
            this.m_SourceProjectNameLabel.SourceDrag = false;
            this.m_SourceProjectNameLabel.TabIndex = 2;
            this.m_SourceProjectNameLabel.Text = "m_SourceProjectNameLabel";
            this.m_SourceProjectNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_SourceProjectNameLabel.UseCompatibleTextRendering = true;
            // 
            // m_SourcePathTextBox
            // 
            this.m_SourcePathTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.m_SourcePathTextBox.DisplayContextMenu = false;
            this.m_SourcePathTextBox.Enabled = false;
            this.m_SourcePathTextBox.Location = new System.Drawing.Point(136, 61);
            this.m_SourcePathTextBox.Name = "m_SourcePathTextBox";
            this.m_SourcePathTextBox.ShouldValidateValue = true;
            this.m_SourcePathTextBox.Size = new Size(354, 18);
            this.m_SourcePathTextBox.SourceDrag = false;
            this.m_SourcePathTextBox.TabIndex = 7;
            this.m_SourcePathTextBox.Text = "";
            // 
            // m_SourcePathLabel
            // 
            this.m_SourcePathLabel.Location = new System.Drawing.Point(7, 61);
            this.m_SourcePathLabel.Name = "m_SourcePathLabel";
            this.m_SourcePathLabel.Size = new System.Drawing.Size(123, 18);
            this.m_SourcePathLabel.SourceDrag = false;
            this.m_SourcePathLabel.TabIndex = 3;
            this.m_SourcePathLabel.Text = "m_SourcePathLabel";
            this.m_SourcePathLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // MigrationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(496, 124);
            this.Controls.Add(this.m_SourceBox);
            this.Name = "MigrationDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Enter += new System.EventHandler(this.EnableSourceBrowse);
            this.m_SourceBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_SourceProjectNameTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_SourcePathTextBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// These controls are created in InitializeComponent and are null before it runs, so every
        /// constructor calls it before anything touches them.
        /// </summary>
        private Siemens.Automation.UI.Controls.Button m_Migrate;
        private Siemens.Automation.UI.Controls.GroupBox m_SourceBox;
        private Siemens.Automation.UI.Controls.Button m_SourceBrowse;
        /// <summary>
        /// Both text boxes are disabled and can't be typed into; only PopulateDestinationData and
        /// ResetSourceInformation change them. Convert and StartMigration read them back as the
        /// source directory and file name.
        /// </summary>
        private Siemens.Automation.UI.Controls.TextBox m_SourceProjectNameTextBox;
        private Siemens.Automation.UI.Controls.Label m_SourceProjectNameLabel;
        private Siemens.Automation.UI.Controls.TextBox m_SourcePathTextBox;
        private Siemens.Automation.UI.Controls.Label m_SourcePathLabel;
        private Siemens.Automation.UI.Controls.Button m_Cancel;

        /// <summary>
        /// This is taken from the view in the constructor. Every DLC the dialog loads comes through
        /// its DlcManager, so it must be set before PostInitialize, StartMigration or the Enter
        /// handler runs.
        /// </summary>
        private IWorkingContext m_WorkingContext;
        /// <summary>
        /// A subclass may replace the context, but m_MigrationDlc was already loaded from the first
        /// one in PostInitialize and is not reloaded.
        /// </summary>
        protected IWorkingContext WorkingContext
        {
            get { return m_WorkingContext; }
            set { m_WorkingContext = value; }
        }

        private IView m_View;
        /// <summary>
        /// It is loaded once in PostInitialize and is used by Browse for the file dialog. The as
        /// cast leaves it null if the DLC under that name is of another type.
        /// </summary>
        private MigrationManagerDlc m_MigrationDlc;
        /// <summary>
        /// Path.GetExtension keeps the dot. For C:\Work\Plant.ext this holds .ext, and appending it
        /// to the combined directory and name restores the exact file path. It stays null until a
        /// file is chosen, which C# concatenation treats as empty.
        /// </summary>
        private string m_SourceProjectFileExtension;
        /// <summary>
        /// Convert replaces this with a new empty collection on every run, and StartMigration hands
        /// it to the progress view. Nothing in this dialog adds entries to it.
        /// </summary>
        private NameObjectCollection m_ProjectCreationArguments;
        /// <summary>
        /// Only the Convert handler writes this, for the existence check. StartMigration rebuilds
        /// the same path from the boxes instead of reading it.
        /// </summary>
        private string m_SourcePath;
        /// <summary>
        /// The device name, firmware version and order number are set from outside through the
        /// public properties. StartMigration passes them to the progress view unchanged, or as null
        /// if they were never set.
        /// </summary>
        private string m_DeviceName;
        private string m_FirmwareVersion;
        private string m_OrderNumber;

        /// <summary>
        /// This is 0 until StartMigration has run; after that it holds whatever the progress view
        /// reported.
        /// </summary>
        private int m_conversionResult;
        /// <summary>
        /// Result of the last conversion run.
        /// </summary>        
        public int ConversionResult
        {
            get { return m_conversionResult; }
        }
        /// <summary>
        /// The name is empty until a file has been chosen; after that it is the file name without
        /// its extension.
        /// </summary>
        internal string ProjectName
        {
            get { return m_SourceProjectNameTextBox.Text; }
        }

        public string DeviceName
        {
            get
            {
                return m_DeviceName;
            }
            set
            {
                m_DeviceName = value;
            }
        }


        public string FirmwareVersion
        {
            get
            {
                return m_FirmwareVersion;
            }
            set
            {
                m_FirmwareVersion = value;
            }
        }

        public string OrderNumber
        {
            get
            {
                return m_OrderNumber;
            }
            set
            {
                m_OrderNumber = value;
            }
        }


        /// <summary>
        /// With the path box at C:\Work, the name box at Plant and the extension .ext, this builds
        /// C:\Work\Plant.ext.
        /// </summary>
        private void m_MigrateButton_Click(object sender, EventArgs e)
        {
            // Build Source path for project
            m_SourcePath = Path.Combine(m_SourcePathTextBox.Text, m_SourceProjectNameTextBox.Text) + m_SourceProjectFileExtension;
            // The file may have been moved or deleted since it was browsed, so its existence is
            // checked again right before converting.
            if (CheckSourcePath(m_SourcePath) == false)
            {
                Siemens.Automation.UI.Controls.MessageBox.Show(new MultiLanguageString("Error: Invalid source path").ToString(), null, null, MessageBoxButtons.OK, Siemens.Automation.UI.Controls.MessageBoxIcon.Error);
                return;
            }

            // Each run gets its own collection, so no arguments from an earlier conversion reach
            // the progress view.
            m_ProjectCreationArguments = new NameObjectCollection();

            // The form is TopMost, so it is hidden while the progress view runs. It is closed only
            // after StartMigration has returned and stored ConversionResult.
            Hide();
            StartMigration();
            Close();            
        }
        /// <summary>
        /// When the file dialog returns null or an empty string, nothing changes, so the earlier
        /// choice and the Convert button's state stay as they were.
        /// </summary>
        private void m_PathButton_Click(object sender, EventArgs e)
        {

            
            string sourcePath = m_MigrationDlc.ShowFileDialog();
            if (!String.IsNullOrEmpty(sourcePath))
            {
                if (String.IsNullOrEmpty(sourcePath))
                {
                    ResetSourceInformation();
                    EnableControls(false);
                }
                else
                {
                    // The chosen path is split into the boxes and the extension, and then Convert
                    // is enabled.
                    PopulateDestinationData(sourcePath);
                    EnableControls(true); 
                }
            }
        }
        /// <summary>
        /// For C:\Work\Plant.ext the path box becomes C:\Work, the name box Plant and the extension
        /// .ext. Convert and StartMigration join these back in that order.
        /// </summary>
        private void PopulateDestinationData(string sourcePath)
        {
            m_SourcePathTextBox.Text = Path.GetDirectoryName(sourcePath);
            m_SourceProjectNameTextBox.Text = Path.GetFileNameWithoutExtension(sourcePath);
            m_SourceProjectFileExtension = Path.GetExtension(sourcePath);
        }
        private void ResetSourceInformation()
        {
            m_SourcePathTextBox.Text = String.Empty;
            m_SourceProjectNameTextBox.Text = String.Empty;
            m_SourceProjectFileExtension = String.Empty;
        }
        /// <summary>
        /// Only Convert follows the file choice; Browse and the labels are governed by
        /// EnableSourceBrowse.
        /// </summary>
        private void EnableControls(bool enabled)
        {
            m_Migrate.Enabled = enabled;
        }
        private void Import()
        {
            if (InvokeRequired)
            {
                Invoke(new ImportDelegate(Import));
            }
            else
            {
                ICommandProcessor importProcessor = m_WorkingContext.DlcManager.Load(
                    "Siemens.Automation.CommonServices.CommandProcessor", false) as ICommandProcessor;

                ICommand importCmd = importProcessor.CreateCommand("DataExchange.Import");
                importCmd.WorkingContext = m_WorkingContext;

                NameObjectCollection args = new NameObjectCollection();
                
               string importPath = Path.Combine(m_SourcePathTextBox.Text, this.m_SourceProjectNameTextBox.Text) + ".xml";
                args["ImportSilent"] = importPath;

                args["ProjectCreationArguments"] = m_ProjectCreationArguments;
                importCmd.Arguments = args;

                importProcessor.ExecuteCommand(importCmd);
            }
        }

        /// <summary>
        /// This can be called without the Convert button. It then uses the current box values and
        /// the last m_ProjectCreationArguments, which is null before any Convert click.
        /// </summary>
        public void StartMigration()
        {
            // The as cast gives null if the DLC loaded under this name is of another type.
            MigrateProgressViewDlc progressViewDlc =
                m_WorkingContext.DlcManager.Load("Siemens.Automation.S7200Converter.MigrateProgressViewDlc") as MigrateProgressViewDlc;

            // Each run gets a new message queue, set before the device data and the paths are
            // handed over.
            progressViewDlc.MessageQueue = new ServerMessageQueue();

            progressViewDlc.DeviceName = DeviceName;
            progressViewDlc.FirmwareVersion = FirmwareVersion;
            progressViewDlc.OrderNumber = OrderNumber;

            // The source and destination share directory and name and differ only in extension, so
            // C:\Work\Plant.ext converts to C:\Work\Plant.xml beside it.
            string sourcePath = Path.Combine(m_SourcePathTextBox.Text, m_SourceProjectNameTextBox.Text ) + m_SourceProjectFileExtension;
            string destinationPath = Path.Combine(m_SourcePathTextBox.Text, m_SourceProjectNameTextBox.Text) + ".xml";
            
            progressViewDlc.ProgressBoxInit(sourcePath, m_SourceProjectNameTextBox.Text, destinationPath, m_ProjectCreationArguments);
            // The result is read right after ProgressBoxInit returns, so the value kept is
            // whatever the view holds at that moment.
            m_conversionResult = progressViewDlc.ConversionResult;
        }
        private delegate void ImportDelegate();

        
        /// <summary>
        /// This builds the controls only: no working context, title, captions or m_MigrationDlc are
        /// set.
        /// </summary>
        private MigrationDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Order matters here: the context must come from the view before PostInitialize, which
        /// loads MigrationManagerDlc through it. The view must also implement IDlc, or the cast
        /// throws.
        /// </summary>
        public MigrationDialog(IView view)
        {
            m_View = view;

            if (this.m_View != null)
            {
                m_WorkingContext = ((IDlc) this.m_View).WorkingContext;
            }
            
            InitializeComponent();
            MultiLanguageText = new MultiLanguageString("ID_ConversionTitle", typeof(Siemens.Automation.Conversion.UiPlugin.Conversion));
            PostInitialize();
        }

        private void PostInitialize()
        {
            this.BackColor = ThemeManager.Instance.GetTheme().Color.PortalContent;
            this.m_SourceBox.MultiLanguageText = new MultiLanguageString("Please select a project file:");
            // Only the size and style change; the font family stays the one the group box already
            // had.
            this.m_SourceBox.Font = new Font(this.m_SourceBox.Font.FontFamily, 10.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.m_SourceProjectNameLabel.MultiLanguageText = new MultiLanguageString("Name:");            
            this.m_SourcePathLabel.MultiLanguageText = new MultiLanguageString("Path:");            
            this.m_Migrate.MultiLanguageText = new MultiLanguageString("Convert");
            this.m_SourceBrowse.MultiLanguageText = new MultiLanguageString("Browse");
            // These accessible names are fixed strings, so they stay the same whatever language
            // the captions are shown in.
            this.m_Migrate.AccessibleName = "Button_Migrate";
            this.m_SourceProjectNameTextBox.AccessibleName = "Edit_ProjectName";
            this.m_SourcePathTextBox.AccessibleName = "Edit_Path";

            m_MigrationDlc = m_WorkingContext.DlcManager.Load("Siemens.Automation.S7200Converter.MigrationManagerDlc") as MigrationManagerDlc;
        }

        /// <summary>
        /// Browse and both labels are enabled only if the meta folder exists, holds at least one
        /// file and no project is open. Directory.GetFiles lists files only, so a folder with only
        /// subfolders counts as empty. Without a project manager, the open-project check is skipped
        /// and browsing is allowed.
        /// </summary>
        private void EnableSourceBrowse(object sender, EventArgs e)
        {
            bool enable = false;
            // Path.Combine keeps the .. segment, so with a base directory of C:\App\Bin\ this
            // checks C:\App\Bin\..\Mig\Meta, which is C:\App\Mig\Meta.
            String fileMetaPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\Mig\\Meta");

            if (Directory.Exists(fileMetaPath))
            { 
                string[] metaFiles = Directory.GetFiles(fileMetaPath);

                if (metaFiles.Length > 0)
                {
                    // check if there is no current project
                    IProjectManager projectManager = m_WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.ProjectManager") as IProjectManager;
                    if (projectManager != null)
                    {
                        enable = (projectManager.CurrentProject == null);
                    }
                    else
                    {
                        enable = true;
                    }
                }
            }
            
            // The labels follow Browse, while the text boxes stay disabled and Convert keeps its
            // state.
            m_SourceBrowse.Enabled = enable;
            m_SourcePathLabel.Enabled = enable;
            m_SourceProjectNameLabel.Enabled = enable;
        }

        /// <summary>
        /// File.Exists gives false for directories, for null or empty paths and for paths that
        /// can't be checked, so only an existing file passes.
        /// </summary>
        private bool CheckSourcePath(string path)
        {
            bool result = true;
            if (File.Exists(path) == false)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The Cancel button's DialogResult is Cancel, so a caller that showed the form modally
        /// gets Cancel back.
        /// </summary>
        private void m_Cancel_Click(object sender, EventArgs e)
        {
            this.Hide();
            Close();
        }
    }
}
