namespace EvviMex
{
    public static class Keys
    {
        /// <summary>
        /// The builder a SYSTEM tag names (CLINICALKEY, MEDLINEPLUS, UPTODATE), whatever the case
        /// or spacing the tag uses.
        /// </summary>
        public static string GetService(string system)
        {
            return (system ?? "").Replace(" ", "").ToUpperInvariant();
        }

        /// <summary>
        /// The code sent as informationRecipient.languageCode.c for a LANG tag: a language name
        /// becomes its two-letter code; a code is passed on lower-cased.
        /// </summary>
        public static string LangCodes(string language)
        {
            switch ((language ?? "").Trim().ToUpperInvariant())
            {
                case "ENGLISH":
                case "EN":
                    return "en";
                case "SPANISH":
                case "ES":
                    return "es";
            }
            return (language ?? "").Trim().ToLowerInvariant();
        }
    }

    /// <summary>A candidate RxNorm concept: its group and concept index and how many words it matches.</summary>
    public class matchRecType
    {
        public int Matches;
        public int GrpIndex;
        public int CnpIndex;

        public matchRecType(int grp, int cnp)
        {
            GrpIndex = grp;
            CnpIndex = cnp;
        }
    }
}
