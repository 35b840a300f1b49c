/*
 * Shows a status text in the host's status bar; null or empty clears it.
 */
namespace NORVOTRO.Services.Status {
	public interface IStatus {
		void Status( string message = null );
	}
}
