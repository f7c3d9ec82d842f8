using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace SFD.SFDOnlineServices;

[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.34209")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[WebServiceBinding(Name = "SFDServicesSoap", Namespace = SFDServices.ServiceNamespace)]
public partial class SFDServices : SoapHttpClientProtocol
{
    internal const string ServiceNamespace = "urn:SFDOnlineServices";

    /// <summary>
    /// The address of the online services: config.ini ONLINE_SERVICES_URL, read while loading.
    /// </summary>
    public static string ServiceUrl = "http://127.0.0.1:52234/SFDServices.asmx";

    public SFDServices()
    {
        this.Url = ServiceUrl;
    }

    [SoapDocumentMethod(ServiceNamespace + "/NewsMessages", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public string NewsMessages()
    {
        object[] results = this.Invoke("NewsMessages", new object[0]);
        return (string)results[0];
    }

    [SoapDocumentMethod(ServiceNamespace + "/GetGameServers", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public SFDGameServer[] GetGameServers()
    {
        object[] results = this.Invoke("GetGameServers", new object[0]);
        return (SFDGameServer[])results[0];
    }

    [SoapDocumentMethod(ServiceNamespace + "/GetNumberOfHostedGames", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public int GetNumberOfHostedGames()
    {
        object[] results = this.Invoke("GetNumberOfHostedGames", new object[0]);
        return (int)results[0];
    }

    [SoapDocumentMethod(ServiceNamespace + "/AddGameServer", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public void AddGameServer(SFDGameServer server)
    {
        this.Invoke("AddGameServer", new object[] { server });
    }

    [SoapDocumentMethod(ServiceNamespace + "/Heartbeat", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public bool Heartbeat()
    {
        object[] results = this.Invoke("Heartbeat", new object[0]);
        return (bool)results[0];
    }

    [SoapDocumentMethod(ServiceNamespace + "/RemoveGameServer", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public void RemoveGameServer()
    {
        this.Invoke("RemoveGameServer", new object[0]);
    }

    [SoapDocumentMethod(ServiceNamespace + "/SFDReportGameError", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public void SFDReportGameError(SFDGameError gameError)
    {
        this.Invoke("SFDReportGameError", new object[] { gameError });
    }
}
