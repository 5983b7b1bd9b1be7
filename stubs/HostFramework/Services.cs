// Plain stand-in for the host framework's run time: the root working context, the DLC manager and
// the services the plug-in loads by name, each doing its plain work in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;

namespace Siemens.Automation.Basics
{
    public class WorkingContext : IWorkingContext
    {
        private readonly IDlcManager m_DlcManager;

        public WorkingContext()
        {
            m_DlcManager = new DlcManager(this);
        }

        public IDlcManager DlcManager
        {
            get { return m_DlcManager; }
        }

        /// <summary>
        /// This stand-in only has the root context.
        /// </summary>
        public IWorkingContext ParentWorkingContext
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Keeps one DLC per class name, created from the assemblies of the application directory.
    /// </summary>
    public class DlcManager : IDlcManager
    {
        private readonly IWorkingContext m_WorkingContext;
        private readonly Dictionary<string, IDlc> m_Dlcs = new Dictionary<string, IDlc>();

        public DlcManager(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
        }

        public IDlc Load(string name)
        {
            return Load(name, true);
        }

        /// <summary>
        /// The stand-in loads alike whatever the option says.
        /// </summary>
        public IDlc Load(string name, bool option)
        {
            IDlc dlc;
            if (!m_Dlcs.TryGetValue(name, out dlc))
            {
                Type type = FindType(name);
                if (type == null)
                {
                    return null;
                }
                dlc = (IDlc)Activator.CreateInstance(type);
                dlc.Attach(m_WorkingContext);
                dlc.PostAttach();
                m_Dlcs[name] = dlc;
            }
            return dlc;
        }

        public void Unload(IDlc dlc)
        {
            if (m_Dlcs.Remove(dlc.ClassName))
            {
                dlc.PreDetach();
                dlc.Detach();
            }
        }

