/*
 * Shows messages and questions as modal dialogs for a WPF application. Every call runs its dialog
 * on the UI thread through the SynchronizationContext given at construction, using Send, so the
 * caller waits until the dialog closes. If a host window set with SetHost is still alive, it owns
 * the dialog; otherwise the dialog is shown without an owner. Retry/Cancel questions use the
 * Windows Forms message box, with a wrapper that passes the WPF window's handle as owner. Each
 * dialog result is mapped to an InteractionResult.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Threading;

namespace CDACommon.Service.Message
{
    public class MessageBoxService : IMessageService, IDisposable
    {

        /// <summary>
        /// A weak reference keeps the service from holding a closed window alive. It starts empty,
        /// so dialogs shown before SetHost have no owner.
        /// </summary>
        private WeakReference<Window> _hostWindow = new WeakReference<Window>(null);
        private SynchronizationContext _uiContext;

        public MessageBoxService(SynchronizationContext uiContext)
        {
            _uiContext = uiContext;
        }
        public void SetHost(Window host)
        {
            _hostWindow = new WeakReference<Window>(host);
        }
        public InteractionResult Ask(string message, QuestionType qType, string title = null, bool isWarning = false)
        {
            // Handled before GetButtons, which throws for RetryCancel.
            if (qType == QuestionType.RetryCancel)
                return AskRetryCancel(message, title);

            var mButtons = GetButtons(qType);
            MessageBoxResult response = MessageBoxResult.None;
            // Send runs the callback on the UI thread and blocks until it finishes, so response is
            // assigned before GetResult reads it.
            _uiContext.Send(new SendOrPostCallback(v =>
            {
                Window hostWindow = null;
                if (_hostWindow.TryGetTarget(out hostWindow))
                {
                    if (isWarning)
                        response = MessageBox.Show(hostWindow, message, title ?? "", mButtons, MessageBoxImage.Exclamation);
                    else
                        response = MessageBox.Show(hostWindow, message, title ?? "", mButtons);
                }
                else
                {
                    if (isWarning)
                        response = MessageBox.Show(message, title ?? "", mButtons, MessageBoxImage.Exclamation);
                    else
                        response = MessageBox.Show(message, title ?? "", mButtons);
                }
            }), null);

            return GetResult(response);
        }

        InteractionResult AskRetryCancel(string message, string title)
        {
            System.Windows.Forms.DialogResult response = System.Windows.Forms.DialogResult.None;
            _uiContext.Send(new SendOrPostCallback(v =>
            {
                Window hostWindow = null;
                if (_hostWindow.TryGetTarget(out hostWindow))
                {
                    // The Windows Forms message box needs an IWin32Window owner, so the WPF window
                    // is wrapped by its handle.
                    var owner = new WindowWrapper(hostWindow);
                    response = System.Windows.Forms.MessageBox.Show(owner, message, title ?? "Retry or Cancel", System.Windows.Forms.MessageBoxButtons.RetryCancel);
                }
                else
                {
                    // Without an owner, this box also shows an exclamation icon and uses
                    // ServiceNotification, which the owned box does not.
                    response = System.Windows.Forms.MessageBox.Show(
                        message, title ?? "Retry or Cancel", System.Windows.Forms.MessageBoxButtons.RetryCancel,
                        System.Windows.Forms.MessageBoxIcon.Exclamation,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1,
                        System.Windows.Forms.MessageBoxOptions.ServiceNotification);
                }
            }), null);
            return GetResult(response);
        }

        public void Error(string message, Exception ex, string title = null)
        {
            // The exception's message replaces the caller's message. Only when ex is null does the
            // caller's text appear, after "Unspecified Error" and a line of 40 dashes, for example
            // "Unspecified Error\n----…\nSave failed".
            string msg = ex?.Message;
            if (msg == null)
            {
                msg = "Unspecified Error" + "\n" + new string('-', 40) + "\n" + message;
            }
            message = msg;

            Error(message, title);
        }
        public void Error(string message, string title = null)
        {
            _uiContext.Send(new SendOrPostCallback(v =>
            {
                Window hostWindow = null;
                if (_hostWindow.TryGetTarget(out hostWindow))
                {
                    // MessageBoxImage.Hand shows the stop/error icon. The unowned form below also
                    // uses ServiceNotification.
                    MessageBox.Show(hostWindow, message, title ?? "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MessageBox.Show(
                        message, title ?? "Error", MessageBoxButton.OK, MessageBoxImage.Hand,
                        MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
                }
            }), null);
        }

        public void Info(string message, string title = null)
        {
            _uiContext.Send(new SendOrPostCallback(v =>
            {
                Window hostWindow = null;
                if (_hostWindow.TryGetTarget(out hostWindow))
                {
                    MessageBox.Show(hostWindow, message, title ?? "", MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show(message, title ?? "", MessageBoxButton.OK);
                }
            }), null);
        }

        public void Warn(string message, string title = null)
        {
            _uiContext.Send(new SendOrPostCallback(v =>
            {
                Window hostWindow = null;
                if (_hostWindow.TryGetTarget(out hostWindow))
                {
                    MessageBox.Show(hostWindow, message, title ?? "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    MessageBox.Show(message, title ?? "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }), null);
        }

        /// <summary>
        /// Debug messages are dropped and show no dialog.
        /// </summary>
        public void Debug(string message, string title = null)
        {
        }


        private MessageBoxButton GetButtons(QuestionType qType)
        {
            switch (qType)
            {
                case QuestionType.OkCancel: return MessageBoxButton.OKCancel;
                case QuestionType.YesNo: return MessageBoxButton.YesNo;
                case QuestionType.YesNoCancel: return MessageBoxButton.YesNoCancel;
                // Any QuestionType other than OkCancel, YesNo and YesNoCancel throws, so callers must route
                // RetryCancel through AskRetryCancel.
                case QuestionType.RetryCancel: throw new ArgumentException("Retry/Cancel has no System.Windows.MessageBoxButton corollary. Call AskRetryCancel instead.");
                default: throw new NotImplementedException($"Undefined MessageBoxButton corollary for QuestionType '{qType}'");
            }
        }

        private InteractionResult GetResult(System.Windows.Forms.DialogResult rslt)
        {
            switch (rslt)
            {
                case System.Windows.Forms.DialogResult.OK: return InteractionResult.Ok;
                case System.Windows.Forms.DialogResult.Cancel: return InteractionResult.Cancel;
                case System.Windows.Forms.DialogResult.Yes: return InteractionResult.Yes;
                case System.Windows.Forms.DialogResult.No: return InteractionResult.No;
                case System.Windows.Forms.DialogResult.Retry: return InteractionResult.Retry;
                // None and any other result come back as NoResponse.
                default: return InteractionResult.NoResponse;
            }
        }
        private InteractionResult GetResult(MessageBoxResult rslt)
        {
            switch (rslt)
            {
                case MessageBoxResult.OK: return InteractionResult.Ok;
                case MessageBoxResult.Cancel: return InteractionResult.Cancel;
                case MessageBoxResult.Yes: return InteractionResult.Yes;
                case MessageBoxResult.No: return InteractionResult.No;
                // Every other result, including None, maps to NoResponse.
                default: return InteractionResult.NoResponse;
            }
        }

        public void Dispose()
        {
            _hostWindow = null;
            _uiContext = null;
        }

        /// <summary>
        /// Gives a WPF window's native handle to Windows Forms APIs that take an IWin32Window
        /// owner.
        /// </summary>
        private class WindowWrapper : System.Windows.Forms.IWin32Window
        {
            private IntPtr _hwnd;
            public WindowWrapper(Window window)
            {
                // The handle is read once, when the wrapper is created. WindowInteropHelper
                // returns IntPtr.Zero for a window that has not yet been shown.
                _hwnd = new WindowInteropHelper(window).Handle;
            }

            public IntPtr Handle
            {
                get { return _hwnd; }
            }
        }
    }
}
