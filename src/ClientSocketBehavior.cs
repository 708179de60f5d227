/*
 * Adapts a websocket-sharp session to three callbacks given at construction: open and close pass
 * the behavior itself, and each incoming message is passed on as text along with the session.
 * SendMessage serializes a SocketMessage, logs it at Verbose level with the session ID, and sends
 * it as text.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Serilog;
using WebSocketSharp;
using WebSocketSharp.Server;

class ClientSocketBehavior : WebSocketBehavior
{
    private readonly Action<ClientSocketBehavior> _onOpen;
    private readonly Action<ClientSocketBehavior> _onClose;
    private readonly Action<IWebSocketSession, string> _onMessage;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ClientSocketBehavior()
    {
        // Always throws, so a usable instance must come from the three-callback constructor.
        throw new ArgumentException(Module.t<string>(-525650943));
    }

    public ClientSocketBehavior(Action<ClientSocketBehavior> onOpen, Action<ClientSocketBehavior> onClose, Action<IWebSocketSession, string> onMessage)
    {
        _onOpen = onOpen;
        _onClose = onClose;
        _onMessage = onMessage;
    }

    protected override void OnOpen() =>
        _onOpen?.Invoke(this);

    protected override void OnClose(CloseEventArgs e) =>
        _onClose?.Invoke(this);

    protected override void OnMessage(MessageEventArgs e)
    {
        var message = e.Data;

        // Binary frames are decoded as UTF-8 so the message callback always gets a string.
        if (e.IsBinary)
            message = Encoding.UTF8.GetString(e.RawData);

        _onMessage?.Invoke(this, message);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SendMessage(SocketMessage message)
    {
        var serialized = message.Serialize();
        Serilog.Log.Verbose(Module.q<string>(623170468) + ID + Module.r<string>(1655992721) + serialized);
        base.Send(serialized);
    }
}
