/*
 * The lookups of the host's SNOMED coding service: each opens the service's search and returns the
 * chosen concepts as its reply text.
 */
namespace NORVOTRO.Services.Snomed {
	public interface ISnomedProvider {
		string Execute();
		string Execute( string ValueToSearch );
		string ExecuteICD9toSNMD( string ValueToSearch, string Defaults, string Selected );
		string ExecuteLaterality( string ValueToSearch, bool EnableLaterality = false );
		string ExecuteSubList( string Defaults, string Selected );
		string ExecuteSubList( string Defaults, string Selected, string ValueToSearch );
	}
}
