/*
 * Records messages in a debug log file instead of showing them to the user. Each message call
 * formats a timestamped, tagged entry and puts it on a queue. A background thread started by the
 * constructor empties the queue about every 50 ms, appends the entries as UTF-8 to a file under
 * the machine-wide application data folder, and flushes. The log path is worked out once on first
 * use, so each instance writes its own file. Dispose raises a flag and waits for the writer loop
 * to end.
 */
using CDACommon.Debug;
using System;

using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

using System.Collections.Concurrent;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CDACommon.Service.Message
{

    public class DebugLogService : IMessageService, IDisposable
    {
        /// <summary>
        /// A concurrent queue lets callers on any thread add entries while the writer thread
        /// removes them, without locking.
        /// </summary>
        ConcurrentQueue<string> MessageQueue = new ConcurrentQueue<string>();
        string _LogLocation;
        /// <summary>
        /// Computed once and cached, so the file name's timestamp is fixed at first access, which
        /// is normally the writer thread's EnsureLogDir call.
        /// </summary>
        public string LogLocation { get => _LogLocation ?? (_LogLocation = GetLogFilePath()); }
        /// <summary>
        /// Checked by the writer thread on each pass; set by Dispose.
        /// </summary>
        private bool Closing;
        private Thread IoThread;
        private const int IO_LOOP_DELAY = 50; // Not likely to have massively large volumes of messages that need to be performant

        public DebugLogService()
        {

            IoThread = new Thread(IoThread_Loop);
            // A background thread does not keep the process alive when the application exits.
            IoThread.IsBackground = true; // Since we're expecting this to be running for the entire application life cycle...
            IoThread.Name = "CIR Debug message writer";
            IoThread.Start();

        }

        public InteractionResult Ask(string message, QuestionType qType, string title = null, bool isWarning = false)
        {
            var toWrite = BuildText(title, message, MessageType.Question);
            MessageQueue.Enqueue(toWrite);
            // Nothing is asked; the question is only logged, and the answer is always NoResponse.
            return InteractionResult.NoResponse;
        }

        public void Error(string message, string title = null)
        {
            var toWrite = BuildText(title, message, MessageType.Error);
            MessageQueue.Enqueue(toWrite);
        }

        public void Error(string message, Exception ex, string title = null)
        {
            var toWrite = BuildText(title, message, ex);
            MessageQueue.Enqueue(toWrite);
        }

        public void Info(string message, string title = null)
        {
            var toWrite = BuildText(title, message, MessageType.Info);
            MessageQueue.Enqueue(toWrite);
        }

        public void Warn(string message, string title = null)
        {
            var toWrite = BuildText(title, message, MessageType.Warning);
            MessageQueue.Enqueue(toWrite);
        }

        public void Debug(string message, string title = null)
        {
            var toWrite = BuildText(title, message, MessageType.Debug);
            MessageQueue.Enqueue(toWrite);
        }
        private string BuildText(string title, string message, MessageType mType)
        {
            if (!string.IsNullOrEmpty(title))
                title += " - ";

            // A non-empty title gets " - " appended. With title "Load" and message "a\nb" at Info
            // level, the entry is "<timestamp> | (II): Load - a", then a new line "\tb". Indenting
            // every line break with a tab marks continuation lines.
            return (TimeStamp + " | " + Tag(mType) + ": " + title + message).Replace("\n", "\n\t") + Environment.NewLine;
        }

        private string BuildText(string title, string message, Exception ex)
        {
            var mType = MessageType.Error;
            if (!string.IsNullOrEmpty(title))
                title += " - ";
            if (message == null)
                message = "[No Message]";
            // The exception text starts on its own line; a null exception adds only the line
            // break.
            message = message + Environment.NewLine + ex?.Unroll();

            // Exception entries use a plain space and "::" after the tag, instead of " | " and
            // ":".
            return (TimeStamp + " " + Tag(mType) + ":: " + title + message).Replace("\n", "\n\t") + Environment.NewLine;
        }

        private string TimeStamp { get => DateTime.Now.ToString("yyyyMMdd HH:mm:ss"); }
        private string Tag(MessageType mType)
        {
            switch (mType)
            {
                case MessageType.Debug: return "(DD)";
                case MessageType.Info: return "(II)";
                case MessageType.Question: return "(QQ)";
                case MessageType.Warning: return "(WW)";
                case MessageType.Error: return "(EE)";
                default: return "(??)";
            }
        }

        private void IoThread_Loop()
        {
            try
            {
                EnsureLogDir();

                var logLoc = LogLocation;

                // FileShare.Read lets other programs read the log while this thread writes to it.
                // Because the file name is unique, OpenOrCreate normally starts a new file.
                using (var fs = File.Open(logLoc, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                {
                    while (!Closing || !MessageQueue.IsEmpty)
                    {
                        Thread.Sleep(IO_LOOP_DELAY);
                        if (MessageQueue.IsEmpty)
                            continue;

                        // All queued entries are written in one pass, with a single flush afterwards.
                        while (!MessageQueue.IsEmpty)
                        {
                            string text;
                            // Only this thread dequeues, so TryDequeue normally succeeds after the
                            // IsEmpty check.
                            if (!MessageQueue.TryDequeue(out text)) continue;
                            var encoded = System.Text.Encoding.UTF8.GetBytes(text);
                            fs.Write(encoded, 0, encoded.Length);
                        }

                        fs.Flush();
                    }
                }
            }
            catch (Exception)
            {
                // The log cannot be written; the writer stops without taking the application down.
            }
        }

        private void EnsureLogDir()
        {
            var dir = Path.GetDirectoryName(LogLocation);
            // An existing directory is used as it is, without changing its permissions.
            if (Directory.Exists(dir)) return;

            // Generate a Security Identifier for the World
            var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            // Generate the file access rule for the sid
            var rule = new FileSystemAccessRule(sid,
                FileSystemRights.ReadData
                | FileSystemRights.WriteData
                | FileSystemRights.AppendData
                | FileSystemRights.ReadExtendedAttributes
                | FileSystemRights.WriteExtendedAttributes
                | FileSystemRights.ExecuteFile
                | FileSystemRights.ReadAttributes
                | FileSystemRights.WriteAttributes
                | FileSystemRights.Delete
                | FileSystemRights.ReadPermissions
                | FileSystemRights.Synchronize,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow);

            // Generate a directory security object and add the rule to it
            var sec = new DirectorySecurity();
            sec.AddAccessRule(rule);

            // Create the directory passing the directory security object to be applied
            Directory.CreateDirectory(dir, sec);
        }

        private string GetLogFilePath()
        {
            var logDir =
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + @"\GARRALIN\RPMSEHR\CIR\Logs\";

            // Appending the tick count keeps two instances started in the same second from sharing
            // a file.
            var logFile = string.Format("Debug_{0}_{1}.log", DateTime.Now.ToString("yyyyMMdd_HH.mm.ss"), DateTime.Now.Ticks);

            var logPath = logDir + logFile;

            return logPath;
        }

        /// <summary>
        /// The finalizer takes the same stop-and-wait path as an explicit Dispose.
        /// </summary>
        ~DebugLogService() { Dispose(); }
        public void Dispose()
        {
            // The writer leaves its loop once this flag is set and the queue is empty, writing
            // what is still queued, and then closes the file. Join blocks until that happens.
            Closing = true;
            if (IoThread != null && IoThread.IsAlive)
            {
                IoThread.Join();
            }
        }
    }
}
