/*
 * A SOAP RPC client for the ActivateSoftware call. The constructor sets the default service
 * address, and ActivateSoftware sends its four strings in order through Invoke, then unboxes the
 * first reply element as the int result. Callers such as LicenseService.Prepare may replace Url or
 * Proxy before calling.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="ActivateSoftwareBinding", Namespace="https://www.certservice.example/productmanagement/WebService/CEPService")]
public class ActivateSoftwareBinding : System.Web.Services.Protocols.SoapHttpClientProtocol {

    /// <remarks/>
    public ActivateSoftwareBinding() {
        this.Url = "https://www.certservice.example/productmanagement/CEPService.php";
    }

    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("tns:IActivateSoftware", RequestNamespace="tns", ResponseNamespace="tns")]
    [return: System.Xml.Serialization.SoapElementAttribute("result")]
    public int ActivateSoftware(string code, string deviceId, string inf, string version) {
        // Invoke finds the SoapRpcMethod attribute by this method name. The array order must match
        // the parameter order, because RPC encoding sends the values by position.
        object[] results = this.Invoke("ActivateSoftware", new object[] {
                    code,
                    deviceId,
                    inf,
                    version});
        // Unboxing throws InvalidCastException if the reply element is not an int.
        return ((int)(results[0]));
    }
}
