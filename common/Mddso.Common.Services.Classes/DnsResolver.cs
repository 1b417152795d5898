using System.Net;

using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Takes the service address from SERVICE_ADDRESS when set, otherwise the first IPv4 address of this host
/// (falling back to the host name).
/// </summary>
public sealed class DnsResolver : IDnsResolver
{
    public const string ServiceAddressVariable = "SERVICE_ADDRESS";

    private readonly Lazy<string> address = new(Resolve);

    public string ServiceAddress => this.address.Value;

    private static string Resolve()
    {
        var configured = Environment.GetEnvironmentVariable(ServiceAddressVariable);
        if (!string.IsNullOrWhiteSpace(configured))
        {
            return configured;
        }

        var hostName = Dns.GetHostName();
        try
        {
            var ipv4 = Dns.GetHostAddresses(hostName)
                .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return ipv4?.ToString() ?? hostName;
        }
        catch (System.Net.Sockets.SocketException)
        {
            return hostName;
        }
    }
}
