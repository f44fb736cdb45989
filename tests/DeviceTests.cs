using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The test plays the external controller device over loopback.
public class DeviceTests
{
    static TitleMngr External(int protocol, int port_pend, int port_cont)
    {
        TitleMngr tm = TitleTests.Title();
        tm.sl_protocol.value = protocol;
        tm.if_port_pend.text = port_pend.ToString();
        tm.if_port_cont.text = port_cont.ToString();
        Input.mousePosition = new Vector3(2, 0);
        Input.held.Add(KeyCode.W);
        Input.held.Add(KeyCode.Space);
        return tm;
    }

    static void AssertPacket(byte[] packet, float cart, float angle, bool first)
    {
        Assert.Equal(13, packet.Length);
        Assert.Equal(new[] { 2, cart, angle }, new[] { BitConverter.ToSingle(packet, 0), BitConverter.ToSingle(packet, 4), BitConverter.ToSingle(packet, 8) });
        Assert.Equal(0b00100001 | (first ? 0b10000000 : 0), packet[12]);
    }

    [Fact]
    public void UdpPacketsAndClampedForce()
    {
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 17101));
        using var other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 17102));
        device.Client.ReceiveTimeout = other.Client.ReceiveTimeout = 5000;
        TitleMngr tm = External(0, 17100, 17101);
        tm.btn_connect.onClick();
        Engine.Run(0);
        var game = new IPEndPoint(IPAddress.Any, 0);
        AssertPacket(device.Receive(ref game), 0, 0, true);
        TitleTests.Tilt(350);
        Engine.Run(0.06f);
        AssertPacket(device.Receive(ref game), 0, -10, false);
        Assert.Equal(17100, game.Port);

        // A force beyond 100 moves the cart no faster than 100; packets then go to the last replier.
        other.Send(BitConverter.GetBytes(1000f), 4, game);
        RunUntilCartMoves();
        float v = TitleTests.Cart().velocity.x;
        Engine.Run(0.5f);
        Assert.InRange(TitleTests.Cart().velocity.x - v, 49.9f, 50.1f);
        Assert.Equal(13, other.Receive(ref game).Length);

        // Connect again binds the same port anew, with a new preview cart.
        tm.btn_connect.onClick();
        Engine.Run(0);
        Assert.Single(Object.FindObjectsOfType<PlayerMngr>());
        Assert.Equal(0, TitleTests.Cart().velocity.x);
    }

    // The answer's force arrives on another thread, in its own time.
    static void RunUntilCartMoves()
    {
        for (int i = 0; i < 100 && TitleTests.Cart().velocity.x == 0; i++)
        {
            Engine.Run(0.04f);
        }
        Assert.True(TitleTests.Cart().velocity.x > 0);
    }

    // Connects, as the device stand-in does, once the game has closed the last connection.
    static Task<TcpClient> Device(int port, TcpClient last = null) => Task.Run(async () =>
    {
        try
        {
            while (last != null && last.GetStream().Read(new byte[64]) > 0)
            {
            }
        }
        catch (IOException)
        {
        }
        while (true)
        {
            var client = new TcpClient { ReceiveTimeout = 5000 };
            try
            {
                await client.ConnectAsync(IPAddress.Loopback, port);
                return client;
            }
            catch (SocketException)
            {
                await Task.Delay(100);
            }
        }
    });

    static byte[] Read(TcpClient client)
    {
        var packet = new byte[13];
        client.GetStream().ReadExactly(packet);
        return packet;
    }

    [Fact]
    public void TcpPacketsForceAndReconnect()
    {
        TitleMngr tm = External(1, 17110, 17111);
        TcpClient device = null;
        // No device within the 15 s wait: the port is freed for the next connect.
        tm.btn_connect.onClick();
        Engine.Run(0);
        // Connect again while a receive is pending: the game waits for and uses a new connection.
        for (int connects = 0; connects < 2; connects++)
        {
            Task<TcpClient> connecting = Device(17110, device);
            tm.btn_connect.onClick();
            Engine.Run(0);
            device = connecting.Result;
            AssertPacket(Read(device), 0, 0, true);
            device.GetStream().Write(BitConverter.GetBytes(50f));
            RunUntilCartMoves();
            Assert.Equal(0b00100001, Read(device)[12]);
        }
        device.Close();

        // The built-in controller then connects again and again.
        tm.sl_cont.value = 1;
        tm.btn_connect.onClick();
        Engine.Run(0);
        tm.btn_connect.onClick();
        Engine.Run(0.1f);
        Assert.True(TitleTests.Cart().velocity.x > 0);
    }
}
