/*
 * Checks where logging services send messages. VcLoggerService appends debug and error messages to
 * the current session's TraceLog only while TraceMode is on. DebugLogService writes every kind of
 * message to a log file. Both trace tests share CSS_SessionClass.Current, so each clears TraceLog
 * first, and the first test restores TraceMode in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CDACommon.Service.Message;
using CIA_CSS;
using Xunit;

// MessageService and MessageBoxService hold WPF types (Window, MessageBox), which Mono cannot load:
// these tests use the services MessageService hands messages to that do not.
namespace Tests.CDACommon
{
    public class MessageServiceTests
    {
        [Fact]
        public void ErrorsAndDebugMessagesGoToTheSessionsTraceWithTheUnrolledException()
        {
            // This keeps a reference to the session's list, so the asserts after the finally block
            // read what the logger appended.
            var trace = CSS_SessionClass.Current.TraceLog;
            trace.Clear();
            CSS_SessionClass.Current.TraceMode = true;
            try
            {
                var logger = new VcLoggerService();
                // Info is expected to stay out of the trace: the count below allows only the Debug
                // and Error entries.
                logger.Info("not traced");
                logger.Debug("Loaded 3 documents", "Documents");
                try
                {
                    // The exception is thrown rather than only constructed so that it carries a
                    // stack trace, which is what the second entry's "IN ... AT line" text is built
                    // from.
                    throw new InvalidOperationException("No visit");
                }
                catch (Exception ex)
                {
                    logger.Error("Saving failed", ex, "Save");
                }
            }
            finally
            {
                CSS_SessionClass.Current.TraceMode = false;
            }

            Assert.Equal(2, trace.Count);
            // A debug entry is "CIR DEBUG", the caption and the message joined by newlines. An
            // error entry adds a fixed heading, a rule of 70 dashes, and the exception's type and
            // message.
            Assert.Equal("CIR DEBUG\nDocuments\nLoaded 3 documents", trace[0]);
            Assert.StartsWith("CIR ERROR\nAn Error Occurred\nSave\nSaving failed\n" + new string('-', 70) + "\nSystem.InvalidOperationException: No visit", trace[1]);
            Assert.Contains("IN Void ErrorsAndDebugMessagesGoToTheSessionsTraceWithTheUnrolledException() AT line ", trace[1]);
        }

        [Fact]
        public void NothingIsTracedWhenTheSessionsTraceIsOff()
        {
            CSS_SessionClass.Current.TraceLog.Clear();
            // This test never turns TraceMode on, so even an Error call must add no entry.
            new VcLoggerService().Error("Saving failed", "Save");
            Assert.Empty(CSS_SessionClass.Current.TraceLog);
        }

        [Fact]
        public void DebugLogServiceWritesEveryMessageToItsLogFile()
        {
            // The log folder is under CommonApplicationData (/usr/share under Mono), writable by root only.
            try
            {
                // If this account may not create the log folder, the test returns early and checks
                // nothing.
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\GARRALIN\RPMSEHR\CIR\Logs\");
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            string log;
            using (var service = new DebugLogService())
            {
                service.Info("Loaded\n3 documents", "Load");
                service.Warn("Slow");
                service.Ask("Save?", QuestionType.YesNo);
                service.Error("Saving failed", new InvalidOperationException("No visit"), "Save");
                // The pause gives the entries time to reach the file before the service is
                // disposed and the file is read. The lines are expected in call order.
                Thread.Sleep(300);
                log = service.LogLocation;
            }

            var lines = File.ReadAllLines(log);
            // The file is deleted before the asserts, so a failing assert leaves no log behind.
            File.Delete(log);
            // A multi-line message continues on tab-indented lines: "Loaded\n3 documents" becomes
            // an (II) line ending in "Loaded" plus a line "\t3 documents". The exception of an
            // (EE) entry follows in the same way.
            Assert.EndsWith(" | (II): Load - Loaded", lines[0]);
            Assert.Equal("\t3 documents", lines[1]);
            Assert.EndsWith(" | (WW): Slow", lines[2]);
            Assert.EndsWith(" | (QQ): Save?", lines[3]);
            Assert.EndsWith(" (EE):: Save - Saving failed", lines[4]);
            Assert.Equal("\tSystem.InvalidOperationException: No visit", lines[5]);
        }
    }
}
