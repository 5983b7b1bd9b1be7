using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.S7200Converter;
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
        /// All windows of the tests live on one thread, as in the host, which handles what is left
        /// in its queue before each command.
        /// </summary>
        static Host()
        {
            Thread ui = new Thread(() =>
            {
                foreach (Action work in s_UiWork.GetConsumingEnumerable())
                {
                    Application.DoEvents();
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
        /// A path for a file of that name in a new folder of its own.
        /// </summary>
        public static string NewFile(string name)
        {
            return Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, name);
        }

        /// <summary>
        /// Sends the plug-in its ShowDialog command, as the example does, and drives the windows.
        /// </summary>
        public static void ShowDialog(params Func<bool>[] steps)
        {
            Drive(() => Target.Execute(Command(MigrationManagerDlc.ShowConverterDialogCommand)), steps);
        }

        /// <summary>
        /// Runs start on the UI thread, where it shows modal windows, while a timer on another
        /// thread does each step once the step finds its window; when a step fails, or after 30
        /// seconds, it closes what is open, so a stuck test fails.
        /// </summary>
        public static void Drive(Action start, params Func<bool>[] steps)
        {
            int next = 0;
            int busy = 0;
            Exception error = null;
            Stopwatch watch = Stopwatch.StartNew();
            TimerCallback tick = delegate
            {
                if (Interlocked.Exchange(ref busy, 1) == 1)
                {
                    return;
                }
                try
                {
                    if (error == null && next < steps.Length && steps[next]())
                    {
                        next++;
                    }
                    else if (watch.Elapsed.TotalSeconds > 30)
                    {
                        CloseAll();
                    }
                }
                catch (Exception e)
                {
                    error = e;
                    CloseAll();
                }
                busy = 0;
            };
            using (new System.Threading.Timer(tick, null, 20, 20))
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                s_UiWork.Add(() =>
                {
                    try
                    {
                        start();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.WaitOne();
                // The step whose click ended start may not have counted itself yet: wait for it,
                // and let no later tick run a step.
                SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref busy, 1, 0) == 0);
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            Assert.Equal(steps.Length, next);
        }

        private static void CloseAll()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                form.BeginInvoke(new Action(form.Close));
            }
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
        /// Clicks the button of that text in the window of that title, once the window shows, on
        /// the window's own thread, after doing first there.
        /// </summary>
        public static bool Click(string title, string button, Action<Form> first = null)
        {
            Form window = Window(title, button);
            if (window == null)
            {
                return false;
            }
            window.BeginInvoke(new Action(() =>
            {
                if (first != null)
                {
                    first(window);
                }
                Find<Button>(window, b => b.Text == button).PerformClick();
            }));
            return true;
        }

        /// <summary>
        /// The dialog's name, path and whether Convert is enabled; null while the dialog doesn't
        /// show or the picker shows over it.
        /// </summary>
        public static string[] Fields()
        {
            Form dialog = Window(DialogTitle);
            if (dialog == null || Window(Picker) != null)
            {
                return null;
            }
            return new[]
            {
                Find<TextBox>(dialog, box => box.AccessibleName == "Edit_ProjectName").Text,
                Find<TextBox>(dialog, box => box.AccessibleName == "Edit_Path").Text,
                Find<Button>(dialog, button => button.Text == "Convert").Enabled.ToString()
            };
        }

        /// <summary>
        /// Chooses the file in the picker, once it shows.
        /// </summary>
        public static bool Choose(string file)
        {
            return Click(Picker, "Open", picker => Find<ComboBox>(picker, box => box.Text == "").Text = file);
        }
    }
}
