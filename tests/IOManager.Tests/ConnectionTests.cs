/*
 * Runs the static Connection helpers against the local machine. They cover a TCP round trip to a
 * loopback listener on a port the OS picks, a connect attempt to a port that was just released,
 * and ping checks against loopback and an unparsable host name.
 */
using System;
using System.Net;
using System.Net.Sockets;
using IOManager;
using Xunit;

public class ConnectionTests
{
    [Fact]
    public void ATcpLinkToALoopbackListenerConnectsSendsTheHeartbeatAndCloses()
    {
        // Port 0 lets the OS choose a free port, which is then read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpClient client = Connection.TCPConnect("127.0.0.1", port);
            using TcpClient server = listener.AcceptTcpClient();

            // The heartbeat text reaches the server as the four ASCII bytes "beat"; after
            // TCPDisconnect the same check must return false.
            Assert.True(Connection.TCPConnected(client, "beat"));
            var received = new byte[4];
            Assert.Equal(4, server.GetStream().Read(received, 0, 4));
            Assert.Equal("beat", System.Text.Encoding.ASCII.GetString(received));

            Connection.TCPDisconnect(client);
            Assert.False(Connection.TCPConnected(client, "beat"));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void ConnectingToAClosedLoopbackPortThrows()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener releases the port, so the connect attempt finds nothing listening.
        listener.Stop();

        Assert.ThrowsAny<SocketException>(() => Connection.TCPConnect("127.0.0.1", port));
    }

    [Fact]
    public void PingsToLoopbackAreAnsweredAndAnUnparsableHostIsUnreachable()
    {
        Assert.True(Connection.PingDeviceConnection("127.0.0.1"));
        Assert.False(Connection.PingDeviceConnection("not a host name!"));

        Connection.PingDevice("127.0.0.1", 2, 1000, out bool success, out int averageRTT, out int packetLossPer);
        Assert.True(success);
        // Loopback must answer every ping, so packet loss is 0 and the average round trip is not
        // negative.
        Assert.Equal(0, packetLossPer);
        Assert.True(averageRTT >= 0);
    }
}
