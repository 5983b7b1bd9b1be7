using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The host's part, as the example plays it, shared by all tests: one root context for the
    /// process, because the plug-in registers its remoting channel once.
    /// </summary>
    static class Host
    {
        public const string DialogTitle = "Convert a Classic Project";

        public static readonly IWorkingContext Context = new WorkingContext();

        private static readonly BlockingCollection<Action> s_UiWork = new BlockingCollection<Action>();

        /// <summary>
        /// All windows of the tests live on one thread, as in the host.
        /// </summary>
        static Host()
        {
            Thread ui = new Thread(() =>
            {
                foreach (Action work in s_UiWork.GetConsumingEnumerable())
                {
                    work();
                }
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        public static T Load<T>(string name)
        {
            return (T)Context.DlcManager.Load(name);
        }

        public static ICommandTarget Target
        {
            get { return Load<ICommandTarget>("Siemens.Automation.S7200Converter.MigrationManagerDlc"); }
        }

        public static ProjectManager Projects
        {
            get { return Load<ProjectManager>("Siemens.Automation.CommonServices.ProjectManager"); }
        }

        public static ISettingsService Settings
        {
            get { return Load<ISettingsService>("Siemens.Automation.CommonServices.SettingsService"); }
        }

        public static ICommand Command(string commandId)
        {
            return Load<ICommandProcessor>("Siemens.Automation.CommonServices.CommandProcessor").CreateCommand(commandId);
        }

        /// <summary>
        /// Runs start, which shows modal windows, while a timer does each step once the step finds
        /// its window; after 30 seconds it closes what is open, so a stuck test fails.
        /// </summary>
        public static void Drive(Action start, params Func<bool>[] steps)
        {
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                s_UiWork.Add(() =>
                {
                    try
                    {
                        DriveHere(start, steps);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.WaitOne();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static void DriveHere(Action start, Func<bool>[] steps)
        {
            int next = 0;
            Stopwatch watch = Stopwatch.StartNew();
            using (Timer timer = new Timer())
            {
                timer.Interval = 20;
                timer.Tick += delegate
                {
                    if (next < steps.Length && steps[next]())
                    {
                        next++;
                    }
                    else if (watch.Elapsed.TotalSeconds > 30)
                    {
                        Array.ForEach(Application.OpenForms.Cast<Form>().ToArray(), form => form.Close());
                    }
                };
                timer.Start();
                start();
            }
            Assert.Equal(steps.Length, next);
        }

        public const string Picker = "Select a Step 7-Micro/WIN Classic Project";

        /// <summary>
        /// The visible window of that title, holding a button of that text when one is named.
        /// </summary>
        public static Form Window(string title, string button = null)
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Visible && form.Text == title
                && (button == null || Find<Button>(form, b => b.Text == button) != null));
        }

        public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T;
                if (found != null && match(found))
                {
                    return found;
                }
                found = Find(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Clicks the button of that text in the window of that title, once the window shows; after
        /// the tick, since a timer doesn't tick again while its handler runs a modal window.
        /// </summary>
        public static bool Click(string title, string button)
        {
            Form window = Window(title, button);
            if (window == null)
            {
                return false;
            }
            window.BeginInvoke(new Action(Find<Button>(window, b => b.Text == button).PerformClick));
            return true;
        }

        /// <summary>
        /// Chooses the file in the picker, once it shows.
        /// </summary>
        public static bool Choose(string file)
        {
            Form picker = Window(Picker);
            if (picker == null)
            {
                return false;
            }
            Find<ComboBox>(picker, box => box.Text == "").Text = file;
            return Click(Picker, "Open");
        }
    }
}
