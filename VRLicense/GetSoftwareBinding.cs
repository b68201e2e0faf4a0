/*
 * A SOAP RPC client for the GetSoftware call. It works like ActivateSoftwareBinding: the
 * constructor sets a default Url, and GetSoftware sends the code and device id through Invoke and
 * returns the first reply element as a string.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="GetSoftwareBinding", Namespace="https://www.certservice.example/productmanagement/WebService/CEPService")]
public class GetSoftwareBinding : System.Web.Services.Protocols.SoapHttpClientProtocol {

    /// <remarks/>
    public GetSoftwareBinding() {
        this.Url = "https://www.certservice.example/productmanagement/CEPService.php";
    }

    /// <remarks/>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("tns:IGetSoftware", RequestNamespace="tns", ResponseNamespace="tns")]
    [return: System.Xml.Serialization.SoapElementAttribute("result")]
    public string GetSoftware(string code, string deviceId) {
        object[] results = this.Invoke("GetSoftware", new object[] {
                    code,
                    deviceId});
        // The string is either a numeric service code or the answer itself, and
        // LicenseService.ToCode tells them apart.
        return ((string)(results[0]));
    }
}
