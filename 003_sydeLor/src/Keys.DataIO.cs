using System;
using sydeLor.Model.Allergies;

namespace sydeLor
{
    public partial class Keys
    {
        /// <summary>
        /// Inactivation reasons, plus the message shown when inactivation fails.
        /// </summary>
        public static class InactivateAllergy
        {
            public static String NoLongerAllergic = "No Longer Allergic";
            public static String ReactionIsTolerable = "Reaction Is Tolerable";
			public static String InactivateAllergyMessage = "Problem Inactivating Allergy.  Contact your system administator.";
        }

        /// <summary>
        /// Colleciton of program id tags, to be used when requesting a
        /// proxy to a remote manager object.
        /// </summary>
        public static class ProgramIDs
        {

            /// <summary>
            /// Class name of the Patient manager object.
            /// </summary>
            public static String Patient = "CSS_Patient.Patient";

            /// <summary>
            /// Class name of the Encounter manager object.
            /// </summary>
            public static String Encounter = "CSS_Encounter.Encounter";

            /// <summary>
            /// Class name of the User manager object.
            /// </summary>
            public static String User = "CSS_User.User";

        }

        /// <summary>
        /// Single-character separators used to split delimited server replies.
        /// </summary>
        public static class Delimiters
        {
            /// <summary>
            /// Char.Parse needs a string of exactly one character, otherwise it throws. It runs
            /// once, at type initialisation.
            /// </summary>
            public static char CarrotDelimiter = Char.Parse("^");
            public static char SemiColon = Char.Parse(";");
        }
    }
}
