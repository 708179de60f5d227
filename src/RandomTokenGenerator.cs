/*
 * Generates random tokens and listens for UDP datagrams on a fixed port. The generator fills a
 * buffer of the requested length from a cryptographic random source and Base64-encodes it with
 * three substitutions. The listener arms one asynchronous receive in its constructor and re-arms
 * it after each datagram, so receiving continues until Stop closes the client. Each datagram is
 * parsed as a JSON object, and the event fires only when a certain key is present.
 * DiscoveryMessageEventArgs carries a string read from that object and the parsed object itself.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Serilog;

public class RandomTokenGenerator
{
    public static string GenerateToken(uint length)
    {
        var rng = new RNGCryptoServiceProvider();
        // A length of zero gives an empty buffer and so an empty string. Every 3 bytes become 4
        // characters, so 32 bytes give 44 characters before substitution.
        var buffer = new byte[length];
        rng.GetBytes(buffer);
        return EncodeUrlSafe(buffer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string EncodeUrlSafe(byte[] bytes)
    {
        // The three Replace calls run in order, so each later call also sees text that earlier
        // calls produced.
        return Convert.ToBase64String(bytes).Replace(Module.t<string>(-1539150315), Module.q<string>(-529835368)).Replace(Module.p<string>(-1856872998), Module.p<string>(1843192277)).Replace(Module.s<string>(-1695669178), Module.m<string>(-1934728956));
    }

    /// <summary>
    /// Returns the placeholder when the given id is missing or empty, otherwise the id itself.
    /// </summary>
    public static Guid? FirstNonEmptyGuid(Guid? coalesceable, Guid? placeholder) => coalesceable is null || coalesceable == Guid.Empty ? placeholder : coalesceable;
}

public class UdpDiscoveryListener
{
    private const int Port = 6669;
    public event EventHandler<DiscoveryMessageEventArgs> MessageReceived;
    private readonly UdpClient _client = new UdpClient();
    private readonly IPEndPoint _endPoint = new IPEndPoint(IPAddress.Any, Port);

    public UdpDiscoveryListener()
    {
        // Both options must be set before Bind to take effect, and they let other sockets bind the
        // same port.
        _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _client.Client.ExclusiveAddressUse = false;
        _client.Client.Bind(_endPoint);
        // Receiving starts inside the constructor, so handlers attached afterwards miss any
        // datagram handled before they subscribe.
        _client.BeginReceive(new AsyncCallback(ReceiveCallback), _client);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReceiveCallback(IAsyncResult ar)
    {
        var udpClient = (UdpClient)ar.AsyncState;
        var remoteIpEndPoint = new IPEndPoint(IPAddress.Any, Port);
        byte[] receiveBytes;
        try
        {
            receiveBytes = udpClient.EndReceive(ar, ref remoteIpEndPoint);
        }
        catch (ObjectDisposedException)
        {
            // Stop closes the client, which completes the pending receive with this exception.
            // Returning without re-arming ends the loop.
            return;
        }
        var text = Encoding.UTF8.GetString(receiveBytes);
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                var json = Newtonsoft.Json.Linq.JObject.Parse(text);
                if (json.ContainsKey(Module.s<string>(-211745112)))
                {
                    MessageReceived?.Invoke(this, new DiscoveryMessageEventArgs {PayloadText = (string)json[Module.r<string>(-785942123)], PayloadJson = json });
                }
            }
            catch (Exception ex)
            {
                // A malformed packet, or a handler that fails on it, is only logged, and the
                // receive loop still re-arms below.
                Log.Error(ex, Module.p<string>(2060369940));
            }
        }
        // Also reached for empty or unparsable packets, so one bad datagram does not stop
        // listening.
        udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), ar.AsyncState);
    }

    public void Stop()
    {
        if (MessageReceived != null)
        {
            // Detaches every subscriber before the client is closed, so the listener keeps no
            // references to them.
            foreach (var subscription in MessageReceived.GetInvocationList())
                MessageReceived -= (EventHandler<DiscoveryMessageEventArgs>)subscription;
        }
        _client?.Close();
    }
}

public class DiscoveryMessageEventArgs
{
    private string _payloadText;
    private Newtonsoft.Json.Linq.JObject _payloadJson;

    public string PayloadText
    {
        get
        {
            return this._payloadText;
        }
        set
        {
            this._payloadText = value;
        }
    }

    public Newtonsoft.Json.Linq.JObject PayloadJson
    {
        get
        {
            return this._payloadJson;
        }
        set
        {
            this._payloadJson = value;
        }
    }
}
