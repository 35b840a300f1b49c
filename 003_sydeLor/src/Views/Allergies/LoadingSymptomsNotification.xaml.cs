/*
 * Small window showing symptom loading progress. It follows the static
 * AllergyRpcCalls.OnSignsAndSymptomsUpdated event, showing the loaded count until an update
 * reports Done, then closes.
 */
using System.Windows;
using sydeLor.Service;

namespace sydeLor.Views.Allergies
{
    /// <summary>
    /// Interaction logic for LoadingSymptomsNotification.xaml
    /// </summary>
    public partial class LoadingSymptomsNotification
    {
        public LoadingSymptomsNotification()
        {
            InitializeComponent();
            this.Loaded += LoadingSymptomsNotification_Loaded;

            AllergyRpcCalls.OnSignsAndSymptomsUpdated += AllergyRpcCalls_OnSignsAndSymptomsUpdated;
            this.Closed += (s, args) => AllergyRpcCalls.OnSignsAndSymptomsUpdated -= AllergyRpcCalls_OnSignsAndSymptomsUpdated;
        }

        private void AllergyRpcCalls_OnSignsAndSymptomsUpdated(object sender, SignsSymptomsUpdatedEventArgs e)
        {
            // The update comes on the background RPC thread: the window changes on its own.
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(() => AllergyRpcCalls_OnSignsAndSymptomsUpdated(sender, e));
            else if (e.Done)
            {
                Close();
                return;
            }
            else
                txbLoadMessage.Text = string.Format("Loaded {0} Symptoms", e.LoadedCount);
        }

        /// <summary>
        /// Closes at once when loading already finished before the window was shown, since no later
        /// Done update would close it.
        /// </summary>
        private void LoadingSymptomsNotification_Loaded(object sender, RoutedEventArgs e)
        {
            if (AllergyRpcCalls.IsInitialized)
                Close();
        }
    }
}
