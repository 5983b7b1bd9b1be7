/*
 * Runs the external converter.exe and drives a migration progress dialog while it runs.
 * ProgressBoxInit creates a MigrationProgressBox and starts two background threads: one drains the
 * shared ServerMessageQueue into the box, and the other launches converter.exe and waits for it to
 * exit. It then shows the box modally. Messages carry the gauge maximum, steps, log entries and a
 * finish notice. When the converter exits, that thread stores the exit code and enqueues
 * SetFinish; the drain thread hands the result to the box, clears its state and sets a shared wait
 * handle. ProgressBoxInit waits on that handle after the dialog closes, so PostAttach must run and
 * MessageQueue must be set before ProgressBoxInit is called.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using Siemens.Automation.Basics;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.CommonServices;
using Siemens.Automation.FrameApplication;

namespace Siemens.Automation.S7200Converter
{
    /// <summary>
    /// Kinds of ServerMessage that DoMessageLoop dispatches to the progress box; SetOutputPath and
    /// SetCleanMemory have no case there and reach its default branch.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Gets or sets the Max value of the progress gauge
        /// </summary>
        SetMaxValue,
        /// <summary>
        /// Gets or sets the Step which will increase progress gauge
        /// </summary>
        SetStep,
        /// <summary>
        /// Carries an object array that DoMessageLoop forwards to
        /// MigrationProgressBox.LogToFeedbackService, read there as service id, message id and
        /// string arguments.
        /// </summary>
        SetMessage,
        /// <summary>
        /// Gets or sets a value whether conversion process has finished or not.
        /// </summary>
        SetFinish,
        SetOutputPath,
        SetCleanMemory,
    }
    
    

    public delegate void MigrationNotifyEventHandler(object sender, MigrationNotifyEventArg e);
    
    /// <summary>
    /// DLC that owns one migration run, tying together the converter process, the message queue and
    /// the progress dialog, and relaying the dialog's cancel button as CancelEvent.
    /// </summary>
    class MigrateProgressViewDlc : IDlc
    {
        /// <summary>
        /// Exit code of converter.exe, 1 when the process did not start, or 2000 after an
        /// exception; written by the converter thread before it enqueues SetFinish, so the drain
        /// thread reads the final value.
        /// </summary>
        private int m_conversionResult;
        private string m_DeviceName;
        private string m_FirmwareVersion;
        private string m_OrderNumber;
        /// <summary>
        /// Raised when the progress box's cancel button is clicked; set to null when the drain loop
        /// ends, so subscribers are not called after a finished run.
        /// </summary>
        public event EventHandler CancelEvent;

        /// <summary>
        /// Shared handles taken from MigrationBase in PostAttach; only index 5 is used here, set
        /// when the drain loop ends and awaited by ProgressBoxInit.
        /// </summary>
        private EventWaitHandle[] m_EventWaitHandles;
        /// <summary>
        /// Written by the converter side and drained by DoMessageLoop; set to null when the loop
        /// ends, so MessageQueue reads null afterwards.
        /// </summary>
        private ServerMessageQueue m_MessageQueue;        
        private MigrationProgressBox m_MigrationStatusProgressBox;
        private IWorkingContext m_WorkingContext;

        public int ConversionResult
        {
            get
            {
                return m_conversionResult;
            }
            set
            {
                m_conversionResult = value;
            }
        }
        
        public ServerMessageQueue MessageQueue
        {
            get
            {
                return m_MessageQueue;
            }
            set
            {
                m_MessageQueue = value;
            }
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
        /// Passes this instance as sender, so subscribers never see the progress box.
        /// </summary>
        public void OnCancel(object sender, EventArgs e)
        {
            EventHandler handler = CancelEvent; //For thread safety (no deleting before calling the delegate)!
            if (handler !=null)
            {
                handler(this, e);
            }
        }

        #region "IDlc interface"
        public bool Attach(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
            return true;
        }

        public PreDetachResults CanUnload
        {
            get { return PreDetachResults.CanUnload; }
        }

        /// <summary>
        /// Cloning is not supported; callers get null.
        /// </summary>
        public IDlc Clone(IWorkingContext workingContext)
        {
            return null;
        }

        public void Detach()
        {
        }

        public void PreDetach()
        {
        }

        public IWorkingContext WorkingContext
        {
            get
            {
                return m_WorkingContext;
            }
        }

        public string ClassName
        {
            get { return this.GetType().ToString(); }
        }

        /// <summary>
        /// Must run before ProgressBoxInit, since both ProgressBoxInit and DoMessageLoop index into
        /// m_EventWaitHandles.
        /// </summary>
        public void PostAttach()
        {
            m_EventWaitHandles = MigrationBase.waitHandles;
        }
        #endregion

        /// <summary>
        /// Blocks the caller for the whole run and always returns true. The drain thread is started
        /// before the converter thread, so a consumer exists when messages arrive. ShowDialog then
        /// runs the modal loop until the box closes itself on finish, and the final WaitOne waits
        /// for the drain thread. sourcePath goes to converter.exe, while the import path and
        /// creation arguments travel to the drain thread for the finish step.
        /// </summary>
        public bool ProgressBoxInit(string sourcePath, string projectName, String simaticMLImportPath, NameObjectCollection projectCreationArguments)
        {
			m_MigrationStatusProgressBox = new MigrationProgressBox();
			m_MigrationStatusProgressBox.InitializeForMigration(projectName, m_WorkingContext);

            // Routes the dialog's cancel button into CancelEvent through OnCancelMethod.
            m_MigrationStatusProgressBox.CancelButtonClicked += new ProgressBox.CancelButtonClickedEventHandler(this.OnCancelMethod);

            Thread doMessageLoopThread = new Thread(new ParameterizedThreadStart(DoMessageLoop));
            doMessageLoopThread.Name = "MigrationDoLoop";
            // As a background thread it does not keep the process alive if the application exits
            // mid-run.
            doMessageLoopThread.IsBackground = true;

            NameObjectCollection parameters = new NameObjectCollection();
            parameters.Add("simaticMLImportPath", simaticMLImportPath);
            parameters.Add("projectCreationArguments", projectCreationArguments);

            doMessageLoopThread.Start(parameters);
            
            Thread converterThread = new Thread(new ParameterizedThreadStart(RunConverter));

            converterThread.IsBackground = true;
            NameObjectCollection commandArguments = new NameObjectCollection();
            commandArguments.Add("sourcePath", sourcePath);
            converterThread.Start(commandArguments);
            
            IWin32Window parentWindow = null;
            // The application frame window becomes the dialog owner when the window manager
            // provides one; otherwise the dialog is shown without an owner.
            IWindowManager windowManager = m_WorkingContext.DlcManager.Load("Siemens.Automation.FrameApplication.WindowManager", true) as IWindowManager;
            if (windowManager != null && windowManager.ApplicationFrameWindow != null)
            {
                parentWindow = windowManager.ApplicationFrameWindow;
            }

            // Modal; returns when ProgressBoxSetFinish, run on the UI thread by the drain loop,
            // closes the box.
            m_MigrationStatusProgressBox.ShowDialog(parentWindow);

            // The box can close before DoMessageLoop finishes its SetFinish case, so this wait
            // holds the method until the loop has cleared its state.
            m_EventWaitHandles[5].WaitOne();
            return true;
        }

        /// <summary>
        /// Runs on the MigrationDoLoop thread. It polls the queue and dispatches each message to
        /// the box until a SetFinish message has been handled; messages queued after that are
        /// discarded.
        /// </summary>
        private void DoMessageLoop(object parameters)
        {
            NameObjectCollection arguments = (NameObjectCollection)parameters;

            object simaticMLImportPath = arguments["simaticMLImportPath"];
            NameObjectCollection projectCreationArguments = (NameObjectCollection)arguments["projectCreationArguments"];

            bool done = false;
            do
            {
                // A null queue counts as empty, so the outer loop keeps polling until one is set.
                while (m_MessageQueue != null && m_MessageQueue.Count > 0)
                {
                    ServerMessage messageToProcess = m_MessageQueue.Dequeue();
                    switch (messageToProcess.MessageType)
                    {
                        case MessageType.SetMaxValue:
                            // Sets the box's own Maximum, which records the converter's step total
                            // for IncreaseValue; the gauge range itself stays at the box's fixed
                            // total.
                            m_MigrationStatusProgressBox.Maximum = Convert.ToInt32(messageToProcess.MessageObject);
                            break;
                        case MessageType.SetStep:
                            // Each SetStep adds its amount to the running sum kept in the box.
                            m_MigrationStatusProgressBox.IncreaseValue(Convert.ToInt32(messageToProcess.MessageObject));
                            break;
                        case MessageType.SetMessage:
                            m_MigrationStatusProgressBox.LogToFeedbackService(WorkingContext, messageToProcess.MessageObjects);
                            break;
                        case MessageType.SetFinish:
                            done = true;
                            // The result must be copied before ProgressBoxSetFinish, which uses it
                            // to choose between the import and the termination message.
                            m_MigrationStatusProgressBox.ConversionResult = this.m_conversionResult;
                            m_MigrationStatusProgressBox.ProgressBoxSetFinish(Convert.ToBoolean(messageToProcess.MessageObject), simaticMLImportPath, WorkingContext, projectCreationArguments);
                            break;
                        default:
                            Debug.Assert(false);
                            break;
                    }
                    // Leaves the inner loop at once, so nothing after SetFinish is processed.
                    if (done == true)
                    {
                        break;
                    }
                }

            } while (done == false); //   Until "all done"     

            m_MessageQueue = null; //Maybe still messages in the message queue -> reset it!
            // Drops all cancel subscribers, so a later click raises nothing.
            CancelEvent = null;
            // Releases the WaitOne at the end of ProgressBoxInit.
            m_EventWaitHandles[5].Set();
        }

        private void OnCancelMethod(object sender, System.EventArgs e)
        {
            OnCancel(null, e); 
        }

        /// <summary>
        /// Runs on the converter thread. It launches converter.exe from the platform bin directory
        /// without a window, polls every 250 ms until the process exits and records its exit code.
        /// On every path it then enqueues SetFinish. Example: source path a"b.mwp with language xx
        /// yields the argument line "ab.mwp" "/c=xx".
        /// </summary>
        private void RunConverter(object param)
        {
			// The wait cursor stays on for the whole run; the earlier setting is restored only
			// after SetFinish is queued.
			bool previousWaitCursor = Application.UseWaitCursor;
			Application.UseWaitCursor = true;
            try
            {
                Process converterProcess = new Process();
                string sourcePath = ((NameObjectCollection)param)["sourcePath"] as string;
                // Quotes are stripped from the path so it stays a single quoted argument; a null
                // path becomes an empty quoted argument.
                string arguments = string.Format("\"{1}\" \"/c={0}\"",
                                                 MigrationManagerDlc.ISOLang,
                                                 (sourcePath ?? string.Empty).Replace("\"", string.Empty));                
                converterProcess.StartInfo.Arguments = arguments;
                converterProcess.StartInfo.FileName = PlatformEnvironment.BinDirectory + @"\converter.exe";
                converterProcess.StartInfo.CreateNoWindow = true;
                converterProcess.StartInfo.UseShellExecute = false;
                // When Start returns false, result 1 is recorded without waiting.
                if (converterProcess.Start() == false)
                {
                    m_conversionResult = 1;
                }
                else
                {
                    while(!converterProcess.HasExited)
                    {
                        Thread.Sleep(250);
                    }

                    // Any nonzero exit code makes the box show the termination message instead of
                    // importing.
                    m_conversionResult = converterProcess.ExitCode;
                    converterProcess.Dispose();
                }
            }
            catch(Exception)
            {
                // An exception while starting or waiting on the process also ends here.
                m_conversionResult = 2000; // ID_CONV_GENERAL_ERROR from converter.h
            }
            // Enqueued outside the try, so MessageQueue must already be set. The flag is always
            // true, so the box decides success from the exit code alone.
            m_MessageQueue.Enqueue(new ServerMessage(MessageType.SetFinish, true));
			Application.UseWaitCursor = previousWaitCursor;
        }
    }
}
