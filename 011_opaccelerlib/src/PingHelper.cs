using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Serilog;

namespace opaccelerlib
{
  public enum PingProtocol
  {
    Tcp
  }

  /// <summary>
  /// The result of a ping round: Average is the mean time in ms of the answered tries, -1 when none answered.
  /// </summary>
  public class RelayEntity
  {
    public long Average { get; set; }
  }

  /// <summary>
  /// Measures how long a node takes to answer.
  /// </summary>
  public class PingHelper
  {
    /// <summary>
    /// Tries count times to reach ip at port (defaultPort when port is not a number), each try waiting at most
    /// timeout ms.
    /// </summary>
    public RelayEntity GetPing(string ip, string defaultPort, string port, int count, int timeout, PingProtocol protocol)
    {
      var target = int.TryParse(port, out var p) ? p : int.Parse(defaultPort);
      long total = 0;
      var answered = 0;
      for (var i = 0; i < count && !string.IsNullOrWhiteSpace(ip); i++)
      {
        var watch = Stopwatch.StartNew();
        try
        {
          using var client = new TcpClient();
          if (!client.ConnectAsync(ip, target).Wait(timeout))
            continue;
          total += watch.ElapsedMilliseconds;
          answered++;
        }
        catch (Exception ex)
        {
          Log.Logger.Debug($"{protocol} ping {ip}:{target} failed: {ex.GetBaseException().Message}");
        }
      }
      return new RelayEntity { Average = answered == 0 ? -1 : total / answered };
    }

    /// One ICMP echo to the host: its round trip in ms, or -1 when it is not answered within a second.
    public async Task<long> Ping(string host)
    {
      try
      {
        using var ping = new Ping();
        var reply = await ping.SendPingAsync(host, 1000);
        return reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
      }
      catch (Exception ex)
      {
        Log.Logger.Debug($"ping {host} failed: {ex.GetBaseException().Message}");
        return -1;
      }
    }
  }
}
