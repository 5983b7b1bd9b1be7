// Plain stand-in for the host framework's application frame: views, the window manager and the
// configuration, with only the members the plug-in uses.
using System.Windows.Forms;
using Siemens.Automation.Basics;

namespace Siemens.Automation.FrameApplication
{
    public interface IViewFrame
    {
    }

    public interface IViewDomainLogic
    {
    }

    public interface IView
    {
        Control Control { get; }
        bool CanClose();
        void Close();
        void SetDomainLogic(IViewDomainLogic domainLogic);
        void SetPayload(object payload);
        IViewFrame ViewFrame { get; set; }
    }

    public interface IWindowManager
    {
        IWin32Window ApplicationFrameWindow { get; }
    }

    public class Configuration
    {
        public static Configuration ConfigurationObject
        {
            get { return new Configuration(); }
        }

        public string ApplicationDirectory
        {
            get { return PlatformEnvironment.BinDirectory; }
        }
    }
}
