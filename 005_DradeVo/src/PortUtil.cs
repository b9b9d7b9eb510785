/*
 * Finds which local IP endpoints are in use by reading the operating system's live TCP and UDP
 * tables, and searches upward for a free port. GetUsedIPEndPoint builds the list, both
 * IsUsedIPEndPoint overloads scan it, and GetUnusedPort calls the check once per candidate, so
 * every probe takes a fresh snapshot.
 */
using System.Net.NetworkInformation;
using System.Net;
using System.Collections;
using System.Collections.Generic;

namespace DradeVo
{
    /// <summary>
    /// None selects both protocols in the filters below.
    /// </summary>
    public enum PortType
    {
        None,    //0
        Tcp,     //1
        Udp,     //2
    };

    public class PortUtil
    {
        // 端口使用情况
        public IList GetUsedIPEndPoint(PortType type = PortType.None)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            IPEndPoint[] tcpListeners = ipGlobalProperties.GetActiveTcpListeners();
            IPEndPoint[] udpListeners = ipGlobalProperties.GetActiveUdpListeners();
            TcpConnectionInformation[] tcpConnections = ipGlobalProperties.GetActiveTcpConnections();

            // The list can hold the same port several times, for a listener plus its connections.
            // This is harmless because the checks stop at the first match.
            IList endpoint = new List<IPEndPoint>();
            if (type == PortType.None || type == PortType.Tcp)
            {
                foreach (IPEndPoint ep in tcpListeners)
                    endpoint.Add(ep);

                // Local ends of active TCP connections count as well as listeners, so ports held
                // by outgoing connections are also reported as used.
                foreach (TcpConnectionInformation conn in tcpConnections)
                    endpoint.Add(conn.LocalEndPoint);
            }

            if (type == PortType.None || type == PortType.Udp)
            {
                foreach (IPEndPoint ep in udpListeners)
                    endpoint.Add(ep);
            }

            return endpoint;
        }

        // 端口是否已被使用
        public bool IsUsedIPEndPoint(int port, PortType type = PortType.None)
        {
            foreach (IPEndPoint ep in GetUsedIPEndPoint(type))
            {
                if (ep.Port == port)
                {
                    return true;
                }
            }
            return false;
        }

        // 端口是否已被使用
        public bool IsUsedIPEndPoint(string ip, int port, PortType type = PortType.None)
        {
            foreach (IPEndPoint ep in GetUsedIPEndPoint(type))
            {
                if (ep.Address.ToString() == ip && ep.Port == port)
                {
                    return true;
                }
            }
            return false;
        }

        // 取得未被占用的端口
        public int GetUnusedPort(int startPort, PortType type = PortType.None)
        {
            // For example, startPort 10001 with 10001 and 10002 in use returns 10003.
            while (IsUsedIPEndPoint(startPort, type))
            {
                startPort++;
            }
            return startPort;
        }
    }
}
