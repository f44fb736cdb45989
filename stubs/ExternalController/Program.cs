// Plain stand-in for the external controller device, not the device itself: takes the game's
// 13-byte state packets, prints them, and answers each with a force proportional to target x - cart x.
//   udp HOST PORT: listens on HOST:PORT (the game's port_cont) and answers whoever sent.
//   tcp HOST PORT: connects to the game's port_pend, again whenever the game closes the connection.
using System.Net;
using System.Net.Sockets;

var ep = new IPEndPoint(IPAddress.Parse(args[1]), int.Parse(args[2]));
var packet = new byte[13];
if (args[0] == "udp")
{
    using var udp = new UdpClient(ep);
    while (true)
    {
        var from = new IPEndPoint(IPAddress.Any, 0);
        udp.Send(Answer(udp.Receive(ref from)), from);
    }
}
while (true)
{
    try
    {
        using var tcp = new TcpClient();
        tcp.Connect(ep);
        Console.WriteLine("connected");
        var stream = tcp.GetStream();
        while (true)
        {
            stream.ReadExactly(packet);
            stream.Write(Answer(packet));
        }
    }
    catch (Exception e) when (e is IOException || e is SocketException)
    {
        Thread.Sleep(500);
    }
}

static byte[] Answer(byte[] p)
{
    float target = BitConverter.ToSingle(p, 0), cart = BitConverter.ToSingle(p, 4);
    string keys = string.Concat(new[] { " W", " A", " S", " D", " LeftShift", " Space", " RightArrow" }.Where((k, i) => (p[12] >> i & 1) == 1));
    Console.WriteLine($"target {target:F2} cart {cart:F2} angle {BitConverter.ToSingle(p, 8):F2} keys{keys} first {p[12] >> 7}");
    return BitConverter.GetBytes(0.5f * (target - cart));
}
