namespace RxNormSrv {
    using System.Diagnostics;
    using System.Web.Services;
    using System.Xml.Serialization;
    using System;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RxNormDBServiceSoapBinding", Namespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RxConceptGroup))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RxTermInfo))]
    public class DBManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback closeOperationCompleted;
        
        private System.Threading.SendOrPostCallback getDisplayTermsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRxNormVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUMLSVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpellingSuggestionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback findRxcuiByStringOperationCompleted;
        
        private System.Threading.SendOrPostCallback findRxcuiByString1OperationCompleted;
        
        private System.Threading.SendOrPostCallback findRxcuiByString2OperationCompleted;
        
        private System.Threading.SendOrPostCallback getProprietaryInformationOperationCompleted;
        
        private System.Threading.SendOrPostCallback findRxcuiByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback findRxcuiById1OperationCompleted;
        
        private System.Threading.SendOrPostCallback getRxConceptPropertiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRelatedByRelationshipOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRelatedByTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback getAllRelatedInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback getMultiIngredBrandOperationCompleted;
        
        private System.Threading.SendOrPostCallback getDrugsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getNDCsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getQuantityOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUNIIOperationCompleted;
        
        private System.Threading.SendOrPostCallback getStrengthOperationCompleted;
        
        private System.Threading.SendOrPostCallback getIdTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRelaTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getTermTypesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSplSetIdOperationCompleted;
        
        /// <remarks/>
        public event closeCompletedEventHandler closeCompleted;
        
        /// <remarks/>
        public event getDisplayTermsCompletedEventHandler getDisplayTermsCompleted;
        
        /// <remarks/>
        public event getRxNormVersionCompletedEventHandler getRxNormVersionCompleted;
        
        /// <remarks/>
        public event getUMLSVersionCompletedEventHandler getUMLSVersionCompleted;
        
        /// <remarks/>
        public event getSpellingSuggestionsCompletedEventHandler getSpellingSuggestionsCompleted;
        
        /// <remarks/>
        public event findRxcuiByStringCompletedEventHandler findRxcuiByStringCompleted;
        
        /// <remarks/>
        public event findRxcuiByString1CompletedEventHandler findRxcuiByString1Completed;
        
        /// <remarks/>
        public event findRxcuiByString2CompletedEventHandler findRxcuiByString2Completed;
        
        /// <remarks/>
        public event getProprietaryInformationCompletedEventHandler getProprietaryInformationCompleted;
        
        /// <remarks/>
        public event findRxcuiByIdCompletedEventHandler findRxcuiByIdCompleted;
        
        /// <remarks/>
        public event findRxcuiById1CompletedEventHandler findRxcuiById1Completed;
        
        /// <remarks/>
        public event getRxConceptPropertiesCompletedEventHandler getRxConceptPropertiesCompleted;
        
        /// <remarks/>
        public event getRelatedByRelationshipCompletedEventHandler getRelatedByRelationshipCompleted;
        
        /// <remarks/>
        public event getRelatedByTypeCompletedEventHandler getRelatedByTypeCompleted;
        
        /// <remarks/>
        public event getAllRelatedInfoCompletedEventHandler getAllRelatedInfoCompleted;
        
        /// <remarks/>
        public event getMultiIngredBrandCompletedEventHandler getMultiIngredBrandCompleted;
        
        /// <remarks/>
        public event getDrugsCompletedEventHandler getDrugsCompleted;
        
        /// <remarks/>
        public event getNDCsCompletedEventHandler getNDCsCompleted;
        
        /// <remarks/>
        public event getQuantityCompletedEventHandler getQuantityCompleted;
        
        /// <remarks/>
        public event getUNIICompletedEventHandler getUNIICompleted;
        
        /// <remarks/>
        public event getStrengthCompletedEventHandler getStrengthCompleted;
        
        /// <remarks/>
        public event getIdTypesCompletedEventHandler getIdTypesCompleted;
        
        /// <remarks/>
        public event getRelaTypesCompletedEventHandler getRelaTypesCompleted;
        
        /// <remarks/>
        public event getTermTypesCompletedEventHandler getTermTypesCompleted;
        
        /// <remarks/>
        public event getSplSetIdCompletedEventHandler getSplSetIdCompleted;
        
