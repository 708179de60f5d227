/*
 * Bridges a WebSocketSharp socket to the rest of the class by turning its open, close, error and
 * message events into timestamps, raised events and entries in the shared messageChannel. Text or
 * binary frames, and raw strings passed to HandleRawMessage, are parsed as JSON objects and
 * written to that channel, which RunAsync drains. Opening starts the keep-alive task. Closing
 * completes the channel writer and detaches all four handlers before clearing webSocket.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using WebSocket = WebSocketSharp.WebSocket;

public partial class ConnectionKeeper
{
    private WebSocket webSocket;

    private void OnOpened(object sender, EventArgs e)
    {
        // lastActivityAt starts at the open time and is refreshed by every received message.
        lastActivityAt = GetUtcNow();
        openedAt = GetUtcNow();
        RunTask(new Func<Task>(KeepAliveAsync));
        // ServiceConnected, which IPubSubConnection.Connected hands on: this is the open that the
        // core's Connected handler hears each time the socket opens.
        RaiseServiceConnected();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnClosed(object sender, CloseEventArgs e)
    {
        // Completing the writer makes later TryWrite calls fail, and lets a reader finish once the
        // buffered messages are read.
        messageChannel.Writer.Complete();
        UnsubscribeOpen(webSocket, OnOpened);
        UnsubscribeClose(webSocket, OnClosed);
        UnsubscribeError(webSocket, OnErrored);
        UnsubscribeMessage(webSocket, OnMessageReceived);
        // The handlers are removed before the field is cleared, so this socket raises no further
        // events into this instance.
        webSocket = null;
        LogDebug(Logger, Module.o<string>(-1318207839));
        // A close that is not reported as clean is surfaced as InternalServerError.
        RaiseClosed(WasClean(e) ? WebSocketCloseStatus.NormalClosure : WebSocketCloseStatus.InternalServerError);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnErrored(object sender, ErrorEventArgs e)
    {
        // When the error carries no exception, the logged message falls back to the error's text.
        Exception error = GetErrorException(e);
        LogErrorWithException(Logger, GetErrorException(e), ConcatThree(Module.p<string>(1832991442), (error != null ? GetExceptionMessage(error) : null) ?? GetErrorText(e), Module.s<string>(974541973)));
        RaiseErrorOccurred(GetErrorException(e));
    }

    private void OnMessageReceived(object sender, MessageEventArgs e)
    {
        string text = string.Empty;
        if (IsTextMessage(e))
        {
            text = GetMessageData(e);
        }
        else if (IsBinaryMessage(e))
        {
            // Binary frames are decoded as UTF-8, so they are parsed the same way as text frames.
            text = DecodeBytes(GetUtf8Encoding(), GetRawData(e));
        }
        lastActivityAt = GetUtcNow();
        try
        {
            // Text that is not valid JSON is dropped by the empty catch.
            messageChannel.Writer.TryWrite(new MessageEnvelope((JObject)ParseJToken(text)));
        }
        catch (JsonReaderException)
        {
        }
    }

    public void HandleRawMessage(string json)
    {
        StringReader stringReader = CreateStringReader(json);
        try
        {
            JsonTextReader jsonTextReader = CreateJsonTextReader(stringReader);
            try
            {
                // Unlike OnMessageReceived, this method does not catch parse errors, so they reach
                // the caller.
                messageChannel.Writer.TryWrite(new MessageEnvelope((JObject)ReadJToken(jsonTextReader)));
            }
            finally
            {
                if (jsonTextReader != null)
                {
                    DisposeObject(jsonTextReader);
                }
            }
        }
        finally
        {
            if (stringReader != null)
            {
                DisposeObject(stringReader);
            }
        }
    }

    [AsyncStateMachine(typeof(ChannelDrainer))]
    private Task RunAsync()
    {
        // Starts the ChannelDrainer state machine with this instance as Owner and returns its
        // task.
        ChannelDrainer stateMachine = default(ChannelDrainer);
        stateMachine.Builder = AsyncTaskMethodBuilder.Create();
        stateMachine.Owner = this;
        stateMachine.State = -1;
        stateMachine.Builder.Start(ref stateMachine);
        return stateMachine.Builder.Task;
    }
}
