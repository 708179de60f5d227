using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Xunit;

/// <summary>The voice-profile jobs of the main window, driven from its own controls.</summary>
[Collection("Core")]
public class MainWindowProfilesTests
{
    static MainWindowProfilesTests()
    {
        // As in MainWindowTests: the window's settings and profile file land in a temporary folder.
        if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "mainwindow-tests-" + Guid.NewGuid()));
    }

    private static string NewName() => "Profile " + Guid.NewGuid().ToString("N").Substring(0, 8);

    private static ListViewItem Row(ListView list, string text) => list.Items.Cast<ListViewItem>().SingleOrDefault(i => i.Text == text);

    private static string[] Texts(ComboBox combo) => combo.Items.Cast<object>().Select(combo.GetItemText).ToArray();

    [Fact]
    public void AProfileIsCreatedRenamedDuplicatedAndDeletedAndLeavesTheVoiceLists()
    {
        var name = NewName();
        var renamed = name + " renamed";
        string copyName = null, voiceName = null;
        Guid copyId = Guid.Empty;
        MainWindowTestWindow.Run((form, services) =>
        {
            var list = MainWindowTestWindow.Find<ListView>(form, "profileList");
            var nameBox = MainWindowTestWindow.Find<TextBox>(form, "profileNameTextBox");
            var create = MainWindowTestWindow.Find<Button>(form, "addProfileButton");
            var rename = MainWindowTestWindow.Find<Button>(form, "renameProfileButton");

            nameBox.Text = name;
            Application.DoEvents();
            create.PerformClick();
            Application.DoEvents();
            var item = Row(list, name);
            Assert.True(item.Selected);

            // The name box shows the selected profile; a new name that no profile uses renames it.
            Assert.Equal(name, nameBox.Text);
            nameBox.Text = renamed;
            Application.DoEvents();
            Assert.True(rename.Enabled);
            rename.PerformClick();
            Application.DoEvents();
            Assert.Equal(renamed, item.Text);

            // Duplicate from the list's right-click menu: the copy, with the same voice, is added
            // after it and selected.
            var voice = MainWindowTestWindow.Find<ComboBox>(form, "voiceNameComboBox");
            Assert.True(SignInServer.Eventually(() => voice.Items.Count > 1));
            voice.SelectedIndex = 1;
            voiceName = ((VoiceDescriptor)voice.SelectedItem).DisplayName;
            MainWindowTestWindow.Find<Button>(form, "addVoiceButton").PerformClick();
            MainWindowTestWindow.Find<ListView>(form, "profileList");
            MainWindowProfilesInput.RightClick(list, item);
            MainWindowTestWindow.Field<ToolStripMenuItem>(form, "duplicateProfileMenuItem").PerformClick();
            Application.DoEvents();
            var copy = (VoiceProfileListItem)list.SelectedItems.Cast<ListViewItem>().Single();
            Assert.NotSame(item, copy);
            Assert.StartsWith(renamed, copy.Text);
            Assert.Equal("1", copy.SubItems[1].Text);
            copyName = copy.Text;
            copyId = copy.Profile.Id;

            // The copy becomes the default and highlight voice.
            var choices = new[] { "defaultVoiceComboBox", "highlightVoiceComboBox" }.Select(c => MainWindowTestWindow.Find<ComboBox>(form, c)).ToArray();
            foreach (var combo in choices)
                combo.SelectedIndex = Texts(combo).ToList().IndexOf(copyName);

            // Delete the first profile from the same menu: it leaves the profile list and every
            // voice list, and the choices after it in those lists stay chosen.
            MainWindowTestWindow.Find<ListView>(form, "profileList");
            MainWindowProfilesInput.RightClick(list, item);
            var delete = MainWindowTestWindow.Field<ToolStripMenuItem>(form, "deleteProfileMenuItem");
            Assert.True(delete.Enabled);
            delete.PerformClick();
            Application.DoEvents();
            Assert.Null(Row(list, renamed));
            foreach (var combo in new[] { "defaultVoiceComboBox", "highlightVoiceComboBox", "voiceComboBox2", "speakerComboBox", "voiceComboBox", "selectorComboBox" })
            {
                var texts = Texts(MainWindowTestWindow.Find<ComboBox>(form, combo));
                Assert.Contains(copyName, texts);
                Assert.DoesNotContain(renamed, texts);
            }
            Assert.All(choices, combo => Assert.Equal(copyName, combo.Text));
        });

        var saved = new ProfileRepository().Profiles;
        Assert.Equal(voiceName, saved.Single(p => p.Name == copyName).Voices.Single().Name);
        Assert.DoesNotContain(saved, p => p.Name == name || p.Name == renamed);
        var settings = BotSettings.ReadConfig();
        Assert.Equal((copyId, copyId), (settings.DefaultVoice, settings.HighlightVoice));
    }

    [Fact]
    public void VoicesAreAddedAndRemovedWithTheirPitchRateAndVolumeAndTheProfileGetsItsDevice()
    {
        var name = NewName();
        string firstVoice = null;
        MainWindowTestWindow.Run((form, services) =>
        {
            var list = MainWindowTestWindow.Find<ListView>(form, "profileList");
            MainWindowTestWindow.Find<TextBox>(form, "profileNameTextBox").Text = name;
            MainWindowTestWindow.Find<Button>(form, "addProfileButton").PerformClick();
            Application.DoEvents();

            var voice = MainWindowTestWindow.Find<ComboBox>(form, "voiceNameComboBox");
            Assert.True(SignInServer.Eventually(() => voice.Items.Count > 2));
            var pitch = MainWindowTestWindow.Find<TextBox>(form, "pitchTextBox");
            var rate = MainWindowTestWindow.Find<TextBox>(form, "rateTextBox");
            var volume = MainWindowTestWindow.Find<TrackBar>(form, "levelTrackBar");
            var add = MainWindowTestWindow.Find<Button>(form, "addVoiceButton");
            voice.SelectedIndex = 1;
            pitch.Text = "3";
            rate.Text = "-2";
            volume.Value = 80;
            Assert.Equal("0.8", MainWindowTestWindow.Find<Label>(form, "valueLabel").Text);
            add.PerformClick();
            voice.SelectedIndex = 2;
            pitch.Text = "1";
            rate.Text = "0.5";
            volume.Value = 100;
            add.PerformClick();
            Application.DoEvents();

            var voices = MainWindowTestWindow.Find<ListView>(form, "profileVoiceList");
            var first = (VoiceDescriptor)voice.Items[1];
            Assert.Equal(new[] { first.DisplayName, ((VoiceDescriptor)voice.Items[2]).DisplayName }, voices.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal("2", Row(list, name).SubItems[1].Text);

            // A double click loads a voice back into the fields; the Delete key removes it.
            volume.Value = 150;
            voices.Items[0].Selected = true;
            MainWindowTestWindow.Raise(voices, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            Assert.Equal(("3", "-2", 80, 1), (pitch.Text, rate.Text, volume.Value, voice.SelectedIndex));
            voices.Items[1].Selected = true;
            voices.Items[0].Selected = false;
            MainWindowTestWindow.Raise(voices, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Application.DoEvents();
            Assert.Equal(firstVoice = first.DisplayName, voices.Items.Cast<ListViewItem>().Single().Text);
            Assert.Equal("1", Row(list, name).SubItems[1].Text);

            // The profile plays on the output device chosen for it.
            var device = MainWindowTestWindow.Find<ComboBox>(form, "profileDeviceComboBox");
            device.SelectedIndex = Texts(device).ToList().FindIndex(t => t.StartsWith("Headphones"));
            Application.DoEvents();
        });

        var profile = new ProfileRepository().Profiles.Single(p => p.Name == name);
        var kept = profile.Voices.Single();
        Assert.Equal((firstVoice, 3d, -2d, 0.8f), (kept.Name, kept.Pitch, kept.Rate, kept.Volume));
        Assert.Equal(new AudioDeviceNotifier().Devices.Single(d => d.Name.StartsWith("Headphones")).Identifier, profile.AudioDevice);

        // Loaded from the file at the next start, the profile's voice count still follows its voices.
        MainWindowTestWindow.Run((form, services) =>
        {
            var list = MainWindowTestWindow.Find<ListView>(form, "profileList");
            Row(list, name).Selected = true;
            var voice = MainWindowTestWindow.Find<ComboBox>(form, "voiceNameComboBox");
            Assert.True(SignInServer.Eventually(() => voice.Items.Count > 2));
            voice.SelectedIndex = 2;
            MainWindowTestWindow.Find<Button>(form, "addVoiceButton").PerformClick();
            Application.DoEvents();
            Assert.Equal("2", Row(list, name).SubItems[1].Text);
        });
    }

    [Fact]
    public void TheTestVoiceSpeaksTheTextWithTheChosenVoiceOnTheOutputDevice()
    {
        var folder = Path.Combine(Path.GetTempPath(), "mainwindow-profiles-audio-" + Guid.NewGuid());
        var audioOut = Environment.GetEnvironmentVariable("AUDIO_OUT_DIR");
        Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", folder);
        var headphones = new AudioDeviceNotifier().Devices.Single(d => d.Name.StartsWith("Headphones")).Identifier;
        try
        {
            MainWindowTestWindow.Run((form, services) =>
            {
                var engine = services.GetRequiredService<SpeechEngine>();
                var started = new ConcurrentQueue<SpeechRequest>();
                var played = new ConcurrentQueue<SpeechRequest>();
                engine.SpeechStarted += (s, e) => started.Enqueue(e);
                engine.SpeechPlayed += (s, e) => played.Enqueue(e);

                var voice = MainWindowTestWindow.Find<ComboBox>(form, "voiceNameComboBox");
                Assert.True(SignInServer.Eventually(() => voice.Items.Count > 1));
                MainWindowTestWindow.Find<Button>(form, "resetVoiceButton").PerformClick();
                var english = voice.Items.OfType<VoiceDescriptor>().First(v => v.DisplayName.StartsWith("English"));
                voice.SelectedItem = english;
                MainWindowTestWindow.Find<TextBox>(form, "testMessageTextBox").Text = "testing this voice";
                MainWindowTestWindow.Find<TextBox>(form, "rateTextBox").Text = "2";
                MainWindowTestWindow.Find<TrackBar>(form, "levelTrackBar").Value = 90;
                MainWindowTestWindow.Find<Button>(form, "testVoiceButton").PerformClick();

                Assert.True(SignInServer.Eventually(() => played.Count == 1));
                var spoken = started.Single();
                Assert.Equal("testing this voice", spoken.Text);
                Assert.Equal(english.DisplayName, spoken.VoiceName);
                Assert.Equal((2d, 0.9f, headphones), (spoken.SpeakingRate, spoken.Volume, spoken.DeviceId));
            }, settings => settings.textToSpeech.DeviceGuid = headphones);

            Assert.Contains(headphones.ToString(), Path.GetFileName(Directory.GetFiles(folder).Single()));
        }
        finally
        {
            Environment.SetEnvironmentVariable("AUDIO_OUT_DIR", audioOut);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void TheDefaultAndHighlightVoicesAreChosenSavedAndShownInTheUsageTree()
    {
        var name = NewName();
        Guid id = Guid.Empty;
        MainWindowTestWindow.Run((form, services) =>
        {
            var list = MainWindowTestWindow.Find<ListView>(form, "profileList");
            MainWindowTestWindow.Find<TextBox>(form, "profileNameTextBox").Text = name;
            MainWindowTestWindow.Find<Button>(form, "addProfileButton").PerformClick();
            Application.DoEvents();
            id = ((VoiceProfileListItem)Row(list, name)).Profile.Id;

            var tree = MainWindowTestWindow.Find<TreeView>(form, "voiceTree");
            Assert.Equal(new[] { "[1925575402]" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));

            foreach (var combo in new[] { "defaultVoiceComboBox", "highlightVoiceComboBox" })
            {
                var box = MainWindowTestWindow.Find<ComboBox>(form, combo);
                box.SelectedIndex = Texts(box).ToList().IndexOf(name);
                Application.DoEvents();
            }

            // Selecting the profile again shows where it is used, and a profile in use cannot be deleted.
            var item = Row(list, name);
            MainWindowTestWindow.Find<ListView>(form, "profileList");
            item.Selected = false;
            item.Selected = true;
            Application.DoEvents();
            Assert.Equal(new[] { "[-15141861]", "[629450276]" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            MainWindowProfilesInput.RightClick(list, item);
            Assert.False(MainWindowTestWindow.Field<ToolStripMenuItem>(form, "deleteProfileMenuItem").Enabled);
        });

        var saved = BotSettings.ReadConfig();
        Assert.Equal((id, id), (saved.DefaultVoice, saved.HighlightVoice));

        // The next start shows the saved choices and keeps them.
        MainWindowTestWindow.Run((form, services) =>
        {
            Assert.Equal(name, MainWindowTestWindow.Find<ComboBox>(form, "defaultVoiceComboBox").Text);
            Assert.Equal(name, MainWindowTestWindow.Find<ComboBox>(form, "highlightVoiceComboBox").Text);
        });
        saved = BotSettings.ReadConfig();
        Assert.Equal((id, id), (saved.DefaultVoice, saved.HighlightVoice));
    }

    [Fact]
    public void TheProfileDeviceListFollowsADeviceChange()
    {
        MainWindowTestWindow.Run((form, services) =>
        {
            var list = MainWindowTestWindow.Find<ListView>(form, "profileList");
            MainWindowTestWindow.Find<TextBox>(form, "profileNameTextBox").Text = NewName();
            MainWindowTestWindow.Find<Button>(form, "addProfileButton").PerformClick();
            var profile = ((VoiceProfileListItem)list.SelectedItems[0]).Profile;
            var device = MainWindowTestWindow.Find<ComboBox>(form, "profileDeviceComboBox");
            Assert.StartsWith("Headphones", Texts(device)[2]);
            device.SelectedIndex = 2;
            var chosen = profile.AudioDevice;

            // The system reports the headphones unplugged: the list is rebuilt with them last.
            var headphones = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.All).Single(d => d.FriendlyName.StartsWith("Headphones"));
            ((IMMNotificationClient)services.GetRequiredService<AudioDeviceNotifier>()).OnDeviceStateChanged(headphones.ID, DeviceState.Unplugged);
            Application.DoEvents();
            Assert.StartsWith("Speakers", Texts(device)[2]);
            Assert.StartsWith("Headphones", Texts(device)[3]);
            // The profile keeps the headphones, and they stay selected for it.
            Assert.Equal(chosen, profile.AudioDevice);
            Assert.Equal(3, device.SelectedIndex);
        });
    }

    [Fact]
    public void AnIgnoredVoicesProfileIsCreatedFilledAndDeleted()
    {
        var name = NewName();
        string voiceName = null;
        MainWindowTestWindow.Run((form, services) =>
        {
            var presets = MainWindowTestWindow.Find<ComboBox>(form, "presetComboBox");
            var newName = MainWindowTestWindow.Find<TextBox>(form, "newNameTextBox");
            var create = MainWindowTestWindow.Find<Button>(form, "createButton");
            var delete = MainWindowTestWindow.Find<Button>(form, "deleteProfileButton");
            newName.Text = name;
            Assert.True(create.Enabled);
            create.PerformClick();
            presets.SelectedIndex = Texts(presets).ToList().IndexOf(name);
            Application.DoEvents();
            Assert.True(delete.Visible);

            // A voice moved into the profile's list is saved with it at once.
            var voices = MainWindowTestWindow.Find<ListBox>(form, "filteredListBox");
            Assert.True(SignInServer.Eventually(() => voices.Items.Count > 0));
            voices.SelectedIndex = 0;
            voiceName = (string)voices.SelectedItem;
            MainWindowTestWindow.Raise(voices, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Assert.Contains(voiceName, MainWindowTestWindow.Find<ListBox>(form, "profileUsersListBox").Items.Cast<string>());
            Assert.Equal(new[] { voiceName }, BotSettings.ReadConfig().ignoredVoicesProfiles.Single(p => p.Name == name).Users);

            delete.PerformClick();
            Application.DoEvents();
            Assert.Equal(0, presets.SelectedIndex);
            Assert.DoesNotContain(name, Texts(presets));
        });

        Assert.DoesNotContain(BotSettings.ReadConfig().ignoredVoicesProfiles, p => p.Name == name);
    }
}

/// <summary>Mouse and key input the window's lists take only through their protected handlers.</summary>
static class MainWindowProfilesInput
{
    /// <summary>A right click on a row selects it and releases the button over it.</summary>
    public static void RightClick(ListView list, ListViewItem item)
    {
        list.SelectedItems.Clear();
        item.Selected = true;
        Application.DoEvents();
        var at = item.Bounds;
        MainWindowTestWindow.Raise(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, at.X + 5, at.Y + at.Height / 2, 0));
    }
}
