/*
 * Builds a text report of an exception: its ToString, a 30-dash rule, and then a line per stack
 * frame. Each frame line gives the method, line number and file, followed by a tab-indented source
 * line fetched through Helpers.GetCodeLine.
 */
using System;
using System.Diagnostics;

namespace CDACommon.Debug
{
	public static class ExceptionExtensions
	{
		/// <summary>
		/// Unrole a stack trace so that it has explicit line information
		/// </summary>
		/// <param name="exception"></param>
		/// <returns></returns>
		public static string Unroll(this Exception exception)
		{
			/*
				Example Format:

				IN <method name> (params...) 
					line <linenumber> @ file <file name>		
			*/
			var trace = new StackTrace(exception, true);
			var detailedTrace = exception + "\n" + new string('-', 30) + "\n";

			// Get the entire stack trace
			foreach (var frame in trace.GetFrames())
			{
				// for each element in the trace, get the position in source code
				var lineNumber = frame.GetFileLineNumber();
				var method = frame.GetMethod().ToString();
				var line = "IN " + method;
				line += " AT line " + lineNumber.ToString() + " @ file " + frame.GetFileName();

				// add that line and the source to the stack trace
				detailedTrace = detailedTrace + line + "\n\t"
				                + Helpers.GetCodeLine(lineNumber, frame.GetFileName()) + "\n";
			}
			
			return detailedTrace;
		}
	}
}
