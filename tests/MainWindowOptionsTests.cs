using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Serilog.Events;
using Speaker.Enums;
using WebSocketSharp;
using Xunit;
using static MainWindowTestWindow;

/// <summary>
/// The main window's commands, filters, general options and voice engine panel, driven through its
/// controls; what they change is checked in the saved settings and, where the program applies it on
/// a short path of its own, in what is spoken.
/// </summary>
[Collection("Core")]
public class MainWindowOptionsTests : IDisposable
{
    private readonly string settingsBefore;

    static MainWindowOptionsTests()
    {
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "mainwindow-tests-" + Guid.NewGuid()));
    }

    // The window tests share one data folder: the settings a test changes are put back after it,
    // so the next window starts as it would have.
    public MainWindowOptionsTests()
    {
        BotSettings.ReadConfig();
        settingsBefore = File.ReadAllText(AppPaths.GetDataPath("Settings.json"));
    }

    public void Dispose() => File.WriteAllText(AppPaths.GetDataPath("Settings.json"), settingsBefore);

    [Fact]
    public void VoiceCommandsTakeTheirVoicesAndTheRoleBoxesSetThePermissions()
    {
        var command = "!c" + Guid.NewGuid().ToString("N");
        Guid voice = Guid.Empty;
        UserRole commandRoles = 0, chatRoles = 0;
        Run((form, services) =>
        {
            var profile = services.GetRequiredService<ProfileRepository>().AddProfile("command-" + Guid.NewGuid().ToString("N"));
            voice = profile.Id;
            var settings = services.GetRequiredService<BotSettings>();
            commandRoles = settings.customCommands.Permissions;
            chatRoles = settings.Permissions;

            var name = Find<TextBox>(form, "nameTextBox4");
            var add = Find<Button>(form, "addButton2");
            var list = Find<ListView>(form, "voiceList");
            foreach (var text in new[] { command, command + "-gone" })
            {
                name.Text = text;
                Assert.True(add.Enabled);
                add.PerformClick();
                Application.DoEvents();
            }
            Assert.Equal(new[] { command, command + "-gone" }, list.Items.Cast<ListViewItem>().Skip(list.Items.Count - 2).Select(i => i.Text));

            // The second command is removed again, the first takes the new profile as its voice.
            list.Items[list.Items.Count - 1].Selected = true;
            Application.DoEvents();
            Find<Button>(form, "removeButton2").PerformClick();
            list.Items[list.Items.Count - 1].Selected = true;
            Application.DoEvents();
            Assert.Equal(command, name.Text);
            var voices = Find<ComboBox>(form, "voiceComboBox");
            voices.SelectedItem = voices.Items.Cast<VoiceProfileSnapshot>().Single(v => v.AudioDevice == voice);
            Application.DoEvents();

            Raise(Find<CheckBox>(form, "commandVipCheckBox"), "OnClick", EventArgs.Empty);
            Raise(Find<CheckBox>(form, "moderatorCheckBox"), "OnClick", EventArgs.Empty);
        });

        var saved = BotSettings.ReadConfig();
        Assert.Equal(voice, saved.customCommands.Commands.Single(c => c.Command == command).Voice);
        Assert.DoesNotContain(saved.customCommands.Commands, c => c.Command == command + "-gone");
        Assert.Equal(commandRoles ^ UserRole.Vip, saved.customCommands.Permissions);
        Assert.Equal(chatRoles ^ UserRole.Moderator, saved.Permissions);
    }

    [Fact]
    public void BadWordsAndReplacementRulesSetInTheWindowChangeWhatIsSpoken()
    {
        var word = "w" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var match = "m" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Run((form, services) =>
        {
            var settings = services.GetRequiredService<BotSettings>();
            Find<TextBox>(form, "textBoxWord").Text = word;
            Find<Button>(form, "addWordButton").PerformClick();
            Find<ComboBox>(form, "filterModeComboBox").SelectedIndex = (int)UrlFilterMode.Strip;

            // A rule is added, then edited into the one kept; the preview follows each step.
            Find<TextBox>(form, "inputTextBox").Text = "say " + match;
            Find<TextBox>(form, "matchTextBox").Text = match;
            Find<TextBox>(form, "replacementTextBox").Text = "first";
            Find<CheckBox>(form, "enabledCheckBox2").Checked = true;
            Find<Button>(form, "addRuleButton").PerformClick();
            Assert.Equal("say first", Find<TextBox>(form, "previewTextBox").Text);
            var rules = Find<ListView>(form, "entryListView");
            rules.Items[rules.Items.Count - 1].Selected = true;
            Application.DoEvents();
            Find<TextBox>(form, "replacementTextBox").Text = "second";
            Find<Button>(form, "updateRuleButton").PerformClick();
            Assert.Equal("say second", Find<TextBox>(form, "previewTextBox").Text);

            var spoken = MainWindowOptionsSpeech.Say(form, services, "one " + word + " " + match + " two", true);
            Assert.DoesNotContain(word, spoken.Text);
            Assert.DoesNotContain(match, spoken.Text);
            Assert.Contains("second", spoken.Text);
            Assert.Equal(UrlFilterMode.Strip, settings.BadWordFilter);
        });

        var saved = BotSettings.ReadConfig();
        Assert.Contains(word, saved.badWords);
        Assert.Equal(UrlFilterMode.Strip, saved.BadWordFilter);
        var rule = saved.replacements.Single(r => r.Replace == match);
        Assert.Equal("second", rule.With);
        Assert.True(rule.Enabled);
    }

    [Fact]
    public void IgnoredPrefixesSpeakingCommandsIgnoredEmotesAndTheUrlFilterAreSaved()
    {
        var mark = Guid.NewGuid().ToString("N").Substring(0, 8);
        Run((form, services) =>
        {
            foreach (var (box, add, list, remove) in new[]
            {
                ("prefixTextBox", "addPrefixButton", "prefixesListBox", "removePrefixButton"),
                ("commandTextBox", "addCommandButton", "commandsListBox", "removeCommandButton"),
                ("allowedEmoteTextBox", "addAllowedEmoteButton", "allowedEmotesListBox", "removeAllowedEmoteButton"),
            })
            {
                // Two entries are added and the second removed again.
                foreach (var text in new[] { box + mark, box + mark + "-gone" })
                {
                    Find<TextBox>(form, box).Text = text;
                    Assert.True(Find<Button>(form, add).Enabled);
                    Find<Button>(form, add).PerformClick();
                }
                var entries = Find<ListBox>(form, list);
                entries.SelectedItem = box + mark + "-gone";
                Assert.True(Find<Button>(form, remove).Enabled);
                Find<Button>(form, remove).PerformClick();
                Assert.Contains(box + mark, entries.Items.Cast<string>());
                Assert.DoesNotContain(box + mark + "-gone", entries.Items.Cast<string>());
            }
            Find<ComboBox>(form, "urlFilterComboBox").SelectedIndex = (int)UrlFilterMode.YeetAll;
        });

        var saved = BotSettings.ReadConfig();
        Assert.Contains("prefixTextBox" + mark, saved.ignorePrefixes);
        Assert.Contains("commandTextBox" + mark, saved.speakingCommands);
        Assert.Contains("allowedEmoteTextBox" + mark, saved.allowedEmotes);
        Assert.DoesNotContain("prefixTextBox" + mark + "-gone", saved.ignorePrefixes);
        Assert.DoesNotContain("commandTextBox" + mark + "-gone", saved.speakingCommands);
        Assert.DoesNotContain("allowedEmoteTextBox" + mark + "-gone", saved.allowedEmotes);
        Assert.Equal(UrlFilterMode.YeetAll, saved.UrlFilter);
    }

    [Fact]
    public void CtrlUpMovesARuleBeforeTheOneAboveItEvenAfterAKeyOnARowThatIsNoRule()
    {
        var match = "k" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Run((form, services) =>
        {
            foreach (var with in new[] { "a", "b" })
            {
                Find<TextBox>(form, "matchTextBox").Text = match;
                Find<TextBox>(form, "replacementTextBox").Text = with;
                Find<CheckBox>(form, "enabledCheckBox2").Checked = true;
                Find<Button>(form, "addRuleButton").PerformClick();
            }
            Find<TextBox>(form, "inputTextBox").Text = match;
            Assert.Equal("a", Find<TextBox>(form, "previewTextBox").Text);

            // A row that is no rule fails in the selection handler, yet stays selected; a key on it
            // is ignored, and must not block the keys that follow.
            var rules = Find<ListView>(form, "entryListView");
            var stranger = rules.Items.Add("no rule");
            Assert.ThrowsAny<Exception>(() => stranger.Selected = true);
            Raise(rules, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Up));
            rules.Items.Remove(stranger);

            rules.Items[rules.Items.Count - 1].Selected = true;
            Raise(rules, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Up));
            Assert.Equal("b", Find<TextBox>(form, "previewTextBox").Text);
        });

        Assert.Equal(new[] { "b", "a" }, BotSettings.ReadConfig().replacements.Where(r => r.Replace == match).Select(r => r.With));
    }

    [Fact]
    public void TheGeneralOptionsAreSavedAndSpokenAudioGoesToTheChosenFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "mainwindow-audio-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        bool enabled = false, sticky = false;
        Run((form, services) =>
        {
            var settings = services.GetRequiredService<BotSettings>();
            enabled = settings.Enabled;
            sticky = settings.StickyRandomVoice;
            Raise(Find<CheckBox>(form, "enabledCheckBox3"), "OnClick", EventArgs.Empty);
            Raise(Find<CheckBox>(form, "stickyCheckBox"), "OnClick", EventArgs.Empty);

            // The console never logs below Debug; each switch follows the level just chosen.
            var level = Find<ComboBox>(form, "logLevelComboBox");
            level.SelectedItem = LogEventLevel.Verbose;
            Assert.Equal(LogEventLevel.Debug, AppBootstrap.ConsoleLevelSwitch.MinimumLevel);
            Assert.Equal(LogEventLevel.Verbose, AppBootstrap.FileLevelSwitch.MinimumLevel);
            level.SelectedItem = LogEventLevel.Information;
            Assert.Equal(LogEventLevel.Information, AppBootstrap.ConsoleLevelSwitch.MinimumLevel);
            Assert.Equal(LogEventLevel.Information, AppBootstrap.FileLevelSwitch.MinimumLevel);

            // The folder dialog is answered as a person would: the folder chosen, then OK.
            WhenDialogShows(dialog =>
            {
                Field<FolderBrowserDialog>(form, "audioFolderDialog").SelectedPath = folder;
                dialog.Controls.Cast<Control>().OfType<Button>().Single(b => b.DialogResult == DialogResult.OK || b.Text == "OK").PerformClick();
            });
            Find<Button>(form, "audioFolderButton").PerformClick();
            Assert.Equal(folder, settings.AudioFolder);

            Find<TrackBar>(form, "volumeSlider").Value = 42;
            var log = Find<TreeView>(form, "logTreeView");
            var rows = log.Nodes.Count;
            var spoken = MainWindowOptionsSpeech.Say(form, services, "kept in a file", false);
            Assert.Equal(0.42f, spoken.Volume);
            Assert.True(SignInServer.Eventually(() => Directory.GetFiles(folder, "*.wav").Length == 1));
            Assert.True(log.Nodes.Count > rows);
        }, settings => settings.SaveAudio = true);

        var saved = BotSettings.ReadConfig();
        Assert.Equal(!enabled, saved.Enabled);
        Assert.Equal(!sticky, saved.StickyRandomVoice);
        Assert.Equal(LogEventLevel.Information, saved.LogLevel);
        Assert.Equal(folder, saved.AudioFolder);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void EachVoiceEngineIsEnabledFromItsCredentialBoxesAndButtonAndStaysEnabledUntilDoubleClickedInTheList()
    {
        var google = Path.GetTempFileName();
        File.WriteAllText(google, "{}");
        var engines = new[]
        {
            ("windowsEngineButton", VoiceType.SAPI5, "windowsEngineButton"),
            ("amazonEngineButton", VoiceType.AmazonPolly, "amazonEngineButton"),
            ("googleEngineButton", VoiceType.Google, "googleEngineButton"),
            ("watsonEngineButton", VoiceType.Watson, "watsonEngineButton"),
            ("azureEngineButton", VoiceType.MicrosoftAzure, "azureEngineButton"),
            ("toggleWelderiaButton", VoiceType.WelderiaCloud, "welderiaEngineButton"),
            ("toggleAllaVelButton", VoiceType.CereVoiceCloud, "allaVelEngineButton"),
            ("toggleMideMexButton", VoiceType.MideMex, "mideMexEngineButton"),
            ("toggleTtsMonsterButton", VoiceType.TtsMonster, "ttsMonsterEngineButton"),
        };
        try
        {
            using (new HttpVoicesServer())
            {
                Run((form, services) =>
                {
                    var engine = services.GetRequiredService<SpeechEngine>();
                    // With no engine enabled the list is empty: a double-click on it turns nothing off.
                    var enabled = Find<ListBox>(form, "enabledEnginesListBox");
                    Assert.Equal(0, enabled.Items.Count);
                    Raise(enabled, "OnDoubleClick", EventArgs.Empty);
                    foreach (var (box, text) in new[]
                    {
                        ("awsAccessKeyBox", "aws key"), ("awsSecretKeyBox", "aws secret"),
                        ("configPathTextBox", google), ("serviceFileBox", "http://127.0.0.1/watson"),
                        ("secretTextBox", "azure key"), ("azureRegionBox", "westeurope"),
                        ("welderiaUsernameBox", "welderia user"), ("welderiaPasswordBox", "welderia password"),
                        ("allaVelUsernameBox", "cerevoice user"), ("allaVelPasswordBox", "cerevoice password"),
                        ("mideMexClientIdBox", "midemex client"), ("mideMexSecretBox", "midemex secret"), ("minimumQualityBox", "50"),
                        ("ttsMonsterUserIdBox", "monster user"), ("ttsMonsterApiKeyBox", "monster key"),
                    })
                        Find<TextBox>(form, box).Text = text;

                    foreach (var (button, type, shown) in engines)
                    {
                        Find<Button>(form, button).PerformClick();
                        Assert.True(SignInServer.Eventually(() => !Find<Button>(form, shown).Enabled), type + " was not enabled");
                        Assert.Contains(type, engine.SupportedVoiceTypes);
                    }
                }, settings => settings.textToSpeech.EnabledVoiceTypes.Clear());

                // Opened again, the window lists the enabled engines; a double-click on one disables it.
                Run((form, services) =>
                {
                    var engine = services.GetRequiredService<SpeechEngine>();
                    var enabled = Find<ListBox>(form, "enabledEnginesListBox");
                    Assert.True(SignInServer.Eventually(() => enabled.Items.Count == engines.Length));
                    Assert.All(engines, e => Assert.False(Find<Button>(form, e.Item3).Enabled));
                    enabled.SelectedItem = VoiceType.WelderiaCloud;
                    Raise(enabled, "OnDoubleClick", EventArgs.Empty);
                    Assert.True(SignInServer.Eventually(() => !engine.SupportedVoiceTypes.Contains(VoiceType.WelderiaCloud)));
                    Assert.True(Find<Button>(form, "welderiaEngineButton").Enabled);
                    Assert.DoesNotContain(VoiceType.WelderiaCloud, enabled.Items.Cast<VoiceType>());
                });
            }

            var saved = BotSettings.ReadConfig().textToSpeech;
            Assert.Equal(engines.Select(e => e.Item2).Where(t => t != VoiceType.WelderiaCloud), saved.EnabledVoiceTypes);
            Assert.Equal(new[] { "aws key", "aws secret", google, "http://127.0.0.1/watson", "azure key", "westeurope" },
                new[] { saved.AwsAccessKeyId, saved.AwsSecretAccessKey, saved.GoogleJsonConfig, saved.WatsonServiceFile, saved.AzureSubscriptionKey, saved.AzureServiceRegion });
            Assert.Equal(new[] { "welderia user", "welderia password", "cerevoice user", "cerevoice password", "midemex client", "midemex secret", "monster user", "monster key" },
                new[] { saved.WelderiaUsername, saved.WelderiaPassword, saved.AllaVelUsername, saved.AllaVelPassword, saved.MideMexClient, saved.MideMexSecret, saved.TtsMonsterUserId, saved.TtsMonsterApiKey });
            Assert.Equal(50, saved.MideMexMinimumQuality);
        }
        finally
        {
            File.Delete(google);
        }
    }

    [Fact]
    public void MideMexIsEnabledWithItsQualityBoxEmptiedAndKeepsTheQualityItHad()
    {
        using (new HttpVoicesServer())
            Run((form, services) =>
            {
                Find<TextBox>(form, "mideMexClientIdBox").Text = "midemex client";
                Find<TextBox>(form, "mideMexSecretBox").Text = "midemex secret";
                Find<TextBox>(form, "minimumQualityBox").Text = "";
                Find<Button>(form, "toggleMideMexButton").PerformClick();
                Assert.True(SignInServer.Eventually(() => !Find<Button>(form, "mideMexEngineButton").Enabled), "MideMex was not enabled");
            }, settings =>
            {
                settings.textToSpeech.EnabledVoiceTypes.Clear();
                settings.textToSpeech.MideMexMinimumQuality = 40;
            });

        var saved = BotSettings.ReadConfig().textToSpeech;
        Assert.Equal(new object[] { "midemex client", "midemex secret", 40, VoiceType.MideMex },
            new object[] { saved.MideMexClient, saved.MideMexSecret, saved.MideMexMinimumQuality, saved.EnabledVoiceTypes.Single() });
    }
}

