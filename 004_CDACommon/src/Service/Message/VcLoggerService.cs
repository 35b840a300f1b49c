/*
 * Writes errors and debug messages to the host session's trace log and ignores questions, info and
 * warnings. Logging is skipped when there is no session or trace mode is off, and any failure is
 * swallowed.
 */
using System;
using CDACommon.Debug;
using CDACommon.VueCentric;

namespace CDACommon.Service.Message
{
	public class VcLoggerService : IMessageService, IDisposable
	{
		public InteractionResult Ask(string message, QuestionType qType, string title = null, bool isWarning = false)
		{
			return InteractionResult.NoResponse;
		}

		public void Info(string message, string title = null)
		{
		}

		public void Warn(string message, string title = null)
		{
			
		}

		public void Error(string message, string title = null)
		{
			// The title is folded into the message because LogError always logs under a fixed
			// title.
			if (title != null) message = title + "\n" + message;
			LogError(message);
		}

		public void Error(string message, Exception ex, string title = null)
		{
			if (title != null) message = title + "\n" + message;
			LogError(message, ex);
		}

		public void Debug(string message, string title = null)
		{
			Log(title ?? "Debug Message", message, "DEBUG");
		}

		private void LogError(string message)
		{
			Log("An Error Occurred", message, "ERROR");
		}

		private void LogError(string message, Exception ex)
		{
			// Adds a 70-dash rule and then the unrolled exception text below the message.
			LogError(message + "\n" + new string('-', 70) + "\n" + ex.Unroll());
		}

		private void Log(string title, string message, string logType)
		{
			// Swallow any exception during the logging, and not outright fail.
			try
			{
				if (Context.Session == null) return; 
				if (!Context.Session.TraceMode) return;

				// Each entry is one begin, add, add, end sequence: the title is added with the
				// flag true and the body with false.
				var logRef = Context.Session.TraceBegin("CIR", logType);
				Context.Session.TraceAdd(logRef, title, true);
				Context.Session.TraceAdd(logRef, message, false);
				Context.Session.TraceEnd(logRef);
			}
			catch
			{
				// Swallow failure
			}
		}

		public void Dispose()
		{
		}
	}
}
