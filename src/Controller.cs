/*
 * Turns the measured base position and pole angle into a horizontal force on PlayerMngr, either
 * with a built-in PID-style law or by exchanging packets with an external program over UDP or TCP.
 * The title screen calls one of the TryParse methods to pick the mode, then PlayerMngr calls
 * TryConnect once and SendData every dt seconds. Network replies and the built-in law both write
 * the player's INPUT_FORCE. The first instance is kept across scene loads, so the settings survive
 * the switch to the game scene.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using System.Net;
using System.Net.Sockets;

public class Controller : MonoBehaviour
{
    /// <summary>
    /// Holds the first Controller to start; later copies find it set and destroy their own
    /// component.
    /// </summary>
    static Controller cont_instance = null;

    bool ext_cont;
    bool tcp_mode;

    IPEndPoint ep_pend;
    IPEndPoint ep_cont;
    UdpClient udp;
    TcpConnector tcp;

    /// <summary>
    /// Sample period for the built-in controller's derivatives and integral, and the wait between
    /// ticks in PlayerMngr.Comm.
    /// </summary>
    public const float dt = 0.05f;
    /// <summary>
    /// Set by TryConnect so that the first packet after connecting carries the top flag bit.
    /// </summary>
    bool is_initial_comm;

    //Controller parameters
    float pos_gain;
    float disp_int_gain;
    float vel_gain;
    float ang_gain;
    float ang_vel_gain;
    float disp_sum;
    float pos_prev;
    float ang_prev;

    PlayerMngr player;
    /// <summary>
    /// Outgoing packet of 13 bytes: three 4-byte floats (reference, position, angle), then one byte
    /// of key flags.
    /// </summary>
    byte[] snd_buf = new byte[13];

    // Start is called before the first frame update
    void Start()
    {
        if (cont_instance == null)
        {
            cont_instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this);
        }
    }

    public bool TryConnect(PlayerMngr p)
    {
        try
        {
            player = p;
            // Releases any socket left from an earlier connect before the port is bound again.
            CloseSocket();
            if (ext_cont)
            {
                if (tcp_mode)
                {
                    // The constructor blocks until a client connects or throws on timeout, which
                    // the catch turns into false.
                    tcp = new TcpConnector(ep_pend, player);
                }
                else
                {
                    udp = new UdpClient(ep_pend);
                }
            }
            else
            {
                //Initialize parameters
                disp_sum = 0;
                pos_prev = 0;
                ang_prev = 0;
            }
            is_initial_comm = true;
        }
        catch
        {
            return false;
        }
        return true;
    }

    public void CloseSocket()
    {
        // While a TCP connection is open the UDP client is not closed here.
        if (tcp != null)
        {
            tcp.Close();
            tcp = null;
            return;
        }
        if (udp != null)
        {
            udp.Close();
        }
    }

    public void SendData(float pos, float ang)
    {
        // The reference position is the mouse x in world units, so the player steers the base with
        // the mouse.
        float pos_ref = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)).x;
        if (ext_cont)
        {
            MakeSendData(pos_ref, pos, ang);
            if (tcp_mode)
            {
                // The read is only started here; its callback sets the force later, so until a
                // reply arrives the previous force stays in effect.
                tcp.Rcv();
                tcp.Send(snd_buf);
            }
            else
            {
                udp.BeginReceive(OnUdpRcvd, udp);
                udp.SendAsync(snd_buf, snd_buf.Length, ep_cont);
            }
        }
        else
        {
            //PID parameter
            float disp = pos_ref - pos;
            // Backward differences over dt: a position going from 0.10 to 0.15 gives dpos = 1.0.
            float dpos = (pos - pos_prev) / dt;
            float dang = (ang - ang_prev) / dt;
            disp_sum += disp * dt;
            // With the default gains (1, 0.01, 2, 1.5, 5.5), disp 0.5, an empty integral, no
            // motion and angle 2 give 0.5 - 3 = -2.5. PlayerMngr clamps the result to ±100.
            player.INPUT_FORCE = pos_gain * disp + disp_int_gain * disp_sum - vel_gain * dpos - ang_gain * ang - ang_vel_gain * dang;

            //Push current parameters forward
            pos_prev = pos;
            ang_prev = ang;
        }
    }

    void MakeSendData(float pos_ref, float pos, float ang)
    {
        // BitConverter uses the machine's byte order, so the receiver must read the floats with
        // the same endianness.
        BitConverter.GetBytes(pos_ref).CopyTo(snd_buf, 0);
        BitConverter.GetBytes(pos).CopyTo(snd_buf, 4);
        BitConverter.GetBytes(ang).CopyTo(snd_buf, 8);
        snd_buf[12] = 0;
        // Bits 0 to 6 stand for W, A, S, D, LeftShift, Space and RightArrow. Holding A and Space
        // gives 0b00100010.
        if (Input.GetKey(KeyCode.W)) snd_buf[12] |= 0b00000001;
        if (Input.GetKey(KeyCode.A)) snd_buf[12] |= 0b00000010;
        if (Input.GetKey(KeyCode.S)) snd_buf[12] |= 0b00000100;
        if (Input.GetKey(KeyCode.D)) snd_buf[12] |= 0b00001000;
        if (Input.GetKey(KeyCode.LeftShift)) snd_buf[12] |= 0b00010000;
        if (Input.GetKey(KeyCode.Space)) snd_buf[12] |= 0b00100000;
        if (Input.GetKey(KeyCode.RightArrow)) snd_buf[12] |= 0b01000000;
        if (is_initial_comm)
        {
            snd_buf[12] |= 0b10000000;
            is_initial_comm = false;
        }
    }


    void OnUdpRcvd(IAsyncResult ar)
    {
        try
        {
            // EndReceive overwrites ep_cont with the sender's endpoint, so later sends go to
            // whoever replied.
            var rcv_buf = udp.EndReceive(ar, ref ep_cont);
            // Only the first four bytes are read as the force; any exception here is swallowed.
            player.INPUT_FORCE = BitConverter.ToSingle(rcv_buf, 0);
        }
        catch
        {
        }
    }

    public bool TryParseExternalSettings(int is_tcp_mode, string ip_str, string port_pend_str, string port_cont_str)
    {
        try
        {
            // Any value other than 1 selects UDP. tcp_mode changes even when the address or ports
            // then fail to parse.
            tcp_mode = (is_tcp_mode == 1);
            IPAddress ip = IPAddress.Parse(ip_str);
            int port_pend = int.Parse(port_pend_str);
            int port_cont = int.Parse(port_cont_str);
            ep_pend = new IPEndPoint(ip, port_pend);
            ep_cont = new IPEndPoint(ip, port_cont);
            ext_cont = true;
        }
        catch
        {
            return false;
        }
        return true;
    }

    public bool TryParseBuiltinSettings(string pos_gain_str, string disp_int_gain_str, string vel_gain_str, string ang_gain_str, string ang_vel_gain_str)
    {
        try
        {
            // float.Parse follows the current culture's number format. On a failure, earlier gains
            // already hold their new values and ext_cont keeps its old value.
            pos_gain = float.Parse(pos_gain_str);
            disp_int_gain = float.Parse(disp_int_gain_str);
            vel_gain = float.Parse(vel_gain_str);
            ang_gain = float.Parse(ang_gain_str);
            ang_vel_gain = float.Parse(ang_vel_gain_str);
            ext_cont = false;
        }
        catch
        {
            return false;
        }
        return true;
    }
}
