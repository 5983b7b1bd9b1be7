/*
 * Calls the migration callbacks of MigrationManagerDlc directly, with no windows, and checks what
 * they leave in its message queue, the wait handles they set and the event they raise. A cancel is
 * reported by the next progress step, not one before it.
 */
using System;
using System.Linq;
using System.Threading;
using Siemens.Automation.S7200Converter;
using Xunit;

namespace Tests
{
    public class MigrationBaseTests
    {
        [Fact]
        public void TheCallbacksQueueTheirMessagesSignalTheirHandlesAndAStepReportsTheCancel()
        {
            MigrationManagerDlc migration = new MigrationManagerDlc();

            migration.OnProgressSetCountMethod(100);
            Assert.False(migration.OnProgressStepMethod(10));
            migration.OnLogMessageMethod("ConverterService", "Magic.MigrationWarning", new[] { "SBR0 renamed" });
            // The step after the cancel returns true, and the log message is queued as SetMessage
            // with its service id as the object.
            migration.OnCancelMethod(null, EventArgs.Empty);
            Assert.True(migration.OnProgressStepMethod(20));
            migration.OnProgressFinishMethod(true);

            Assert.Equal(new[] { "SetMaxValue 100", "SetStep 10", "SetMessage ConverterService", "SetStep 20", "SetFinish True" },
                migration.MessageQueue.Select(message => message.MessageType + " " + message.MessageObject));
            // With a timeout of 0, WaitAll only checks that the first four static handles are
            // already set.
            Assert.True(WaitHandle.WaitAll(MigrationBase.waitHandles.Take(4).ToArray(), 0));
        }

        [Fact]
        public void AReceivedTitleIsAnnouncedAndSignalled()
        {
            MigrationManagerDlc migration = new MigrationManagerDlc();
            MigrationNotifyEventArg notified = null;
            migration.MigrationNotify += (sender, e) => notified = e;

            migration.ReceiveClassicProjectTitleFromServer("Plant 4");

            Assert.Equal(MigrationNotifyEventArg.EventNotifyType.ReceiveTitle, notified.NotifyType);
            Assert.Equal("Plant 4", notified.InfoObject);
            Assert.True(migration.m_SourceProjectNameWaitHandle.WaitOne(0));
        }
    }
}
