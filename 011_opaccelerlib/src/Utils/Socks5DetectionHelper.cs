using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using Serilog;

namespace opaccelerlib.Utils
{
  /// <summary>
  /// Checks a node through the local SOCKS5 proxy that carries its traffic.
  /// </summary>
  public class Socks5DetectionHelper
  {
    private readonly string _host;
    private readonly int _port;

    public Socks5DetectionHelper(string host, int port)
    {
      _host = host;
      _port = port;
    }

    /// <summary>
    /// Fetches url through the proxy times times: the mean time in ms of the fetches that got an answer, -1 when
    /// none did.
    /// </summary>
    public long Probe(string url, int times)
    {
      using var handler = new SocketsHttpHandler { Proxy = new WebProxy($"socks5://{_host}:{_port}"), UseProxy = true };
      using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(5) };
      long total = 0;
      var answered = 0;
      for (var i = 0; i < times; i++)
      {
        var watch = Stopwatch.StartNew();
        try
        {
          using var res = client.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead);
          total += watch.ElapsedMilliseconds;
          answered++;
        }
        catch (Exception ex)
        {
          Log.Logger.Debug($"socks5 {_host}:{_port} probe {url} failed: {ex.GetBaseException().Message}");
        }
      }
      return answered == 0 ? -1 : total / answered;
    }
  }
}
