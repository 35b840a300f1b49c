/*
 * Replaces stub problem records in view models with full records fetched from the repository by
 * IEN, one call per stub; view models that are not stubs are left unchanged, and null or empty
 * input is only logged.
 */
using System.Collections.Generic;
using System.Linq;

using NORVOTRO.Model.Repository;
using NORVOTRO.ViewModel;
using MSC.VC.Common;
using MSC.VC.Common.Service.Logging;


namespace NORVOTRO.Services.ProgressiveLoad {
	public class DefaultProgressiveLoader : IProgressiveLoad
	{
		public void LoadFullData(IEnumerable<ProblemViewModel> problemVms) {
			if(problemVms == null || !problemVms.Any()) {
				LogService.Debug("Skipping because no problems exist in the targeted enumeration");
				return;
			}

			foreach(var viewModel in problemVms) {
				if(!viewModel.IsStub) continue; //ignore non-stubs
			    var problem = ProblemRepos.GetProblemRecord(viewModel.Problem.IEN, true);
			    viewModel.Problem = problem;
			}

		}
	}
}
