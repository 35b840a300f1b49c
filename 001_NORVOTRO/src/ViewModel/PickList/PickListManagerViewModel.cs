/*
 * The view model behind a pick list manager dialog holds the loaded pick lists, the selected one
 * and that list's managers. Add, edit, delete and subset import each write through PickListRepos
 * and then reload the whole collection. Because the reload replaces every record, each command
 * must find its record again by SIEN, by name, or as the first entry. Edit and delete are enabled
 * only for a selected list when the repository reports HasCACKey, the user is a manager, or the
 * user owns the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View;
using NORVOTRO.View.PickList;
using CSS_User;
using MSC.VC.Common;

namespace NORVOTRO.ViewModel.PickList
{
	internal class PickListManagerViewModel : Base.BaseViewModel, Interface.ViewModel.ICloseCommandProvider, Interface.ViewModel.ISaveCommandProvider
	{
		/// <summary>
		/// Each access calls VCInit.VCUser() again, and the user's name and handle are taken from
		/// that result.
		/// </summary>
		private ICSS_User Provider { get { return VCInit.VCUser(); } }
		/// <summary>
		/// The caller sets this callback; CloseCommand passes null to it and SaveCommand passes the
		/// selected list.
		/// </summary>
		public Action<PickListRecord> CloseCallback { get; set; }
		private PickListRecord _selectedPickList;

		public PickListRecord SelectedPickList
		{
			get { return _selectedPickList; }
			set
			{
				// A null assignment is ignored, so bindings cannot clear the selection;
				// ClearSelectedPickList writes the field directly instead.
				if (value != null)
				{
					this._selectedPickList = value;
					// A SIEN of "0" marks a record not yet stored, so no managers are fetched and
					// Managers keeps whatever value it already had.
					if (_selectedPickList.Record.SIEN != "0")
					{
						this.Managers = PickListRepos.GetPickListManagers(_selectedPickList);
					}
					NotifyPropertyChanged("SelectedPickList");
				}
			}
		}
		private ObservableCollection<StringId> _managers;
		public ObservableCollection<StringId> Managers
		{
			get
			{
				return _managers;
			}
			set
			{
				this._managers = value;
				NotifyPropertyChanged("Managers");
			}
		}
		private ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();
		public ObservableCollection<PickListRecord> PickLists
		{
			get
			{
				return _pickLists;
			}
			set
			{
				_pickLists = value;
				NotifyPropertyChanged("PickLists");
			}
		}
		public ICommand AddCommand
		{
			get
			{
				return GetCommand("AddCommand", param =>
				{
					// A new record is owned by the current user, and the same StringId is later
					// added as its first manager.
					var newRecord = new PickListRecord();
					var user = new StringId(Provider.Name, Provider.Handle);
					newRecord.Owner = user;
					var context = new PickListEditViewModel(newRecord)
					{
						Title = "Add PickList"
					};
					var dlg = new PickListEditView
					{
						Context = context
					};
					// The callback sets this flag, and it is read after ShowDialog returns, which
					// happens once the dialog has closed.
					var success = false;
					context.CloseCallback = newpicklist =>
					{
						dlg.Close();
						if (newpicklist != null)
						{
							var save = PickListRepos.SavePickList(newpicklist);
							// StatusOk is a nullable bool, and only an explicit false stops the
							// add; a null status goes on as a success.
							if (save.StatusOk != null && (bool)save.StatusOk == false)
							{
								ShowMessage("AddCommand error: " + save.Message, "SavePickList error");
								return;
							}
							// The saved record's SIEN is set from save.Code before AddManager, so
							// the manager is attached to the stored record.
							newpicklist.Record.SIEN = save.Code.ToString();
							save = PickListRepos.AddManager(newpicklist, user);
							// An AddManager failure is only reported; the reload, the selection
							// and the success flag still follow.
							if (save.StatusOk != null && (bool)save.StatusOk == false)
							{
								ShowMessage("AddCommand error: " + save.Message, "AddManager error");
							}
							LoadAllPickLists();
							// The reload replaces every record, so the new list is found again by
							// SIEN, falling back to newpicklist when it is absent.
							var addedItem = (PickLists != null ? PickLists.FirstOrDefault(pl => pl.Record.SIEN == newpicklist.Record.SIEN) : null) ?? newpicklist;
							if (addedItem != null)
							{
								SelectedPickList = addedItem;
							}
							success = true;
						}
					};
					dlg.ShowDialog();
					// After a successful add, SaveCommand hands the new selection to
					// CloseCallback.
					if (success)
					{
						SaveCommand.Execute(null);
					}
				}, param => true);
			}
		}
		public ICommand EditCommand
		{
			get
			{
				return GetCommand("EditCommand", param =>
				{
					var context = new PickListEditViewModel(SelectedPickList)
					{
						Title = "Edit PickList"
					};
					var dlg = new PickListEditView
					{
						Context = context
					};
					context.CloseCallback = pl =>
					{
						dlg.Close();
						if (pl != null)
						{
							var save = PickListRepos.SavePickList(pl);
							// Unlike AddCommand, a null StatusOk counts as a failure here and
							// shows the error.
							if (save.StatusOk != null && (bool)save.StatusOk)
							{
								LoadAllPickLists();
								// The edited list is found again by SIEN in the reloaded list.
								var edited = PickLists != null ? PickLists.FirstOrDefault(p => p.Record.SIEN == pl.Record.SIEN) : null;
								if (edited != null) SelectedPickList = edited; else ClearSelectedPickList();
							}
							else
							{
								ShowMessage("EditCommand error: " + save.Message, "Save PickList error");
							}
						}
					};
					dlg.ShowDialog();
				}, param => SelectedPickList != null && (PickListRepos.HasCACKey || IsValidManager() || SelectedPickList.Owner.SIEN == Provider.Handle.ToString()));
			}
		}

		/// <summary>
		/// Each manager's SIEN is compared with the user's handle converted to a string.
		/// </summary>
		private bool IsValidManager()
		{
			// Managers is null until a list with a stored SIEN has been selected, and a null
			// value counts as not a manager.
			return Managers != null && Managers.Any(m => m.SIEN == Provider.Handle.ToString());
		}

		/// <summary>
		/// Writes the field directly because the SelectedPickList setter ignores null, and clears
		/// Managers so IsValidManager returns false.
		/// </summary>
		private void ClearSelectedPickList()
		{
			_selectedPickList = null;
			Managers = null;
			NotifyPropertyChanged("SelectedPickList");
		}

		public ICommand DeleteCommand
		{
			get
			{
				return GetCommand("DeleteCommand", param =>
				{
					string text;
					// The delete runs only when the confirmation returns true.
					if (ConfirmMessage("Delete PickList", SelectedPickList.Record.Str, "Are you sure that you want to delete the selected PickList?", out text))
					{
						var save = PickListRepos.DeletePickList(SelectedPickList);
						if (save.StatusOk != null && (bool)save.StatusOk)
						{
							LoadAllPickLists();
							// After a delete the first list is selected; when the reload is empty
							// the selection is cleared.
							var first = PickLists != null ? PickLists.FirstOrDefault() : null;
							if (first != null) SelectedPickList = first; else ClearSelectedPickList();
						}
						else
						{
							ShowMessage("DeleteCommand error: " + save.Message, "Delete PickList error");
						}
					}
				}, param => SelectedPickList != null && (PickListRepos.HasCACKey || IsValidManager() || SelectedPickList.Owner.SIEN == Provider.Handle.ToString()));
			}
		}
		public ICommand SubsetImportCommand
		{
			get
			{
				return this.GetCommand("SubsetImportCommand", param =>
				{
					var context = new SubsetImportViewModel(PickLists) { Title = "Import Subset" };
					var dlg = new SubsetImportView { Context = context };
					context.CloseCallback = (selectedSubset, newName) =>
					{
						dlg.Close();
						// The import runs only when the dialog returned both a subset and a new
						// name; closing without a choice skips it.
						if (newName != null && selectedSubset != null)
						{
							// The import's result is not checked, and the new list is found by its
							// name, where the first match wins if several lists share it.
							PickListRepos.SubsetImport(selectedSubset, newName);
							LoadAllPickLists();
							var imported = PickLists != null ? PickLists.FirstOrDefault(pl => pl.Record.Str == newName) : null;
							if (imported != null) SelectedPickList = imported; else ClearSelectedPickList();
							if (SelectedPickList != null)
							{
								SaveCommand.Execute(null);
							}
						}
					};
					dlg.ShowDialog();

				}, param => true);
			}
		}
		private void LoadAllPickLists()
		{
			using (new BusyCursor())
			{
				// PickLists becomes a new collection, so earlier records are no longer in it and
				// callers must reselect.
				this.PickLists = PickListRepos.LoadPickLists(0, 0, Provider.Handle, PickListRepos.HasCACKey);
			}
		}
		#region Save/Close Commands

		public bool IsClosing { get; private set; }
		public ICommand CloseCommand
		{
			get { return GetCommand("CloseCommand", _ =>
				{
					// IsClosing is set only here; SaveCommand leaves it false.
					IsClosing = true;
					if (CloseCallback != null) CloseCallback(null);
				}, _ => true); }
		}
		public ICommand SaveCommand
		{
			get { return GetCommand("SaveCommand", _ =>
				{
					if (CloseCallback != null) CloseCallback(SelectedPickList);
				}, _ => true); }
		}

		#endregion

	}
}