/// <summary>
/// Speech through the window's local control server, started from its Server tab: a speak request
/// names a voice profile and may ask for the bad-word filter. The request's names are hidden strings,
/// so the client sends their placeholders (see WebSocketServerTests).
/// </summary>
static class MainWindowOptionsSpeech
{
    public static SpeechRequest Say(MainForm form, ServiceProvider services, string text, bool filter)
    {
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", Path.Combine(Path.GetTempPath(), "mainwindow-options-audio"));
        var profiles = services.GetRequiredService<ProfileRepository>();
        var profile = profiles.AddProfile("speaker-" + Guid.NewGuid().ToString("N"));
        profiles.AddVoice(profile, new VoiceSettings { Name = "English_(America)", Volume = 1 });

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Find<TextBox>(form, "hostTextBox").Text = "127.0.0.1";
        Find<TextBox>(form, "portTextBox").Text = port.ToString();
        Find<Button>(form, "startServerButton").PerformClick();

        var spoken = new BlockingCollection<SpeechRequest>();
        var played = new BlockingCollection<SpeechRequest>();
        var engine = services.GetRequiredService<SpeechEngine>();
        EventHandler<SpeechRequest> started = (s, e) => spoken.Add(e), finished = (s, e) => played.Add(e);
        engine.SpeechStarted += started;
        engine.SpeechPlayed += finished;
        var client = new WebSocket("ws://127.0.0.1:" + port + "/");
        try
        {
            client.Connect();
            var message = new JObject
            {
                ["[1490218798]"] = "[-603300083]", ["[-1138106081]"] = "[-603300083]",
                ["[-1400746950]"] = "s1", ["[2075375929]"] = "s1",
                ["[651179931]"] = profile.Name, ["[1302796425]"] = text, ["[1066651361]"] = filter
            };
            client.Send(message.ToString());
            // The playback is waited for to its end, as the window saves and logs it then, and until
            // the engine has told the window it is done: a window closed before that would wait on
            // the engine as the engine waits on the window.
            Assert.True(SignInServer.Eventually(() => played.Count > 0 && !engine.IsAvailable), "nothing was spoken");
            return spoken.Take();
        }
        finally
        {
            engine.SpeechStarted -= started;
            engine.SpeechPlayed -= finished;
            ((IDisposable)client).Dispose();
        }
    }
}
