/*
 * Wraps the network operations that the device models rely on: opening, closing and
 * heartbeat-testing TCP clients, ICMP reachability and round-trip statistics, and looking up the
 * gateway, MAC address and subnet mask that the host uses to reach a given IP. The gateway and
 * mask lookups follow one path. GetBestInterface picks the local interface that routes to the
 * address, and the adapters are then scanned for the one whose IPv4 or IPv6 index equals it. The
 * MAC lookup instead parses the text output of the arp tool. A separate pair of members shares the
 * static socketConnection: ListenForData opens it to port 8052 on localhost and logs what arrives,
 * and SendMessage writes a fixed text on it once it exists.
 */
using MLFrameWork;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace IOManager
{
    public static class Connection        // this class will be responsible for creating the connection with clients
    {
        /// <summary>
        /// Shared TCP client for the localhost link. It stays null until ListenForData has
        /// connected it, and SendMessage does nothing while it is null.
        /// </summary>
        private static TcpClient socketConnection;
        private static Thread clientReceiveThread;


        /// <summary>
        /// Native routing lookup. It takes an IPv4 address as a 32-bit value in network byte order.
        /// It returns 0 with the index of the local interface that would carry traffic to that
        /// address, or a nonzero Win32 error code.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto)]
        private static extern int GetBestInterface(UInt32 destAddr,
                                                   out UInt32 bestIfIndex);

        #region general device connections


        /// <summary>
        /// The TcpClient constructor resolves the host and connects before returning. A refused or
        /// unreachable endpoint therefore surfaces here as an exception, which the catch passes on
        /// to the caller.
        /// </summary>
        [AddToLog]
        public static TcpClient TCPConnect(string IP, int PortNumber)
        {
            try
            {
                return new TcpClient(IP, PortNumber);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Closes the network stream first and then the client, and hands back the same instance,
        /// now closed. GetStream throws when the client is not connected, and that error also
        /// reaches the caller.
        /// </summary>
        [AddToLog]
        public static TcpClient TCPDisconnect(TcpClient client)
        {
            try
            {
                client.GetStream().Close();
                client.Close();
                return client;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends one echo request with default options. Any exception, such as a host name that
        /// cannot be resolved, is swallowed and reported as false, the same as a non-success
        /// status.
        /// </summary>
        [AddToLog]
        public static bool PingDeviceConnection(string IP)
        {
            try
            {
                using Ping ping = new Ping();
                if (ping.Send(IP).Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends numberOfPings echo requests one after another, each with a 32-byte payload and
        /// pingTimeout as its wait. It reports whether at least one succeeded, the mean round trip
        /// of the successful replies and the percentage of failed ones. numberOfPings must be
        /// positive for the loss percentage to be a number, and exceptions from Send are not caught
        /// here.
        /// </summary>
        [AddToLog]
        public static void PingDevice(string host, int numberOfPings, int pingTimeout, out bool success, out int averageRTT, out int packetLossPer)
        {
            success = false;
            using Ping pingSender = new Ping();
            // Create a buffer of 32 bytes of data to be transmitted.
            PingOptions options = new PingOptions();
            // Send the ping.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int numOfFailedPings = 0, totalRTT = 0;
            for (int i = 0; i < numberOfPings; i++)
            {
                PingReply reply = pingSender.Send(host, pingTimeout, buffer, options);
                if (reply != null)
                {
                    if (reply.Status != IPStatus.Success)
                    {
                        numOfFailedPings++;
                    }
                    else
                    {
                        success = true;
                        totalRTT += Convert.ToInt32(reply.RoundtripTime);
                    }
                }
            }
            // find average and packet loss
            if (numberOfPings - numOfFailedPings > 0)
            {
                // Integer mean over successful replies only. For example, 4 pings with one timeout
                // and round trips of 10, 20 and 31 ms give 61 / 3 = 20.
                averageRTT = (totalRTT / (numberOfPings - numOfFailedPings));
            }
            else
            {
                averageRTT = 0;
            }
            // The ratio is computed in double so it is not truncated first: 1 failure out of 4
            // gives 0.25 * 100 = 25. Convert.ToInt32 then rounds, so 1 failure out of 3 gives 33.
            packetLossPer = Convert.ToInt32(Convert.ToDouble(numOfFailedPings) / Convert.ToDouble(numberOfPings) * 100);
        }

        /// <summary>
        /// Turns a ping status into readable text. Statuses without a case, including Success, fall
        /// back to the enum name.
        /// </summary>
        [AddToLog]
        private static string ConvertIPstatus(IPStatus iPStatus)
        {
            switch (iPStatus)
            {
                case IPStatus.BadDestination:
                    return "Bad Destination";
                case IPStatus.BadHeader:
                    return "Bad Header";
                case IPStatus.BadOption:
                    return "Bad Option";
                case IPStatus.BadRoute:
                    return "Bad Route";
                case IPStatus.DestinationHostUnreachable:
                    return "Destination Host Unreachable";
                case IPStatus.DestinationNetworkUnreachable:
                    return "Destination Network Unreachable";
                case IPStatus.DestinationPortUnreachable:
                    return "Destination Port Unreachable";
                case IPStatus.DestinationProtocolUnreachable:
                    return "Destination Prohibited";
                case IPStatus.DestinationScopeMismatch:
                    return "Destination Scope Mismatch";
                case IPStatus.DestinationUnreachable:
                    return "Destination Unreachable";
                case IPStatus.HardwareError:
                    return "Hardware Error";
                case IPStatus.IcmpError:
                    return "Icmp Error";
                case IPStatus.NoResources:
                    return "No Resources";
                case IPStatus.PacketTooBig:
                    return "Packet Too Big";
                case IPStatus.ParameterProblem:
                    return "Parameter Problem";
                case IPStatus.SourceQuench:
                    return "Source Quench";
                case IPStatus.TimedOut:
                    return "Timed Out";
                case IPStatus.TimeExceeded:
                    return "Time Exceeded";
                case IPStatus.TtlExpired:
                    return "Ttl Expired";
                case IPStatus.TtlReassemblyTimeExceeded:
                    return "Ttl Reassembly Time Exceeded";
                case IPStatus.UnrecognizedNextHeader:
                    return "Unrecognized Next Header";
                default:
                    return iPStatus.ToString();
            }
        }

        /// <summary>
        /// Treats the client as alive only if it still reports Connected and a write of the
        /// heartbeat text succeeds. Any exception from GetStream or Write yields false. A
        /// successful Write shows only that the bytes were handed to the socket.
        /// </summary>
        [AddToLog]
        public static bool TCPConnected(TcpClient client, string heartBeatMessage)
        {
            try
            {
                if (client.Connected)
                {
                    NetworkStream stream = client.GetStream();
                    Byte[] data = System.Text.Encoding.ASCII.GetBytes(heartBeatMessage);
                    stream.Write(data, 0, data.Length);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Looks up the IP in the host's ARP cache by running "arp -a &lt;ip&gt;" and rebuilds the
        /// hardware address from the text. It returns an empty string when the IP does not parse or
        /// the output has too few dashes, and otherwise an upper-case, colon-separated address.
        /// </summary>
        [AddToLog]
        public static string GetMacFromIP(string IP)
        {
            try
            {
                string mac = string.Empty;
                if (!IPAddress.TryParse(IP, out IPAddress address))
                    return mac;
                using Process p = new Process
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "arp",
                        Arguments = "-a " + address.ToString(),
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true
                    }
                };
                p.Start();
                // Splitting the whole output on '-' cuts the dash-separated address into pieces.
                // The last two characters of piece 3 and the first two of piece 8 become the outer
                // octets, and pieces 4 to 7 are used whole as the inner ones. The lookup therefore
                // relies on exactly three dashes appearing in the output before the address.
                string[] output = p.StandardOutput.ReadToEnd().Split('-');
                // Pieces 3 to 8 must all be there, so at least 9 pieces are needed.
                if (output.Length > 8)
                    mac = output[3].Substring(Math.Max(0, output[3].Length - 2)) + ":" + output[4] + ":" + output[5] + ":" + output[6] + ":" + output[7] + ":" + output[8].Substring(0, 2);

                return mac.ToUpper();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first gateway configured on the adapter that the routing table uses for
        /// destinationAddress. It returns an empty string when no adapter with a gateway has a
        /// matching index, and raises a nonzero native result as Win32Exception.
        /// </summary>
        [AddToLog]
        public static string GetGatewayFromIP(IPAddress destinationAddress)
        {
            try
            {
                // GetAddressBytes gives the bytes in network order and BitConverter reads the
                // first four in machine order, which leaves the value laid out in memory as the
                // native call expects. For an IPv6 address only its first four bytes are passed.
                var error = GetBestInterface(BitConverter.ToUInt32(destinationAddress.GetAddressBytes(), 0),
                                                 out UInt32 bestIfIndex);
                if (error != 0)
                    throw new Win32Exception(error);
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    var ipProperties = nic.GetIPProperties();
                    if (ipProperties == null)
                        continue;

                    // Adapters without any gateway are skipped. A matching interface that has no
                    // gateway therefore leads to the empty result, not an error.
                    var gateway = ipProperties.GatewayAddresses?.FirstOrDefault()?.Address;
                    if (gateway == null)
                        continue;

                    // An adapter whose IPv4 properties come back null is skipped entirely,
                    // including its IPv6 check below.
                    if (nic.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        var ipv4Properties = ipProperties.GetIPv4Properties();
                        if (ipv4Properties == null)
                            continue;

                        if (ipv4Properties.Index == bestIfIndex)
                        {
                            return gateway.ToString();
                        }
                    }

                    if (nic.Supports(NetworkInterfaceComponent.IPv6))
                    {
                        var ipv6Properties = ipProperties.GetIPv6Properties();
                        if (ipv6Properties == null)
                            continue;

                        if (ipv6Properties.Index == bestIfIndex)
                        {
                            return gateway.ToString();
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same routed-interface lookup as GetGatewayFromIP. It returns the mask text, or
        /// an empty string when no matching adapter has a unicast address of the checked family.
        /// </summary>
        [AddToLog]
        public static string GetMaskFromIP(IPAddress destinationAddress)
        {
            try
            {
                // The mask returned is the first IPv4 unicast mask of the adapter whose IPv4 or IPv6
                // index is the routed interface index, as GetGatewayFromIP matches it.
                var error = GetBestInterface(BitConverter.ToUInt32(destinationAddress.GetAddressBytes(), 0),
                                                  out uint bestIfIndex);
                if (error != 0)
                    throw new Win32Exception(error);
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.Supports(NetworkInterfaceComponent.IPv4) && nic.GetIPProperties().GetIPv4Properties()?.Index == bestIfIndex)
                    {
                        foreach (var ip in nic.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return ip.IPv4Mask.ToString();
                            }
                        }
                    }
                    if (nic.Supports(NetworkInterfaceComponent.IPv6) && nic.GetIPProperties().GetIPv6Properties()?.Index == bestIfIndex)
                    {
                        foreach (var ip in nic.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                return ip.IPv4Mask.ToString();
                            }
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Writes a fixed ASCII greeting on the shared localhost connection. Only socket errors are
        /// caught and logged, so other failures, such as an IOException from Write, reach the
        /// caller.
        /// </summary>
        [AddToLog]
        public static void SendMessage()
        {
            if (socketConnection == null)
            {
                return;
            }

            try
            {
                // Get a stream object for writing. 			
                NetworkStream stream = socketConnection.GetStream();
                if (stream.CanWrite)
                {
                    string clientMessage = "This is a message from one of your clients.";
                    // Convert string message to byte array.                 
                    byte[] clientMessageAsByteArray = Encoding.ASCII.GetBytes(clientMessage);
                    // Write byte array to socketConnection stream.                 
                    stream.Write(clientMessageAsByteArray, 0, clientMessageAsByteArray.Length);
                    Logger.Info("Client sent his message - should be received by server");
                }
            }
            catch (SocketException socketException)
            {
                Logger.Exception("Socket exception: " + socketException);
            }
        }


        /// <summary>
        /// Runs in the background thread
        /// TO RECEIVE MESSAGES FROM THE SERVER
        /// </summary>

        [AddToLog]
        static void ListenForData()
        {
            try
            {
                // Connects synchronously to port 8052 on this machine and stores the client in the
                // shared field, which is what lets SendMessage write on it.
                socketConnection = new TcpClient("localhost", 8052);
                // Each read fills at most 1024 bytes and is decoded on its own. A longer message,
                // or one that TCP splits, is logged as several pieces.
                Byte[] bytes = new Byte[1024];
                // When Read returns 0 the peer has closed: the using block disposes the stream and
                // the loop ends, since GetStream on the closed client would throw.
                while (true)
                {
                    // Get a stream object for reading 				
                    using (NetworkStream stream = socketConnection.GetStream())
                    {
                        int length;
                        // Read incoming stream into byte array. 					
                        while ((length = stream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            var incommingData = new byte[length];
                            Array.Copy(bytes, 0, incommingData, 0, length);
                            // Convert byte array to string message. 						
                            string serverMessage = Encoding.ASCII.GetString(incommingData);
                            Logger.Info("server message received as: " + serverMessage);
                        }
                    }
                    break;
                }
            }
            catch (SocketException socketException)
            {
                // Only SocketException is handled here, which covers a refused connect; other
                // exceptions leave the method.
                Logger.Exception("Socket exception: " + socketException);
            }
        }
    }
}
