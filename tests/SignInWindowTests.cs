using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

/// <summary>Sign-in from the main window, as Program.Main builds it.</summary>
[Collection("SignIn")]
public class SignInWindowTests : IClassFixture<ChatServer>
{
    private readonly ChatServer server;

    public SignInWindowTests(ChatServer server)
    {
        this.server = server;
    }

    [Fact]
    public void SignsInFromTheWindowConnectingChatWhichItsButtonTogglesAndSignsOut()
    {
        MainWindowTestWindow.Run((form, services) =>
        {
            Control Find(string name) => MainWindowTestWindow.Find<Control>(form, name);
            var tokens = services.GetRequiredService<TokenStore>();
            var core = services.GetRequiredService<ConnectionHandler>();

            ((Button)Find("closeButton")).PerformClick();
            var browser = Task.Run(() => server.Visit());
            Assert.True(SignInServer.Eventually(() => Find("titleLabel").Text == "Streamer"));
            Assert.StartsWith("Signed in", browser.Result);
            Assert.True(tokens.TryGetToken(KnownGuids.BotKey, out TwitchSession kept) && !string.IsNullOrEmpty(kept.AccessToken));
            // The picture is the account's, drawn round at 48 by 48.
            Assert.Equal(48, ((PictureBox)Find("previewBox")).Image.Width);

            // Signed in, chat and the channel's events start by themselves; the connect button
            // then closes chat and opens it again.
            var connect = (Button)Find("connectButton");
            Assert.True(SignInServer.Eventually(() => core.IsChatConnected && core.IsChannelConnected && connect.Enabled));
            connect.PerformClick();
            Assert.True(SignInServer.Eventually(() => !core.IsChatConnected && connect.Enabled));
            connect.PerformClick();
            Assert.True(SignInServer.Eventually(() => core.IsChatConnected && connect.Enabled));

            // Signing out stops them all.
            ((Button)Find("closeButton")).PerformClick();
            Assert.True(SignInServer.Eventually(() => !core.IsSignedIn && Find("clearButton").Enabled));
            Assert.False(core.IsChatConnected || core.IsChannelConnected || core.IsPubSubConnected);
            ((Button)Find("clearButton")).PerformClick();
            Assert.False(tokens.TryGetToken(KnownGuids.BotKey, out _));
        });
    }

    [Fact]
    public void WithAKeptTokenTheWindowSignsInAndConnectsChatAsItOpens()
    {
        MainWindowTestWindow.Run((form, services) =>
        {
            Assert.True(SignInServer.Eventually(() => MainWindowTestWindow.Find<Label>(form, "titleLabel").Text == "Streamer"));
            var core = services.GetRequiredService<ConnectionHandler>();
            Assert.True(SignInServer.Eventually(() => core.IsChatConnected));
            MainWindowTestWindow.Find<Button>(form, "closeButton").PerformClick();
            Assert.True(SignInServer.Eventually(() => !core.IsSignedIn));
        }, settings =>
        {
            using (var kept = AppBootstrap.CreateServices(settings))
                kept.GetRequiredService<TokenStore>().SaveToken(KnownGuids.BotKey, server.Session);
        });
    }
}
