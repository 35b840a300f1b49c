/*
 * This view model lets a merge dialog choose a source and a target pick list from the
 * FromPickLists and ToPickLists collections that the caller fills. Choosing ends through
 * CloseCallback: SaveCommand passes both choices, and CloseCommand passes two nulls and sets
 * IsClosing.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel.PickList
{
	internal class PickListMergeViewModel : Base.BaseViewModel, Interface.ViewModel.ICloseCommandProvider, Interface.ViewModel.ISaveCommandProvider
	{
		public Action<PickListRecord, PickListRecord> CloseCallback { get; set; }

		public ObservableCollection<PickListRecord> FromPickLists { get; set; }
		public ObservableCollection<PickListRecord> ToPickLists { get; set; }
		private PickListRecord _fromPickList;
		public PickListRecord FromPickList
		{
			get { return _fromPickList; }
			set
			{
				_fromPickList = value;
				NotifyPropertyChanged("FromPickList");
			}
		}
		private PickListRecord _toPickList;
		public PickListRecord ToPickList
		{
			get { return _toPickList; }
			set
			{
				_toPickList = value;
				NotifyPropertyChanged("ToPickList");
			}
		}

		public bool IsClosing { get; private set; }
		public ICommand CloseCommand
		{
			get { return GetCommand("CloseCommand", _ =>
				{
					IsClosing = true;
					if (CloseCallback != null) CloseCallback(null, null);
				}, _ => true); }
		}
		/// <summary>
		/// Save is enabled only when both lists are chosen and they are not the same object; a
		/// merge of a list into itself cannot be confirmed.
		/// </summary>
		public ICommand SaveCommand
		{
			get { return GetCommand("SaveCommand", _ =>
				{
					if (CloseCallback != null) CloseCallback(FromPickList, ToPickList);
				}, _ => FromPickList != null && ToPickList != null && FromPickList != ToPickList);}
		}
	}
}
