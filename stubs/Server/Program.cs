// Stand-in server for the outside services the program calls: one file per service, each mapping
// only the routes its client calls. Start: dotnet StubServer.dll [port] (or STUB_PORT; default 5599).
var port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("STUB_PORT") ?? "5599";
var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.UseWebSockets();

Control.Map(app);
Welderia.Map(app);
CereVoice.Map(app);
MideMex.Map(app);
TtsMonster.Map(app);
TwitchChat.Map(app);
TwitchAuth.Map(app);
TwitchApi.Map(app);
TwitchEventSub.Map(app);
TwitchPubSub.Map(app);
Streamlabs.Map(app);
StreamElements.Map(app);
Updates.Map(app);

app.Run();
