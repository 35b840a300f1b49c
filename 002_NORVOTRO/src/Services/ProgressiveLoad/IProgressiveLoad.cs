/*
 * Replaces the stub problem records of the given view models with the full records.
 */
using System.Collections.Generic;
using NORVOTRO.ViewModel;

namespace NORVOTRO.Services.ProgressiveLoad {
	public interface IProgressiveLoad {
		void LoadFullData( IEnumerable<ProblemViewModel> problemVms );
	}
}
