/*
 * Launches the S7-200 migration dialog. When the platform executes the converter-dialog command,
 * it closes any open project and copies the GUI language into a static that every instance shares.
 * It then shows the migration dialog, filled in with device and PLC data taken from the command's
 * first object. Attach stores the working context, which supplies the project and command
 * services. The settings service and the dialog come from the root of that context's parent chain.
 * ShowFileDialog offers a separate .mwp file picker, and Dispose unloads the instance from its
 * context's DLC manager.
 */
using System;
using System.Resources;
using System.Windows.Forms;

using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;

using Siemens.Automation.ObjectFrame;


using Siemens.Automation.UI.Controls;
using Siemens.Automation.UI.Controls.Utils;

using Siemens.Simatic.HwConfiguration.Model;
namespace Siemens.Automation.S7200Converter
{
    internal class MigrationManagerDlc : MigrationBase, IDlc, ICommandTarget
    {
        /// <summary>
        /// Of these command IDs, Execute and IsResponsible route only ShowConverterDialogCommand.
        /// </summary>
        const String StartCommand = "Migration.Start";
        const String ConfigureCommand = "Migration.Configure";
        public const String ShowConverterDialogCommand = "S7200Converter.ShowDialog";
        public const String ShowFileDialogCommand = "Migration.ShowFileDialog";
        public const String GetClassicProjectTitleCommand = "Migration.GetClassicProjectTitle";
        public const String MigrateCommand = "Migration.Migrate";

        /// <summary>
        /// Backing store for ISOLang, shared by every instance; it holds "en-US" until
        /// ShowConverterDialog first reads the GUI language setting.
        /// </summary>
        private static String s_strISOLang = "en-US";

        public string CreateMacro(ICommand command)
        {
            return String.Empty;
        }

        public CommandResult Execute(ICommand command)
        {
            // The result is Ok for every command ID, including IDs that the switch ignores.
            CommandResult cmdResult = new CommandResult(CommandReturnCodes.Ok);

            switch (command.CommandID)
            {
                case ShowConverterDialogCommand:
                    this.ShowConverterDialog(command);
                    break;

                default:
                    break;
            }

            return cmdResult;
        }
         
        /// <summary>
        /// get device from cmd
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public ICoreObject GetDeviceFromICommand(ICommand command)
        {
            // Stays null when there are no command objects, when the first object is not a service
            // provider, or when that provider does not supply an ICoreObject.
            ICoreObject coreObject = null;

            if (command.CommandObjects != null && command.CommandObjects.Count > 0)
            {
                IServiceProvider sp = command.CommandObjects[0] as IServiceProvider;
                if (sp != null)
                {
                    coreObject = sp.GetService(typeof(ICoreObject)) as ICoreObject;
                }
            }

            return coreObject;
        }

        /// <summary>
        /// get plc from cmd
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public ICoreObject GetPLCFromICommand(ICommand command)
        {
            ICoreObject coreObject = null;
            // Expects CommandObjects to hold at least one entry; only the first is inspected, and
            // it must be browsable to yield anything.
            IBrowsable browsable = command.CommandObjects[0] as IBrowsable;

            if (browsable != null)
            {
                // Follows the named relation from the device's domain context to its hidden
                // controller target and keeps only the first related object; the result is null
                // when nothing is related or that object is not a core object.
                IBrowsableCollection browsableCollection =
                                browsable.GetRelatedObjects
                                (
                                new string[] { "Siemens.Simatic.HwConfiguration.DomainContext.ControllerTargetDCToHiddenControllerTarget" },
                                null, null, null, 0
                                );
                if (browsableCollection != null && browsableCollection.Count > 0)
                {
                    coreObject = browsableCollection[0] as ICoreObject;
                }
            }
            return coreObject;
        }

