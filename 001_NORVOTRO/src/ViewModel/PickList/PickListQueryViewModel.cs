/*
 * This view model holds the criteria for a pick list query in a single PickListQueryRecord, and
 * each criterion property reads and writes a field of that record. Replacing QueryRecord therefore
 * changes what every wrapper returns, but only a change notice for QueryRecord is raised. Four
 * lookup commands open an input view through GetInputViewEventHandlers and write back only a
 * confirmed choice. SaveCommand hands the whole record to CloseCallback, and CloseCommand passes
 * null.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using NORVOTRO.Model;
using NORVOTRO.Util;
using NORVOTRO.View;

namespace NORVOTRO.ViewModel.PickList
{
	internal class PickListQueryViewModel : Base.BaseViewModel, Interface.ViewModel.ICloseCommandProvider, Interface.ViewModel.ISaveCommandProvider
	{
		public Action<PickListQueryRecord> CloseCallback { get; set; }
		/// <summary>
		/// Every wrapper property dereferences this record, so it starts as a new instance and must
		/// stay non-null.
		/// </summary>
		private PickListQueryRecord _queryRecord = new PickListQueryRecord();
		private ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();
		public ICommand GetHospitalLocationCommand
		{
			get
			{
				return GetCommand("GetHospitalLocationCommand", param =>
					{
						var location = HospitalLocation;
						// The current value is passed by ref, and it is assigned back through the
						// property only when ExecuteCommand returns true, so a cancelled lookup
						// leaves it unchanged.
						if (GetInputViewEventHandlers.ExecuteCommand(null, "Location",
													  GetInputViewEventHandlers.HospitalLocationsDataHandler, 44,
													  ref location))
						{
							HospitalLocation = location;
						}
					}, param => true);
			}
		}
		public ICommand GetClinicStopCommand
		{
			get
			{
				return GetCommand("GetClinicStopCommand", param =>
				{
					var location = ClinicStop;
					if (GetInputViewEventHandlers.ExecuteCommand(null, "Clinic",
					                                             GetInputViewEventHandlers.ClinicalStopsDataHandler, 44,
					                                             ref location))
					{
						ClinicStop = location;
					}
				}, param => true);
			}
		}
		public ICommand GetProviderCommand
		{
			get
			{
				return GetCommand("GetProviderCommand", param =>
				{
					// The local variable is named location here as well, though it holds a
					// provider.
					var location = Provider;
					if (GetInputViewEventHandlers.ExecuteCommand(null, "Provider",
					                                             GetInputViewEventHandlers.ProvidersDataHandler, 44,
					                                             ref location))
					{
						Provider = location;
					}
				}, param => true);
			}
		}
		public ICommand GetProviderClassCommand
		{
			get
			{
				return GetCommand("GetProviderClassCommand", param =>
				{
					var location = ProviderClass;
					if (GetInputViewEventHandlers.ExecuteCommand(null, "Provider Class",
					                                             GetInputViewEventHandlers.ProviderClassesDataHandler, 44,
					                                             ref location))
					{
						ProviderClass = location;
					}
				}, param => true);
			}
		}

		public PickListQueryRecord QueryRecord
		{
			get { return _queryRecord; }
			set
			{
				_queryRecord = value;
				NotifyPropertyChanged("QueryRecord");
			}
		}
		public ObservableCollection<PickListRecord> PickLists
		{
			get { return _pickLists; }
			set
			{
				_pickLists = value;
				NotifyPropertyChanged("PickLists");
			}
		}
		public PickListRecord SelectedPickList
		{
			// The selected list is stored in QueryRecord.PickList, so the chosen list travels with
			// the query passed to CloseCallback.
			get { return QueryRecord.PickList; }
			set
			{
				QueryRecord.PickList = value;
				NotifyPropertyChanged("SelectedPickList");
			}
		}
		public StringId HospitalLocation
		{
			get
			{
				return QueryRecord.HospitalLocation;
			}
			set
			{
				QueryRecord.HospitalLocation = value;
				NotifyPropertyChanged("HospitalLocation");
			}
		}
		public StringId ClinicStop
		{
			get
			{
				return QueryRecord.ClinicStop;
			}
			set
			{
				QueryRecord.ClinicStop = value;
				NotifyPropertyChanged("ClinicStop");
			}
		}
		public StringId Provider
		{
			get
			{
				return QueryRecord.Provider;
			}
			set
			{
				QueryRecord.Provider = value;
				NotifyPropertyChanged("Provider");
			}
		}
		public StringId ProviderClass
		{
			get
			{
				return QueryRecord.ProviderClass;
			}
			set
			{
				QueryRecord.ProviderClass = value;
				NotifyPropertyChanged("ProviderClass");
			}
		}
		public DateTime StartDate
		{
			get
			{
				return QueryRecord.StartDate;
			}
			set
			{
				QueryRecord.StartDate = value;
				NotifyPropertyChanged("StartDate");
			}
		}
		public DateTime EndDate
		{
			get
			{
				return QueryRecord.EndDate;
			}
			set
			{
				QueryRecord.EndDate = value;
				NotifyPropertyChanged("EndDate");
			}
		}
		public int MaxHits
		{
			get { return QueryRecord.MaxHits; }
			set
			{
				QueryRecord.MaxHits = value;
				// A value of zero or less is replaced by 500; for example, setting 0 or -3 stores
				// 500. A single notice is raised afterward, so the Save check MaxHits > 0 holds
				// after any assignment through this setter.
				if (value <= 0)
				{
					QueryRecord.MaxHits = 500;
				}
				NotifyPropertyChanged("MaxHits");
			}
		}

		/// <summary>
		/// IsClosing is set only by CloseCommand.
		/// </summary>
		public bool IsClosing { get; private set; }
		public ICommand CloseCommand
		{
			get { return GetCommand("CloseCommand", _ =>
				{
					IsClosing = true;
					if (CloseCallback != null) CloseCallback(null);
				}, _ => true); }
		}
		public ICommand SaveCommand
		{
			// Save needs a non-empty Str in at least one of location, clinic stop, provider or
			// provider class, a positive MaxHits and a chosen pick list. The start and end dates
			// are not checked.
			get { return GetCommand("SaveCommand", _ =>
				{
					if (CloseCallback != null) CloseCallback(QueryRecord);
				}, _ => (HospitalLocation.Str != "" || Provider.Str != "" || ProviderClass.Str != "" || ClinicStop.Str != "")
					&& MaxHits > 0 && SelectedPickList != null); }
		}
	}
}
