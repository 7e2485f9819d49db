// Stand-in for the panel's transport: hands the plug-in HttpClients over one in-process handler.
using Hostpanel.Sdk.Plugins.Provisioning;

namespace RealtimeRegister.StandIn;

public sealed class StandInPanelTransport(HttpMessageHandler handler) : IPanelTransport
{
    public HttpClient CreateClient() => new(handler, disposeHandler: false);
}
