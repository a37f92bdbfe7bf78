using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Magellan.Client.localhost {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="http://dri-wefa.com/")]
    public class Service : Microsoft.Web.Services2.WebServicesClientProtocol {

        private System.Threading.SendOrPostCallback EntryPoint31OperationCompleted;
        
        private System.Threading.SendOrPostCallback SelfTestOperationCompleted;
        
        private System.Threading.SendOrPostCallback EntryPointOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public Service() {
            this.Url = "http://localhost:2996/DI.WebService/Service.asmx";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        protected override System.Net.WebRequest GetWebRequest(Uri uri)
        {
            var request = (Microsoft.Web.Services2.SoapWebRequest)base.GetWebRequest(uri);
            var httpRequest = (System.Net.HttpWebRequest)request.Request;

            // If ProxySettings.DisableKeepAlive is false, do nothing.

            if (Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<GARRALIN.DataInsight.Database.Edx.Configuration.IConfigProvider>().CommonConfig.ProxySettings.DisableKeepAlive)
            {
                httpRequest.KeepAlive = false;
            }

            return request;
        }


        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event EntryPoint31CompletedEventHandler EntryPoint31Completed;
        
        /// <remarks/>
        public event SelfTestCompletedEventHandler SelfTestCompleted;
        
        /// <remarks/>
        public event EntryPointCompletedEventHandler EntryPointCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dri-wefa.com/EntryPoint31", RequestNamespace="http://dri-wefa.com/", ResponseNamespace="http://dri-wefa.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void EntryPoint31(string name) {
            this.Invoke("EntryPoint31", new object[] {
                        name});
        }

        /// <remarks/>
        public System.IAsyncResult BeginEntryPoint31(string name, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EntryPoint31", new object[] {
                        name}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndEntryPoint31(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void EntryPoint31Async(string name) {
            this.EntryPoint31Async(name, null);
        }
        
        /// <remarks/>
        public void EntryPoint31Async(string name, object userState) {
            if ((this.EntryPoint31OperationCompleted == null)) {
                this.EntryPoint31OperationCompleted = new System.Threading.SendOrPostCallback(this.OnEntryPoint31OperationCompleted);
            }
            this.InvokeAsync("EntryPoint31", new object[] {
                        name}, this.EntryPoint31OperationCompleted, userState);
        }
        
        private void OnEntryPoint31OperationCompleted(object arg) {
            if ((this.EntryPoint31Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EntryPoint31Completed(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dri-wefa.com/SelfTest", RequestNamespace="http://dri-wefa.com/", ResponseNamespace="http://dri-wefa.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SelfTest() {
            object[] results = this.Invoke("SelfTest", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSelfTest(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SelfTest", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndSelfTest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void SelfTestAsync() {
            this.SelfTestAsync(null);
        }
        
        /// <remarks/>
        public void SelfTestAsync(object userState) {
            if ((this.SelfTestOperationCompleted == null)) {
                this.SelfTestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSelfTestOperationCompleted);
            }
            this.InvokeAsync("SelfTest", new object[0], this.SelfTestOperationCompleted, userState);
        }
        
        private void OnSelfTestOperationCompleted(object arg) {
            if ((this.SelfTestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SelfTestCompleted(this, new SelfTestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dri-wefa.com/EntryPoint", RequestNamespace="http://dri-wefa.com/", ResponseNamespace="http://dri-wefa.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void EntryPoint(string name) {
            this.Invoke("EntryPoint", new object[] {
                        name});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginEntryPoint(string name, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EntryPoint", new object[] {
                        name}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndEntryPoint(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void EntryPointAsync(string name) {
            this.EntryPointAsync(name, null);
        }
        
        /// <remarks/>
        public void EntryPointAsync(string name, object userState) {
            if ((this.EntryPointOperationCompleted == null)) {
                this.EntryPointOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEntryPointOperationCompleted);
            }
            this.InvokeAsync("EntryPoint", new object[] {
                        name}, this.EntryPointOperationCompleted, userState);
        }
        
        private void OnEntryPointOperationCompleted(object arg) {
            if ((this.EntryPointCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EntryPointCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void EntryPoint31CompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void SelfTestCompletedEventHandler(object sender, SelfTestCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void EntryPointCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SelfTestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SelfTestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
