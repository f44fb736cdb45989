/*
 * Listens for one TCP client on the given endpoint, with the constructor waiting up to about 15
 * seconds. Afterwards, Send queues outgoing bytes and Rcv starts a read whose callback turns the
 * first 4 bytes into a force for the player. The accepted socket, its state and the connection
 * flag are static and are set by the accept callback on another thread, which the constructor
 * polls.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class TcpConnector
{
    Socket listener;
    static Socket handler;
    static StateObject state;

    PlayerMngr player;
    static bool is_connected;

    public TcpConnector(IPEndPoint ipe, PlayerMngr p)
    {
        //Initialize socket
        player = p;
        is_connected = false;
        listener = new Socket(ipe.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        listener.Bind(ipe);
        // A backlog of 1 allows one pending connection.
        listener.Listen(1);
        listener.BeginAccept(OnAcceptTcp, listener);

        // 30 polls of 500 ms give the roughly 15-second limit.
        for (int i = 0; i < 30; i++)
        {
            if (is_connected)
            {
                return;
            }
            Thread.Sleep(500);
        }

        //Close the listener, freeing the port, and throw exception if the connection was not established in time
        listener.Close();
        throw new Exception();
    }

    public void Close()
    {
        // Closes the listener first, then shuts down and closes the accepted socket.
        listener.Close();
        handler.Shutdown(SocketShutdown.Both);
        handler.Close();
    }

    public static void OnAcceptTcp(IAsyncResult ar)
    {
        Socket listener = (Socket)ar.AsyncState;
        try
        {
            handler = listener.EndAccept(ar);
        }
        catch
        {
            // The listener was closed when the wait timed out.
            return;
        }
        state = new StateObject();
        state.workSocket = handler;
        is_connected = true;
    }

    public void Rcv()
    {
        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, OnTcpRcvd, state);
    }

    void OnTcpRcvd(IAsyncResult ar)
    {
        try
        {
            var byte_read = handler.EndReceive(ar);
            // A read of fewer than 4 bytes leaves the force unchanged; each Rcv reads at most 64
            // bytes.
            if (byte_read >= 4)
            {
                player.INPUT_FORCE = BitConverter.ToSingle(state.buffer, 0);
            }
        }
        catch
        {
        }
    }

    public void Send(byte[] snd_buf)
    {
        try
        {
            handler.BeginSend(snd_buf, 0, snd_buf.Length, 0, OnTcpSent, handler);
        }
        catch
        {
        }
    }
    void OnTcpSent(IAsyncResult ar)
    {
        try
        {
            ((Socket)ar.AsyncState).EndSend(ar);
        }
        catch
        {
        }
    }
}
public class StateObject
{
    public Socket workSocket = null;
    public const int BufferSize = 64;
    public byte[] buffer = new byte[BufferSize];
    public StringBuilder sb = new StringBuilder();
}
