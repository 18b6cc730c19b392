// Stand-in for the Windows Runtime host: the machine's real network state and names, read through
// System.Net.NetworkInformation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Windows.Networking
{
    public enum HostNameType { DomainName, Ipv4, Ipv6, Bluetooth }

    public sealed class HostName
    {
        internal HostName(string displayName, HostNameType type) { DisplayName = displayName; Type = type; }
        public string DisplayName { get; private set; }
        public HostNameType Type { get; private set; }
    }
}

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel { None, LocalAccess, ConstrainedInternetAccess, InternetAccess }

    public sealed class ConnectionProfile
    {
        private readonly NetworkInterface[] interfaces;

        internal ConnectionProfile(NetworkInterface[] interfaces) { this.interfaces = interfaces; }

        /// <summary>Internet access when an interface that is up has a gateway, local access otherwise.</summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            // Whether the gateway leads anywhere is not checked, and None and
            // ConstrainedInternetAccess are never returned here, though the host returns both.
            return interfaces.Any(i => i.GetIPProperties().GatewayAddresses.Count > 0)
                ? NetworkConnectivityLevel.InternetAccess : NetworkConnectivityLevel.LocalAccess;
        }
    }

    public static class NetworkInformation
    {
        /// <summary>Null when no interface other than loopback is up.</summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var up = NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
            return up.Length == 0 ? null : new ConnectionProfile(up);
        }

        public static IReadOnlyList<HostName> GetHostNames()
        {
            var names = new List<HostName> { new HostName(Dns.GetHostName(), HostNameType.DomainName) };
            foreach (var address in NetworkInterface.GetAllNetworkInterfaces().SelectMany(i => i.GetIPProperties().UnicastAddresses))
                names.Add(new HostName(address.Address.ToString(), address.Address.AddressFamily == global::System.Net.Sockets.AddressFamily.InterNetworkV6 ? HostNameType.Ipv6 : HostNameType.Ipv4));
            return names;
        }
    }
}

namespace Windows.Networking.Proximity
{
    public static class PeerFinder
    {
        public static string DisplayName { get; set; } = Environment.MachineName;
    }
}
