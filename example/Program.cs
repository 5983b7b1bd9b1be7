// The start: does the host's part to run the plug-in's command, and no more.
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;

static class Program
{
    [STAThread]
    static void Main()
    {
        // The root context's DLC manager is the only source of the objects below; each is loaded
        // by its full class name and cast to the interface this code uses.
        IWorkingContext root = new WorkingContext();
        ICommandTarget target = (ICommandTarget)root.DlcManager.Load("Siemens.Automation.S7200Converter.MigrationManagerDlc");
        ICommandProcessor processor = (ICommandProcessor)root.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor");
        ICommand command = processor.CreateCommand("S7200Converter.ShowDialog");

        // && asks IsResponsible only when UpdateCommandUI returned true, so Execute runs only when
        // both agree.
        if (target.UpdateCommandUI(command, new CommandUIUpdate()) && target.IsResponsible(command))
        {
            target.Execute(command);
        }

        IProjectManager projectManager = (IProjectManager)root.DlcManager.Load("Siemens.Automation.CommonServices.ProjectManager");
        // CurrentProject is null when no project is open, and then this prints none.
        Console.WriteLine("Open project: " + (projectManager.CurrentProject ?? "none"));
    }
}
