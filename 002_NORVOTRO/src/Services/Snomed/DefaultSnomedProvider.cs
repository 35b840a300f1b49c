/*
 * Finds the host session's coding service and adapts it to ISnomedProvider. When the service
 * object is the expected CLR type, calls go through a typed wrapper; otherwise a dynamic wrapper
 * invokes the same members by name at run time. Every public method only forwards to whichever
 * wrapper the constructor chose, so callers never see which path is in use.
 */
using System;

using BEHSNMDSvc;
using MSC.VC.Common;
using MSC.VC.Common.Service.Logging;
using CDACommon.VueCentric;

namespace NORVOTRO.Services.Snomed {
	public class DefaultSnomedProvider : ISnomedProvider
	{
		private readonly ISnomedProvider _snomed;
		public DefaultSnomedProvider()
		{
			var svc = Context.Session.FindServiceByProgID( "BEHSNMDSVC.SNMDSVC" );
			// A missing service makes construction throw, so the first use of SnomedService fails
			// as well.
			if(svc == null) throw new InvalidOperationException( "Could not locate the BEHSNMDSVC.SNMDSVC service. Ensure this service is running." );

			// A failed cast is not treated as an error: it is logged, and the object is then used
			// through late binding instead.
			if(svc is SNMDSVC snomedClr) _snomed = new ClrWrapper(snomedClr);
			else {
				LogService.Info( "The BEHSNMDSVC.SNMDSVC retrieved from the EHR session could not be cast to its CLR type. IPL is using a dynamic wrapper to compensate." );
				_snomed = new DynamicWrapper(svc);
			}
		}

		public string Execute() => _snomed.Execute();

		public string Execute( string ValueToSearch ) => _snomed.Execute( ValueToSearch );

		public string ExecuteICD9toSNMD( string ValueToSearch, string Defaults, string Selected ) =>
			_snomed.ExecuteICD9toSNMD( ValueToSearch, Defaults, Selected );

		public string ExecuteLaterality( string ValueToSearch, bool EnableLaterality = false ) =>
			_snomed.ExecuteLaterality( ValueToSearch, EnableLaterality );

		public string ExecuteSubList( string Defaults, string Selected ) =>
			_snomed.ExecuteSubList( Defaults, Selected );

		public string ExecuteSubList( string Defaults, string Selected, string ValueToSearch ) =>
			_snomed.ExecuteSubList( Defaults, Selected, ValueToSearch );

		/// <summary>
		/// Resolves members by name only when each call runs, so a member missing from the service
		/// object throws at that call, not at construction.
		/// </summary>
		private class DynamicWrapper : ISnomedProvider
		{
			/// <summary>
			/// Typed as dynamic so that member names and argument types are bound per call.
			/// </summary>
			private dynamic _svc;
			public DynamicWrapper(dynamic svc) {
				_svc = svc;
			}

			public string Execute() => _svc.Execute();

			/// <summary>
			/// The one-argument Execute goes to Execute_2, while the no-argument Execute keeps the
			/// plain name.
			/// </summary>
			public string Execute( string ValueToSearch ) => _svc.Execute_2( ValueToSearch );

			public string ExecuteICD9toSNMD( string ValueToSearch, string Defaults, string Selected ) =>
				_svc.ExecuteICD9toSNMD( ValueToSearch, Defaults, Selected );

			public string ExecuteLaterality( string ValueToSearch, bool EnableLaterality = false ) =>
				_svc.ExecuteLaterality( ValueToSearch, EnableLaterality );

			public string ExecuteSubList( string Defaults, string Selected ) =>
				_svc.ExecuteSubList( Defaults, Selected );

			/// <summary>
			/// The three-argument overload goes to ExecuteSubList_2, matching the suffix used for
			/// Execute.
			/// </summary>
			public string ExecuteSubList( string Defaults, string Selected, string ValueToSearch ) =>
				_svc.ExecuteSubList_2( Defaults, Selected, ValueToSearch );
		}

		/// <summary>
		/// Binds at compile time to the SNMDSVC overloads, so no name mapping is needed.
		/// </summary>
		private class ClrWrapper : ISnomedProvider
		{
			private SNMDSVC _svc;
			public ClrWrapper(SNMDSVC svc) {
				_svc = svc;
			}

			public string Execute() => _svc.Execute();

			public string Execute( string ValueToSearch ) => _svc.Execute( ValueToSearch );

			public string ExecuteICD9toSNMD( string ValueToSearch, string Defaults, string Selected ) =>
				_svc.ExecuteICD9toSNMD( ValueToSearch, Defaults, Selected );

			public string ExecuteLaterality( string ValueToSearch, bool EnableLaterality = false ) =>
				_svc.ExecuteLaterality( ValueToSearch, EnableLaterality );

			public string ExecuteSubList( string Defaults, string Selected ) =>
				_svc.ExecuteSubList( Defaults, Selected );

			public string ExecuteSubList( string Defaults, string Selected, string ValueToSearch ) =>
				_svc.ExecuteSubList( Defaults, Selected, ValueToSearch );
		}
	}
}
