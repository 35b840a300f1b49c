/*
 * Shared access point for the loader: a DefaultProgressiveLoader is created on first read, and
 * callers may assign another.
 */
using System.Collections.Generic;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using NORVOTRO.ViewModel;

namespace NORVOTRO.Services.ProgressiveLoad {
	public static class ProgressiveLoadService {
		private static IProgressiveLoad _instance;

		public static IProgressiveLoad Instance {
			get => _instance ?? ( _instance = new DefaultProgressiveLoader() );
			set {
				// The old loader is disposed before it is replaced if it implements IDisposable.
				if( _instance is System.IDisposable disp ) disp.TryDispose( true );
				_instance = value;
			}
		}

		public static void LoadFullData( IEnumerable<ProblemViewModel> problems ) => Instance.LoadFullData( problems );
	}
}
