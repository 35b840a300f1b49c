/*
 * One column of a problem's care-planning summary: the care plans, goal notes, visit instructions,
 * OB notes and services of one owner (a provider, all providers, or the default view), and the
 * activities every column shares. IsSelected decides whether the column is shown.
 */
using System.Collections.ObjectModel;
using NORVOTRO.Base;

namespace NORVOTRO.Model
{
    public class ProblemUnitInfo : BaseModel
    {
        private bool _isSelected;

        /// <summary>The owner's id, the provider IEN for a provider's column.</summary>
        public string InfoID { get; set; }

        /// <summary>The owner's name, shown as the column's header and used by the owner filter.</summary>
        public string Owner { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public ObservableCollection<PlanningInstruction> InUnitCarePlans { get; set; } = new ObservableCollection<PlanningInstruction>();
        public ObservableCollection<PlanningInstruction> InUnitGoalNotes { get; set; } = new ObservableCollection<PlanningInstruction>();
        public ObservableCollection<VisitInstruction> InUnitVisitInstructions { get; set; } = new ObservableCollection<VisitInstruction>();
        public ObservableCollection<VisitInstruction> InUnitOBNotes { get; set; } = new ObservableCollection<VisitInstruction>();
        public ObservableCollection<Service> InUnitServices { get; set; } = new ObservableCollection<Service>();
        public ObservableCollection<string> InUnitCarePlanningActivities { get; set; } = new ObservableCollection<string>();
    }

    /// <summary>The column of all providers together.</summary>
    public class AllProblemUnitInfo : ProblemUnitInfo
    {
    }

    /// <summary>The column shown when no provider is chosen.</summary>
    public class DefaultUnitInfo : ProblemUnitInfo
    {
    }
}
