/*
 * Represents one allergy entry taken from an outside care document, and lets entries that share a
 * code or causative agent be folded into one. CombineRelated merges drug codes and reactions
 * through AppendItems as de-duplicated comma lists, and adds up how many entries the result stands
 * for. Selecting an entry marks it reviewed, and GetRowDetailMap supplies its labeled values.
 */
using System.Collections.Generic;
using System.Linq;
using sydeLor.Model;
using MSC.VC.Common.Extensions;
using CDACommon.Service.Message;

namespace sydeLor.ViewModel.Allergies
{
    public class SourceAdverseReactionViewModel : AllergyBaseVm, ISourceObject
    {
        private CcdaActions _ccdaAction;

        private string _inactiveReason;

        private bool _isActive;

        private string _lastDate;

        private bool _reviewed;

        public string AllergyId { get; set; }

        public CcdaActions CcdaAction
        {
            get => _ccdaAction;
            set
            {
                _ccdaAction = value;
                NotifyPropertyChanged(nameof(CcdaAction));
            }
        }

        public string Code { get; set; }

        public string CodeSystem { get; set; }

        public string CodeSystemName { get; set; }

        /// <summary>
        ///     VUID Code
        /// </summary>
        public string DrugCode { get; set; }

        public string DrugCodeSystemName { get; set; }

        public string DrugTitle { get; set; }

        public string EffectiveTime { get; set; }

        public string InactiveReason
        {
            get => _inactiveReason;
            set
            {
                _inactiveReason = value;
                NotifyPropertyChanged(nameof(InactiveReason));
            }
        }

        public bool IsActive
        {
            get => _isActive;

            set
            {
                _isActive = value;
                NotifyPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Selecting sets Reviewed, but deselecting leaves it set, so an entry stays reviewed once
        /// it has been selected.
        /// </summary>
        public override bool IsSelected
        {
            get => base.IsSelected;
            set
            {
                base.IsSelected = value;
                if (value) Reviewed = true;
            }
        }

        /// <summary>
        /// Plain property with no change notification, unlike InactiveReason or IsActive.
        /// </summary>
        public string LastDate
        {
            get => _lastDate;
            set => _lastDate = value;
        }

        public string Reaction { get; set; }

        public bool Reviewed
        {
            get => _reviewed;
            set
            {
                _reviewed = value;
                NotifyPropertyChanged(nameof(Reviewed));
            }
        }

        public string Severity { get; set; }

        public string Source { get; set; }

        public string Status { get; set; }

        public string SymptomSnomedCode { get; set; }

        public string TypeOfAllergy { get; set; }

        public string CdaImageIen { get; set; } = string.Empty;

        /// <summary>
        /// Each entry counts as one and CombineRelated adds the other side's count, so merging two
        /// fresh entries gives 2 and merging a third gives 3.
        /// </summary>
        public int RecordsRepresented { get; set; } = 1;

        public void CombineRelated(SourceAdverseReactionViewModel other)
        {
            // Refuses only when both the code and the causative agent differ under EqualsI; a
            // match on either one is enough.
            if (!Code.EqualsI(other.Code) && !CausativeAgent.EqualsI(other.CausativeAgent))
                throw new System.InvalidOperationException(
                    "Cannot combine allergy entries which do not have the same code or causative agent.");

            DrugCode = AppendItems(DrugCode, other.DrugCode);
            Reaction = AppendItems(Reaction, other.Reaction);

            // A severity mismatch is only reported; this entry keeps its own Severity.
            if (!Severity.EqualsI(other.Severity))
                MessageService.DebugErrorMessage(
                    $"Allergy severity mismatch: Mine='{Severity}', Other='{other.Severity}'");

            RecordsRepresented += other.RecordsRepresented;
        }

        protected override Dictionary<string, string> GetRowDetailMap()
        {
            return new Dictionary<string, string>
            {
                {"Causative Agent:", CausativeAgent},
                {"Reaction:", Reaction},
                {"Status:", Status},
                {"Severity:", Severity},
                {"Drug Code:", DrugCode},
                {"Drug Code System Name:", DrugCodeSystemName},
                {"Code:", Code},
                {"Code System:", CodeSystem},
                {"Code System Name:", CodeSystemName},
                {"Effective Time:", EffectiveTime},
                {"Source:", Source},
                {"Inactive Reason:", InactiveReason}
            };
        }

        /// <summary>
        /// Adds to mine each trimmed item of other that EqualsI matches to no item of mine, joined by
        /// ", " whatever splitOn is. With mine "Rash" and other "Rash, Hives", if "Rash" is found
        /// it is dropped, giving "Rash, Hives". When either side is blank, the other is returned,
        /// with null turned into an empty string.
        /// </summary>
        private string AppendItems(string mine, string other, char splitOn = ',')
        {
            if (string.IsNullOrWhiteSpace(mine)) return other ?? "";
            if (string.IsNullOrWhiteSpace(other)) return mine ?? "";

            var otherItems = new List<string>();
            foreach (var x in other.Split(new[] {splitOn}).Select(x => x.Trim()))
                if (!mine.Split(new[] {splitOn}).Any(m => m.Trim().EqualsI(x)))
                    otherItems.Add(x);

            return otherItems.Count == 0 ? mine : mine + ", " + string.Join(", ", otherItems);
        }
    }
}
