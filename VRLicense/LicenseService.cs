using System.Configuration;
using System.Net;
using System.Web.Services.Protocols;

namespace VRLicense
{
    /// <summary>
    /// Client of the CEPService activation web service. Each call returns the service's code as
    /// WSErrors lists them: 0 for success, a negative number for a refusal.
    /// </summary>
    public static class LicenseService
    {
        /// <summary>
        /// Key of the service address in the program's config file; without it the address the
        /// bindings name is used.
        /// </summary>
        private const string URL_SETTING = "CEPServiceUrl";

        private static WebProxy proxy;

        /// <summary>
        /// While true, every call goes through the proxy given to SetProxySettings.
        /// </summary>
        public static bool IsUsingProxy { get; set; }

        public static void SetProxySettings(string host, int port, string user, string password)
        {
            proxy = new WebProxy(host, port);
            proxy.Credentials = new NetworkCredential(user, password);
        }

        public static int ActivateSoftware(string code, string deviceId, string inf, string version)
        {
            return Prepare(new ActivateSoftwareBinding()).ActivateSoftware(code, deviceId, inf, version);
        }

        public static int GetSoftware(string code, string deviceId, ref string msg)
        {
            return ToCode(Prepare(new GetSoftwareBinding()).GetSoftware(code, deviceId), ref msg);
        }

        public static int GetCertificate(int type, ref string certificate)
        {
            return ToCode(Prepare(new GetCertificateBinding()).GetCertificate(type), ref certificate);
        }

        private static T Prepare<T>(T binding) where T : SoapHttpClientProtocol
        {
            string url = ConfigurationManager.AppSettings[URL_SETTING];
            if (url != null)
            {
                binding.Url = url;
            }
            if (IsUsingProxy)
            {
                binding.Proxy = proxy;
            }
            return binding;
        }

        /// <summary>
        /// A result that is a whole number is the service's code; any other result is the answer
        /// itself, and the call succeeded.
        /// </summary>
        private static int ToCode(string result, ref string answer)
        {
            int code;
            if (int.TryParse(result, out code))
            {
                return code;
            }
            answer = result;
            return 0;
        }
    }
}
