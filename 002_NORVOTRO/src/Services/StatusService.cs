/*
 * Posts status text through a shared IStatus, created as a DefaultStatusService on first use;
 * TempStatus returns a disposable StatusMessage that sets a message and clears it when disposed.
 */
using NORVOTRO.Services.Status;

namespace NORVOTRO.Services {
	public static class StatusService {
		private static IStatus _instance;

		public static IStatus Instance => _instance ?? ( _instance = new DefaultStatusService() );

		public static void Status(string message = null) => Instance.Status( message );

		/// <summary>
		/// Sets the application status while exists.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static StatusMessage TempStatus( string message ) => new StatusMessage( message );
	}
}
