#pragma warning disable 1591

namespace sydeLor.Views.Allergies {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// AllergyDeleteView
    /// </summary>
    public partial class AllergyDeleteView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 79 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
        internal System.Windows.Controls.TextBlock TxtCausativeAgent;
        
        #line default
        #line hidden
        
        
        #line 99 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
        internal System.Windows.Controls.RadioButton Duplicate;
        
        #line default
        #line hidden
        
        
        #line 104 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
        internal System.Windows.Controls.RadioButton EnteredInError;
        
        #line default
        #line hidden
        
        
        #line 109 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
        internal System.Windows.Controls.RadioButton Other;
        
        #line default
        #line hidden
        
        
        #line 118 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
        internal System.Windows.Controls.TextBox TxtOther;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/sydeLor;component/views/allergies/allergydeleteview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId="System.Delegate.CreateDelegate(System.Type,System.Object,System.String)")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 7 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
            ((sydeLor.Views.Allergies.AllergyDeleteView)(target)).Loaded += new System.Windows.RoutedEventHandler(this.AllergyDelete_Loaded);
            
            #line default
            #line hidden
            break;
            case 2:
            this.TxtCausativeAgent = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 3:
            this.Duplicate = ((System.Windows.Controls.RadioButton)(target));
            break;
            case 4:
            this.EnteredInError = ((System.Windows.Controls.RadioButton)(target));
            break;
            case 5:
            this.Other = ((System.Windows.Controls.RadioButton)(target));
            break;
            case 6:
            this.TxtOther = ((System.Windows.Controls.TextBox)(target));
            break;
            case 7:
            
            #line 146 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OK_Click);
            
            #line default
            #line hidden
            break;
            case 8:
            
            #line 155 "..\..\..\..\WPF\Views\Allergies\AllergyDeleteView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Cancel_Click);
            
            #line default
            #line hidden
            break;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}

#pragma warning restore 1591
