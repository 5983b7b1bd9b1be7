// Plain stand-in for the host framework's common services: commands, projects, settings and
// feedback, with only the members the plug-in uses.
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;

namespace Siemens.Automation.CommonServices
{
    public enum CommandReturnCodes
    {
        Ok
    }

    public enum TargetUndoBehavior
    {
        IgnoreTargetUndoRedoCommand
    }

    public class CommandResult
    {
        private readonly CommandReturnCodes m_ReturnCode;

        public CommandResult(CommandReturnCodes returnCode)
        {
            m_ReturnCode = returnCode;
        }
    }

    public interface ICommand
    {
        string CommandID { get; }
        IBrowsableCollection CommandObjects { get; }
        NameObjectCollection Arguments { get; set; }
        IWorkingContext WorkingContext { get; set; }
        Exception CommandResult { get; set; }
    }

    public interface ICommandUIUpdate
    {
        bool Enabled { get; set; }
    }

    public interface ICommandTarget
    {
        CommandResult Execute(ICommand command);
        bool IsResponsible(ICommand command);
        bool UpdateCommandUI(ICommand command, ICommandUIUpdate updateUI);
    }

    public interface ICommandProcessor
    {
        ICommand CreateCommand(string commandId);
        ICommand ExecuteCommand(ICommand command);
    }

    public interface IProjectManager
    {
        object CurrentProject { get; }
    }

    public interface ISettingsService
    {
        void AddMetaDataFile(string fileName, bool isPredefined);
        object GetSetting(string name);
        void SetSetting(string name, object value);
    }

    public enum DisplayStrategy
    {
        Infoview,
        MessageBox
    }

    public enum MessageClass
    {
        Message,
        Warning,
        Info
    }

    public class MessageCellParameters
    {
        public MessageCellParameters(object source, string text, bool isLink, object[] arguments)
        {
            Arguments = arguments;
        }

        internal object[] Arguments { get; private set; }
    }

    public class FeedbackMessage
    {
        public FeedbackMessage(string text)
        {
            TextString = text;
        }

        public string TextString { get; private set; }
    }

    public interface IFeedbackContext
    {
        void SetTitle(string titleId, Type resourceType, object[] arguments);
        void Log(string serviceId, string messageId, DisplayStrategy displayStrategy, MessageCellParameters parameters);
        FeedbackMessage LastMessage { get; }
        void SetShallAddToMessageList(bool addToMessageList);
        void LogDirect(MessageClass messageClass, int serviceNumber, int messageNumber, MultiLanguageString header, object details, bool modal, object source);
    }

    public interface IFeedbackService
    {
        IFeedbackContext DefaultContext { get; }
    }

    public delegate void DE_InitMinMaxValue(int min, int max);

    public delegate void DE_CurrentValueChanged(int value);
}
