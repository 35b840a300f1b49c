/*
 * Fires a local STATUS session event with the message prefixed by "IPL: ", or an empty string for
 * null or empty.
 */
using CDACommon.VueCentric;

namespace NORVOTRO.Services.Status {
	public class DefaultStatusService : IStatus {
		public void Status( string message = null ) {
			var outStatus = string.IsNullOrEmpty( message ) ? "" : $"IPL: {message}";
			Context.Session.EventFireLocal( "STATUS", outStatus );
		}
	}
}
