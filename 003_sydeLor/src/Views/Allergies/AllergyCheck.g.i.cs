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
    /// AllergyCheck
    /// </summary>
    public partial class AllergyCheck : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 59 "..\..\..\..\WPF\Views\Allergies\AllergyCheck.xaml"
        internal System.Windows.Controls.ListBox AllergyIssues;
        
        #line default
        #line hidden
        
        
        #line 68 "..\..\..\..\WPF\Views\Allergies\AllergyCheck.xaml"
        internal System.Windows.Controls.Button BtnOk;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\..\..\WPF\Views\Allergies\AllergyCheck.xaml"
        internal System.Windows.Controls.Button BtnCancel;
        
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
            System.Uri resourceLocater = new System.Uri("/sydeLor;component/views/allergies/allergycheck.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\WPF\Views\Allergies\AllergyCheck.xaml"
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
            
            #line 7 "..\..\..\..\WPF\Views\Allergies\AllergyCheck.xaml"
            ((sydeLor.Views.Allergies.AllergyCheck)(target)).Loaded += new System.Windows.RoutedEventHandler(this.AllergyCheck_Loaded);
            
            #line default
            #line hidden
            break;
            case 2:
            this.AllergyIssues = ((System.Windows.Controls.ListBox)(target));
            break;
            case 3:
            this.BtnOk = ((System.Windows.Controls.Button)(target));
            
            #line 68 "..\..\..\..\WPF\Views\Allergies\AllergyCheck.xaml"
            this.BtnOk.Click += new System.Windows.RoutedEventHandler(this.btnOK_Click);
            
            #line default
            #line hidden
            break;
            case 4:
            this.BtnCancel = ((System.Windows.Controls.Button)(target));
            
            #line 75 "..\..\..\..\WPF\Views\Allergies\AllergyCheck.xaml"
            this.BtnCancel.Click += new System.Windows.RoutedEventHandler(this.btnCancel_Click);
            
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
