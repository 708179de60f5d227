using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

/// <summary>Sign-in from the main window, as Program.Main builds it.</summary>
[Collection("SignIn")]
public class SignInWindowTests : IClassFixture<SignInServer>
{
    private readonly SignInServer server;

    public SignInWindowTests(SignInServer server)
    {
        this.server = server;
    }

    [Fact]
    public void SignsInFromTheWindowShowingTheAccountAndSignsOut()
    {
        MainWindowTestWindow.Run((form, services) =>
        {
            Control Find(string name) => MainWindowTestWindow.Find<Control>(form, name);
            var tokens = services.GetRequiredService<TokenStore>();

            ((Button)Find("closeButton")).PerformClick();
            var browser = Task.Run(() => server.Visit());
            Assert.True(SignInServer.Eventually(() => Find("titleLabel").Text == "Streamer"));
            Assert.StartsWith("Signed in", browser.Result);
            Assert.True(tokens.TryGetToken(KnownGuids.SecondKey, out CacheSession kept) && !string.IsNullOrEmpty(kept.AccessToken));
            // The picture is the account's, drawn round at 48 by 48.
            Assert.Equal(48, ((PictureBox)Find("previewBox")).Image.Width);

            ((Button)Find("closeButton")).PerformClick();
            Assert.True(SignInServer.Eventually(() => !services.GetRequiredService<ConnectionHandler>().IsBusy && Find("clearButton").Enabled));
            ((Button)Find("clearButton")).PerformClick();
            Assert.False(tokens.TryGetToken(KnownGuids.SecondKey, out _));
        });
    }
}
