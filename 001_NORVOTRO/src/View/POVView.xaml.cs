/*
 * Code-behind for a WPF view whose data grid lists problem rows (each a ProblemViewModel) and
 * whose DataContext is a POVViewModel. A right-click on one of six tagged instruction columns
 * reads the text under the pointer into Ctext and selects the matching note on that row's view
 * model. It then opens a context menu whose commands each receive a CommitEdit callback. The two
 * left-button preview handlers share _editingCell and _count to put a cell into edit mode on a
 * repeated click. Checkbox, selection and load handlers enable the comprehension, duration and
 * readiness controls from HasAnyEducation and the apply-to-all checkbox, and row hover swaps
 * backgrounds through _oldColor.
 */
#pragma warning disable 1591

namespace NORVOTRO.View
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;



    /// <summary>
    /// Interaction logic for POVView.xaml
    /// </summary>
    public partial class POVView
    {
        /// <summary>
        /// Cell seen on the last left click, compared with the next click's cell to decide whether
        /// to start editing; shared by both preview-mouse-down handlers.
        /// </summary>
        private Microsoft.Windows.Controls.DataGridCell _editingCell;
        /// <summary>
        /// Works with _editingCell: set to 1 when a new cell is recorded and forced to 2 by the
        /// dock panel handler; a remembered cell enters edit mode only when clicked again while
        /// this is 1.
        /// </summary>
        private int _count;
        /// <summary>
        /// Text found under the last right-click, or empty when neither a TextBlock nor a TextBox
        /// was found; matched against note texts to pick the selection.
        /// </summary>
        public string Ctext;
        
        public POVView()
        {
            this.InitializeComponent();
        }

        private void POVDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ctext is resolved first, before the cell lookup, so the selection switch below can
            // match on it.
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            Microsoft.Windows.Controls.DataGrid dataGrid = sender as Microsoft.Windows.Controls.DataGrid;
            // If the source is not a TextBlock, climb to the nearest TextBox ancestor; running off
            // the top leaves dep null, which falls to the branch that clears Ctext.
            if (!(dep is System.Windows.Controls.TextBlock))
            {
                if (dataGrid != null)
                {
                    while ((dep != null) && !(dep is System.Windows.Controls.TextBox))
                        dep = VisualTreeHelper.GetParent(dep);
                }
            }
            if (dep is System.Windows.Controls.TextBlock)
            {
                Ctext = ((System.Windows.Controls.TextBlock)dep).Text;
            }
            else if (dep is System.Windows.Controls.TextBox)
            {
                // A TextBox with null text leaves Ctext at its previous value.
                if (((System.Windows.Controls.TextBox)dep).Text != null)
                {
                    Ctext = ((System.Windows.Controls.TextBox)dep).Text;
                }
            }
            else
            {
                Ctext = "";
            }

            // Restart from the original source because dep was moved up the tree above.
            dep = (DependencyObject)e.OriginalSource;
            while (dep.GetType() == typeof(System.Windows.Documents.Run)) return; 

            // Climb until a cell or a column header is reached; a click on a TextBlock inside a
            // cell template ends at its DataGridCell.
            while ((dep != null)
                    && (!(dep is Microsoft.Windows.Controls.DataGridCell))
                    && !(dep is Microsoft.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                return; 
            }

            if (dep is Microsoft.Windows.Controls.Primitives.DataGridColumnHeader)
            {
                return; 
            }

            if (!(dep is Microsoft.Windows.Controls.DataGridCell))
            {
                return; 
            }

            Microsoft.Windows.Controls.DataGridCell cell = dep as Microsoft.Windows.Controls.DataGridCell;

            // Keep climbing from the cell to its row to reach the bound item.
            while ((dep != null) && !(dep is Microsoft.Windows.Controls.DataGridRow))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                return; 
            }


            Microsoft.Windows.Controls.DataGridRow row = dep as Microsoft.Windows.Controls.DataGridRow;

            // The column key comes from the header TextBlock's Tag; a header that is not a
            // TextBlock, or has no Tag, gets no menu.
            var tb = cell.Column.Header as System.Windows.Controls.TextBlock;

            if (tb != null && tb.Tag != null)
            {
                var model = (NORVOTRO.ViewModel.POVViewModel)this.DataContext;
                var cellName = ((System.Windows.Controls.TextBlock)cell.Column.Header).Tag.ToString();
                
                if (cellName == "Goal" || cellName == "CarePlan" || cellName == "Treatment" || cellName == "Visit" || cellName == "ProviderText" || cellName == "OBNote")
                {
                    // row.Item is cast directly, so rows reaching this point are expected to hold
                    // ProblemViewModel items.
                    var pivm = (NORVOTRO.ViewModel.ProblemViewModel)row.Item;
                    // Handed to every command as its parameter so the command can commit the
                    // grid's pending edit.
                    Action refresh = () => this.POVDataGrid.CommitEdit();

                    // Selects the note whose text equals Ctext, or clears the selection when Ctext
                    // is empty; Treatment and ProviderText have no case, so their selection is
                    // left as it was.
                    switch (cellName)
                    {
                        case "Goal":
                            pivm.SelectedGoalNote = Ctext == "" ? null : pivm.GoalNotes.FirstOrDefault(gn => gn.Texts.Value == Ctext);
                            break;
                        case "CarePlan":
                            pivm.SelectedCarePlan = Ctext == "" ? null : pivm.CarePlans.FirstOrDefault(cp => cp.Texts.Value == Ctext);
                            break;
                        case "Visit":
                            pivm.SelectedVisitInstruction = Ctext == "" ? null : pivm.VisitInstructions.FirstOrDefault(vi => vi.Texts.Value == Ctext);
                            break;
                        case "OBNote":
                            pivm.SelectedOBNote = Ctext == "" ? null : pivm.OBNotes.FirstOrDefault(ob => ob.Texts.Value == Ctext);
                            break;
                    }

                    // PointFromScreen of the screen origin gives the negated screen position of
                    // the cell, so negating it yields screen coordinates; a cell at screen (200,
                    // 150) gives Left 230 and Top 180.
                    var vm = new NORVOTRO.ViewModel.POVChildMenuViewModel(model, pivm) { CellName = ((System.Windows.Controls.TextBlock)cell.Column.Header).Tag.ToString(), 
                                                                                    Left = cell.PointFromScreen(new System.Windows.Point(0, 0)).X * -1 + 30,
                                                                                    Top = cell.PointFromScreen(new System.Windows.Point(0, 0)).Y * -1 + 30};

                    // Icons are loaded from pack URIs in the BEHIPLWPF assembly and shown at 16 by
                    // 16.
                    var openAddWindow = new MenuItem
                    {
                        Header = "Add...",
                        Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/BEHIPLWPF;component/Images/add.png")), Width = 16, Height = 16 },
                        Command = vm.ExecuteOpenAddWindowCommand,
                        CommandParameter = refresh
                    };
                    var showReplaceWindow = new MenuItem
                    {
                        Header = "Replace...",
                        Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/BEHIPLWPF;component/Images/accept.png")), Width = 16, Height = 16 },
                        Command = vm.ExecuteShowReplaceWindowCommand,
                        CommandParameter = refresh
                    };

                    var inactiveInst = new MenuItem
                    {
                        Header = "Inactivate...",
                        Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/BEHIPLWPF;component/Images/minus.png")), Width = 16, Height = 16 },
                        Command = vm.ExecuteInactivateCommand,
                        CommandParameter = refresh
                    };
                    // The ProviderText column routes Delete to its own command; every other column
                    // uses the shared delete command.
                    var deleteInst = new MenuItem
                    {
                        Header = "Delete...",
                        Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/BEHIPLWPF;component/Images/delete.png")), Width = 16, Height = 16 },
                        Command = cellName == "ProviderText" ? vm.DeleteProviderTextCommand : vm.ExecuteDeleteCommand,
                        CommandParameter = refresh
                    };
                    var signInst = new MenuItem
                    {
                        Header = "Sign...",
                        Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/BEHIPLWPF;component/Images/check.png")), Width = 16, Height = 16 },
                        Command = vm.ExecuteSignCommand,
                        CommandParameter = refresh
                    };

                    // The menu's DataContext is the child-menu view model built above, so its
                    // bindings resolve against it.
                    var cm = new System.Windows.Controls.ContextMenu { DataContext = vm };

                    cm.Items.Add(openAddWindow);
                    cm.Items.Add(showReplaceWindow);
                    cm.Items.Add(signInst);

                    // Visit and OBNote columns get no Inactivate item.
                    if (cellName != "Visit" && cellName != "OBNote")
                        cm.Items.Add(inactiveInst);

                    cm.Items.Add(new Separator());
                    cm.Items.Add(deleteInst);

                    if (model.SelectedProblemViewModel != null)
                    {
                        // The menu opens only for columns at display positions 6 through 10, so
                        // reordering columns changes which ones get a menu.
                        if ((cell.Column.DisplayIndex == 6) 
                            || (cell.Column.DisplayIndex == 7) 
                            || (cell.Column.DisplayIndex == 8) 
                            || (cell.Column.DisplayIndex == 9) 
                            || (cell.Column.DisplayIndex == 10) 
                        )
                        cm.IsOpen = true;
                    }
                    else
                    {
                        cm.IsOpen = false;
                    }
                }
            }
                        
            
        }

        /// <summary>
        /// Enables the three education controls when apply-to-all is checked or the selected
        /// problem has any education, and disables them when neither holds. An indeterminate
        /// checkbox with no education matches neither branch and leaves them as they were. A
        /// duration of "0" is shown as empty.
        /// </summary>
        private void POVDataGrid_Selected(object sender, RoutedEventArgs e)
        {
            NORVOTRO.ViewModel.POVViewModel vm = (NORVOTRO.ViewModel.POVViewModel)this.DataContext;
            if (ChkApplyToAllEducations.IsChecked == false && vm.SelectedProblemViewModel.HasAnyEducation == false)
            {
                ComboComprehension.IsEnabled = false;
                TextEducationDuration.IsEnabled = false;
                ComboReadiness.IsEnabled = false;
            }
            else if (ChkApplyToAllEducations.IsChecked == true || vm.SelectedProblemViewModel.HasAnyEducation == true)
            {
                ComboComprehension.IsEnabled = true;
                TextEducationDuration.IsEnabled = true;
                ComboReadiness.IsEnabled = true;
            }

            if (TextEducationDuration.Text == "0")
            {
                TextEducationDuration.Text = null;
            }
        }

        private void POVDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            // Each change of current cell runs UpdateInstructionsCommand with the commit callback.
            NORVOTRO.ViewModel.POVViewModel vm = (NORVOTRO.ViewModel.POVViewModel)this.DataContext;

            Action refresh = () => this.POVDataGrid.CommitEdit();
            vm.UpdateInstructionsCommand.Execute(refresh);
        }

        private void POVDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            NORVOTRO.ViewModel.POVViewModel vm = (NORVOTRO.ViewModel.POVViewModel)this.DataContext;

            if (vm.IsInpatient)
            {
                this.ColumnEpisodicity.Visibility = System.Windows.Visibility.Collapsed;
                this.ColumnProviderText.Visibility = System.Windows.Visibility.Collapsed;
                this.PrimaryPOV.Visibility = System.Windows.Visibility.Collapsed;
                this.PrimaryPOVLabel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.ColumnEpisodicity.Visibility = System.Windows.Visibility.Visible;
                this.ColumnProviderText.Visibility = System.Windows.Visibility.Visible;
                this.PrimaryPOV.Visibility = System.Windows.Visibility.Visible;
                this.PrimaryPOVLabel.Visibility = System.Windows.Visibility.Visible;
            }

            // Set the first row as selected.
            this.POVDataGrid.SelectedItem = this.POVDataGrid.Items.Count == 0 ? null : this.POVDataGrid.Items[0];

            // Reads SelectedProblemViewModel after the first row is selected; an empty grid
            // with no selection skips the read.
            if (vm.SelectedProblemViewModel != null)
                vm.HasAnyEducation = vm.SelectedProblemViewModel.HasAnyEducation;
        }

        /// <summary>
        /// Uppercases the checkbox content into a mnemonic, so content "Diet" becomes "DIET", and
        /// applies or removes that education on the selected problem. The controls and the
        /// comprehension grid then follow the updated HasAnyEducation.
        /// </summary>
        private void EducationCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;

            if (cb == null)
            {
                return;
            }

            var bundle = cb.Content.ToString().ToUpper();

            NORVOTRO.ViewModel.POVViewModel vm = (NORVOTRO.ViewModel.POVViewModel)this.DataContext;

            // An indeterminate checkbox is treated as unchecked.
            Boolean isChecked = false;

            if (cb.IsChecked != null)
            {
                isChecked = cb.IsChecked.Value;

            }

            vm.SelectedProblemViewModel.UpdateEducationsByMnemonic(bundle, isChecked);

            // Read after the update so the controls reflect the new education state.
            this.ComboComprehension.IsEnabled = vm.SelectedProblemViewModel.HasAnyEducation;

            this.TextEducationDuration.IsEnabled = vm.SelectedProblemViewModel.HasAnyEducation;

            this.ComboReadiness.IsEnabled = vm.SelectedProblemViewModel.HasAnyEducation;

            this.ComprehensionControlsGrid.Visibility = vm.SelectedProblemViewModel.HasAnyEducation ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Checked enables the three controls; unchecked disables them only when the selected
        /// problem has no education, otherwise they stay as they were.
        /// </summary>
        private void chkApplyToAllEducations_Click(object sender, RoutedEventArgs e)
        {
            NORVOTRO.ViewModel.POVViewModel vm = (NORVOTRO.ViewModel.POVViewModel)this.DataContext;

            if (ChkApplyToAllEducations.IsChecked == true)
            {
                this.ComboComprehension.IsEnabled = true;
                this.ComboReadiness.IsEnabled = true;
                this.TextEducationDuration.IsEnabled = true;
            }
            else if (ChkApplyToAllEducations.IsChecked == false && vm.SelectedProblemViewModel.HasAnyEducation == false)
            {
                this.ComboComprehension.IsEnabled = false;
                this.ComboReadiness.IsEnabled = false;
                this.TextEducationDuration.IsEnabled = false;
            }
        }

        private void POVView_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the first row, or nothing when the grid is empty, the same rule the grid's
            // own Loaded handler applies.
            this.POVDataGrid.SelectedItem = this.POVDataGrid.Items.Count == 0 ? null : this.POVDataGrid.Items[0];
        }

        /// <summary>
        /// The first click on a cell records it with _count 1; a later click on that same cell
        /// while _count is still 1 sets IsEditing. A click on a different cell replaces the record
        /// and resets _count to 1.
        /// </summary>
        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            
            while (dep.GetType() == typeof(System.Windows.Documents.Run)) return; 
        
            while ((dep != null)
                    && (!(dep is Microsoft.Windows.Controls.DataGridCell))
                    && !(dep is Microsoft.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                return; 
            }

            if (dep is Microsoft.Windows.Controls.Primitives.DataGridColumnHeader)
            {
                return; 
            }

            // Only a cell can reach this point, because null and header results returned above.
            Microsoft.Windows.Controls.DataGridCell cell = dep as Microsoft.Windows.Controls.DataGridCell;

            if (_editingCell != null )
            {
                if (Object.Equals(cell, _editingCell))
                {
                    if (_count == 1)
                    {
                        cell.IsEditing = true;
                        _editingCell = cell;
                    }
                }
                else
                {
                    _editingCell = cell;
                    _count = 1;
                }
            }
            else
            {
                _editingCell = cell;
                _count = 1;
            }
        }

        /// <summary>
        /// Uses the same cell logic as the TextBlock handler but first forces _count to 2. A click
        /// here on the remembered cell therefore does not start editing, while a click on a
        /// different cell records it and resets _count to 1.
        /// </summary>
        private void DockPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _count = 2;
            
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while (dep.GetType() == typeof(System.Windows.Documents.Run)) return;

            while ((dep != null)
                    && (!(dep is Microsoft.Windows.Controls.DataGridCell))
                    && !(dep is Microsoft.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                return; 
            }

            if (dep is Microsoft.Windows.Controls.Primitives.DataGridColumnHeader)
            {
                return; 
            }

            Microsoft.Windows.Controls.DataGridCell cell = dep as Microsoft.Windows.Controls.DataGridCell;

            if (_editingCell != null)
            {
                if (Object.Equals(cell, _editingCell))
                {
                    if (_count == 1)
                    {
                        cell.IsEditing = true;
                        _editingCell = cell;
                    }
                }
                else
                {
                    _editingCell = cell;
                    _count = 1;
                }
            }
            else
            {
                _editingCell = cell;
                _count = 1;
            }
        }

        /// <summary>
        /// Recomputes the view model's abnormal-flag state after each POV checkbox click.
        /// </summary>
        private void POVCheckBox_Click(object sender, RoutedEventArgs e)
        {
            NORVOTRO.ViewModel.POVViewModel vm = (NORVOTRO.ViewModel.POVViewModel)this.DataContext;
            vm.UpdateHasAbNormPVMs();
        }

        /// <summary>
        /// Background saved when a row is entered and restored when it is left; one field serves
        /// all rows, so it holds only the last entered row's brush.
        /// </summary>
        private System.Windows.Media.Brush _oldColor;

        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            var dataGridRow = e.Source as Microsoft.Windows.Controls.DataGridRow;
            if (dataGridRow != null)
            {
                // Hovering also moves keyboard focus to the row.
                dataGridRow.Focus();
                _oldColor = dataGridRow.Background;
                dataGridRow.Background = System.Windows.Media.Brushes.Cornsilk;
            }
        }

        private void Row_MouseLeave(object sender, MouseEventArgs e)
        {
            var dataGridRow = e.Source as Microsoft.Windows.Controls.DataGridRow;
            if (dataGridRow != null)
                dataGridRow.Background = _oldColor;
        }

        /// <summary>
        /// Recomputes the asthma-related flag each time a focus event reaches this handler.
        /// </summary>
        private void BaseDialogView_GotFocus(object sender, RoutedEventArgs e)
        {
            NORVOTRO.ViewModel.POVViewModel vm = (NORVOTRO.ViewModel.POVViewModel)this.DataContext;
            vm.UpdateHasAnyAsthmaRelated();
        }
    }
}
