/*
 * Code-behind for a dialog that edits a problem's text columns and its education topics. On load
 * it fills three context menus with templates fetched by category, and each template item runs the
 * view model's TemplateSelectionCommand. After rendering, it links each education list item to its
 * checkbox, checks the topics the problem already has, and holds one record per topic. Checkbox
 * clicks then add or remove those records on the problem and rebuild the summary list, so they
 * rely on the maps that ContentRendered fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.ViewModel;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for CVGView.xaml
    /// </summary>
    public partial class CVGView : BaseDialogView
    {
        /// <summary>
        /// Taken from DataContext in both Loaded and ContentRendered, so either handler can run
        /// first.
        /// </summary>
        private CVGViewModel _vm;
        /// <summary>
        /// Keyed by upper-cased topic, matching how checkbox content is compared everywhere else.
        /// </summary>
        private readonly Dictionary<string, System.Windows.Controls.CheckBox> _eduCheckBoxes = new Dictionary<string, CheckBox>();
        /// <summary>
        /// Per topic, holds the problem's existing record, or a new record with IEN 0 when the
        /// problem lacks that topic.
        /// </summary>
        private readonly Dictionary<string, EducationRecord> _educationValues = new Dictionary<string, EducationRecord>();

        public CVGView()
        {
            InitializeComponent();
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            _vm = (CVGViewModel)DataContext;
            var templates = ProblemRepos.GetTemplates("VISIT");
            LoadContextMenu(VIContext, templates);
            var gntemplates = ProblemRepos.GetTemplates("GOAL");
            LoadContextMenu(GNContext, gntemplates);
            var cptemplates = ProblemRepos.GetTemplates("CARE");
            LoadContextMenu(CPContext, cptemplates);
        }

        /// <summary>
        /// Adds an uncommanded "Templates" heading first, then one item per template, then an
        /// uncommanded "Cancel" item last.
        /// </summary>
        private void LoadContextMenu(ContextMenu contextMenu, List<string> templates)
        {
            var w = this.Background;
            var cat = new MenuItem() { Header = "Templates", Background = w };
            contextMenu.Items.Add(cat);
            foreach (var template in templates)
            {
                try
                {
                    // The parameter appends "^" plus the menu name's first two letters, so a menu
                    // named "VIContext" turns template "t" into "t^VI", telling the command which
                    // column to fill.
                    var menuItem = new MenuItem() { DataContext = _vm, CommandParameter = template + "^" + contextMenu.Name.Substring(0, 2), Header = template.Piece("^", 2), Icon = new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/NORVOTRO;component/Images/List.ico")), Width = 15, Height = 25 } };
                    menuItem.SetBinding(MenuItem.CommandProperty, new System.Windows.Data.Binding("TemplateSelectionCommand"));
                    contextMenu.Items.Add(menuItem);
                }
                catch (Exception ex)
                {
                    // A failure for one template shows a message and skips only that item; the
                    // loop continues.
                    MessageBox.Show(ex.Message, "Load Context Menu error");
                }
            }

            var menuItem_cancel = new MenuItem() { Header = "Cancel", Background = w };
            contextMenu.Items.Add(menuItem_cancel);
        }

        /// <summary>
        /// Searches every realized container and returns the last checkbox whose content matches
        /// the topic case-insensitively. If none matches, it returns a new, unattached CheckBox.
        /// Containers exist only after rendering, which is why ContentRendered calls this.
        /// </summary>
        private CheckBox GetParticularEducationCheckBox(EducationRecord er)
        {
            var cb = new CheckBox();
            foreach (EducationRecord item in LbEducation.Items)
            {
                var lbItem = (ListBoxItem)LbEducation.ItemContainerGenerator.ContainerFromItem(item);
                var cp = FindVisualChild<ContentPresenter>(lbItem);
                var dataTemplate = cp.ContentTemplate;
                var chkCR = (CheckBox)dataTemplate.FindName("EducationCheckBox", cp);
                if (chkCR.Content.ToString().ToUpper() == er.Topic.ToUpper())
                    cb = chkCR;
            }
            return cb;
        }

        private void BaseDialogView_ContentRendered(object sender, EventArgs e)
        {
            _vm = (CVGViewModel)DataContext;
            // Dictionary.Add throws if two items share a topic ignoring case.
            foreach (EducationRecord item in LbEducation.Items)
                _eduCheckBoxes.Add(item.Topic.ToUpper(), GetParticularEducationCheckBox(item));

            foreach (var edCheckBox in _eduCheckBoxes.Values)
            {
                var topic = edCheckBox.Content.ToString().ToUpper();
                // Topics already on the problem are checked, and their existing record is stored
                // so a later uncheck can delete it by IEN.
                if (_vm.Problem.Educations.Select(ed => ed.Topic.ToUpper()).Contains(topic))
                {
                    _educationValues.Add(topic, _vm.Problem.Educations.FirstOrDefault(ed => ed.Topic.ToUpper() == topic));
                    edCheckBox.IsChecked = true;
                }
            }
            _vm.ProblemHasEducations = _vm.Problem.Educations.Count > 0;
            foreach (EducationRecord item in LbEducation.Items)
            {
                var top = item.Topic.ToUpper();
                // Every remaining topic gets a fresh record, so the click handler's indexer finds
                // a key for every listed topic.
                if (!_educationValues.Select(ev => ev.Key).Contains(top))
                {
                    var newEd = new EducationRecord { Topic = top, IEN = 0 };
                    _educationValues.Add(top, newEd);
                }
            }
            // Focuses the column the dialog was opened for and puts the caret at the end; any
            // other value leaves focus alone.
            switch (_vm.SelectedColumn)
            {
                case "GN":
                    TxtGN.Focus();
                    TxtGN.CaretIndex = TxtGN.Text.Length;
                    break;
                case "CP":
                    TxtCP.Focus();
                    TxtCP.CaretIndex = TxtCP.Text.Length;
                    break;
                case "VI":
                    TxtVI.Focus();
                    TxtVI.CaretIndex = TxtVI.Text.Length;
                    break;
                case "OB":
                    TxtOB.Focus();
                    TxtOB.CaretIndex = TxtOB.Text.Length;
                    break;
            }
        }

        /// <summary>
        /// Depth-first search that returns the first match in pre-order, or null when the subtree
        /// has none.
        /// </summary>
        private TChildItem FindVisualChild<TChildItem>(DependencyObject obj)
            where TChildItem : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is TChildItem)
                    return (TChildItem)child;

                var childOfChild = FindVisualChild<TChildItem>(child);

                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var selections = LbEducation.SelectedItems;
            CbGrid.Visibility = selections.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            // Passes the list box's current selection to the view model on every click.
            _vm.SelectedEdSubtopics = LbEducation.SelectedItems.Cast<EducationRecord>().ToList();
            var cb = (CheckBox)sender;
            if (cb == null)
                return;
            var newKey = cb.Content.ToString().ToUpper();
            // On check, adds the stored record only if the problem lacks that topic, so repeated
            // clicks never duplicate it.
            if (cb.IsChecked != null && (cb.IsChecked.Value && _educationValues.Count > 0)) // Checkbox selected
            {
                if (!_vm.Problem.Educations.Select(ed => ed.Topic.ToUpper()).Contains(newKey))
                    _vm.Problem.Educations.Add(_educationValues[newKey]);
            }

            // On uncheck, removes the first matching record; a record with nonzero IEN was saved
            // before, so it is also deleted through the repository.
            if (cb.IsChecked != null && (!cb.IsChecked.Value && _educationValues.Count > 0)) // Checkbox de-selected
            {
                _vm.Problem.Educations.Remove(_vm.Problem.Educations.FirstOrDefault(ed => ed.Topic.ToUpper() == newKey));
                if (_educationValues[newKey].IEN != 0)
                    ProblemRepos.DeleteVisitEducation(_educationValues[newKey]);
            }
            CbGrid.Visibility = _vm.Problem.Educations.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // ItemsSource is cleared first because Items cannot be modified while ItemsSource is
            // set.
            EducationListView.ItemsSource = null;
            EducationListView.Items.Clear();
            foreach (var ed in _vm.Problem.Educations)
                EducationListView.Items.Add("Had " + ed.NormalizedTopic + " Education.");

        }

        private void VIText_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        private void OBText_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        private void GNText_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        private void CPText_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void EducationDuration_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text containing a non-digit, so "7" is accepted and "7a" or "-" is
            // rejected.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void btnVI_Click(object sender, RoutedEventArgs e)
        {
            // The menu is placed relative to the whole dialog, not the clicked button.
            VIContext.PlacementTarget = this;
            VIContext.IsOpen = true;
        }

        private void btnGN_Click(object sender, RoutedEventArgs e)
        {
            GNContext.PlacementTarget = this;
            GNContext.IsOpen = true;
        }

        private void btnCP_Click(object sender, RoutedEventArgs e)
        {
            CPContext.PlacementTarget = this;
            CPContext.IsOpen = true;
        }
    }
}
