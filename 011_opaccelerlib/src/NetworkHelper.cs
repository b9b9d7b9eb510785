using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using DradeVo;
using Serilog;

namespace opaccelerlib
{
  /// <summary>
  /// How the route to an address leaves this machine.
  /// </summary>
  public enum NetType
  {
    Unknown = 0,
    WiFi = 1,
    Mobile = 2
  }

  /// <summary>
  /// The local network as the accelerator sees it: free ports, the route to a node, the system proxy and the DNS
  /// cache.
  /// </summary>
  public static class NetworkHelper
  {
    /// The first TCP port from start on that no listener or connection uses (the upload server's PortUtil).
    public static int GetAvailablePort(int start)
    {
      return new PortUtil().GetUnusedPort(start, PortType.Tcp);
    }

    /// <summary>
    /// The gateway that traffic to the destination leaves through: the gateway of the interface the route uses,
    /// IPAddress.Any when that interface reaches it without one (loopback or on-link), null when there is no route.
    /// </summary>
    public static IPAddress GetGatewayForDestination(IPAddress destination)
    {
      var nic = GetRouteInterface(destination);
      if (nic == null)
        return null;
      return nic.GetIPProperties().GatewayAddresses.Select(g => g.Address)
        .FirstOrDefault(a => a.AddressFamily == destination.AddressFamily) ?? IPAddress.Any;
    }

    /// Whether the route to the address leaves through a wireless or a mobile interface.
    public static NetType IsWLAN(IPAddress destination)
    {
      switch (GetRouteInterface(destination)?.NetworkInterfaceType)
      {
        case NetworkInterfaceType.Wireless80211:
          return NetType.WiFi;
        case NetworkInterfaceType.Wwanpp:
        case NetworkInterfaceType.Wwanpp2:
          return NetType.Mobile;
        default:
          return NetType.Unknown;
      }
    }

    /// <summary>
    /// Whether the system proxy carries HTTP traffic to the address; if so hostPort gets the proxy's host:port.
    /// </summary>
    public static bool IsProxyIP(string ip, ref string hostPort)
    {
      var target = new Uri($"http://{ip}");
      var proxy = HttpClient.DefaultProxy;
      if (proxy.IsBypassed(target))
        return false;
      var address = proxy.GetProxy(target);
      if (address == null || address == target)
        return false;
      hostPort = address.Authority;
      return true;
    }

    /// Empties the system's DNS resolver cache (Windows); other systems keep no cache this process can clear.
    public static void flushdns()
    {
      if (OperatingSystem.IsWindows() && !DnsFlushResolverCache())
        Log.Logger.Warning("flush dns failed");
    }

    [DllImport("dnsapi.dll")]
    private static extern bool DnsFlushResolverCache();

    /// The interface owning the local address that a socket connected to the destination gets (no packet is sent).
    private static NetworkInterface GetRouteInterface(IPAddress destination)
    {
      try
      {
        using var socket = new Socket(destination.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        socket.Connect(destination, 9);
        var local = ((IPEndPoint)socket.LocalEndPoint).Address;
        return NetworkInterface.GetAllNetworkInterfaces()
          .FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(local)));
      }
      catch (SocketException ex)
      {
        Log.Logger.Warning($"no route to {destination}: {ex.Message}");
        return null;
      }
    }
  }
}
