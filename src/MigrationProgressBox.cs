/*
 * Shows one migration run as a two-part progress dialog on a fixed 1000-step gauge: converter
 * steps fill 0..500 and the DataExchange import fills 500..1000. MigrateProgressViewDlc calls
 * InitializeForMigration first. From its drain thread it then feeds Maximum and IncreaseValue,
 * LogToFeedbackService and finally ProgressBoxSetFinish, which use Invoke to run their work on the
 * UI thread. On finish, a clean result runs the import with OnInit and OnUpdate as progress
 * callbacks. Either path then shows the success or termination message box, closes the dialog and
 * deletes the import file and its .log file. A cancel click is kept in one flag that stops step
 * updates, resets DialogResult on closing and forces the termination path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.UI.Controls;

namespace Siemens.Automation.S7200Converter
{
    /// <summary>
    /// This is the UIdlc to show the progress of migration
    /// </summary>
    class MigrationProgressBox : ProgressBox
    {
        /// <summary>
        /// Signatures used to call the matching public methods again on the UI thread through
        /// Invoke.
        /// </summary>
        private delegate void ProgressBoxSetFinishHandler(bool state, object path, IWorkingContext workingContext, NameObjectCollection projectCreationArguments);
        private delegate void ProgressBoxSetSuccessfulTextHandler();
        private delegate void IncreaseValueHandler(int value);
        private delegate void LogToFeedbackServiceHandler(IWorkingContext workingContext, object[] objArray);

        private ServerMessageQueue m_MessageQueue;
        /// <summary>
        /// Set in the CancelButtonClicked handler and reset by InitializeForMigration; once true,
        /// IncreaseValue does nothing and ProgressBoxSetFinish takes the termination path.
        /// </summary>
        private bool m_IsCancelButtonClick;
        private IWorkingContext m_WorkingContext;
        /// <summary>
        /// Loaded lazily by the FeedbackService property.
        /// </summary>
        private IFeedbackService m_FeedbackService;
        /// <summary>
        /// Stays 0 until Maximum is assigned; IncreaseValue divides by it, so a nonzero step must
        /// not arrive before the maximum.
        /// </summary>
        private int m_firstReceivedMaximumSteps; //first maximum for receive counter from engine-dll
        private UserLog m_Log = new UserLog();
        private readonly int m_firstPartSteps = 500; //steps for the converter part
        private readonly int m_secondPartSteps = 500; //steps for the DataExchange part
        /// <summary>
        /// Gauge range set in InitializeForMigration; equals the two part sizes added together.
        /// </summary>
        private readonly int m_totalSteps = 1000;
        /// <summary>
        /// Copied in from MigrateProgressViewDlc before finish; any nonzero value skips the import.
        /// </summary>
        private int m_conversionResult;
        /// <summary>
        /// Import range reported through OnInit; both stay 0 until then, which OnUpdate treats as a
        /// range of one.
        /// </summary>
        private long m_MaxPart2 = 0;
        private long m_MinPart2 = 0;
        /// <summary>
        /// Running total of converter steps received by IncreaseValue.
        /// </summary>
        private int m_firstValueSum = 0;

        public MigrationProgressBox()
        {
            InitializeComponent();
            this.FormClosing += new FormClosingEventHandler(MigrationProgressBox_FormClosing);
            this.CancelButtonClicked += new CancelButtonClickedEventHandler(MigrationProgressBox_CancelButtonClicked);
        }

        /// <summary>
        /// Once cancel was clicked, any close leaves DialogResult at None.
        /// </summary>
        void MigrationProgressBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_IsCancelButtonClick)
            {
                DialogResult = DialogResult.None;
            }
        }
        
        void MigrationProgressBox_CancelButtonClicked(object sender, CancelButtonClickedEventArgs e)
        {
            m_IsCancelButtonClick = true;
        }

        /// <summary>
        /// Calls itself again through Invoke when reached from the drain thread. The import runs
        /// only when cancel was not clicked, success is true and the converter result is 0;
        /// otherwise the termination message is shown. A missing import file raises
        /// FileNotFoundException. On the normal paths the Global_Feedback view is opened
        /// afterwards, while a thrown exception skips it but still runs the file cleanup.
        /// </summary>
        public void ProgressBoxSetFinish(bool success, object simaticMLImportPath, IWorkingContext workingContext, NameObjectCollection projectCreationArguments)
        {
            if (InvokeRequired)
            {
                ProgressBoxSetFinishHandler d = new ProgressBoxSetFinishHandler(ProgressBoxSetFinish);
                Invoke(d, new object[] { success, simaticMLImportPath, workingContext, projectCreationArguments });
                return;
            }

            try
            {

                // Example: success true with result 0 and no cancel imports; a result of 1 or 2000
                // from the converter thread goes to the termination branch.
                if (!(m_IsCancelButtonClick) && success != false && 0 == m_conversionResult)
                {
                    if (File.Exists(simaticMLImportPath.ToString()))
                    {
                        // Moves the gauge to the end of the converter part before import progress
                        // arrives.
                        Value = m_firstPartSteps;
                        ProgressText = new MultiLanguageString("Converting..").ToString();
                        this.Update();

                        if (Import(simaticMLImportPath, workingContext, projectCreationArguments))
                        {
                            SetSuccessMessage();
                            Value = base.Maximum;
                            this.Update();
                        }
                        else
                        {
                            // A failed import ends with the termination message, as a failed
                            // conversion does.
                            this.Hide();
                            ShowMessageBox("MigrationTerminateError", null, "ConverterService", "ID_ConversionTitle");
                            this.Close();
                        }
                    }
                    else
                    {
                        throw new FileNotFoundException("There is no import file!");
                    }
                }
                else
                {

                    this.Hide();
                    ShowMessageBox("MigrationTerminateError", null, "ConverterService", "ID_ConversionTitle");
                    this.Close();
                }

                // show global user messages!
                ICommandProcessor cmdProcessor = workingContext.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor", false) as ICommandProcessor;
                // Runs on both the import and termination paths, after the box has been closed.
                ICommand show = cmdProcessor.CreateCommand("Application.ShowView");
                show.Arguments.Add("EditorID", "Global_Feedback");
                show.WorkingContext = workingContext;
                cmdProcessor.ExecuteCommand(show);
            }
            finally
            {
                // Cleanup runs on every path, exceptions included; each file is deleted only if it
                // exists.
                string importFile = simaticMLImportPath.ToString();
                string logFile = importFile + ".log";
                if (File.Exists(importFile))
                { File.Delete(importFile); }
                if (File.Exists(logFile))
                {
                    File.Delete(logFile);
                }
            }

            // After a cancel, OnClosing is raised with null arguments once finish handling is
            // complete.
            if (m_IsCancelButtonClick)
            {
                OnClosing(null);
            }
        }

        /// <summary>
        /// An empty path skips the import without an error. The import reports progress back
        /// through OnInit and OnUpdate. Returns false when the import command reports an exception.
        /// </summary>
        private bool Import(object simaticMLImportPath, IWorkingContext workingContext, NameObjectCollection projectCreationArguments)
        {
            // Convert.ToString turns a null path into an empty string, which also skips the
            // import.
            string importPath = Convert.ToString(simaticMLImportPath);

            if (importPath != String.Empty)
            {
                ICommandProcessor cmdProc = workingContext.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor", false) as ICommandProcessor;
                ICommand importCommand = cmdProc.CreateCommand("DataExchange.Import");
                importCommand.WorkingContext = workingContext;
                NameObjectCollection commandArguments = new NameObjectCollection();
                commandArguments["ImportSilent"] = importPath;
                // The two delegates let the import command report its range and current value back
                // into this box.
                commandArguments["InitMinMaxValue"] = new DE_InitMinMaxValue(OnInit);
                commandArguments["CurrentValueChanged"] = new DE_CurrentValueChanged(OnUpdate);
                commandArguments.Add("ProjectCreationArguments", projectCreationArguments);
                importCommand.Arguments = commandArguments;
                ICommand commandResult = cmdProc.ExecuteCommand(importCommand);

                // A null CommandResult counts as success.
                return commandResult.CommandResult == null;
            }
            return true;
        }

        /// <summary>
        /// Maps import progress onto steps 500..1000. Example: range 0..200 with value 100 gives
        /// 500*100/200 + 500 = 750. The value is offset by the minimum; an equal minimum and
        /// maximum count as a range of one.
        /// </summary>
        public void OnUpdate(int value)
        {
            // The product is computed as a long because the range fields are long, so large import
            // counts do not overflow int.
            long tmpValue = m_secondPartSteps * (value - m_MinPart2);
            tmpValue = tmpValue / Math.Max(1, m_MaxPart2 - m_MinPart2);
            tmpValue = tmpValue + m_firstPartSteps;
            // Example: range 0..200 with value 250 gives 1125, which is capped at the gauge
            // maximum of 1000.
            if (tmpValue < base.Maximum)
            {
                Value = (int)tmpValue;
            }

            if (tmpValue >= base.Maximum)
            {
                Value = base.Maximum;
            }

        }

        /// <summary>
        /// Called by the import command before it reports progress values; stores the range that
        /// OnUpdate scales against.
        /// </summary>
        public void OnInit(int minimum, int maximum)
        {
            ProgressText = new MultiLanguageString("Converting...").ToString();
            m_MaxPart2 = maximum;
            m_MinPart2 = minimum;
        }

        /// <summary>
        /// On the UI thread, hides the box, shows the success message box and then closes the box.
        /// </summary>
        public void SetSuccessMessage()
        {

            if (InvokeRequired)
            {
                ProgressBoxSetSuccessfulTextHandler d = new ProgressBoxSetSuccessfulTextHandler(SetSuccessMessage);
                Invoke(d, null);
                return;
            }
            this.Hide();                        
            ShowMessageBox("MigrationSuccessful", null, "ConverterService", "ID_ConversionTitle");
            this.Close();
            
        }


        /// <summary>
        /// objectArray goes unused; the title is set through SetTitle. The return value is always
        /// "Common.CANCEL".
        /// </summary>
        public string ShowMessageBox(string msgId, object[] objectArray, string feedbackServiceId, string titleId)
        {
            // Nothing is shown when the feedback service has no default context.
            IFeedbackContext feedbackContext = FeedbackService.DefaultContext;

            if (feedbackContext != null)
            {
                feedbackContext.SetTitle(titleId, typeof(Siemens.Automation.Conversion.UiPlugin.Conversion), new object[0]);

                feedbackContext.Log(feedbackServiceId, msgId, DisplayStrategy.MessageBox, new MessageCellParameters(null, "", false, null));
            }

            
            return "Common.CANCEL";
        }


        /// <summary>
        /// Ignored once cancel has been clicked. Values are summed and scaled to 0..500 against the
        /// converter's maximum. Example: a running sum of 40 of a maximum of 100 gives
        /// 500*40/100 = 200.
        /// </summary>
        public void IncreaseValue(int value) 
        {                        
            if (m_IsCancelButtonClick == false)
            {
                if (InvokeRequired)
                {
                    IncreaseValueHandler d = new IncreaseValueHandler(IncreaseValue);
                    this.Invoke(d, new object[] { value });
                    return;
                }

                // A zero step changes nothing and skips the division.
                if (0 != value)
                {
                    m_firstValueSum = m_firstValueSum + value;
                    long tmpValue = (long)m_firstPartSteps * m_firstValueSum;
                    // Requires Maximum to have been set to a nonzero value; integer division
                    // truncates, so 500*1/3 gives 166.
                    tmpValue = tmpValue / m_firstReceivedMaximumSteps;

                    if (tmpValue < m_firstPartSteps)
                    {
                        Value = (int)tmpValue;
                    }

                    // Sums beyond the converter maximum hold the gauge at 500 until the import
                    // part starts.
                    if (tmpValue >= m_firstPartSteps)
                    {
                        Value = m_firstPartSteps;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Must be called before the box is shown or any message arrives. It resets the cancel
        /// flag, stores the context that FeedbackService loads from and sets the gauge range to
        /// 0..1000.
        /// </summary>
        public void InitializeForMigration(string projectName, IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
            m_IsCancelButtonClick = false;
            AutoClose = false;
            ShowTime = false;
            Minimum = 0;
            base.Maximum = m_totalSteps;
            Caption = new MultiLanguageString("S7-200 Classic Project Converter").ToString();
            ProgressText = new MultiLanguageString("Converting.").ToString();
            ProgressCoreText = projectName;
        }

        /// <summary>
        /// Invoke throws InvalidOperationException while the window handle does not exist yet, so
        /// it tries up to 5 times, 200 ms apart, and rethrows the fifth failure.
        /// </summary>
        public void LogToFeedbackService(IWorkingContext workingContext, object[] objArray)
        {
            // Invoke is used even when already on the UI thread, where it runs LogMessage
            // directly.
            LogToFeedbackServiceHandler d = new LogToFeedbackServiceHandler(LogMessage);

            int retryCount = 5;          
            while (retryCount > 0)
            {
                try                
                {
                    this.Invoke(d, new object[] { workingContext, objArray }); // workingContext, objArray
                    // Setting the count to 0 ends the loop after a successful call.
                    retryCount = 0;                    
                }
                catch (System.InvalidOperationException)
                {
                    // repeat, if the message handle is not valid yet.
                    if (retryCount > 1)
                    {
                        retryCount--;                        
                        System.Threading.Thread.Sleep(200);
                    }
                    else
                    {     
                        throw;
                    }                    
                }
            }
            
        }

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

        /// <summary>
        /// Write-only and separate from base.Maximum: it stores the converter's step total for
        /// IncreaseValue while the gauge keeps its 0..1000 range.
        /// </summary>
        public int Maximum
        {
            set
            {
                m_firstReceivedMaximumSteps = value;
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

        // always call me in the right thread and context
        private void LogMessage(IWorkingContext workingContext, object[] objArray)
        {
            // objArray is read as service id, message id and a string array of arguments; any
            // other length leaves both ids empty, and the default case logs them as they are.
            if (objArray == null)
            {
                throw new ArgumentNullException("objArray");
            }

            string serviceID = "";
            string messageID = "";
            string[] arguments = null;

            if (null != objArray && 3 == objArray.Length)
            {
                serviceID = objArray[0] as string;
                messageID = objArray[1] as string;
                arguments = objArray[2] as string[];
            }

            // Replaces the context that the FeedbackService property uses if the service has not
            // been loaded yet.
            m_WorkingContext = workingContext;
            IFeedbackContext feedbackContext = FeedbackService.DefaultContext;
            
            switch (messageID)
            {
                // A cancel message acts like a click when the user has not clicked yet: it sets
                // DialogResult to Cancel and raises the cancel event, which the owning DLC relays
                // as CancelEvent. If the user already clicked, the message is only logged.
                case "MigrationCancel":
                    if (m_IsCancelButtonClick == true)
                    {
                        LogToInfoviewAndFile(serviceID, messageID, null);
                    }
                    else
                    {
                        CancelButtonClickedEventArgs eventArgs = new CancelButtonClickedEventArgs(false);
                        DialogResult = DialogResult.Cancel;
                        OnCancelButtonClicked(eventArgs);
                    }
                    break;
                case "Magic.MigrationError":
                case "Magic.MigrationWarning":
                case "Magic.MigrationInformation":
                    // Only ConverterService messages get the direct header format; the same ids
                    // from other services are logged to the info view as usual.
                    if (serviceID == "ConverterService")
                    {
                        LogMagicMessage(feedbackContext, messageID, arguments);
                    }
                    else
                    {
                        LogToInfoviewAndFile(serviceID, messageID, arguments);
                    }
                    break;
                default:
                    LogToInfoviewAndFile(serviceID, messageID, arguments);
                    break;
            }
            
        }

        /// <summary>
        /// Logs to the info view and then appends the resulting message text to the user log; the
        /// feedback service must have a default context at this point.
        /// </summary>
        private void LogToInfoviewAndFile(string serviceID, string messageID, string[] optionalStrings)
        {
            IFeedbackContext feedbackContext = FeedbackService.DefaultContext;
            feedbackContext.Log(serviceID, messageID, DisplayStrategy.Infoview, new MessageCellParameters(null, "", false, optionalStrings));
            m_Log.AddEntry(new UserLogEntry(feedbackContext.LastMessage.TextString, null));
        }
        
        /// <summary>
        /// Maps each id to a class and a code: error gives Message and 1000, warning gives Warning
        /// and 1001, information gives Info and 1002. Example: Magic.MigrationWarning with
        /// arguments [x] logs "Migration warning: x".
        /// </summary>
        private void LogMagicMessage(IFeedbackContext feedbackContext, string messageID, string[] optionalStrings)
        {
            MessageClass messageclass = MessageClass.Message;
            string headerTemplate = null;
            int errorCode = 1000;
            switch (messageID)
            {
                case "Magic.MigrationError":
                    messageclass = MessageClass.Message;
                    headerTemplate = "Migration error: ";
                    errorCode = 1000;
                    break;
                case "Magic.MigrationWarning":
                    messageclass = MessageClass.Warning;
                    headerTemplate = "Migration warning: ";
                    errorCode = 1001;
                    break;
                case "Magic.MigrationInformation":
                    messageclass = MessageClass.Info;
                    headerTemplate = "Migration info: ";
                    errorCode = 1002;
                    break;
                default:
                    // Not reached from LogMessage, which calls this only for the three ids above.
                    return;               
            }

            if ((optionalStrings != null) && (optionalStrings.Length >= 1))
            {
                // Only the first argument is appended; any further arguments are ignored.
                headerTemplate += optionalStrings[0];
            }

            // Also adds the message to the message list.
            feedbackContext.SetShallAddToMessageList(true);
            feedbackContext.LogDirect(messageclass, 39, errorCode, new MultiLanguageString(headerTemplate), null, false, null);
        }

        /// <summary>
        /// Loaded on first use from m_WorkingContext, so InitializeForMigration or LogMessage must
        /// have set the context before this is read.
        /// </summary>
        private IFeedbackService FeedbackService
        {
            get
            {
                if (m_FeedbackService == null)
                {
                    m_FeedbackService = m_WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.FeedbackService") as IFeedbackService;
                }
                return m_FeedbackService;
            }
        }

        #region InitializeComponent
        /// <summary>
        /// Sets the form name and a fixed client size of 396 by 375 pixels inside a begin/end init
        /// pair.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize)(this)).BeginInit();
            SuspendLayout();

            ClientSize = new Size(396, 375);
            Name = "MigrationProgressBox";

            ((ISupportInitialize)(this)).EndInit();
            ResumeLayout(false);
        }
        #endregion

    }
}