        /// <remarks/>
        public DBManagerService() {
            this.Url = "http://mor.nlm.nih.gov/axis/services/RxNormDBService";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        public void close() {
            this.Invoke("close", new object[0]);
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginclose(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("close", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public void Endclose(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void closeAsync() {
            this.closeAsync(null);
        }
        
        /// <remarks/>
        public void closeAsync(object userState) {
            if ((this.closeOperationCompleted == null)) {
                this.closeOperationCompleted = new System.Threading.SendOrPostCallback(this.OncloseOperationCompleted);
            }
            this.InvokeAsync("close", new object[0], this.closeOperationCompleted, userState);
        }
        
        private void OncloseOperationCompleted(object arg) {
            if ((this.closeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.closeCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getDisplayTermsReturn")]
        public string[] getDisplayTerms() {
            object[] results = this.Invoke("getDisplayTerms", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetDisplayTerms(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getDisplayTerms", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndgetDisplayTerms(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getDisplayTermsAsync() {
            this.getDisplayTermsAsync(null);
        }
        
        /// <remarks/>
        public void getDisplayTermsAsync(object userState) {
            if ((this.getDisplayTermsOperationCompleted == null)) {
                this.getDisplayTermsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDisplayTermsOperationCompleted);
            }
            this.InvokeAsync("getDisplayTerms", new object[0], this.getDisplayTermsOperationCompleted, userState);
        }
        
        private void OngetDisplayTermsOperationCompleted(object arg) {
            if ((this.getDisplayTermsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getDisplayTermsCompleted(this, new getDisplayTermsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRxNormVersionReturn")]
        public string getRxNormVersion() {
            object[] results = this.Invoke("getRxNormVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetRxNormVersion(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getRxNormVersion", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndgetRxNormVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getRxNormVersionAsync() {
            this.getRxNormVersionAsync(null);
        }
        
        /// <remarks/>
        public void getRxNormVersionAsync(object userState) {
            if ((this.getRxNormVersionOperationCompleted == null)) {
                this.getRxNormVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRxNormVersionOperationCompleted);
            }
            this.InvokeAsync("getRxNormVersion", new object[0], this.getRxNormVersionOperationCompleted, userState);
        }
        
        private void OngetRxNormVersionOperationCompleted(object arg) {
            if ((this.getRxNormVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRxNormVersionCompleted(this, new getRxNormVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUMLSVersionReturn")]
        public string getUMLSVersion() {
            object[] results = this.Invoke("getUMLSVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetUMLSVersion(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getUMLSVersion", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndgetUMLSVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getUMLSVersionAsync() {
            this.getUMLSVersionAsync(null);
        }
        
        /// <remarks/>
        public void getUMLSVersionAsync(object userState) {
            if ((this.getUMLSVersionOperationCompleted == null)) {
                this.getUMLSVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUMLSVersionOperationCompleted);
            }
            this.InvokeAsync("getUMLSVersion", new object[0], this.getUMLSVersionOperationCompleted, userState);
        }
        
        private void OngetUMLSVersionOperationCompleted(object arg) {
            if ((this.getUMLSVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUMLSVersionCompleted(this, new getUMLSVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpellingSuggestionsReturn")]
        public string[] getSpellingSuggestions(string term) {
            object[] results = this.Invoke("getSpellingSuggestions", new object[] {
                        term});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetSpellingSuggestions(string term, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getSpellingSuggestions", new object[] {
                        term}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndgetSpellingSuggestions(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpellingSuggestionsAsync(string term) {
            this.getSpellingSuggestionsAsync(term, null);
        }
        
        /// <remarks/>
        public void getSpellingSuggestionsAsync(string term, object userState) {
            if ((this.getSpellingSuggestionsOperationCompleted == null)) {
                this.getSpellingSuggestionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpellingSuggestionsOperationCompleted);
            }
            this.InvokeAsync("getSpellingSuggestions", new object[] {
                        term}, this.getSpellingSuggestionsOperationCompleted, userState);
        }
        
        private void OngetSpellingSuggestionsOperationCompleted(object arg) {
            if ((this.getSpellingSuggestionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpellingSuggestionsCompleted(this, new getSpellingSuggestionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("findRxcuiByStringReturn")]
        public string[] findRxcuiByString(string term) {
            object[] results = this.Invoke("findRxcuiByString", new object[] {
                        term});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginfindRxcuiByString(string term, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("findRxcuiByString", new object[] {
                        term}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndfindRxcuiByString(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void findRxcuiByStringAsync(string term) {
            this.findRxcuiByStringAsync(term, null);
        }
        
        /// <remarks/>
        public void findRxcuiByStringAsync(string term, object userState) {
            if ((this.findRxcuiByStringOperationCompleted == null)) {
                this.findRxcuiByStringOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindRxcuiByStringOperationCompleted);
            }
            this.InvokeAsync("findRxcuiByString", new object[] {
                        term}, this.findRxcuiByStringOperationCompleted, userState);
        }
        
        private void OnfindRxcuiByStringOperationCompleted(object arg) {
            if ((this.findRxcuiByStringCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findRxcuiByStringCompleted(this, new findRxcuiByStringCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="findRxcuiByString1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("findRxcuiByStringReturn")]
        public string[] findRxcuiByString(string term, string[] sources, int allSourcesFlag) {
            object[] results = this.Invoke("findRxcuiByString1", new object[] {
                        term,
                        sources,
                        allSourcesFlag});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginfindRxcuiByString1(string term, string[] sources, int allSourcesFlag, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("findRxcuiByString1", new object[] {
                        term,
                        sources,
                        allSourcesFlag}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndfindRxcuiByString1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void findRxcuiByString1Async(string term, string[] sources, int allSourcesFlag) {
            this.findRxcuiByString1Async(term, sources, allSourcesFlag, null);
        }
        
        /// <remarks/>
        public void findRxcuiByString1Async(string term, string[] sources, int allSourcesFlag, object userState) {
            if ((this.findRxcuiByString1OperationCompleted == null)) {
                this.findRxcuiByString1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindRxcuiByString1OperationCompleted);
            }
            this.InvokeAsync("findRxcuiByString1", new object[] {
                        term,
                        sources,
                        allSourcesFlag}, this.findRxcuiByString1OperationCompleted, userState);
        }
        
        private void OnfindRxcuiByString1OperationCompleted(object arg) {
            if ((this.findRxcuiByString1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findRxcuiByString1Completed(this, new findRxcuiByString1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="findRxcuiByString2")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("findRxcuiByStringReturn")]
        public string[] findRxcuiByString(string term, string[] sources, int allSourcesFlag, int matchType) {
            object[] results = this.Invoke("findRxcuiByString2", new object[] {
                        term,
                        sources,
                        allSourcesFlag,
                        matchType});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginfindRxcuiByString2(string term, string[] sources, int allSourcesFlag, int matchType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("findRxcuiByString2", new object[] {
                        term,
                        sources,
                        allSourcesFlag,
                        matchType}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndfindRxcuiByString2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void findRxcuiByString2Async(string term, string[] sources, int allSourcesFlag, int matchType) {
            this.findRxcuiByString2Async(term, sources, allSourcesFlag, matchType, null);
        }
        
        /// <remarks/>
        public void findRxcuiByString2Async(string term, string[] sources, int allSourcesFlag, int matchType, object userState) {
            if ((this.findRxcuiByString2OperationCompleted == null)) {
                this.findRxcuiByString2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindRxcuiByString2OperationCompleted);
            }
            this.InvokeAsync("findRxcuiByString2", new object[] {
                        term,
                        sources,
                        allSourcesFlag,
                        matchType}, this.findRxcuiByString2OperationCompleted, userState);
        }
        
        private void OnfindRxcuiByString2OperationCompleted(object arg) {
            if ((this.findRxcuiByString2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findRxcuiByString2Completed(this, new findRxcuiByString2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getProprietaryInformationReturn")]
        public RxTermInfo[] getProprietaryInformation(string rxcui, string[] sources, string proxyTicket) {
            object[] results = this.Invoke("getProprietaryInformation", new object[] {
                        rxcui,
                        sources,
                        proxyTicket});
            return ((RxTermInfo[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetProprietaryInformation(string rxcui, string[] sources, string proxyTicket, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getProprietaryInformation", new object[] {
                        rxcui,
                        sources,
                        proxyTicket}, callback, asyncState);
        }
        
        /// <remarks/>
        public RxTermInfo[] EndgetProprietaryInformation(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RxTermInfo[])(results[0]));
        }
        
        /// <remarks/>
        public void getProprietaryInformationAsync(string rxcui, string[] sources, string proxyTicket) {
            this.getProprietaryInformationAsync(rxcui, sources, proxyTicket, null);
        }
        
        /// <remarks/>
        public void getProprietaryInformationAsync(string rxcui, string[] sources, string proxyTicket, object userState) {
            if ((this.getProprietaryInformationOperationCompleted == null)) {
                this.getProprietaryInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetProprietaryInformationOperationCompleted);
            }
            this.InvokeAsync("getProprietaryInformation", new object[] {
                        rxcui,
                        sources,
                        proxyTicket}, this.getProprietaryInformationOperationCompleted, userState);
        }
        
        private void OngetProprietaryInformationOperationCompleted(object arg) {
            if ((this.getProprietaryInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getProprietaryInformationCompleted(this, new getProprietaryInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("findRxcuiByIdReturn")]
        public string[] findRxcuiById(string idType, string id) {
            object[] results = this.Invoke("findRxcuiById", new object[] {
                        idType,
                        id});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginfindRxcuiById(string idType, string id, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("findRxcuiById", new object[] {
                        idType,
                        id}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndfindRxcuiById(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void findRxcuiByIdAsync(string idType, string id) {
            this.findRxcuiByIdAsync(idType, id, null);
        }
        
        /// <remarks/>
        public void findRxcuiByIdAsync(string idType, string id, object userState) {
            if ((this.findRxcuiByIdOperationCompleted == null)) {
                this.findRxcuiByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindRxcuiByIdOperationCompleted);
            }
            this.InvokeAsync("findRxcuiById", new object[] {
                        idType,
                        id}, this.findRxcuiByIdOperationCompleted, userState);
        }
        
        private void OnfindRxcuiByIdOperationCompleted(object arg) {
            if ((this.findRxcuiByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findRxcuiByIdCompleted(this, new findRxcuiByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName = "findRxcuiById1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("findRxcuiByIdReturn")]
        public string[] findRxcuiById(string idType, string id, int allSourcesFlag) {
            object[] results = this.Invoke("findRxcuiById1", new object[] {
                        idType,
                        id,
                        allSourcesFlag});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginfindRxcuiById1(string idType, string id, int allSourcesFlag, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("findRxcuiById1", new object[] {
                        idType,
                        id,
                        allSourcesFlag}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndfindRxcuiById1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void findRxcuiById1Async(string idType, string id, int allSourcesFlag) {
            this.findRxcuiById1Async(idType, id, allSourcesFlag, null);
        }
        
        /// <remarks/>
        public void findRxcuiById1Async(string idType, string id, int allSourcesFlag, object userState) {
            if ((this.findRxcuiById1OperationCompleted == null)) {
                this.findRxcuiById1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindRxcuiById1OperationCompleted);
            }
            this.InvokeAsync("findRxcuiById1", new object[] {
                        idType,
                        id,
                        allSourcesFlag}, this.findRxcuiById1OperationCompleted, userState);
        }
        
        private void OnfindRxcuiById1OperationCompleted(object arg) {
            if ((this.findRxcuiById1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findRxcuiById1Completed(this, new findRxcuiById1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRxConceptPropertiesReturn")]
        public RxConcept getRxConceptProperties(string rxcui) {
            object[] results = this.Invoke("getRxConceptProperties", new object[] {
                        rxcui});
            return ((RxConcept)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetRxConceptProperties(string rxcui, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getRxConceptProperties", new object[] {
                        rxcui}, callback, asyncState);
        }
        
        /// <remarks/>
        public RxConcept EndgetRxConceptProperties(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RxConcept)(results[0]));
        }
        
        /// <remarks/>
        public void getRxConceptPropertiesAsync(string rxcui) {
            this.getRxConceptPropertiesAsync(rxcui, null);
        }
        
        /// <remarks/>
        public void getRxConceptPropertiesAsync(string rxcui, object userState) {
            if ((this.getRxConceptPropertiesOperationCompleted == null)) {
                this.getRxConceptPropertiesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRxConceptPropertiesOperationCompleted);
            }
            this.InvokeAsync("getRxConceptProperties", new object[] {
                        rxcui}, this.getRxConceptPropertiesOperationCompleted, userState);
        }
        
        private void OngetRxConceptPropertiesOperationCompleted(object arg) {
            if ((this.getRxConceptPropertiesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRxConceptPropertiesCompleted(this, new getRxConceptPropertiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRelatedByRelationshipReturn")]
        public RxConceptGroup[] getRelatedByRelationship(string rxcui, string[] rela_list) {
            object[] results = this.Invoke("getRelatedByRelationship", new object[] {
                        rxcui,
                        rela_list});
            return ((RxConceptGroup[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetRelatedByRelationship(string rxcui, string[] rela_list, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getRelatedByRelationship", new object[] {
                        rxcui,
                        rela_list}, callback, asyncState);
        }
        
        /// <remarks/>
        public RxConceptGroup[] EndgetRelatedByRelationship(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RxConceptGroup[])(results[0]));
        }
        
        /// <remarks/>
        public void getRelatedByRelationshipAsync(string rxcui, string[] rela_list) {
            this.getRelatedByRelationshipAsync(rxcui, rela_list, null);
        }
        
        /// <remarks/>
        public void getRelatedByRelationshipAsync(string rxcui, string[] rela_list, object userState) {
            if ((this.getRelatedByRelationshipOperationCompleted == null)) {
                this.getRelatedByRelationshipOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRelatedByRelationshipOperationCompleted);
            }
            this.InvokeAsync("getRelatedByRelationship", new object[] {
                        rxcui,
                        rela_list}, this.getRelatedByRelationshipOperationCompleted, userState);
        }
        
        private void OngetRelatedByRelationshipOperationCompleted(object arg) {
            if ((this.getRelatedByRelationshipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRelatedByRelationshipCompleted(this, new getRelatedByRelationshipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRelatedByTypeReturn")]
        public RxConceptGroup[] getRelatedByType(string rxcui, string[] termType_list) {
            object[] results = this.Invoke("getRelatedByType", new object[] {
                        rxcui,
                        termType_list});
            return ((RxConceptGroup[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetRelatedByType(string rxcui, string[] termType_list, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getRelatedByType", new object[] {
                        rxcui,
                        termType_list}, callback, asyncState);
        }
        
        /// <remarks/>
        public RxConceptGroup[] EndgetRelatedByType(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RxConceptGroup[])(results[0]));
        }
        
        /// <remarks/>
        public void getRelatedByTypeAsync(string rxcui, string[] termType_list) {
            this.getRelatedByTypeAsync(rxcui, termType_list, null);
        }
        
        /// <remarks/>
        public void getRelatedByTypeAsync(string rxcui, string[] termType_list, object userState) {
            if ((this.getRelatedByTypeOperationCompleted == null)) {
                this.getRelatedByTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRelatedByTypeOperationCompleted);
            }
            this.InvokeAsync("getRelatedByType", new object[] {
                        rxcui,
                        termType_list}, this.getRelatedByTypeOperationCompleted, userState);
        }
        
        private void OngetRelatedByTypeOperationCompleted(object arg) {
            if ((this.getRelatedByTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRelatedByTypeCompleted(this, new getRelatedByTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllRelatedInfoReturn")]
        public RxConceptGroup[] getAllRelatedInfo(string rxcui) {
            object[] results = this.Invoke("getAllRelatedInfo", new object[] {
                        rxcui});
            return ((RxConceptGroup[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetAllRelatedInfo(string rxcui, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getAllRelatedInfo", new object[] {
                        rxcui}, callback, asyncState);
        }
        
        /// <remarks/>
        public RxConceptGroup[] EndgetAllRelatedInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RxConceptGroup[])(results[0]));
        }
        
        /// <remarks/>
        public void getAllRelatedInfoAsync(string rxcui) {
            this.getAllRelatedInfoAsync(rxcui, null);
        }
        
        /// <remarks/>
        public void getAllRelatedInfoAsync(string rxcui, object userState) {
            if ((this.getAllRelatedInfoOperationCompleted == null)) {
                this.getAllRelatedInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAllRelatedInfoOperationCompleted);
            }
            this.InvokeAsync("getAllRelatedInfo", new object[] {
                        rxcui}, this.getAllRelatedInfoOperationCompleted, userState);
        }
        
        private void OngetAllRelatedInfoOperationCompleted(object arg) {
            if ((this.getAllRelatedInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAllRelatedInfoCompleted(this, new getAllRelatedInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getMultiIngredBrandReturn")]
        public RxConcept[] getMultiIngredBrand(string[] ids) {
            object[] results = this.Invoke("getMultiIngredBrand", new object[] {
                        ids});
            return ((RxConcept[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetMultiIngredBrand(string[] ids, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getMultiIngredBrand", new object[] {
                        ids}, callback, asyncState);
        }
        
        /// <remarks/>
        public RxConcept[] EndgetMultiIngredBrand(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RxConcept[])(results[0]));
        }
        
        /// <remarks/>
        public void getMultiIngredBrandAsync(string[] ids) {
            this.getMultiIngredBrandAsync(ids, null);
        }
        
        /// <remarks/>
        public void getMultiIngredBrandAsync(string[] ids, object userState) {
            if ((this.getMultiIngredBrandOperationCompleted == null)) {
                this.getMultiIngredBrandOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetMultiIngredBrandOperationCompleted);
            }
            this.InvokeAsync("getMultiIngredBrand", new object[] {
                        ids}, this.getMultiIngredBrandOperationCompleted, userState);
        }
        
        private void OngetMultiIngredBrandOperationCompleted(object arg) {
            if ((this.getMultiIngredBrandCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getMultiIngredBrandCompleted(this, new getMultiIngredBrandCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getDrugsReturn")]
        public RxConceptGroup[] getDrugs(string name) {
            object[] results = this.Invoke("getDrugs", new object[] {
                        name});
            return ((RxConceptGroup[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetDrugs(string name, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getDrugs", new object[] {
                        name}, callback, asyncState);
        }
        
        /// <remarks/>
        public RxConceptGroup[] EndgetDrugs(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RxConceptGroup[])(results[0]));
        }
        
        /// <remarks/>
        public void getDrugsAsync(string name) {
            this.getDrugsAsync(name, null);
        }
        
        /// <remarks/>
        public void getDrugsAsync(string name, object userState) {
            if ((this.getDrugsOperationCompleted == null)) {
                this.getDrugsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDrugsOperationCompleted);
            }
            this.InvokeAsync("getDrugs", new object[] {
                        name}, this.getDrugsOperationCompleted, userState);
        }
        
        private void OngetDrugsOperationCompleted(object arg) {
            if ((this.getDrugsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getDrugsCompleted(this, new getDrugsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getNDCsReturn")]
        public string[] getNDCs(string rxcui) {
            object[] results = this.Invoke("getNDCs", new object[] {
                        rxcui});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetNDCs(string rxcui, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getNDCs", new object[] {
                        rxcui}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndgetNDCs(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getNDCsAsync(string rxcui) {
            this.getNDCsAsync(rxcui, null);
        }
        
        /// <remarks/>
        public void getNDCsAsync(string rxcui, object userState) {
            if ((this.getNDCsOperationCompleted == null)) {
                this.getNDCsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetNDCsOperationCompleted);
            }
            this.InvokeAsync("getNDCs", new object[] {
                        rxcui}, this.getNDCsOperationCompleted, userState);
        }
        
        private void OngetNDCsOperationCompleted(object arg) {
            if ((this.getNDCsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getNDCsCompleted(this, new getNDCsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getQuantityReturn")]
        public string getQuantity(string rxcui) {
            object[] results = this.Invoke("getQuantity", new object[] {
                        rxcui});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetQuantity(string rxcui, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getQuantity", new object[] {
                        rxcui}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndgetQuantity(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getQuantityAsync(string rxcui) {
            this.getQuantityAsync(rxcui, null);
        }
        
        /// <remarks/>
        public void getQuantityAsync(string rxcui, object userState) {
            if ((this.getQuantityOperationCompleted == null)) {
                this.getQuantityOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetQuantityOperationCompleted);
            }
            this.InvokeAsync("getQuantity", new object[] {
                        rxcui}, this.getQuantityOperationCompleted, userState);
        }
        
        private void OngetQuantityOperationCompleted(object arg) {
            if ((this.getQuantityCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getQuantityCompleted(this, new getQuantityCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUNIIReturn")]
        public string getUNII(string rxcui) {
            object[] results = this.Invoke("getUNII", new object[] {
                        rxcui});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetUNII(string rxcui, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getUNII", new object[] {
                        rxcui}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndgetUNII(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getUNIIAsync(string rxcui) {
            this.getUNIIAsync(rxcui, null);
        }
        
        /// <remarks/>
        public void getUNIIAsync(string rxcui, object userState) {
            if ((this.getUNIIOperationCompleted == null)) {
                this.getUNIIOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUNIIOperationCompleted);
            }
            this.InvokeAsync("getUNII", new object[] {
                        rxcui}, this.getUNIIOperationCompleted, userState);
        }
        
        private void OngetUNIIOperationCompleted(object arg) {
            if ((this.getUNIICompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUNIICompleted(this, new getUNIICompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getStrengthReturn")]
        public string getStrength(string rxcui) {
            object[] results = this.Invoke("getStrength", new object[] {
                        rxcui});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetStrength(string rxcui, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getStrength", new object[] {
                        rxcui}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndgetStrength(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getStrengthAsync(string rxcui) {
            this.getStrengthAsync(rxcui, null);
        }
        
        /// <remarks/>
        public void getStrengthAsync(string rxcui, object userState) {
            if ((this.getStrengthOperationCompleted == null)) {
                this.getStrengthOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetStrengthOperationCompleted);
            }
            this.InvokeAsync("getStrength", new object[] {
                        rxcui}, this.getStrengthOperationCompleted, userState);
        }
        
        private void OngetStrengthOperationCompleted(object arg) {
            if ((this.getStrengthCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getStrengthCompleted(this, new getStrengthCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getIdTypesReturn")]
        public string[] getIdTypes() {
            object[] results = this.Invoke("getIdTypes", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetIdTypes(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getIdTypes", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndgetIdTypes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getIdTypesAsync() {
            this.getIdTypesAsync(null);
        }
        
        /// <remarks/>
        public void getIdTypesAsync(object userState) {
            if ((this.getIdTypesOperationCompleted == null)) {
                this.getIdTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetIdTypesOperationCompleted);
            }
            this.InvokeAsync("getIdTypes", new object[0], this.getIdTypesOperationCompleted, userState);
        }
        
        private void OngetIdTypesOperationCompleted(object arg) {
            if ((this.getIdTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getIdTypesCompleted(this, new getIdTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRelaTypesReturn")]
        public string[] getRelaTypes() {
            object[] results = this.Invoke("getRelaTypes", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetRelaTypes(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getRelaTypes", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndgetRelaTypes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getRelaTypesAsync() {
            this.getRelaTypesAsync(null);
        }
        
        /// <remarks/>
        public void getRelaTypesAsync(object userState) {
            if ((this.getRelaTypesOperationCompleted == null)) {
                this.getRelaTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRelaTypesOperationCompleted);
            }
            this.InvokeAsync("getRelaTypes", new object[0], this.getRelaTypesOperationCompleted, userState);
        }
        
        private void OngetRelaTypesOperationCompleted(object arg) {
            if ((this.getRelaTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRelaTypesCompleted(this, new getRelaTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getTermTypesReturn")]
        public string[] getTermTypes() {
            object[] results = this.Invoke("getTermTypes", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetTermTypes(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getTermTypes", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndgetTermTypes(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getTermTypesAsync() {
            this.getTermTypesAsync(null);
        }
        
        /// <remarks/>
        public void getTermTypesAsync(object userState) {
            if ((this.getTermTypesOperationCompleted == null)) {
                this.getTermTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTermTypesOperationCompleted);
            }
            this.InvokeAsync("getTermTypes", new object[0], this.getTermTypesOperationCompleted, userState);
        }
        
        private void OngetTermTypesOperationCompleted(object arg) {
            if ((this.getTermTypesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getTermTypesCompleted(this, new getTermTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://db.rxnorm.nlm.nih.gov", ResponseNamespace="http://mor.nlm.nih.gov/axis/services/RxNormDBService")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSplSetIdReturn")]
        public string[] getSplSetId(string rxcui) {
            object[] results = this.Invoke("getSplSetId", new object[] {
                        rxcui});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetSplSetId(string rxcui, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getSplSetId", new object[] {
                        rxcui}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndgetSplSetId(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getSplSetIdAsync(string rxcui) {
            this.getSplSetIdAsync(rxcui, null);
        }
        
        /// <remarks/>
        public void getSplSetIdAsync(string rxcui, object userState) {
            if ((this.getSplSetIdOperationCompleted == null)) {
                this.getSplSetIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSplSetIdOperationCompleted);
            }
            this.InvokeAsync("getSplSetId", new object[] {
                        rxcui}, this.getSplSetIdOperationCompleted, userState);
        }
        
        private void OngetSplSetIdOperationCompleted(object arg) {
            if ((this.getSplSetIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSplSetIdCompleted(this, new getSplSetIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