        public void ShowConverterDialog(ICommand command)
        {
            // Climbs to the outermost working context; the settings service and the migration
            // dialog below are loaded from there, not from the attached context.
            IWorkingContext workspaceContext = m_WorkingContext;
            while (workspaceContext.ParentWorkingContext != null)
            {
                workspaceContext = workspaceContext.ParentWorkingContext;
            }
            // Check if a project is opened
            IProjectManager projectManager = m_WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.ProjectManager") as IProjectManager;
            if (projectManager.CurrentProject != null)
            {
                // Close the currently open project
                ICommandProcessor cmdprocessor = m_WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor") as ICommandProcessor;
                if (cmdprocessor != null)
                {
                    // The project is closed by issuing the application's own close command rather
                    // than through the project manager; if the processor cannot be loaded, the
                    // project stays open.
                    ICommand cmd = cmdprocessor.CreateCommand("Application.CloseProject");
                    cmdprocessor.ExecuteCommand(cmd);
                }
            }

            // The project state is read again after the close attempt, so the dialog opens only
            // when no project remains open; otherwise the method returns without showing anything.
            if (projectManager.CurrentProject == null)
            {
                ISettingsService settingsService = workspaceContext.
                    DlcManager.Load("Siemens.Automation.CommonServices.SettingsService", true) as ISettingsService;

                // The language-frame metadata is registered before the IecCheck default under that
                // settings path is written.
                settingsService.AddMetaDataFile("Simatic-Lang-Frame-Settings.xml", true);

                // Because ISOLang is static, each invocation overwrites the language seen by every
                // instance.
                ISOLang = (String)settingsService.GetSetting("_PREDEFINED/LANGUAGE/CURRENT_GUI_LANGUAGE");
                settingsService.SetSetting("Simatic/Lang/Frame/NewBlockDefaults/IecCheck", false);

                MigrationDialogDlc t_dlcDialog =
                            workspaceContext.DlcManager.Load("Siemens.Automation.S7200Converter.MigrationDialogDlc") as MigrationDialogDlc;

                if (t_dlcDialog != null)
                {
                    MigrationDialog myControl = t_dlcDialog.Control as MigrationDialog;
                    if (myControl != null)
                    {
                        // Device data is optional: a missing device or missing attributes leave
                        // the dialog's fields as they were, and the dialog is still shown.
                        ICoreObject t_Device = GetDeviceFromICommand(command);

                        if (t_Device != null)
                        {
                            ICoreAttributes t_DeviceAttributes = t_Device.GetAttributeSet(typeof(ICoreAttributes)) as ICoreAttributes;
                            if (t_DeviceAttributes != null)
                            {
                                myControl.DeviceName = t_DeviceAttributes.Name;
                            }
                            // Firmware version and order number are set only when the PLC is
                            // reached through the controller relation and exposes device item
                            // data.
                            ICoreObject t_Plc = GetPLCFromICommand(command);

                            if (t_Plc != null)
                            {
                                IDeviceItemData t_PlcAttributes = t_Plc.GetAttributeSet(typeof(IDeviceItemData)) as IDeviceItemData;
                                if (t_PlcAttributes != null)
                                {
                                    myControl.FirmwareVersion = t_PlcAttributes.FwVersion;
                                    myControl.OrderNumber = t_PlcAttributes.OrderNumber;
                                }

                            }
                        }
                        // Shown modally, so this call returns only after the user closes the
                        // migration dialog.
                        myControl.ShowDialog();
                    }
                }
            }
        }

        public string ShowFileDialog()
        {
            // Restricts the picker to Micro/WIN project files with the .mwp extension.
            string t_sFilter = "Step7-Micro/WIN Project (*.mwp)|*.mwp";
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = new MultiLanguageString("Select a Step 7-Micro/WIN Classic Project").ToString();
            openFileDialog.Filter = t_sFilter;
            openFileDialog.RestoreDirectory = true;
            // The picker and the helper are disposed after the modal dialog returns, whichever
            // button closed it.
            using (openFileDialog)
            using (InterceptHelper t_helper = new InterceptHelper())
            {
                // Only an OK result yields a path; any other result falls through to return null
                // after disposal.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    return openFileDialog.FileName;
                }
            }
            return null;
        }

        public void GetDescription(ICommand command, out MultiLanguageString simpleDescription, out MultiLanguageString detailedDescription, out MultiLanguageString tooltipText)
        {
            // No descriptions or tooltips are supplied for any command.
            simpleDescription = null;
            detailedDescription = null;
            tooltipText = null;
        }

        public TargetUndoBehavior GetUndoBehavior(ICommand command)
        {
            return TargetUndoBehavior.IgnoreTargetUndoRedoCommand;
        }

        public bool IsResponsible(ICommand command)
        {
            // Claims only the converter-dialog command, matching the single case Execute handles.
            switch (command.CommandID)
            {
                case ShowConverterDialogCommand:
                    return true;

                default:
                    break;
            }
            return false;
        }

        public bool UpdateCommandUI(ICommand command, ICommandUIUpdate updateUI)
        {
            // The returned value is always true; the device lookup's result is discarded, so it
            // does not affect the enabled state.
            updateUI.Enabled = false;

            GetDeviceFromICommand(command);

            updateUI.Enabled = true;

            return updateUI.Enabled;
        }

        public bool Attach(IWorkingContext workingContext)
        {
            // This context feeds ShowConverterDialog, the WorkingContext property and Dispose, so
            // Attach must run before any of them.
            m_WorkingContext = workingContext;
            return true;
        }
        
        public string ClassName
        {
            get { return this.GetType().ToString(); }
        }

        public IDlc Clone(IWorkingContext workingContext)
        {
            // Cloning yields no new instance.
            return null;
        }

        public void Detach()
        {

        }

        public void PostAttach()
        {
            // Post-attach work is left entirely to the base class.
            base.AttachPostBase();
        }
        public PreDetachResults PreDetach(bool canCloseQuery)
        {
            return PreDetachResults.AcceptUnload;
        }

        public IWorkingContext WorkingContext
        {
            get { return m_WorkingContext; }
        }

        /// <summary>
        /// Setting this affects every instance, because the value lives in a static field.
        /// </summary>
        public static String ISOLang
        {
            get { return s_strISOLang; }
            set { s_strISOLang = value; }
        }

        public void PreDetach()
        {

        }
        
        public PreDetachResults CanUnload
        {
            // Unloading is always accepted, the same answer PreDetach(bool) gives.
            get { return PreDetachResults.AcceptUnload; }
        }

        #region ISDisposeable

        protected override void Dispose(bool bDisposing)
        {
            try
            {
                // Check to see if Dispose has been called.
                if (!m_bDisposed)
                {
                    // If disposing equals true, dispose all managed 
                    // and unmanaged resources.
                    if (bDisposing)
                    {
                        // The instance removes itself from the DLC manager of its attached
                        // context, so the context stored by Attach must still be present here.
                        WorkingContext.DlcManager.Unload(this);
                    }
                }


            }
            finally
            {
                // The finally block makes the base class disposal run even if unloading throws.
                base.Dispose(bDisposing);
            }
        }
        #endregion        

    }
}
