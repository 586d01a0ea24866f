// Stand-in for the licence server client IDNET.CLASSES.LICENSESERVER.LicenseCheck that comes with cobra.
// No licence server can be had here: checkLicense always refuses, whatever host, port, product or setting is given.
// checkConnection really tries a TCP connection.
using System;
using System.Net.Sockets;

namespace IDNET.CLASSES.LICENSESERVER
{
    public class LicenseCheck
    {
        private const int ConnectTimeoutMilliseconds = 1500;

        public LicenseCheck(string host, int port, string id)
        {
            Host = host;
            Port = port;
            ProductID = id;
        }

        public string Host { get; set; }

        public int Port { get; set; }

        public string ProductID { get; set; }

        /// <summary>Always false: the text names the licence server, its port and the product.</summary>
        public bool checkLicense(out string errortext)
        {
            errortext = $"Keine gültige Lizenz: der Lizenzserver {Host}, Port {Port} hat für das Produkt {ProductID} keine Lizenz vergeben.";
            return false;
        }

        /// <summary>Whether a TCP connection to host:port opens within a short time.</summary>
        public static bool checkConnection(string host, int port)
        {
            if (string.IsNullOrWhiteSpace(host) || port <= 0 || port > 65535)
                return false;
            try
            {
                using (var client = new TcpClient())
                {
                    var result = client.BeginConnect(host, port, null, null);
                    if (!result.AsyncWaitHandle.WaitOne(ConnectTimeoutMilliseconds))
                        return false;
                    client.EndConnect(result);
                    return client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