        private static Type FindType(string name)
        {
            foreach (string file in Directory.GetFiles(PlatformEnvironment.BinDirectory))
            {
                try
                {
                    Type type = Type.GetType(name + ", " + AssemblyName.GetAssemblyName(file).FullName);
                    if (type != null)
                    {
                        return type;
                    }
                }
                catch (BadImageFormatException)
                {
                    // not an assembly
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The part all services of the stand-in share: a DLC attached to one working context.
    /// </summary>
    public abstract class Dlc : IDlc
    {
        private IWorkingContext m_WorkingContext;

        public bool Attach(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
            return true;
        }

        public void PostAttach()
        {
        }

        public void PreDetach()
        {
        }

        public void Detach()
        {
            m_WorkingContext = null;
        }

        public IDlc Clone(IWorkingContext workingContext)
        {
            return null;
        }

        public IWorkingContext WorkingContext
        {
            get { return m_WorkingContext; }
        }

        public string ClassName
        {
            get { return GetType().FullName; }
        }

        public PreDetachResults CanUnload
        {
            get { return PreDetachResults.CanUnload; }
        }
    }
}

namespace Siemens.Automation.CommonServices
{
    public class BrowsableCollection : List<object>, IBrowsableCollection
    {
    }

    public class Command : ICommand
    {
        private readonly string m_CommandID;
        private readonly BrowsableCollection m_CommandObjects = new BrowsableCollection();

        public Command(string commandId)
        {
            m_CommandID = commandId;
            Arguments = new NameObjectCollection();
        }

        public string CommandID
        {
            get { return m_CommandID; }
        }

        public IBrowsableCollection CommandObjects
        {
            get { return m_CommandObjects; }
        }

        public NameObjectCollection Arguments { get; set; }
        public IWorkingContext WorkingContext { get; set; }
        public Exception CommandResult { get; set; }
    }

    public class CommandUIUpdate : ICommandUIUpdate
    {
        public bool Enabled { get; set; }
    }

    public class ProjectManager : Dlc, IProjectManager
    {
        public object CurrentProject { get; set; }
    }

    public class CommandProcessor : Dlc, ICommandProcessor
    {
        public ICommand CreateCommand(string commandId)
        {
            Command command = new Command(commandId);
            command.WorkingContext = WorkingContext;
            return command;
        }

        public ICommand ExecuteCommand(ICommand command)
        {
            ProjectManager projectManager = (ProjectManager)WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.ProjectManager");
            switch (command.CommandID)
            {
                case "Application.CloseProject":
                    projectManager.CurrentProject = null;
                    break;
                case "Application.ShowView" when (string)command.Arguments["EditorID"] == "Global_Feedback":
                    FeedbackContext feedback = (FeedbackContext)((IFeedbackService)WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.FeedbackService")).DefaultContext;
                    feedback.Messages.ForEach(message => Console.WriteLine(message.TextString));
                    break;
                case "DataExchange.Import":
                    try
                    {
                        Import(command.Arguments, projectManager);
                    }
                    catch (Exception e)
                    {
                        command.CommandResult = e;
                    }
                    break;
                default:
                    command.CommandResult = new NotSupportedException(command.CommandID);
                    break;
            }
            return command;
        }

        /// <summary>
        /// Imports the XML named by ImportSilent element by element, reporting the range and each
        /// step, and opens the project it names.
        /// </summary>
        private static void Import(NameObjectCollection arguments, ProjectManager projectManager)
        {
            XmlDocument document = new XmlDocument();
            document.Load((string)arguments["ImportSilent"]);
            XmlNodeList elements = document.SelectNodes("//*");
            ((DE_InitMinMaxValue)arguments["InitMinMaxValue"])(0, elements.Count);
            for (int step = 1; step <= elements.Count; step++)
            {
                ((DE_CurrentValueChanged)arguments["CurrentValueChanged"])(step);
            }
            projectManager.CurrentProject = document.DocumentElement.GetAttribute("Name");
        }
    }

    /// <summary>
    /// Settings in memory; the GUI language starts as the current UI culture.
    /// </summary>
    public class SettingsService : Dlc, ISettingsService
    {
        private readonly List<string> m_MetaDataFiles = new List<string>();
        private readonly Dictionary<string, object> m_Settings = new Dictionary<string, object>
        {
            { "_PREDEFINED/LANGUAGE/CURRENT_GUI_LANGUAGE", CultureInfo.CurrentUICulture.Name }
        };

        public void AddMetaDataFile(string fileName, bool isPredefined)
        {
            m_MetaDataFiles.Add(fileName);
        }

        public object GetSetting(string name)
        {
            object value;
            m_Settings.TryGetValue(name, out value);
            return value;
        }

        public void SetSetting(string name, object value)
        {
            m_Settings[name] = value;
        }
    }

    public class FeedbackService : Dlc, IFeedbackService
    {
        private readonly FeedbackContext m_DefaultContext = new FeedbackContext();

        public IFeedbackContext DefaultContext
        {
            get { return m_DefaultContext; }
        }
    }

    /// <summary>
    /// Keeps the list of what was logged; a message for a message box shows in a modal one.
    /// </summary>
    public class FeedbackContext : IFeedbackContext
    {
        private readonly List<FeedbackMessage> m_Messages = new List<FeedbackMessage>();
        private bool m_ShallAddToMessageList;
        private MultiLanguageString m_Title;

        public List<FeedbackMessage> Messages
        {
            get { return m_Messages; }
        }

        public FeedbackMessage LastMessage { get; private set; }

        public void SetTitle(string titleId, Type resourceType, object[] arguments)
        {
            m_Title = new MultiLanguageString(titleId, resourceType);
        }

        public void Log(string serviceId, string messageId, DisplayStrategy displayStrategy, MessageCellParameters parameters)
        {
            string text = serviceId + "." + messageId;
            if (parameters.Arguments != null)
            {
                text += ": " + string.Join(", ", parameters.Arguments);
            }
            LastMessage = new FeedbackMessage(text);
            m_Messages.Add(LastMessage);
            if (displayStrategy == DisplayStrategy.MessageBox)
            {
                System.Windows.Forms.MessageBox.Show(text, Convert.ToString(m_Title));
            }
        }

        public void SetShallAddToMessageList(bool addToMessageList)
        {
            m_ShallAddToMessageList = addToMessageList;
        }

        public void LogDirect(MessageClass messageClass, int serviceNumber, int messageNumber, MultiLanguageString header, object details, bool modal, object source)
        {
            if (m_ShallAddToMessageList)
            {
                m_Messages.Add(new FeedbackMessage(messageClass + " " + messageNumber + ": " + header));
            }
        }
    }
}

namespace Siemens.Automation.FrameApplication
{
    /// <summary>
    /// The stand-in has no application frame window.
    /// </summary>
    public class WindowManager : Dlc, IWindowManager
    {
        public IWin32Window ApplicationFrameWindow
        {
            get { return null; }
        }
    }
}
