/*
 * Base class for migration sessions that run over .NET Remoting. It sets up remoting from a config
 * file when the process is not already the remoting application, and it relays progress, log,
 * finish and title notifications to clients. Each notification is put into a ServerMessageQueue,
 * and then a named, cross-process EventWaitHandle is set for that kind of message so that a
 * waiting client can read the queue. Cancellation is a flag that OnCancelMethod sets and that
 * OnProgressStepMethod reports back to its caller. OnProgressSetCountMethod creates a new queue,
 * so messages sent before it runs are dropped unless a queue was assigned through MessageQueue.
 */
namespace Siemens.Automation.S7200Converter
{
    using System;
    using System.IO;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Lifetime;
    using System.Runtime.Remoting;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Siemens.Automation.Basics;
    using Siemens.Automation.FrameApplication;
    using Siemens.Automation.UI.Controls;

    /// <summary>
    /// Basisklasse aller Migrationsklassen.
    /// </summary>
    internal abstract class MigrationBase : IDisposable, ISponsor
    {
        #region Fields

        /// <summary>
        /// AttachPostBase compares this value with RemotingConfiguration.ApplicationName to tell
        /// whether remoting is already configured in this process.
        /// </summary>
        protected const string ApplicationName = "MigrationService";
        /// <summary>
        /// The file is read from the application directory, and every %pipename% placeholder in it
        /// is replaced in ConfigureRemoting.
        /// </summary>
        protected const string ConfigFileName = "Siemens.Automation.Conversion.UiPlugin.ViewControl.dll.config";
        /// <summary>
        /// ObjectUrl looks for a registered well-known client type with exactly this name.
        /// </summary>
        internal const string TypeName = "Siemens.Automation.Migration.Framework.Service.MigrationService";
        private bool m_Cancel;
        private bool m_IsMigrationRunning;
        protected IWorkingContext m_WorkingContext;
        private ServerMessageQueue m_MessageQueue;
        private Guid m_SessionId;
        private bool m_IsLocalServerInstalation;
        private string m_OutputFolderPath;
        private string m_OutputCientFolderPath;
        private string m_ImportSimaticMLPath;
        private string m_binPath;
        private IChannel m_Channel;
        private NameObjectCollection m_ProjectCreationArguments;
        protected string m_SourceProjectName = string.Empty;
        /// <summary>
        /// The handles are named, so any process that opens an event with the same name shares it.
        /// With AutoReset, each Set releases one waiting thread and then resets.
        /// </summary>
        public EventWaitHandle m_FileDialogFilterStringWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "OpenDialog");
        public EventWaitHandle m_SourceProjectNameWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "Title");
        /// <summary>
        /// These handles are static and shared by all instances. The index order matters:
        /// OnProgressSetCountMethod sets index 0, OnProgressStepMethod sets 1, OnLogMessageMethod
        /// sets 2 and OnProgressFinishMethod sets 3.
        /// </summary>
        public static EventWaitHandle[] waitHandles = new EventWaitHandle[] { new EventWaitHandle(false, EventResetMode.AutoReset, "SetValue"),
                                                              new EventWaitHandle(false, EventResetMode.AutoReset, "SetStep"),
                                                              new EventWaitHandle(false, EventResetMode.AutoReset, "SetMessage"),
                                                              new EventWaitHandle(false, EventResetMode.AutoReset, "SetFinish"),
                                                              new EventWaitHandle(false, EventResetMode.AutoReset, "SetCleanMemory"),
                                                              new EventWaitHandle(false, EventResetMode.AutoReset, "SetOutputPath")
                    };

        #endregion

        #region Sponsor

        /// <summary>
        /// This is the lease sponsor callback. Returning TimeSpan.Zero declines renewal, so the
        /// lease is allowed to expire. If a migration is still marked as running, a failed finish
        /// is sent first so that clients stop waiting.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            if (m_IsMigrationRunning)
            {
                OnProgressFinishMethod(false);
            }

            return TimeSpan.Zero;
        }

        #endregion Sponsor

        #region Properties

        protected string ObjectUrl
        {
            get
            {
                string url = null;

                // If no registered entry matches TypeName, the property returns null. If several
                // entries match, the first one wins.
                WellKnownClientTypeEntry []clients = RemotingConfiguration.GetRegisteredWellKnownClientTypes();
                foreach (WellKnownClientTypeEntry client in clients)
                {
                    if (client.TypeName == TypeName)
                    {
                        url = client.ObjectUrl;
                        break;
                    }
                }
                return url;
            }
        }

        protected bool IsCancel
        {
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }

        public ServerMessageQueue MessageQueue
        {
            get { return m_MessageQueue; }
            set {m_MessageQueue  = value;}
        }

        public String OutputFolderPath
        {
            get
            {
                return m_OutputFolderPath;
            }
            set
            {
                m_OutputFolderPath = value;
            }
        }

        public string ImportSimaticMLPath
        {
            get
            {
               
                return m_ImportSimaticMLPath;
            }
            set
            {
                m_ImportSimaticMLPath = value;
            }
        }

        public NameObjectCollection ProjectCreationArguments
        {
            get
            {
                return m_ProjectCreationArguments;
            }
            set
            {
                m_ProjectCreationArguments = value;
            }
        }

        #endregion
        #region Events and methods

        #region MigrationNotification
        public event MigrationNotifyEventHandler MigrationNotify;

        #endregion

        // OnProgressSetCountMethod
        public virtual void OnProgressSetCountMethod(int nMax)
        {
            // A new empty queue replaces the current one, which throws away any pending messages
            // and any queue set through MessageQueue.
            m_MessageQueue = new ServerMessageQueue();
            ServerMessage msg = new ServerMessage(MessageType.SetMaxValue, nMax);
            if (m_MessageQueue != null)
                m_MessageQueue.Enqueue(msg);
            // The handle is set after the message is queued, so a woken client already finds it
            // there.
            MigrationBase.waitHandles[0].Set();
        }

        // OnProgressStepMethod
        public virtual bool OnProgressStepMethod(int nStep)
        {
            // Konstruieren der internen Nachricht im internen Format
            ServerMessage msg = new ServerMessage(MessageType.SetStep, nStep);


            // With no queue, the step message is lost, but the handle below is still set.
            if (m_MessageQueue != null)
            {
                m_MessageQueue.Enqueue(msg);
            }

            // Benachrichtigen der Clients
            MigrationBase.waitHandles[1].Set();

            // A true result tells the caller to stop. Clearing the running flag keeps Renewal from
            // sending a second finish later.
            if (m_Cancel == true)
            {
                //Falls Abbruch betätigt wurde wird der Client das spezielle Ereignis erhalten
                m_IsMigrationRunning = false;
            }

            return m_Cancel;
        }

        // OnLogMessageMethod
        public virtual void OnLogMessageMethod(string serviceID, string messageID, string[] optionalStrings)
        {
            // Konstruieren der Nachricht im internen Format
            object[] messageArray = new object[] { serviceID, messageID, optionalStrings };
            // The payload is a three-element array in the order serviceID, messageID,
            // optionalStrings, and receivers must unpack it in that order.
            ServerMessage msg = new ServerMessage(MessageType.SetMessage, messageArray);

            // Mitteilen der Nachricht an die Clients
            if (m_MessageQueue != null)
            {
                m_MessageQueue.Enqueue(msg);
            }
            MigrationBase.waitHandles[2].Set();
        }

        // OnProgressFinishMethod
        public virtual void OnProgressFinishMethod(bool state)
        {
            // The flag is cleared before queuing, so a later Renewal call does not report a finish
            // again.
            m_IsMigrationRunning = false;

            // The state is carried as the finish message's payload. Renewal passes false here.
            ServerMessage msg = new ServerMessage(MessageType.SetFinish, state);

            if (m_MessageQueue != null)
            {
                m_MessageQueue.Enqueue(msg);
            }
            MigrationBase.waitHandles[3].Set();
        }

        public virtual void ReceiveFullOutputPath(string fullOutputPath)
        {
        }

        //Server receive the client Project title information
        public virtual void ReceiveClassicProjectTitleFromServer(string title)
        {
            // The title is stored and the event is raised before the "Title" handle is set, so a
            // thread waiting on that handle sees m_SourceProjectName already updated.
            m_SourceProjectName = title;
            OnMigrationNotify(new MigrationNotifyEventArg(MigrationNotifyEventArg.EventNotifyType.ReceiveTitle, title));
            this.m_SourceProjectNameWaitHandle.Set();
        }

        private enum ConnectionState
        {
            Unknown = 0,
            StartingService = 1,
            Error = 2,
            Done = 3,
        }

        private void ShowConnectionError()
        {
            string sMessage;
            string sTitle;
            // m_IsLocalServerInstalation is set by AttachPostBase or ConfigureRemoting. Only the
            // message text differs between the two branches, while the title resource is the same.
            if (m_IsLocalServerInstalation)
            {
                sMessage = new MultiLanguageString("MigrateProjectNoServerDialog1.Messagebox.Text", typeof(Siemens.Automation.Conversion.UiPlugin.Conversion)).ToString();
                sTitle = new MultiLanguageString("MigrateProjectNoServerDialog.Messagebox.Titel", typeof(Siemens.Automation.Conversion.UiPlugin.Conversion)).ToString();        
            }
            else
            {
                sMessage = new MultiLanguageString("MigrateProjectNoServerDialog2.Messagebox.Text", typeof(Siemens.Automation.Conversion.UiPlugin.Conversion)).ToString();
                sTitle = new MultiLanguageString("MigrateProjectNoServerDialog.Messagebox.Titel", typeof(Siemens.Automation.Conversion.UiPlugin.Conversion)).ToString();
            }
            MessageBox.Show(sMessage, null, sTitle, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        //Unterschiedliche Aktionen fuer Server und Client
        protected virtual void OnMigrationNotify(MigrationNotifyEventArg e)
        {
            // Falls es ein Delegate für das Event gibt, dieses aufrufen.
            MigrationNotifyEventHandler handler = MigrationNotify;
            // The delegate is copied to a local variable first, so a handler that unsubscribes
            // between the check and the call cannot cause a null call.
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void OnCancelMethod(object sender, EventArgs e)
        {
            // This only sets the flag. The migration sees it on the next OnProgressStepMethod
            // call, which returns true.
            m_Cancel = true;
        }


        public string OutputCientFolderPath
        {
            get
            {
                return m_OutputCientFolderPath;
            }
            set
            {
                m_OutputCientFolderPath = value;
            }
        }

        #endregion


        #region IDisposable

        protected bool m_bDisposed;

        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing only releases references to fields and does not close the wait handles or the
        /// channel. m_bDisposed is set on every call, including when bDisposing is false.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_bDisposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (bDisposing)
                {
                    // Dispose managed resources.

                    //deallocate all local objects
                    m_SourceProjectName = null;
                    m_WorkingContext = null;
                    m_MessageQueue = null;
                    m_SessionId = Guid.Empty;
                    m_OutputFolderPath = null;
                    m_OutputCientFolderPath = null;
                    m_ImportSimaticMLPath = null;
                }
            }
            m_bDisposed = true;
        }

        #endregion

        /// <summary>
        /// The first branch runs when the process is not the remoting application: it configures
        /// remoting from the config file, and ConfigureRemoting rethrows on failure. In the other
        /// branch, the already registered "ipc" channel is reused, and finding it marks the server
        /// installation as local.
        /// </summary>
        protected void AttachPostBase()
        {

            //Check if have remoting app

            if (RemotingConfiguration.ApplicationName != ApplicationName)
            {
                // The config file path is built from the application directory, not from the
                // current working directory.
                m_binPath = Configuration.ConfigurationObject.ApplicationDirectory;
                ConfigureRemoting(Path.Combine(m_binPath, ConfigFileName), false);
            }
            else
            {
                if (m_Channel == null)
                {
                    m_Channel = ChannelServices.GetChannel("ipc");
                }

                if (m_Channel != null && m_Channel.ChannelName == "ipc")
                {
                    m_IsLocalServerInstalation = true;
                }
            }
        }

        private void ShowChannelInfos()
        {
            IChannel channel = ChannelServices.GetChannel("ipc");
            IChannelReceiver receiver = channel as IChannelReceiver;
            ChannelDataStore cds = receiver.ChannelData as ChannelDataStore;
            if(cds != null)
            {
                foreach (string uri in cds.ChannelUris)
                {
                }
            }
        }

        /// <summary>
        /// ConfigureRemoting reads the config, swaps each %pipename% for one new GUID so that every
        /// configuration gets its own pipe name, and writes the result to a temporary file. It then
        /// passes that file to RemotingConfiguration.Configure, which takes a file path.
        /// </summary>
        private void ConfigureRemoting(string filepath, bool ensureSecurity)
        {
            string configText = string.Empty;
            try
            {
                // If an exception is thrown before Close, the reader and writer are not closed,
                // because neither is in a using block.
                StreamReader reader = new StreamReader(filepath);
                configText = reader.ReadToEnd();
                reader.Close();



                // A single GUID is generated and used for every occurrence of the placeholder, so
                // all references in the file agree on one pipe name.
                string pipeName = Guid.NewGuid().ToString();
                Regex regex = new Regex("%pipename%");
                configText = regex.Replace(configText, pipeName);

                string tempFile = Path.GetTempFileName();

                StreamWriter writer = new StreamWriter(tempFile);
                writer.Write(configText);
                writer.Close();

                try
                {
                    RemotingConfiguration.Configure(tempFile, ensureSecurity);
                }
                finally
                {
                    // The temporary file is deleted even if Configure throws, and the exception
                    // then reaches the catch below.
                    File.Delete(tempFile);
                }
            }
            catch (Exception)
            {
                // Any failure in reading, writing or configuring shows a localized error box, and
                // the exception is then rethrown to the caller of AttachPostBase.
                string sMessage = new MultiLanguageString("MigrateProjectRemoteConfig.Messagebox.Text", typeof(Siemens.Automation.Conversion.UiPlugin.Conversion)).ToString();
                string sTitle = new MultiLanguageString("MigrateProjectRemoteConfig.Messagebox.Titel", typeof(Siemens.Automation.Conversion.UiPlugin.Conversion)).ToString();
                MessageBox.Show(sMessage, null, sTitle, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
                throw;
            }
            // The ipc channel is stored only if configuration registered one, so m_Channel keeps
            // its previous value otherwise.
            IChannel ipcChannel = ChannelServices.GetChannel("ipc");
            if (ipcChannel != null)
            {
                m_Channel = ipcChannel;
            }

            if (configText != null)
            {
                // Whether the server is local depends only on the config text containing
                // ref="ipc". For example, a config that refers only to a tcp channel sets the flag
                // to false.
                if (configText.Contains("ref=\"ipc\""))
                {
                    m_IsLocalServerInstalation = true;
                }
                else
                {
                    m_IsLocalServerInstalation = false;
                }
            }
        }
    }
}
