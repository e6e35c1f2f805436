/*
 * Caches one local IP address on first access by resolving the machine's own host name and taking
 * the first address listed.
 */
using System;
using System.Net;
using UnityEngine;

namespace Framework
{
    public sealed class NetUtil
    {
        private static IPAddress localAddress;
        public static IPAddress LocalAddress
        {
            get
            {
                if (localAddress == null)
                {
                    // Loopback is kept when the lookup throws or lists no addresses. The exception
                    // is only logged, and the cached result means later calls never retry.
                    localAddress = IPAddress.Loopback;
                    try
                    {
                        var host = Dns.GetHostEntry(Dns.GetHostName());
                        foreach (var ip in host.AddressList)
                        {
                            localAddress = ip;
                            break;
                        }
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
                return localAddress;
            }
        }
    }
}
