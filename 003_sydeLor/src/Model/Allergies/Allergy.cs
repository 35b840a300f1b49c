/*
 * Data holder for one allergy: the agent as text and as an object, event type, reaction, comments,
 * information source and matched item.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Allergies
{
    public class Allergy
    {
        public string AllergyId { get; set; }
        public ARMatchItemModel ARMatchItem { get; set; }
        /// <summary>
        /// CausativeAgent and CausativeAgentObject are stored separately, and nothing here keeps
        /// them in step.
        /// </summary>
        public string CausativeAgent { get; set; }
        public CausativeAgent CausativeAgentObject { get; set; }
        public string Comments { get; set; }
        public string EventCode { get; set; }
        public AllergyEventType EventType { get; set; }
        public string NatureOfReaction { get; set; }
        public ReactionType Reaction { get; set; }
        public string SignsAndSymptomsSource { get; set; }
        public string SourceOfInfomation { get; set; }

        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public List<PatientSignSymptom> PatientSignsAndSymptoms { get; set; } = new List<PatientSignSymptom>();
        public List<SignSymptom> SignsAndSymptoms { get; set; } = new List<SignSymptom>();
    }
}
