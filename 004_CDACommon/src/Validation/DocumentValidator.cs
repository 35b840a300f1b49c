/*
 * Validates C-CDA documents on a single background thread. QueueValidation starts that thread if
 * none is running. It answers unsupported documents at once with a null report and queues the
 * rest, along with the caller's SynchronizationContext and callback. The loop takes one item at a
 * time, runs SchematronValidator on the document's source XML, and sends the ValidationReport back
 * through the captured context. When the loop finds the queue empty its thread ends, and the next
 * QueueValidation call starts a new one.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using CDACommon.Document;
using System.IO;
using CDACommon.Validation.Validators;

namespace CDACommon.Validation
{
    public static class DocumentValidator
    {
        /// <summary>
        /// Shared between callers and the validation thread, hence the concurrent queue.
        /// </summary>
        private static ConcurrentQueue<QueueItem> _queue = new ConcurrentQueue<QueueItem>();

        /// <summary>
        /// Replaced by a new thread whenever the previous one has finished.
        /// </summary>
        private static Thread _validationThread;

        private static readonly object _threadLock = new object();

        private const Int32 loopSleepInterval = 100; // 100 ms

        private class QueueItem
        {
            public ICdaDocument Doc { get; set; }

            public SynchronizationContext Context { get; set; }

            public Action<ValidationReport> ValidatedCallback { get; set; }

            public QueueItem(ICdaDocument doc, SynchronizationContext context, Action<ValidationReport> validatedCallback) {
                this.Doc = doc;
                this.Context = context;
                this.ValidatedCallback = validatedCallback;
            }
        }

        /// <summary>
        /// Both paths call Send on context, so a context is needed even for documents that will be
        /// rejected.
        /// </summary>
        public static void QueueValidation(ICdaDocument doc, SynchronizationContext context, System.Action<ValidationReport> validated) {
            string version = doc.DocumentVersion;
            // Example: Class "CCDA" with version "2.1" or "1.1" is queued. Version "2.0", or any
            // other class, is rejected. Both comparisons are exact and case-sensitive.
            bool isInvalidType = !(doc.Class == "CCDA" && ( version == "2.1" || version=="1.1") );

            if (isInvalidType) {
                // Document is not the type of CCDA that we can validate, so immediately callback with a null ValidationReport
                context.Send(d => {
                    validated(null);
                }, null);

                return;
            }

            _queue.Enqueue(new QueueItem(doc, context, validated));
            EnsureSetup();
        }

        /// <summary>
        /// Only removes waiting items. A document already taken by the loop is still validated, and
        /// its callback still runs.
        /// </summary>
        public static void CancelQueuedValidations() {
            while (_queue.TryDequeue(out QueueItem q));
        }

        private static void EnsureSetup() {
            lock (_threadLock) {
            if (_validationThread == null || !_validationThread.IsAlive) {
                _validationThread = new Thread(ValidationLoop);
                _validationThread.Name = "C-CDA Document Validation Thread";
                // Marked as a background thread so it does not keep the process alive at exit.
                _validationThread.IsBackground = true;
                _validationThread.Start();
            }
            }
        }

        private static void ValidationLoop() {
            while (true) {
                // The sleep comes before each dequeue, so a newly started thread waits 100 ms
                // before its first look at the queue, and each item waits at least that long.
                Thread.Sleep(loopSleepInterval);

                // An empty queue ends the loop and the thread. EnsureSetup sees no thread
                // and starts another on the next queued document.
                QueueItem item;
                lock (_threadLock) {
                    if (!_queue.TryDequeue(out item)) {
                        _validationThread = null;
                        return;
                    }
                }

                ValidationReport validationReport = null;
                try {
                var validator = new SchematronValidator();

                // The XML string is encoded as UTF-8 bytes and wrapped in a stream for the
                // validator, together with the document's version.
                byte[] byteArray = Encoding.UTF8.GetBytes(item.Doc.SourceXml);
                var ms = new MemoryStream(byteArray);

                string report = validator.Validate(ms, item.Doc.DocumentVersion);

                validationReport = new ValidationReport(item.Doc, report);
                } catch (Exception) {
                    // The document could not be validated, so the callback receives a null ValidationReport.
                    validationReport = null;
                }

                // Send blocks this thread until the callback finishes on the caller's context, so
                // items are reported one at a time in queue order.
                item.Context.Send(d => {
                    item.ValidatedCallback?.Invoke(validationReport);
                }, null);
            }
        }
    }
}
