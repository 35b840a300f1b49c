using MSC.VC.Common;

namespace bgoEyeExam
{
	internal static class ModShared
	{
		/// <summary>
		/// Shows a server reply as an error and says whether it is one. An empty reply is no error;
		/// any other reply is, and its message is the text after the first "^" (the whole reply
		/// when it has none).
		/// </summary>
		public static bool ErrorCheck(string reply, string caption)
		{
			if (string.IsNullOrEmpty(reply))
				return false;
			int at = reply.IndexOf(MFunctions.U);
			Utility.ShowError(at < 0 ? reply : reply.Substring(at + 1), caption);
			return true;
		}
	}
}
