/*
 * The problem dialog of the problem section: NORVOTRO's problem view model, shown by NORVOTRO's
 * ProblemView, over one of the section's problem rows, with a main view model of its own as
 * NORVOTRO makes one outside its window (finding headers, reloading the problem). When the dialog
 * opens, the row's values go to a NORVOTRO problem record (every property both hold under one name
 * and type, and the entry number); the lists both hold (comments, care plans, goals, qualifiers,
 * the asthma class) are the row's own. When the dialog saves, the values come back to the row,
 * which CloseCallback hands on. Nothing is written to the server here: the section saves the row
 * once it is signed. SNOMED duplicates are checked against the section's problems, and the pick
 * list is the section's own (PickListViewModel, with its quick-pick manager).
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using MSC.VC.Common;
using NORVOTRO.Model;
using sydeLor.Model;
using sydeLor.Service.ProblemSupport;
using sydeLor.ViewModel.PickList;
using sydeLor.Views.PickList;

namespace sydeLor.ViewModel.Problems
{
    public class ProblemViewModel : NORVOTRO.ViewModel.ProblemViewModel
    {
        private readonly ISnomedDupeChecker _dupeChecker;
        private RpmsProblemRecord _row;

        public ProblemViewModel(ISnomedDupeChecker dupeChecker) : base(new NORVOTRO.ViewModel.MainViewModel(out _))
        {
            _dupeChecker = dupeChecker;
        }

        public Window Owner { get; set; }

        /// <summary>A message to the user over owner (the section's warnings).</summary>
        public static void ShowMessage(Window owner, string text, string title)
        {
            ProblemRecordsRepository.ShowMessage(owner, text, title);
        }

        /// <summary>The row the dialog edits; the dialog itself works on a NORVOTRO copy of it.</summary>
        public new RpmsProblemRecord Problem
        {
            get { return _row; }
            set
            {
                _row = value;
                var record = new ProblemRecord { IEN = Utility.StrToIntDef(value.IEN, 0) };
                CopySharedValues(value, record);
                base.Problem = record;
            }
        }

        /// <summary>Called with the row, its values saved, or with null when the dialog is cancelled.</summary>
        public new Action<RpmsProblemRecord> CloseCallback
        {
            set
            {
                base.CloseCallback = saved =>
                {
                    if (saved != null)
                        CopySharedValues(saved, _row);
                    value(saved == null ? null : _row);
                };
            }
        }

        public bool IsInEditMode
        {
            get { return InEditMode; }
            set { InEditMode = value; }
        }

        public string SNOMEDCTDesc
        {
            get { return SNOMEDDesc; }
            set { SNOMEDDesc = value; }
        }

        public string SNOMEDDescID
        {
            get { return base.Problem.SNOMEDDescID; }
            set { base.Problem.SNOMEDDescID = value; }
        }

        /// <summary>
        /// The section's pick lists (the row's patient problems already in use are disabled); the
        /// first item picked gives the problem its concept, description and status.
        /// </summary>
        public new ICommand PickListCommand => GetCommand("SectionPickListCommand", _ =>
        {
            var pickList = PickListViewModel.Get();
            pickList.Init(Owner, "PickList Selection", true, _dupeChecker is ProblemReconciliationViewModel section ? section.RpmsItems : Enumerable.Empty<RpmsProblemRecord>());
            var dlg = new PickListView { Context = pickList };
            pickList.Owner = dlg;
            pickList.CloseCallback = items =>
            {
                var item = items?.FirstOrDefault();
                dlg.Close();
                if (item == null || IsSNOMEDConceptIDDuplicate(item.SNOMEDConceptID)) return;
                SNOMEDDescID = item.SNOMEDDescID;
                SNOMEDConceptID = item.SNOMEDConceptID;
                SNOMEDDesc = item.SNOMEDDesc;
                base.Problem.Status = ProblemStatus.FromCode(item.Status);
                NotifyPropertyChanged("Problem");
            };
            dlg.ShowDialog(Owner);
        }, _ => true);

        protected override bool IsSNOMEDConceptIDDuplicate(string conceptId)
        {
            if (!_dupeChecker.IsSnomedDuplicate(conceptId, out var existing, _row?.IEN))
                return false;
            _dupeChecker.ShowDuplicateWarning(existing);
            return true;
        }

        private static void CopySharedValues(object from, object to)
        {
            foreach (var source in from.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.Name != "IEN"))
            {
                var target = to.GetType().GetProperty(source.Name, source.PropertyType);
                if (target != null && target.CanWrite && target.GetSetMethod() != null)
                    target.SetValue(to, source.GetValue(from));
            }
        }
    }
}
