/*
 * Runs a WebSocket endpoint that takes JSON requests from clients and turns them into
 * speech-engine actions and changes to shared bot settings. Each message is checked on the
 * socket's own callback, wrapped with its sender and pushed into a channel. A single background
 * loop reads that channel, picks a handler by the request string, and sends the reply back tagged
 * with the request's id. Because one reader runs every handler, handlers never overlap. Each start
 * builds a fresh server and channel and each stop completes that channel, so a stop must come
 * before another start can succeed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

public class SpeakerWebSocketServer
{
    /// <summary>
    /// Shared with the rest of the program; the handlers below change Enabled, SayEverything and
    /// events.Speak on it directly.
    /// </summary>
    private readonly BotSettings settings;
    private readonly SpeechEngine speechEngine;
    private readonly ProfileRepository profiles;
    private WebSocketServer server;
    /// <summary>
    /// Replaced on every successful start; OnClientMessage writes into whichever instance the field
    /// holds when a message arrives.
    /// </summary>
    private Channel<ClientMessage> channel;

    /// <summary>
    /// Raised from HandleSpeak, which runs on the message loop's background thread, so subscribers
    /// are called on that thread.
    /// </summary>
    public event EventHandler<Tuple<string, string>> Notification;

    public bool IsListening => server?.IsListening ?? false;

    /// <summary>
    /// Keyed by the WebSocketSharp session ID; filled by the open callback and emptied by the close
    /// callback.
    /// </summary>
    private readonly ConcurrentDictionary<string, ClientSocketBehavior> sessions = new();

    public SpeakerWebSocketServer(BotSettings settings, SpeechEngine speechEngine, ProfileRepository profiles)
    {
        this.settings = settings;
        this.speechEngine = speechEngine;
        this.profiles = profiles;
    }

    public void Shutdown() => StopServer();

    private void RaiseNotification(string title, string message)
    {
        Notification?.Invoke(this, new Tuple<string, string>(title, message));
    }

    /// <summary>
    /// Returns false without any change when a server already exists, so a second call never
    /// replaces a running one; returns true only after the listener has started.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartServer()
    {
        if (server != null)
        {
            return false;
        }

        try
        {
            Log.Debug(string.Format(Module.r<string>(-210446046), settings.websockets.Address, settings.websockets.Port));

            // An Address of exactly "*" uses the port-only constructor, which listens on every
            // interface; anything else must parse as an IP address, or start is refused and
            // nothing is created.
            if (settings.websockets.Address.Length == 1 && settings.websockets.Address[0] == '*')
            {
                server = new(settings.websockets.Port);
            }
            else if (IPAddress.TryParse(settings.websockets.Address, out IPAddress address))
            {
                server = new(address, settings.websockets.Port);
            }
            else
            {
                Log.Debug(Module.p<string>(316007784) + settings.websockets.Address + Module.s<string>(-127620158));
                return false;
            }

            // Created before the service is registered and started, so the first client message
            // always finds a channel; SingleReader matches the one loop that reads it.
            channel = Channel.CreateUnbounded<ClientMessage>(new UnboundedChannelOptions { SingleReader = true });
            // Copied into a local so the loop keeps reading this instance even after a later start
            // assigns a new channel to the field.
            Channel<ClientMessage> messages = channel;
            // The loop's task is not kept; the loop ends on its own once this channel is completed
            // and drained.
            Task.Factory.StartNew<Task>(() => ProcessMessagesAsync(messages), TaskCreationOptions.LongRunning);

            // WebSocketSharp calls CreateBehavior for each new connection on this endpoint path.
            server.AddWebSocketService<ClientSocketBehavior>(settings.websockets.Endpoint, CreateBehavior);
            server.Start();
        }
        catch (Exception)
        {
            // Completing the writer lets a loop that already started exit instead of waiting
            // forever; clearing server lets a later start try again.
            channel?.Writer.Complete();
            server = null;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Always returns true; with no server it does nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StopServer()
    {
        if (server == null)
        {
            return true;
        }

        Log.Debug(Module.p<string>(105770973));

        // The channel only lives for the length of the server instance
        channel?.Writer.Complete();

        if (server.IsListening)
        {
            server.Stop();
        }

        // Clearing the field is what lets StartServer build a new instance.
        server = null;

        return true;
    }

    /// <summary>
    /// Runs on the socket thread when a connection opens; if the ID is already present, the first
    /// entry is kept.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnClientOpened(ClientSocketBehavior sender)
    {
        Log.Debug(Module.s<string>(-1164019530) + sender.ID);

        if (!sessions.ContainsKey(sender
            .ID))
        {
            sessions.TryAdd(sender.ID, sender);
        }
    }

    /// <summary>
    /// Removing an ID that is not present is harmless, because TryRemove then just returns false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnClientClosed(ClientSocketBehavior sender)
    {
        Log.Debug(Module.s<string>(1803828602) + sender.ID);
        sessions.TryRemove(sender.ID, out _);
    }

    /// <summary>
    /// Called on the WebSocketSharp thread for each text frame; it only validates and enqueues, so
    /// slow handlers never hold up socket reads. Null or empty text is dropped with no reply.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnClientMessage(IWebSocketSession sender, string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        try
        {
            JObject message = JObject.Parse(json);

            // Each flag requires its field to exist and hold a JSON string; a number or an object
            // in either place fails the check.
            bool hasRequest = message.ContainsKey(Module.s<string>(1490218798)) && message[Module.r<string>(-1138106081)].Type == JTokenType.String;
            bool hasId = message.ContainsKey(Module.q<string>(-1400746950)) && message[Module.s<string>(2075375929)].Type == JTokenType.String;

            // A failed check gets a fixed reply sent straight on the socket, bypassing the
            // channel, so that reply carries no id.
            if (!(hasRequest & hasId))
            {
                sender.Context.WebSocket.Send(Module.q<string>(-189824364));
                return;
            }

            var envelope = new ClientMessage(sender, message);
            // On an unbounded channel TryWrite fails only after the writer is completed, so a
            // message arriving during a stop is dropped without a reply.
            channel.Writer.TryWrite(envelope);
        }
        catch (JsonReaderException)
        {
            // Only malformed JSON is answered here; any other exception from the parse or the send
            // leaves this method.
            sender.Context.WebSocket.Send(Module.r<string>(1290422448));
        }
    }

    // Reads the channel it was started with, so a loop ending after a restart leaves the new one alone.
    private async Task ProcessMessagesAsync(Channel<ClientMessage> channel)
    {
        Log.Debug(Module.q<string>(1986408426));

        // WaitToReadAsync returns false only once the writer is completed and every queued item
        // has been read, so messages queued before a stop are still answered.
        while (await channel.Reader.WaitToReadAsync())
        {
            while (channel.Reader.TryRead(out ClientMessage envelope))
            {
                // A request string that matches no branch leaves this object empty, so the client
                // still gets a reply holding only the id.
                JObject response = new();
                string request = envelope.Request;

                try
                {
                    // Some commands accept two spellings, and each pair maps to the same handler.
                    if (request == Module.q<string>(1248051202) || request == Module.r<string>(-360859204))
                    {
                        response = HandleDisable(envelope);
                    }
                    else if (request == Module.t<string>(-1941558983) || request == Module.t<string>(1203280151))
                    {
                        response = HandleEnable(envelope);
                    }
                    else if (request == Module.p<string>(1305828323))
                    {
                        response = HandleResume(envelope);
                    }
                    else if (request == Module.t<string>(-401600593))
                    {
                        response = HandleGetRequests(envelope);
                    }
                    else if (request == Module.t<string>(2015575189))
                    {
                        response = HandlePause(envelope);
                    }
                    else if (request == Module.r<string>(-624410268))
                    {
                        response = HandleStart(envelope);
                    }
                    else if (request == Module.t<string>(1118821870))
                    {
                        response = HandleStop(envelope);
                    }
                    else if (request == Module.p<string>(-603300083))
                    {
                        response = HandleSpeak(envelope);
                    }
                    else if (request == Module.s<string>(48357209))
                    {
                        response = HandleSayEverything(envelope);
                    }
                    else if (request == Module.q<string>(-18431124))
                    {
                        response = HandleEvents(envelope);
                    }
                }
                catch (Exception ex)
                {
                    // Any handler failure, including a conversion of a wrongly typed field,
                    // becomes an error reply instead of ending the loop.
                    Log.Error(ex, request);
                    response = new ResponseBuilder(envelope).Error(ex.Message);
                }

                // The id is added after the handler runs, so every reply (success, error or
                // unmatched) can be matched to its request.
                response[Module.r<string>(596557154)] = envelope.Id;
                try
                {
                    // Sent on the socket stored with the message, so the reply goes only to the
                    // client that asked.
                    envelope.Socket.Send(response.ToString(Formatting.None));
                }
                catch (InvalidOperationException)
                {
                    // The client closed before its answer was sent; the messages after it are still read.
                }
            }
        }

        Log.Debug(Module.r<string>(956896116));
    }

    /// <summary>
    /// Returns a fixed list of request names; some entries are the same values the dispatcher
    /// compares against, such as those routed to pause, stop and say-everything.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private JObject HandleGetRequests(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);

        JObject response = new();

        List<string> wordsAndPhrases = new()
        {
            Module.q<string>(-1344008705),
            Module.s<string>(-808347249),
            Module.t<string>(2015575189),
            Module.r<string>(1862655439),
            Module.t<string>(1118821870),
            Module.p<string>(-2102721168),
            Module.r<string>(333006090),
            Module.q<string>(1853512495),
            Module.r<string>(1373804031),
            Module.p<string>(1825485124),
            Module.s<string>(48357209)
        };

        response[Module.r<string>(-492634736)] = JArray.FromObject(wordsAndPhrases);

        return builder.Success(response);
    }

    /// <summary>
    /// Validates the voice name and text, optionally filters words, then picks a voice from the
    /// named profile and passes the job to the engine; any missing piece returns an error before
    /// the engine is touched.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private JObject HandleSpeak(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);

        if (!envelope.Data.TryGetValue(Module.p<string>(651179931), out JToken voiceToken))
        {
            return builder.Error(Module.r<string>(-1651801894));
        }

        if (!envelope.Data.TryGetValue(Module.s<string>(1302796425), out JToken data))
        {
            return builder.Error(Module.p<string>(-1492833291));
        }

        // Value<string> converts scalar tokens to text; an object or array token throws, and the
        // message loop turns that into an error reply.
        string voiceName = voiceToken.Value<string>();
        string command = data.Value<string>();

        if (string.IsNullOrEmpty(voiceName))
        {
            return builder.Error(Module.r<string>(2081075640));
        }

        if (string.IsNullOrEmpty(command))
        {
            return builder.Error(Module.q<string>(-1495564038));
        }

        // Filtering runs only when the request asks for it, a filter mode is set and the bad-word
        // list has entries; otherwise the text is spoken as sent.
        if (envelope.Data.TryGetValue(Module.t<string>(1066651361), out JToken filterToken) && filterToken.Value<bool>()
            && settings.BadWordFilter != UrlFilterMode.None && settings.badWords.Count > 0)
        {
            // Splitting on single spaces means a word joined to punctuation, such as "bad,", is
            // compared whole and is not matched by a listed "bad".
            string[] args = command.Split(' ');
            List<string> values = new();

            for (int z = 0; z < args.Length; ++z)
            {
                string arg = args[z];

                if (!settings.badWords.Contains(arg))
                {
                    values.Add(arg);
                }
                else if (settings.BadWordFilter == UrlFilterMode.YeetAll)
                {
                    return builder.Error(Module.r<string>(1553973512));
                }
            }

            // Reset the command to only include the words
            // that are allowed to be heard
            command = string.Join(Module.q<string>(-719888010), values);
        }

        VoiceProfile profile = profiles.FindProfileByName(voiceName);

        if (profile == null)
        {
            return builder.Error(Module.p<string>(-406944976));
        }

        VoiceSettings voice = profile.GetRandomVoice();

        // A profile that yields no voice is reported as an error rather than passed on.
        if (voice == null)
        {
            return builder.Error(Module.q<string>(-1874072351));
        }

        // The profile's own device is passed first and the global text-to-speech device second.
        Guid? deviceGuid = RandomTokenGenerator.FirstNonEmptyGuid(profile.AudioDevice, settings.textToSpeech.DeviceGuid);

        SpeechJob summary = new()
        {
            Voice = voice, RequestId = envelope.Id, Text = command
        };

        try
        {
            // Only VoiceNotFoundException is handled here; other failures from the engine reach
            // the loop's catch.
            speechEngine.SpeakText(command, voice, deviceGuid, summary);
        }
        catch (VoiceNotFoundException)
        {
            Log.Debug(voice.Name + Module.t<string>(1320026204) + envelope.Id);

            RaiseNotification(Module.p<string>(775208168), voice.Name + Module.t<string>(1320026204) + envelope.Id);
            return builder.Error(voice.Name + Module.r<string>(-299058940));
        }
        return builder.Success(null);
    }

    private JObject HandleStart(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);
        speechEngine.Start();
        return builder.Success(null);
    }

    private JObject HandlePause(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);
        speechEngine.Pause();
        return builder.Success(null);
    }

    private JObject HandleResume(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);
        speechEngine.Resume();
        return builder.Success(null);
    }

    private JObject HandleStop(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);

        // Stop is only sent while the engine reports it is available; the request succeeds either
        // way.
        if (speechEngine.IsAvailable)
        {
            speechEngine.Stop();
        }

        return builder.Success(null);
    }

    private JObject HandleDisable(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);

        // Resume and then Stop run before Enabled is cleared; the reply is success whatever state
        // the engine was in.
        speechEngine.Resume();
        speechEngine.Stop();
        settings.Enabled = false;

        return builder.Success(null);
    }

    private JObject HandleEnable(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);

        // Enabling only sets the flag; the engine is not started or resumed here.
        settings.Enabled = true;

        return builder.Success(null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private JObject HandleEvents(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);

        // A missing field or a JSON null is an error; any other token is read as text.
        if (!envelope.Data.TryGetValue(Module.q<string>(491794615), out JToken isEnabledToken) || isEnabledToken.Type == JTokenType.Null)
        {
            return builder.Error(Module.q<string>(-1324589264));
        }

        // Lowercased so the comparison ignores case; a value matching neither branch changes
        // nothing and still returns success.
        string isEnabled = isEnabledToken.Value<string>().ToLowerInvariant();

        if (isEnabled == Module.q<string>(-56928433))
        {
            settings.events.Speak = true;
        }
        else if (isEnabled == Module.r<string>(1699155359))
        {
            settings.events.Speak = false;
        }

        return builder.Success(null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private JObject HandleSayEverything(ClientMessage envelope)
    {
        ResponseBuilder builder = new(envelope);
        if (!envelope.Data.TryGetValue(Module.t<string>(2087628435), out JToken isEnabledToken) || isEnabledToken.Type == JTokenType.Null)
        {
            return builder.Error(Module.s<string>(-1959489046));
        }

        string isEnabled = isEnabledToken.Value<string>().ToLowerInvariant();
        if (isEnabled == Module.s<string>(622069334))
        {
            settings.SayEverything = true;
        }
        else if (isEnabled == Module.r<string>(-785942123))
        {
            // Turning the mode off is refused while speakingCommands is empty, which leaves
            // SayEverything as it was.
            if (settings.speakingCommands.Count == 0)
            {
                return builder.Error(Module.s<string>(2105993400));
            }

            settings.SayEverything = false;
        }

        return builder.Success(null);
    }

    /// <summary>
    /// Each connection gets its own behavior wired to the three callbacks above, so all of them
    /// share this server's channel field and session map.
    /// </summary>
    private ClientSocketBehavior CreateBehavior()
    {
        return new ClientSocketBehavior(OnClientOpened, OnClientClosed, OnClientMessage);
    }
}
