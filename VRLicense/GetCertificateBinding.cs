using System.Diagnostics;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System;
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="GetCertificateBinding", Namespace="https://www.certservice.example/productmanagement/WebService/CEPService")]
public class GetCertificateBinding : System.Web.Services.Protocols.SoapHttpClientProtocol {
    private System.Threading.SendOrPostCallback GetCertificateOperationCompleted;
    
    /// <remarks/>
    public GetCertificateBinding() {
        this.Url = "https://www.certservice.example/productmanagement/CEPService.php";
    }
    
    /// <remarks/>
    public event GetCertificateCompletedEventHandler GetCertificateCompleted;

    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("tns:IGetCertificate", RequestNamespace="tns", ResponseNamespace="tns")]
    [return: System.Xml.Serialization.SoapElementAttribute("result")]
    public string GetCertificate(int type) {
        object[] results = this.Invoke("GetCertificate", new object[] {
                    type});
        return ((string)(results[0]));
    }

    /// <remarks/>
    public System.IAsyncResult BeginGetCertificate(int type, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("GetCertificate", new object[] {
                    type}, callback, asyncState);
    }

    /// <remarks/>
    public string EndGetCertificate(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string)(results[0]));
    }

    /// <remarks/>
    public void GetCertificateAsync(int type) {
        this.GetCertificateAsync(type, null);
    }

    /// <remarks/>
    public void GetCertificateAsync(int type, object userState) {
        if ((this.GetCertificateOperationCompleted == null)) {
            this.GetCertificateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCertificateOperationCompleted);
        }
        this.InvokeAsync("GetCertificate", new object[] {
                    type}, this.GetCertificateOperationCompleted, userState);
    }

    private void OnGetCertificateOperationCompleted(object arg) {
        if ((this.GetCertificateCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GetCertificateCompleted(this, new GetCertificateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }

    /// <remarks/>
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}

/// <remarks/>
public delegate void GetCertificateCompletedEventHandler(object sender, GetCertificateCompletedEventArgs e);

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class GetCertificateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;

    internal GetCertificateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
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
