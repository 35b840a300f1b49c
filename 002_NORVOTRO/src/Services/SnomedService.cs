/*
 * Forwards every code lookup to one shared provider held in a static field. Callers may assign
 * their own provider; the getter is private, so only these forwarding methods read it.
 */
using NORVOTRO.Services.Snomed;

namespace NORVOTRO.Services {
	public static class SnomedService {
		private static ISnomedProvider _instance;
		public static ISnomedProvider Instance {
			// The provider is created on first use, so a missing host service shows up at the
			// first lookup rather than when the program starts.
			private get => _instance ?? (_instance = new DefaultSnomedProvider());
			set => _instance = value;
		}

		public static string Execute( string ValueToSearch ) => Instance.Execute( ValueToSearch );

		public static string ExecuteICD9toSNMD( string ValueToSearch, string Defaults, string Selected ) =>
			Instance.ExecuteICD9toSNMD( ValueToSearch, Defaults, Selected );

		public static string ExecuteLaterality( string ValueToSearch, bool EnableLaterality = false ) =>
			Instance.ExecuteLaterality( ValueToSearch, EnableLaterality );

		public static string ExecuteSubList( string Defaults, string Selected ) =>
			Instance.ExecuteSubList( Defaults, Selected );

		public static string ExecuteSubList( string Defaults, string Selected, string ValueToSearch ) =>
			Instance.ExecuteSubList( Defaults, Selected, ValueToSearch );

		public static string Execute() => Instance.Execute();
	}
}
