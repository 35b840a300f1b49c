/*
 * Turns right-clicks, clicks and hovers on the problem grid into view-model calls and direct
 * control state. A right-click walks the visual tree from the clicked element up to its cell, row
 * and column header tag. It then selects the matching note on that row's ProblemViewModel and
 * builds a context menu whose commands come from a POVChildMenuViewModel that wraps both the
 * screen view model and that row. Every menu command, and the current-cell handler, receives a
 * delegate that commits the grid's pending edit. The education checkboxes and the apply-to-all box
 * decide whether the comprehension, duration and readiness controls are enabled.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.ViewModel;

namespace NORVOTRO.View {
	/// <summary>
	/// Interaction logic for POVView.xaml
	/// </summary>
	public partial class POVView : BaseDialogView {
		/// <summary>
		/// Cached screen view model, refreshed on every DataContextChanged; it is null when the
		/// DataContext is not a POVViewModel, and every handler below dereferences it.
		/// </summary>
		POVViewModel povVM;
		/// <summary>
		/// Cell recorded by the click-to-edit handlers, compared with the next clicked cell to
		/// decide whether to start editing.
		/// </summary>
		DataGridCell _editingCell;
		/// <summary>
		/// Click state paired with _editingCell: 1 after a new cell is recorded, 2 after a click
		/// passes through the DockPanel handler.
		/// </summary>
		int _count;
		/// <summary>
		/// Text of the cell last right-clicked, used to pick which note on the row to select; it is
		/// set to empty when the click resolved to neither a TextBlock nor a TextBox.
		/// </summary>
		public string Ctext;
		/// <summary>
		/// Background of the row the mouse last entered, restored on leave; one field serves all
		/// rows, so it holds only the most recent row's colour.
		/// </summary>
		Brush _oldColor;

		public POVView() {
			this.InitializeComponent();
			DataContextChanged += POVView_DataContextChanged;
		}

		private void POVView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			povVM = this.DataContext as POVViewModel;
		}

		private void POVDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			//Only add a context menu if the standard context menu isn't currently open
			DependencyObject CurrentElem = e.OriginalSource as DependencyObject;
			// A Run is a text element rather than a Visual, so VisualTreeHelper.GetParent cannot
			// walk up from it; such clicks are ignored.
			if (CurrentElem is Run) return;

			if (sender is DataGrid) {
				// For grid clicks, climb to the enclosing TextBox so its full text becomes Ctext;
				// if none is found the walk ends at null and Ctext becomes empty.
				while (CurrentElem != null && !(CurrentElem is TextBox)) {
					CurrentElem = VisualTreeHelper.GetParent(CurrentElem);
				}
			}

			if (CurrentElem is TextBlock)
				Ctext = ((TextBlock)CurrentElem).Text;
			else if (CurrentElem is TextBox) {
				if (((TextBox)CurrentElem).Text != null)
					Ctext = ((TextBox)CurrentElem).Text;
			} else
				Ctext = string.Empty;

			// Restart from the clicked element for a second walk, this time stopping at the cell
			// or column header.
			CurrentElem = e.OriginalSource as DependencyObject;

			while (CurrentElem != null
				&& !(CurrentElem is DataGridCell)
				&& !(CurrentElem is DataGridColumnHeader)) {
				CurrentElem = VisualTreeHelper.GetParent(CurrentElem);
			}

			if (CurrentElem == null) return;
			//It's the header so do nothing
			if (CurrentElem is DataGridColumnHeader) return;

			if (CurrentElem is DataGridCell) {
				DataGridCell cell = CurrentElem as DataGridCell;

				while (CurrentElem != null
					&& !(CurrentElem is DataGridRow)) {
					CurrentElem = VisualTreeHelper.GetParent(CurrentElem);
				}

				if (CurrentElem == null) return;
				DataGridRow row = CurrentElem as DataGridRow;

				// The column header's Tag names the column kind; headers that are not TextBlocks
				// or that carry no Tag get no menu.
				TextBlock header = cell.Column.Header as TextBlock;
				if (header?.Tag == null) return;
				string CellName = ((TextBlock)cell.Column.Header).Tag.ToString();

				if (CellName == "Goal" ||
					CellName == "CarePlan" ||
					CellName == "Treatment" ||
					CellName == "Visit" ||
					CellName == "ProviderText" ||
					CellName == "OBNote") {
					ProblemViewModel pv = (ProblemViewModel)row.Item;
					//Setup delegate for instruction display window
					Action loadDocuments = () => POVDataGrid.CommitEdit();
					// Select the row's note whose text equals the clicked text. Empty text clears
					// the selection, no match also yields null, and with duplicate texts the first
					// one wins; Treatment and ProviderText select nothing.
					switch (CellName) {
						case "Goal":
							pv.SelectedGoalNote = Ctext == string.Empty ? null : pv.GoalNotes.FirstOrDefault(gn => gn.Texts.Value == Ctext);
							break;
						case "CarePlan":
							pv.SelectedCarePlan = Ctext == string.Empty ? null : pv.CarePlans.FirstOrDefault(cp => cp.Texts.Value == Ctext);
							break;
						case "Visit":
							pv.SelectedVisitInstruction = Ctext == string.Empty ? null : pv.VisitInstructions.FirstOrDefault(vi => vi.Texts.Value == Ctext);
							break;
						case "OBNote":
							pv.SelectedOBNote = Ctext == string.Empty ? null : pv.OBNotes.FirstOrDefault(ob => ob.Texts.Value == Ctext);
							break;
						default:
							break;
					}

					// Left and Top are the cell's top-left screen position plus 30.
					// PointFromScreen(0,0) gives the screen origin in cell coordinates, so
					// negating it yields the cell's corner; for example, a cell at screen
					// (200,150) gives Left 230 and Top 180.
					var vmChild = new POVChildMenuViewModel(povVM, pv) {
						CellName = ((TextBlock)cell.Column.Header).Tag.ToString(),
						Left = cell.PointFromScreen(new Point(0, 0)).X * -1 + 30,
						Top = cell.PointFromScreen(new Point(0, 0)).Y * -1 + 30
					};

					// Each item passes the commit delegate as its command parameter, so the
					// command receives a way to commit the grid's pending edit.
					MenuItem miAdd = new MenuItem {
						Header = "Add...",
						Icon = new Image {
							Source = new BitmapImage(new Uri("pack://application:,,,/NORVOTRO;component/Images/add.png")),
							Width = 16,
							Height = 16
						},
						Command = vmChild.ExecuteOpenAddWindowCommand,
						CommandParameter = loadDocuments,

					};
					MenuItem miReplace = new MenuItem {
						Header = "Replace...",
						Icon = new Image {
							Source = new BitmapImage(new Uri("pack://application:,,,/NORVOTRO;component/Images/accept.png")),
							Width = 16,
							Height = 16
						},
						Command = vmChild.ExecuteShowReplaceWindowCommand,
						CommandParameter = loadDocuments,
					};
					MenuItem miInactivate = new MenuItem {
						Header = "Inactivate...",
						Icon = new Image {
							Source = new BitmapImage(new Uri("pack://application:,,,/NORVOTRO;component/Images/minus.png")),
							Width = 16,
							Height = 16
						},
						Command = vmChild.ExecuteInactivateCommand,
						CommandParameter = loadDocuments,
					};
					MenuItem miDelete = new MenuItem {
						Header = "Delete...",
						Icon = new Image {
							Source = new BitmapImage(new Uri("pack://application:,,,/NORVOTRO;component/Images/delete.png")),
							Width = 16,
							Height = 16
						},
						Command = CellName == "ProviderText" ? vmChild.DeleteProviderTextCommand : vmChild.ExecuteDeleteCommand,
						CommandParameter = loadDocuments,
					};

					MenuItem miVerify = new MenuItem {
						Header = "Sign...",
						Icon = new Image {
							Source = new BitmapImage(new Uri("pack://application:,,,/NORVOTRO;component/Images/check.png")),
							Width = 16,
							Height = 16
						},
						Command = vmChild.ExecuteSignCommand,
						CommandParameter = loadDocuments
					};

					

					ContextMenu contextMenu = new ContextMenu { DataContext = vmChild };
					contextMenu.Items.Add(miAdd);
					contextMenu.Items.Add(miReplace);
					contextMenu.Items.Add(miVerify);
					// Visit and OBNote columns get no Inactivate item.
					if (CellName != "Visit" && CellName != "OBNote") contextMenu.Items.Add(miInactivate);
					contextMenu.Items.Add(new Separator());
					contextMenu.Items.Add(miDelete);

					// The menu opens only when the screen has a selected problem and the cell's
					// column is at display positions 6 through 11; reordering columns changes
					// which cells qualify.
					if (povVM.SelectedProblemViewModel != null) {
						if (cell.Column.DisplayIndex == 6 ||
							cell.Column.DisplayIndex == 7 ||
							cell.Column.DisplayIndex == 8 ||
							cell.Column.DisplayIndex == 9 ||
							cell.Column.DisplayIndex == 10 ||
							cell.Column.DisplayIndex == 11) contextMenu.IsOpen = true;
					} else contextMenu.IsOpen = false;
				}
			}
		}

		private void POVDataGrid_Selected(object sender, RoutedEventArgs e) {
			try {
				// IsChecked is nullable: false with no education disables the three controls, true
				// or any education enables them, and null with no education leaves them unchanged.
				if (ChkApplyToAllEducations.IsChecked == false && !povVM.SelectedProblemViewModel.HasAnyEducation) {
					ComboComprehension.IsEnabled = false;
					TextEducationDuration.IsEnabled = false;
					ComboReadiness.IsEnabled = false;
				} else if (ChkApplyToAllEducations.IsChecked == true || povVM.SelectedProblemViewModel.HasAnyEducation) {
					ComboComprehension.IsEnabled = true;
					TextEducationDuration.IsEnabled = true;
					ComboReadiness.IsEnabled = true;
				}

				// A duration of 0 is shown as an empty box.
				if (TextEducationDuration.Text == "0") TextEducationDuration.Text = null;
			} catch (Exception ex) {
				// Writes the exception to the console, then rethrows it unchanged.
				Console.WriteLine(ex);
				throw;
			}
		}

		private void POVDataGrid_CurrentCellChanged(object sender, EventArgs e) {
			//This event gets raised AFTER the UI binding is updated, so any call to CommitEdit() is too late
			//Suspend the caller until other stuff happens
			Action loadDocuments = () => POVDataGrid.CommitEdit();
			// Hands the commit delegate to the view model instead of committing here, so the
			// command controls when the edit is committed.
			povVM.UpdateInstructionsCommand.Execute(loadDocuments);
		}

		private void EducationCheckBox_Click(object sender, RoutedEventArgs e) {

			var cb = sender as CheckBox;
			if (cb == null) return;
			// The checkbox caption, upper-cased, is the mnemonic passed to the view model.
			var cbString = cb.Content.ToString().ToUpper();
			var cbChecked = false;

			// An indeterminate checkbox counts as unchecked.
			if (cb.IsChecked.HasValue) cbChecked = cb.IsChecked.Value;

			povVM.SelectedProblemViewModel.UpdateEducationsByMnemonic(cbString, cbChecked);
			// The education controls follow whether the problem has any education after the
			// update, whatever the state of the apply-to-all box.
			ComboComprehension.IsEnabled = povVM.SelectedProblemViewModel.HasAnyEducation;
			TextEducationDuration.IsEnabled = povVM.SelectedProblemViewModel.HasAnyEducation;
			ComboReadiness.IsEnabled = povVM.SelectedProblemViewModel.HasAnyEducation;

			//begin hack; forces grid binding refresh where problem exists but is not selected
			ComprehensionControlsGrid.Visibility = povVM.SelectedProblemViewModel.HasAnyEducation ? Visibility.Visible : Visibility.Collapsed;
			//end hack
		}

		private void chkApplyToAllEducations_Click(object sender, RoutedEventArgs e) {
			// Checking always enables the controls; unchecking disables them only if the selected
			// problem has no education, and otherwise they stay as they are.
			if (ChkApplyToAllEducations.IsChecked == true) {
				ComboComprehension.IsEnabled = true;
				ComboReadiness.IsEnabled = true;
				TextEducationDuration.IsEnabled = true;
			} else if (ChkApplyToAllEducations.IsChecked == false && !povVM.SelectedProblemViewModel.HasAnyEducation) {
				ComboComprehension.IsEnabled = false;
				ComboReadiness.IsEnabled = false;
				TextEducationDuration.IsEnabled = false;
			}
		}

		/// <summary>
		/// Click-to-edit: the first click on a cell records it with _count 1. A second click on the
		/// same cell while _count is still 1 puts it into edit mode, and a click on another cell
		/// restarts the sequence.
		/// </summary>
		private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			DependencyObject CurrentElem = e.OriginalSource as DependencyObject;

			// Clicks on text runs are ignored, since a Run cannot be walked with VisualTreeHelper.
			if (CurrentElem.GetType() == typeof(Run)) return;

			while (CurrentElem != null
				&& !(CurrentElem is DataGridCell)
				&& !(CurrentElem is DataGridColumnHeader)) {
				CurrentElem = VisualTreeHelper.GetParent(CurrentElem);
			}

			if (CurrentElem == null) return;
			//It's the header so do nothing
			if (CurrentElem is DataGridColumnHeader) return;

			DataGridCell cell = CurrentElem as DataGridCell;

			if (_editingCell != null) {
				if (_editingCell.Equals(cell)) {
					if (_count == 1) {
						cell.IsEditing = true;
						_editingCell = cell;
					}
				} else {
					_editingCell = cell;
					_count = 1;
				}
			} else {
				_editingCell = cell;
				_count = 1;
			}
		}

		private void DockPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Setting _count to 2 before the shared cell logic means a click through this panel
			// never starts editing the recorded cell; only a click on a different cell resets the
			// count to 1.
			_count = 2;
			DependencyObject CurrentElem = e.OriginalSource as DependencyObject;

			if (CurrentElem.GetType() == typeof(Run)) return;

			while (CurrentElem != null
				&& !(CurrentElem is DataGridCell)
				&& !(CurrentElem is DataGridColumnHeader)) {
				CurrentElem = VisualTreeHelper.GetParent(CurrentElem);
			}

			if (CurrentElem == null) return;
			//It's the header so do nothing
			if (CurrentElem is DataGridColumnHeader) return;

			DataGridCell cell = CurrentElem as DataGridCell;

			if (_editingCell != null) {
				if (_editingCell.Equals(cell)) {
					if (_count == 1) {
						cell.IsEditing = true;
						_editingCell = cell;
					}
				} else {
					_editingCell = cell;
					_count = 1;
				}
			} else {
				_editingCell = cell;
				_count = 1;
			}
		}

		private void POVCheckBox_Click(object sender, RoutedEventArgs e) {
			// Each click asks the view model to rerun UpdateHasAbNormPVMs.
			povVM.UpdateHasAbNormPVMs();
		}

		/// <summary>
		/// Hovering a row focuses it and tints it Cornsilk, saving the prior background for
		/// Row_MouseLeave; entering a new row before leaving the old one overwrites the saved
		/// colour.
		/// </summary>
		private void Row_MouseEnter(object sender, MouseEventArgs e) {
			// set save the old color and set the new color
			DataGridRow row = e.Source as DataGridRow;
			if (row != null) {
				// move the focus to the row
				row.Focus();

				// save the old color
				_oldColor = row.Background;

				// change the color
				row.Background = Brushes.Cornsilk;
			}
		}

		private void Row_MouseLeave(object sender, MouseEventArgs e) {
			// get the old color
			DataGridRow row = e.Source as DataGridRow;
			if (row != null) {
				row.Background = _oldColor;
			}
		}

		private void BaseDialogView_GotFocus(object sender, RoutedEventArgs e) {
			// GotFocus bubbles, so focus landing on any element inside this view reruns
			// UpdateHasAnyAsthmaRelated on the view model.
			povVM.UpdateHasAnyAsthmaRelated();
		}
	}
}
