using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using TwitchSpeaker.Enums;
using Xunit;

/// <summary>The event alerts and channel-point rewards tabs, driven as a person would.</summary>
[Collection("Core")]
public class MainWindowAlertsTests
{
    static MainWindowAlertsTests()
    {
        // The window's settings, profiles and databases in a temporary data folder, as MainWindowTests.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "mainwindow-tests-" + Guid.NewGuid()));
    }

    [Fact]
    public void EventAlertTextsAreAddedEditedAndRemovedAndSpokenWithTheAlertVoice()
    {
        var saved = MainWindowAlertsSpeech.Profile("English_(America)");
        var chosen = MainWindowAlertsSpeech.Profile("English_(Great_Britain)");
        MainWindowTestWindow.Run((form, services) =>
        {
            var spoken = MainWindowAlertsSpeech.Listen(services);

            // The saved alert voice is shown as the window opens, and choosing another one keeps it.
            var voices = MainWindowTestWindow.Find<ComboBox>(form, "voiceComboBox2");
            Assert.Equal(saved.Name, voices.Text);
            voices.SelectedIndex = voices.FindStringExact(chosen.Name);
            MainWindowTestWindow.Find<CheckBox>(form, "speakCheckBox").Checked = true;

            var tree = MainWindowTestWindow.Find<TreeView>(form, "eventTree");
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == nameof(EventString.Follow));
            var list = MainWindowTestWindow.Find<ListView>(form, "eventListView2");
            var text = MainWindowTestWindow.Find<TextBox>(form, "stringTextBox");
            var weight = MainWindowTestWindow.Find<TextBox>(form, "weightTextBox");
            var enabled = MainWindowTestWindow.Find<CheckBox>(form, "enabledCheckBox");
            var add = MainWindowTestWindow.Find<Button>(form, "addButton4");
            Assert.Equal(2, list.Items.Count);
            Assert.Equal("100%", weight.Text);

            // Add: a weight that is no number keeps the button off; the shown "100%" lets it on.
            text.Text = "%user% is here";
            weight.Text = "lots";
            Assert.False(add.Enabled);
            weight.Text = "100%";
            Assert.True(add.Enabled);
            enabled.Checked = true;
            add.PerformClick();
            Application.DoEvents();
            Assert.Equal(3, list.Items.Count);

            // Edit the first text: half the weight, turned off.
            list.Items[0].Selected = true;
            Application.DoEvents();
            Assert.Equal("old greeting", text.Text);
            text.Text = "old greeting to %user%";
            weight.Text = "50%";
            enabled.Checked = false;
            MainWindowTestWindow.Find<Button>(form, "updateButton").PerformClick();

            // Remove the second.
            list.Items[0].Selected = false;
            list.Items[1].Selected = true;
            Application.DoEvents();
            MainWindowTestWindow.Find<Button>(form, "removeButton").PerformClick();
            Application.DoEvents();
            Assert.Equal(2, list.Items.Count);

            // A follow, handed to the core as its channel client hands it on, speaks the one text left on.
            MainWindowAlertsSpeech.Hand(services, "OnChannelFollow", new EventSubUser(JObject.Parse("{'user_id':'71','user_login':'ann','user_name':'Ann'}")));
            var request = MainWindowAlertsSpeech.Spoken(services, spoken, "Ann is here");
            Assert.Equal("English_(Great_Britain)", request.VoiceName);
        }, settings =>
        {
            settings.Enabled = settings.events.Follows = true;
            settings.events.Speak = false;
            settings.events.Voice = saved.Id;
            settings.events.EventStrings = new ObservableCollection<EventEntry>
            {
                new EventEntry(EventString.Follow, 1f, "old greeting", true),
                new EventEntry(EventString.Follow, 1f, "older greeting", true),
                new EventEntry(EventString.Sub, 1f, "a sub", true),
            };
        });

