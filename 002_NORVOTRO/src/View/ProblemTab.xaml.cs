/*
 * Adds two bindable dependency properties to a TabItem: a visibility flag that defaults to true
 * and a ProblemViewModel collection that defaults to null. The CLR wrappers only forward to
 * GetValue and SetValue, so bindings, styles and code setters all store into the same property
 * value.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NORVOTRO.ViewModel;

namespace NORVOTRO.View {
	/// <summary>
	/// This class extends the TabItem and to provide a two-way binding mechanism between the ProblemViewModel
	/// instance used to initialize the BEHIProviderView datacontext and the XAML controls. Its public properties
	/// use dependency properties that can be bound to in the subordinate XAML UI.
	/// </summary>
	public class ProblemTab : TabItem
	{

		public bool IsTabVisible
		{
			get { return (bool)GetValue(IsTabVisibleProperty); }
			set { SetValue(IsTabVisibleProperty, value); }
		}

		/// <summary>
		/// Registered with a default of true, so IsTabVisible reads true until something sets it.
		/// </summary>
		public static readonly DependencyProperty IsTabVisibleProperty =
			DependencyProperty.Register("IsTabVisible", typeof(bool), typeof(ProblemTab), new PropertyMetadata(true));

		public ObservableCollection<ProblemViewModel> ProblemCollection
		{
			get { return (ObservableCollection<ProblemViewModel>)GetValue(ProblemCollectionProperty); }
			set { SetValue(ProblemCollectionProperty, value); }
		}

		/// <summary>
		/// Defaults to null, so readers get null until a collection is assigned or bound.
		/// </summary>
		public static readonly DependencyProperty ProblemCollectionProperty =
			DependencyProperty.Register("ProblemCollection", typeof(ObservableCollection<ProblemViewModel>), typeof(ProblemTab), new PropertyMetadata(null));

	}
}
