// Plain stand-in for the host framework's basic types: working context, DLCs, collections and
// multi-language strings, with only the members the plug-in uses.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Resources;

namespace Siemens.Automation.Basics
{
    public interface IWorkingContext
    {
        IDlcManager DlcManager { get; }
        IWorkingContext ParentWorkingContext { get; }
    }

    public interface IDlcManager
    {
        IDlc Load(string name);
        IDlc Load(string name, bool option);
        void Unload(IDlc dlc);
    }

    public interface IDlc
    {
        bool Attach(IWorkingContext workingContext);
        void PostAttach();
        void PreDetach();
        void Detach();
        IDlc Clone(IWorkingContext workingContext);
        IWorkingContext WorkingContext { get; }
        string ClassName { get; }
        PreDetachResults CanUnload { get; }
    }

    public enum PreDetachResults
    {
        CanUnload,
        AcceptUnload
    }

    /// <summary>
    /// Values by name; a missing name gives null.
    /// </summary>
    public class NameObjectCollection : NameObjectCollectionBase
    {
        public void Add(string name, object value)
        {
            BaseAdd(name, value);
        }

        public object this[string name]
        {
            get { return BaseGet(name); }
            set { BaseSet(name, value); }
        }
    }

    /// <summary>
    /// A text, or an id looked up in the resources of a type's assembly (the id itself when the
    /// resources don't hold it).
    /// </summary>
    public class MultiLanguageString
    {
        private readonly string m_Text;

        public MultiLanguageString(string text)
        {
            m_Text = text;
        }

        public MultiLanguageString(string id, Type type)
        {
            m_Text = new ResourceManager(type.FullName, type.Assembly).GetString(id) ?? id;
        }

        public override string ToString()
        {
            return m_Text;
        }
    }

    public static class PlatformEnvironment
    {
        /// <summary>
        /// The application directory.
        /// </summary>
        public static string BinDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
        }
    }
}

namespace Siemens.Automation.Basics.Browsing
{
    public interface IBrowsableCollection
    {
        int Count { get; }
        object this[int index] { get; }
    }

    public interface IBrowsable
    {
        IBrowsableCollection GetRelatedObjects(string[] relationNames, object filter, object sorter, object context, int depth);
    }
}

namespace Siemens.Automation.ObjectFrame
{
    public interface ICoreObject
    {
        object GetAttributeSet(Type attributeSetType);
    }

    public interface ICoreAttributes
    {
        string Name { get; }
    }
}

namespace Siemens.Simatic.HwConfiguration.Model
{
    public interface IDeviceItemData
    {
        string FwVersion { get; }
        string OrderNumber { get; }
    }
}
