/*
 * Groups the default dosage, route, schedule, dispense drugs and instructions for an orderable
 * item, with dosage defaults keyed by string and lists of doses and routes.
 */
using System.Collections.Generic;
using System.Linq;
using NORVOTRO.Model;

namespace sydeLor.Model.Medications
{
    public class OrderableDefaults
    {
        public string DeaSchedule { get; set; }
        public DosageDefaults DefaultDosage { get; set; }
        public MedicationRoute DefaultRoute { get; set; }
        public string DefaultSchedule { get; set; }

        /// <summary>
        /// Reads the current DispenseDrugs list on every access and yields default(DispenseDrug)
        /// when that list is empty.
        /// </summary>
        public DispenseDrug FirstDispenseDrug
        {
            get { return DispenseDrugs.FirstOrDefault(); }
        }

        public string Guidline { get; set; }
        public bool IsPRN { get; set; }
        public string Message { get; set; }
        public StringId OrderableItem { get; set; }
        public string PatientInstructions { get; set; }
        public string Preposition { get; set; }
        public string Verb { get; set; }

        /// <summary>
        /// These collections start empty; AllDoses and Dosages can only be filled in place, while
        /// DispenseDrugs, a public field, and Routes can be replaced.
        /// </summary>
        public List<Dose> AllDoses { get; private set; } = new List<Dose>(); 
        public List<DispenseDrug> DispenseDrugs = new List<DispenseDrug>();
        public Dictionary<string, DosageDefaults> Dosages { get; private set; } = new Dictionary<string, DosageDefaults>();
        public List<MedicationRoute> Routes { get; set; } = new List<MedicationRoute>();
    }
}
