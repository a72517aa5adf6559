using System.ServiceModel;
using System.Threading.Tasks;

namespace ZenviNia.GGWebServer
{
    /// <summary>
    /// The licence server's service contract, as its WCF client ServiceGGServerClient calls it.
    /// </summary>
    [ServiceContract]
    public interface IServiceGGServer
    {
        [OperationContract]
        string LicenseRequest(string client, string xmlString, string appName, string userName);
        [OperationContract(Name = "LicenseRequest")]
        Task<string> LicenseRequestAsync(string client, string xmlString, string appName, string userName);
    }
}
