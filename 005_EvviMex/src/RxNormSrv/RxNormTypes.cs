// The data classes and completed-event arguments of the RxNorm SOAP proxy, the piece that
// DBManagerService.cs and RxNormProxy.cs use and the first commit lacks. Members as their callers use them.
namespace RxNormSrv {
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// SoapType ties this class to the given XML namespace when XmlSerializer reads or writes it in
    /// SOAP encoding, and the public field names are what the reply's elements map onto.
    /// </summary>
    [SoapType(Namespace="http://db.rxnorm.nlm.nih.gov")]
    public class RxConcept {
        /// <summary>
        /// XmlSerializer fills these public fields directly; an element absent from the reply
        /// leaves its field null.
        /// </summary>
        public string STR;
        public string RXCUI;
    }

    /// <summary>
    /// A group of concepts as the reply carries it; the relationship, type, related-info and drug
    /// results below arrive as arrays of these groups.
    /// </summary>
    [SoapType(Namespace="http://db.rxnorm.nlm.nih.gov")]
    public class RxConceptGroup {
        /// <summary>
        /// Null when the reply holds no concept elements for the group, so code reading it has to
        /// handle null as well as an empty array.
        /// </summary>
        public RxConcept[] rxConcept;
    }

    /// <summary>
    /// Declares no members; an array of these is the result type of the getProprietaryInformation
    /// arguments below.
    /// </summary>
    [SoapType(Namespace="http://db.rxnorm.nlm.nih.gov")]
    public class RxTermInfo {
    }

    /// <summary>
    /// Event data for a finished getDisplayTerms call: the results array is kept as passed, while
    /// the exception, cancelled flag and caller's user state go to the AsyncCompletedEventArgs
    /// base.
    /// </summary>
    public class getDisplayTermsCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// The call's return values in order; only element 0 is ever read.
        /// </summary>
        private readonly object[] results;

        /// <summary>
        /// Internal, so only this assembly builds these arguments; Result throws before touching
        /// results whenever exception is set or cancelled is true, so results is read only after a
        /// successful call.
        /// </summary>
        internal getDisplayTermsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// Reading Result first calls RaiseExceptionIfNecessary: a failed call throws
        /// TargetInvocationException wrapping the stored error, and a cancelled one throws
        /// InvalidOperationException.
        /// </summary>
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Example: results = { new[] { "a", "b" } } makes Result that same two-item array;
                // an element that is not a string array makes the cast throw InvalidCastException.
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Same pattern as the display-terms arguments: one string array at results[0], handed out by
    /// Result after the error and cancellation check.
    /// </summary>
    public class getSpellingSuggestionsCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getSpellingSuggestionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// A null element gives a null Result, since casting null to string[] succeeds.
        /// </summary>
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Arguments for findRxcuiByString; the 1 and 2 classes below differ from it only in their
    /// name.
    /// </summary>
    public class findRxcuiByStringCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal findRxcuiByStringCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// The returned array is the very instance held in results, so a change one event handler
        /// makes to it is seen by every other handler of the same event.
        /// </summary>
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The first numbered variant's arguments; shape and checks match findRxcuiByString exactly.
    /// </summary>
    public class findRxcuiByString1CompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal findRxcuiByString1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    public class findRxcuiByString2CompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal findRxcuiByString2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// findRxcuiById and its numbered variant both expose a string array, like the string searches
    /// above.
    /// </summary>
    public class findRxcuiByIdCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal findRxcuiByIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Arguments for the numbered variant of findRxcuiById, identical in shape.
    /// </summary>
    public class findRxcuiById1CompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal findRxcuiById1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    public class getNDCsCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getNDCsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// Reading Result after a cancel throws even when results holds an array, because the check
        /// runs before the cast.
        /// </summary>
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// getIdTypes, getRelaTypes and getTermTypes share this shape; each read of Result repeats the
    /// check, so a failed call throws on every read, not just the first.
    /// </summary>
    public class getIdTypesCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getIdTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    public class getRelaTypesCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getRelaTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    public class getTermTypesCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getTermTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// getSplSetId also yields a string array at results[0].
    /// </summary>
    public class getSplSetIdCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getSplSetIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// From here on the result is a single string rather than an array: results[0] is cast to
    /// string.
    /// </summary>
    public class getRxNormVersionCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getRxNormVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// Example: results = { "x" } gives Result "x"; results = { null } gives null, since null
        /// casts to string.
        /// </summary>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Like the version arguments above, one string, read only after the check.
    /// </summary>
    public class getUMLSVersionCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getUMLSVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// getQuantity, getUNII and getStrength likewise return one string each.
    /// </summary>
    public class getQuantityCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getQuantityCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public class getUNIICompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getUNIICompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public class getStrengthCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getStrengthCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Result is an RxTermInfo array; the cast also accepts an array whose element type derives
    /// from RxTermInfo, by array covariance, and throws for any other type.
    /// </summary>
    public class getProprietaryInformationCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getProprietaryInformationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public RxTermInfo[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RxTermInfo[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The only result here that is one object, not an array: a single RxConcept, null when
    /// results[0] is null.
    /// </summary>
    public class getRxConceptPropertiesCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getRxConceptPropertiesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public RxConcept Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RxConcept)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// getMultiIngredBrand gives concepts directly, not in groups, so STR and RXCUI are read off
    /// each array item without an rxConcept step.
    /// </summary>
    public class getMultiIngredBrandCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getMultiIngredBrandCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public RxConcept[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RxConcept[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The last four (relationship, type, all related info, drugs) return concept groups, and each
    /// group's rxConcept array holds that group's concepts.
    /// </summary>
    public class getRelatedByRelationshipCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getRelatedByRelationshipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public RxConceptGroup[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RxConceptGroup[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Arguments for getRelatedByType, with the same concept-group array result.
    /// </summary>
    public class getRelatedByTypeCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getRelatedByTypeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public RxConceptGroup[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RxConceptGroup[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Concept groups again, for getAllRelatedInfo; the array holds one entry per group in the
    /// reply.
    /// </summary>
    public class getAllRelatedInfoCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getAllRelatedInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public RxConceptGroup[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RxConceptGroup[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Last of the set; like every event-arguments class here, it stores results unchanged and does
    /// all checking only when Result is read.
    /// </summary>
    public class getDrugsCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal getDrugsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public RxConceptGroup[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RxConceptGroup[])(this.results[0]));
            }
        }
    }
}