        var events = BotSettings.ReadConfig().events;
        Assert.True(events.Speak);
        Assert.Equal(chosen.Id, events.Voice);
        Assert.Equal(new[] { "old greeting to %user% 0.5 False", "a sub 1 True", "%user% is here 1 True" },
            events.EventStrings.Select(e => $"{e.String} {e.Weight} {e.Enabled}"));
    }

    [Fact]
    public void ARewardsVoiceTextsSayInputIgnoredAndDeletionAreSavedAndItsRedemptionsSpoken()
    {
        var fallback = MainWindowAlertsSpeech.Profile("English_(America)");
        var chosen = MainWindowAlertsSpeech.Profile("English_(Great_Britain)");
        MainWindowTestWindow.Run((form, services) =>
        {
            var spoken = MainWindowAlertsSpeech.Listen(services);
            var rewards = MainWindowTestWindow.Find<ListView>(form, "itemList");
            Assert.Equal(new[] { "Hydrate", "Say it", "Dance" }, rewards.Items.Cast<ListViewItem>().Select(i => i.Text));

            // The first reward: its voice, and its one text rewritten with another weight.
            rewards.Items[0].Selected = true;
            Application.DoEvents();
            var voice = MainWindowTestWindow.Find<ComboBox>(form, "speakerComboBox");
            Assert.Equal("Default", voice.Text);
            voice.SelectedIndex = voice.FindStringExact(chosen.Name);
            var texts = MainWindowTestWindow.Find<ListView>(form, "rewardTextListView");
            texts.Items[0].Selected = true;
            Application.DoEvents();
            var text = MainWindowTestWindow.Find<TextBox>(form, "rewardStringTextBox");
            var weight = MainWindowTestWindow.Find<TextBox>(form, "rewardWeightTextBox");
            Assert.Equal(new[] { "old line", "1.0" }, new[] { text.Text, weight.Text });
            text.Text = "time to drink water";
            weight.Text = "2.5";
            MainWindowTestWindow.Find<Button>(form, "updateRewardTextButton").PerformClick();

            // A redemption, handed to the core as its channel client hands it on, speaks the text with the reward's voice.
            MainWindowAlertsSpeech.Hand(services, "OnChannelRedemption", MainWindowAlertsSpeech.Redemption("r-1", ""));
            Assert.Equal("English_(Great_Britain)", MainWindowAlertsSpeech.Spoken(services, spoken, "time to drink water").VoiceName);

            // The second says the viewer's input, with the alert voice; then it is ignored.
            rewards.Items[1].Selected = true;
            Application.DoEvents();
            MainWindowTestWindow.Find<CheckBox>(form, "sayInputCheckBox").Checked = true;
            MainWindowAlertsSpeech.Hand(services, "OnChannelRedemption", MainWindowAlertsSpeech.Redemption("r-2", "hello from the chat"));
            Assert.Equal("English_(America)", MainWindowAlertsSpeech.Spoken(services, spoken, "hello from the chat").VoiceName);
            MainWindowTestWindow.Find<CheckBox>(form, "ignoredCheckBox").Checked = true;

            // The third is deleted.
            rewards.Items[2].Selected = true;
            Application.DoEvents();
            MainWindowTestWindow.Find<Button>(form, "deleteRewardButton").PerformClick();
            Application.DoEvents();
            Assert.Equal(2, rewards.Items.Count);
        }, settings =>
        {
            settings.Enabled = settings.events.Speak = settings.events.ChannelPoints = true;
            settings.events.Voice = fallback.Id;
            settings.channelPoints.Rewards = new ObservableCollection<ChannelPointReward>
            {
                new ChannelPointReward { Id = "r-1", Name = "Hydrate", Cost = 100, Messages = { new WeightedMessage { Weight = 1f, Enabled = true, String = "old line" } } },
                new ChannelPointReward { Id = "r-2", Name = "Say it", Cost = 50, UserInput = true },
                new ChannelPointReward { Id = "r-3", Name = "Dance", Cost = 10 },
            };
        });

        var saved = BotSettings.ReadConfig().channelPoints.Rewards;
        Assert.Equal(new[] { "r-1", "r-2" }, saved.Select(r => r.Id));
        Assert.Equal(chosen.Id, saved[0].Voice);
        Assert.Equal("time to drink water 2.5 True", saved[0].Messages.Select(m => $"{m.String} {m.Weight} {m.Enabled}").Single());
        Assert.Equal(new[] { true, true }, new[] { saved[1].SayInput, saved[1].Ignored });
    }
}

/// <summary>Voice profiles in the program's profile file, and what the window's speech engine speaks.</summary>
static class MainWindowAlertsSpeech
{
    public static VoiceProfile Profile(string voice)
    {
        var profiles = new ProfileRepository();
        var profile = profiles.AddProfile("alerts-" + voice + "-" + Guid.NewGuid().ToString("N"));
        profiles.AddVoice(profile, new VoiceSettings { Name = voice, Volume = 1 });
        profiles.Save();
        return profile;
    }

    /// <summary>What the engine starts to speak, each kept once it has been played to its end.</summary>
    public static ConcurrentQueue<SpeechRequest> Listen(ServiceProvider services)
    {
        var started = new ConcurrentQueue<SpeechRequest>();
        var spoken = new ConcurrentQueue<SpeechRequest>();
        var engine = services.GetRequiredService<SpeechEngine>();
        engine.SpeechStarted += (s, e) => started.Enqueue(e);
        // Raised as the backend finishes a playback.
        engine.SpeechPlayed += (s, e) => { if (started.Contains(e)) spoken.Enqueue(e); };
        Assert.True(SignInServer.Eventually(() => engine.VoiceOptionCount > 0));
        return spoken;
    }

    /// <summary>An event handed to the core's own handler of its channel client.</summary>
    public static void Hand(ServiceProvider services, string handler, object e)
    {
        var core = services.GetRequiredService<ConnectionHandler>();
        var method = typeof(ConnectionHandler).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
        // The channel client raises its events on its own thread, not the window's.
        var run = System.Threading.Tasks.Task.Run(() => method.Invoke(core, new[] { null, e }));
        Assert.True(SignInServer.Eventually(() => run.IsCompleted));
        run.Wait();
    }

    public static RedemptionAddedEvent Redemption(string reward, string input)
    {
        return new RedemptionAddedEvent(JObject.Parse("{'id':'" + Guid.NewGuid() + "','user_id':'72','user_login':'cid','user_name':'Cid','user_input':'"
            + input + "','reward':{'id':'" + reward + "','title':'any','cost':1}}"));
    }

    public static SpeechRequest Spoken(ServiceProvider services, ConcurrentQueue<SpeechRequest> spoken, string text)
    {
        Assert.True(SignInServer.Eventually(() => spoken.Any(r => r.Text == text)), "not spoken: " + text + " (spoken: " + string.Join(" | ", spoken.Select(r => r.Text)) + ")");
        // The engine back at rest (IsAvailable holds while it speaks): a window closed while the
        // engine changes state hangs (its state change waits for the window, the window's close for the engine).
        var engine = services.GetRequiredService<SpeechEngine>();
        Assert.True(SignInServer.Eventually(() => !engine.IsAvailable));
        return spoken.First(r => r.Text == text);
    }
}
