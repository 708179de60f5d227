using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The stand-in server with the update feed's address pointed at it.</summary>
public class UpdateServer : HttpVoicesServer
{
    public UpdateServer()
    {
        Environment.SetEnvironmentVariable("UPDATE_URL", Url + "updates/");
    }

    /// <summary>Publishes a feed: Stable at the running version, Beta one minor version above it.</summary>
    public void Publish()
    {
        var version = AppBootstrap.CurrentVersion;
        var feed = new JObject
        {
            ["Stable"] = new JObject { ["name"] = "current", ["version"] = version.ToString(), ["fileName"] = "update-current.zip", ["assetId"] = "stable-current", ["body"] = "- nothing new" },
            ["Beta"] = new JObject { ["name"] = "next", ["version"] = new Version(version.Major, version.Minor + 1).ToString(), ["fileName"] = "update-next.zip", ["assetId"] = "beta-next", ["body"] = "## Next\n\n- **faster** queue" },
        };
        Post("updates", feed.ToString());
    }
}

/// <summary>
/// The update check as the main window runs it (ConnectStateMachine): the update window built on
/// the settings and the release feed, its check with a notice callback, then the window itself.
/// </summary>
public class UpdateTests : IClassFixture<UpdateServer>
{
    static UpdateTests()
    {
        // The download goes to the data folder, which Mono builds from XDG_CONFIG_HOME.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "update-tests-" + Guid.NewGuid()));
    }

    public UpdateTests(UpdateServer server)
    {
        // The update window takes the main window as its owner; one a window test closed can't be.
        AppBootstrap.MainForm = null;
        server.Publish();
    }

    private static UpdateForm Check(string channel, out string notice)
    {
        var form = new UpdateForm(new BotSettings { UpdateChannel = channel }, new NotificationService(), null);
        string found = null;
        Assert.True(form.CheckForUpdatesAsync(name => found = name).Result);
        notice = found;
        form.Show();
        return form;
    }

    [Fact]
    public void NewerReleaseGivesNoticeAndRenderedNotes()
    {
        using (var form = Check("Beta", out string notice))
        {
            Assert.Equal("next", notice);
            // The release log link opens the notes window modally: read it from its own loop.
            string notes = null;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith("Release Changelog"));
                if (window == null)
                    return;
                timer.Stop();
                notes = ((WebBrowser)window.Controls[0]).DocumentText;
                window.Close();
            };
            timer.Start();
            var link = (LinkLabel)form.Controls["InstalledVersionLinky"];
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            Assert.Contains("<h2 id=\"next\">Next</h2>", notes);
            Assert.Contains("<li><strong>faster</strong> queue</li>", notes);
        }
    }

    [Fact]
    public void SameVersionGivesNoNotice()
    {
        using (var form = Check("Stable", out string notice))
        {
            Assert.Null(notice);
            Assert.False(form.Controls["updateRestartBtn"].Enabled);
        }
    }

    [Fact]
    public void UnreachableFeedEndsTheCheckQuietly()
    {
        string address = Environment.GetEnvironmentVariable("UPDATE_URL");
        Environment.SetEnvironmentVariable("UPDATE_URL", "http://127.0.0.1:1/");
        try
        {
            using (var form = new UpdateForm(new BotSettings(), new NotificationService(), null))
                Assert.False(form.CheckForUpdatesAsync().Result);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UPDATE_URL", address);
        }
    }

    [Fact]
    public void DownloadLandsInTheDownloadFolder()
    {
        string path = AppPaths.GetDownloadPath("update-next.zip");
        using (var form = Check("Beta", out _))
        {
            var button = (Button)form.Controls["updateRestartBtn"];
            button.PerformClick();
            for (int i = 0; button.Text != "Install + Restart" && i < 200; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.Equal("Install + Restart", button.Text);
        }
        using (var zip = ZipFile.OpenRead(path))
        using (var notes = new StreamReader(zip.GetEntry("CHANGELOG.md").Open()))
            Assert.Equal("## Next\n\n- **faster** queue", notes.ReadToEnd());
    }

    [Fact]
    public void AFeedThatStopsAnsweringBeforeTheDownloadOffersARetryAndTheWindowCloses()
    {
        string address = Environment.GetEnvironmentVariable("UPDATE_URL");
        using (var form = Check("Beta", out _))
        {
            // The feed answers the check, then not the download's address lookup.
            Environment.SetEnvironmentVariable("UPDATE_URL", "http://127.0.0.1:1/");
            try
            {
                var failed = false;
                MainWindowTestWindow.WhenDialogShows(box => { failed = true; box.Close(); });
                var button = (Button)form.Controls["updateRestartBtn"];
                button.PerformClick();
                for (int i = 0; button.Text != "Retry" && i < 200; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.True(failed);
                Assert.Equal("Retry", button.Text);
                Assert.True(button.Enabled);
                form.Close();
                Assert.False(form.Visible);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UPDATE_URL", address);
            }
        }
    }
}
