#pragma warning disable 1591

namespace sydeLor.Views.Allergies {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// AdverseReactionEditView
    /// </summary>
    public partial class AdverseReactionEditView : FENLEVEL.Chameleon.Views.Dialogs.BaseDialogView, System.Windows.Markup.IComponentConnector {
        
        
        #line 75 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.TextBox TxtCausativeAgent;
        
        #line default
        #line hidden
        
        
        #line 78 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.Button SearchAllergyInfo;
        
        #line default
        #line hidden
        
        
        #line 97 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.TreeView DrugFilesTv;
        
        #line default
        #line hidden
        
        
        #line 148 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.ComboBox cmbNatureOfReaction;
        
        #line default
        #line hidden
        
        
        #line 205 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.ComboBox CmbEventCodes;
        
        #line default
        #line hidden
        
        
        #line 244 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.ComboBox CmbInformationSources;
        
        #line default
        #line hidden
        
        
        #line 278 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.TextBox TxtAvailable;
        
        #line default
        #line hidden
        
        
        #line 341 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.ListBox LstSymptoms;
        
        #line default
        #line hidden
        
        
        #line 407 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.ListBox LstSelectedSymptoms;
        
        #line default
        #line hidden
        
        
        #line 455 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.ComboBox cmbSymptomSource;
        
        #line default
        #line hidden
        
        
        #line 486 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal FENLEVEL.VC.Common.DateTimePicker DtPicker;
        
        #line default
        #line hidden
        
        
        #line 492 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.ComboBox cmbSymptomMonth;
        
        #line default
        #line hidden
        
        
        #line 611 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.Label LblComments;
        
        #line default
        #line hidden
        
        
        #line 615 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
        internal System.Windows.Controls.TextBox TxtComments;
        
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
            System.Uri resourceLocater = new System.Uri("/SYDELOR;component/views/allergies/adversereactioneditview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId="System.Delegate.CreateDelegate(System.Type,System.Object,System.String)")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.TxtCausativeAgent = ((System.Windows.Controls.TextBox)(target));
            return;
            case 2:
            this.SearchAllergyInfo = ((System.Windows.Controls.Button)(target));
            return;
            case 3:
            this.DrugFilesTv = ((System.Windows.Controls.TreeView)(target));
            return;
            case 4:
            this.cmbNatureOfReaction = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 5:
            this.CmbEventCodes = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 6:
            this.CmbInformationSources = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 7:
            this.TxtAvailable = ((System.Windows.Controls.TextBox)(target));
            return;
            case 8:
            this.LstSymptoms = ((System.Windows.Controls.ListBox)(target));
            
            #line 341 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
            this.LstSymptoms.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.AddSymptom_Click);
            
            #line default
            #line hidden
            
            #line 353 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
            this.LstSymptoms.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.LstSymptoms_SelectionChanged);
            
            #line default
            #line hidden
            
            #line 354 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
            this.LstSymptoms.AddHandler(System.Windows.Controls.ScrollViewer.ScrollChangedEvent, new System.Windows.Controls.ScrollChangedEventHandler(this.LstSymptoms_ScrollChanged));
            
            #line default
            #line hidden
            return;
            case 9:
            this.LstSelectedSymptoms = ((System.Windows.Controls.ListBox)(target));
            
            #line 407 "..\..\..\..\wpf\views\allergies\AdverseReactionEditView.xaml"
            this.LstSelectedSymptoms.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.RemoveSymptom_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.cmbSymptomSource = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 11:
            this.DtPicker = ((FENLEVEL.VC.Common.DateTimePicker)(target));
            return;
            case 12:
            this.cmbSymptomMonth = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 13:
            this.LblComments = ((System.Windows.Controls.Label)(target));
            return;
            case 14:
            this.TxtComments = ((System.Windows.Controls.TextBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
