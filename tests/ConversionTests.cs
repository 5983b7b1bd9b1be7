/*
 * Drives the converter plug-in end to end through its windows: tests either send the show-dialog
 * command through Host.ShowDialog or call ProgressBoxInit directly through RunConversion. Steps,
 * run one at a time off the UI thread, click buttons, pick files and feed server messages into the
 * progress view's queue. Results are read afterwards from the feedback context, the project
 * manager, the view's ConversionResult and the files left on disk. Host keeps one context for the
 * process, so the feedback log and the current project carry over between tests; tests either
 * compare against counts taken at their start or clear the current project first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.S7200Converter;
using Xunit;

namespace Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Looked up through the shared context on each access; its Messages list grows across
        /// tests.
        /// </summary>
        static FeedbackContext Feedback
        {
            get { return (FeedbackContext)Host.Load<IFeedbackService>("Siemens.Automation.CommonServices.FeedbackService").DefaultContext; }
        }

        /// <summary>
        /// Creates a named pipe; opening it for reading blocks until a writer opens it, so tests
        /// later write to the path to let the reading side go on.
        /// </summary>
        [DllImport("libc")]
        static extern int mkfifo(string path, int mode);

        static MigrateProgressViewDlc Progress
        {
            get { return Host.Load<MigrateProgressViewDlc>("Siemens.Automation.S7200Converter.MigrateProgressViewDlc"); }
        }

        [Fact]
        public void ConvertRunsTheConverterImportsItsResultAndOpensTheProject()
        {
            string source = Host.NewFile("Line7.mwp");
            string xml = Path.ChangeExtension(source, ".xml");
            File.WriteAllText(source, "project");
            // The imported XML is expected to carry this value as its Language attribute.
            Host.Settings.SetSetting("_PREDEFINED/LANGUAGE/CURRENT_GUI_LANGUAGE", "fr-FR");
            // Console output is captured so the success message can be checked there too; the
            // finally block puts the real writer back even if a step throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            string imported = null;
            int bar = 0;
            try
            {
                // The third step waits until the name field shows the file name without its
                // extension before it clicks Convert; the last one waits for the result box with
                // OK.
                Host.ShowDialog(() => Host.Click(Host.DialogTitle, "Browse"),
                    () => Host.Choose(source),
                    () => Host.Fields()?[0] == "Line7" && Host.Click(Host.DialogTitle, "Convert"),
                    () =>
                    {
                        if (Host.Window(Host.DialogTitle, "OK") == null)
                        {
                            return false;
                        }
                        // The XML is read while the OK box still shows, since the test expects it
                        // and its .log to be gone afterwards.
                        imported = File.ReadAllText(xml);
                        // Single throws unless exactly one progress box is open; 1000 is expected
                        // as the full bar.
                        bar = Application.OpenForms.OfType<MigrationProgressBox>().Single().Value;
                        return Host.Click(Host.DialogTitle, "OK");
                    });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("<Project Name=\"Line7\" Language=\"fr-FR\">", imported);
            Assert.Equal(1000, bar);
            Assert.Equal("ConverterService.MigrationSuccessful", Feedback.LastMessage.TextString);
            Assert.Contains("ConverterService.MigrationSuccessful", output.ToString());
            Assert.Equal("Line7", Host.Projects.CurrentProject);
            Assert.False(File.Exists(xml) || File.Exists(xml + ".log"));
        }

        [Fact]
        public void ASourceGoneBeforeConvertGivesTheInvalidPathBoxAndNoConversion()
        {
            string source = Host.NewFile("Moved.mwp");
            File.WriteAllText(source, "project");
            // The feedback log is shared, so its count before the run is compared with its count
            // after to show nothing was logged.
            int logged = Feedback.Messages.Count;

            Host.ShowDialog(() => Host.Click(Host.DialogTitle, "Browse"),
                () => Host.Choose(source),
                () =>
                {
                    if (Host.Fields()?[0] != "Moved")
                    {
                        return false;
                    }
                    // The file is deleted only after the dialog has taken its name, so the missing
                    // source is met at Convert time.
                    File.Delete(source);
                    return Host.Click(Host.DialogTitle, "Convert");
                },
                () => Host.Click("", "OK"));

            Assert.Null(Host.Projects.CurrentProject);
            Assert.Equal(logged, Feedback.Messages.Count);
        }

        /// <summary>
        /// Gives the view a new message queue and clears the current project, both shared with
        /// earlier tests, then calls ProgressBoxInit with the name Project and an XML path beside
        /// the source.
        /// </summary>
        static MigrateProgressViewDlc RunConversion(string source, params Func<bool>[] steps)
        {
            MigrateProgressViewDlc progress = Progress;
            progress.MessageQueue = new ServerMessageQueue();
            Host.Projects.CurrentProject = null;
            Host.Drive(() => progress.ProgressBoxInit(source, "Project", Path.ChangeExtension(source, ".xml"), new NameObjectCollection()), steps);
            return progress;
        }

        [Fact]
        public void AConverterFailureGivesItsExitCodeAndTheTerminationMessage()
        {
            // The path is never written, so the source does not exist; a result of 2 is expected.
            MigrateProgressViewDlc progress = RunConversion(Host.NewFile("Unreadable.mwp"), () => Host.Click(Host.DialogTitle, "OK"));

            Assert.Equal(2, progress.ConversionResult);
            Assert.Equal("ConverterService.MigrationTerminateError", Feedback.LastMessage.TextString);
            Assert.Null(Host.Projects.CurrentProject);
        }

        [Fact]
        public void AnImportThatFailsGivesTheTerminationMessageAndOpensNothing()
        {
            string source = Host.NewFile("Line9.mwp");
            File.WriteAllText(source, "project");
            string import = Host.NewFile("Line9.xml");
            // The import file is truncated, so it is not well-formed XML; the test expects result
            // 0, the termination message, no project and the file deleted.
            File.WriteAllText(import, "<Project Name=\"Line9\">"); // cut off
            MigrateProgressViewDlc progress = Progress;
            progress.MessageQueue = new ServerMessageQueue();
            Host.Projects.CurrentProject = null;

            Host.Drive(() => progress.ProgressBoxInit(source, "Line9", import, new NameObjectCollection()), () => Host.Click(Host.DialogTitle, "OK"));

            Assert.Equal(0, progress.ConversionResult);
            Assert.Equal("ConverterService.MigrationTerminateError", Feedback.LastMessage.TextString);
            Assert.Null(Host.Projects.CurrentProject);
            Assert.False(File.Exists(import));
        }

        [Fact]
        public void CancelDuringAConversionEndsItWithoutImport()
        {
            string source = Host.NewFile("Slow.mwp");
            // 420 is octal 0644; the source is a pipe, so a reader of it waits for the writing
            // step.
            mkfifo(source, 420); // rw-r--r--

            MigrateProgressViewDlc progress = RunConversion(source,
                () => Host.Click("S7-200 Classic Project Converter", "Cancel"),
                () =>
                {
                    File.WriteAllText(source, "project");
                    return true;
                },
                () => Host.Click(Host.DialogTitle, "OK"));

            Assert.Equal(0, progress.ConversionResult);
            Assert.Equal("ConverterService.MigrationTerminateError", Feedback.LastMessage.TextString);
            Assert.Null(Host.Projects.CurrentProject);
            Assert.False(File.Exists(Path.ChangeExtension(source, ".xml")));
        }

        /// <summary>
        /// Returns true so it can end a step's &amp;&amp; chain and let the step count as done.
        /// </summary>
        static bool Put(MigrateProgressViewDlc progress, params ServerMessage[] messages)
        {
            Array.ForEach(messages, progress.MessageQueue.Enqueue);
            return true;
        }

        /// <summary>
        /// The payload holds service id, message id and argument array, in that order.
        /// </summary>
        static ServerMessage Message(string serviceId, string messageId, params string[] arguments)
        {
            return new ServerMessage(MessageType.SetMessage, new object[] { serviceId, messageId, arguments });
        }

        [Fact]
        public void TheMessageLoopScalesStepsLogsMessagesAndTakesAConverterCancel()
        {
            string source = Host.NewFile("Held.mwp");
            mkfifo(source, 420); // rw-r--r--
            MigrationProgressBox box = null;
            // Holds the bar value after each of the two SetStep messages.
            int[] bar = new int[2];
            int logged = Feedback.Messages.Count;

            MigrateProgressViewDlc progress = Progress;

            // The first step waits for a visible progress box, then sends a maximum of 100 and a
            // step of 40.
            RunConversion(source,
                () => (box = Application.OpenForms.OfType<MigrationProgressBox>().FirstOrDefault(b => b.Visible)) != null
                    && Put(progress, new ServerMessage(MessageType.SetMaxValue, 100), new ServerMessage(MessageType.SetStep, 40)),
                () => (bar[0] = box.Value) > 0 && Put(progress, new ServerMessage(MessageType.SetStep, 100)),
                () => (bar[1] = box.Value) > bar[0] && Put(progress,
                    Message("ConverterService", "Magic.MigrationError", "OB1 not converted", "dropped"),
                    Message("ConverterService", "Magic.MigrationWarning", "SBR0 renamed"),
                    Message("ConverterService", "Magic.MigrationInformation", "INT0 kept"),
                    Message("LibraryService", "Magic.MigrationWarning", "LIB1"),
                    Message("ConverterService", "BlockConverted", "OB1")),
                () => Feedback.Messages.Count == logged + 5 && Put(progress, Message("ConverterService", "MigrationCancel")),
                () =>
                {
                    File.WriteAllText(source, "project");
                    return true;
                },
                () => Host.Click(Host.DialogTitle, "OK"));

            // The values fit a span of 500 out of the bar's 1000: step 40 of 100 gives 200, and
            // 100 of 100 gives 500.
            Assert.Equal(new[] { 200, 500 }, bar);
            // ConverterService error, warning and information ids are expected as numbered lines
            // showing only their first argument; other ids, or the same id from another service,
            // appear as service.id: arguments.
            Assert.Equal(new[]
            {
                "Message 1000: Migration error: OB1 not converted",
                "Warning 1001: Migration warning: SBR0 renamed",
                "Info 1002: Migration info: INT0 kept",
                "LibraryService.Magic.MigrationWarning: LIB1",
                "ConverterService.BlockConverted: OB1",
                "ConverterService.MigrationTerminateError"
            }, Feedback.Messages.Skip(logged).Select(message => message.TextString));
            // m_Log is private, so reflection reads the box's log; only the heading and the two
            // plain lines are expected there.
            UserLog log = (UserLog)typeof(MigrationProgressBox).GetField("m_Log", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            Assert.Equal(new[] { "Migration Log", "LibraryService.Magic.MigrationWarning: LIB1", "ConverterService.BlockConverted: OB1" },
                log.GetXmlLog().DocumentElement.ChildNodes.Cast<System.Xml.XmlElement>().Select(entry => entry.InnerText));
            Assert.Null(Host.Projects.CurrentProject);
        }
    }
}
