using System;
using System.IO;
using System.Linq;
using LiteDB;
using Newtonsoft.Json.Linq;
using Twitch.Common.Enums;
using TwitchSpeaker.Enums;
using Xunit;

public class StoresTests
{
    static StoresTests()
    {
        // The data folder is built from the application-data folder, which Mono reads from
        // XDG_CONFIG_HOME: every file these tests open lands in a fresh temporary folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "stores-tests-" + Guid.NewGuid()));
    }

    [Fact]
    public void SettingsSurviveARestart()
    {
        File.Delete(AppPaths.GetDataPath("Settings.json"));
        var settings = BotSettings.ReadConfig();
        Assert.True(File.Exists(AppPaths.GetDataPath("Settings.json")));

        var device = Guid.NewGuid();
        settings.MaxWords = 7;
        settings.badWords.Add("heck");
        settings.textToSpeech.DeviceGuid = device;
        settings.channelPoints.Rewards.Add(new ChannelPointReward { Id = "r1", Name = "Hydrate", Cost = 100 });
        settings.events.EventStrings.Add(new EventEntry(EventString.Raid, 2f, "raid!", true));
        settings.Save();

        var again = BotSettings.ReadConfig();
        Assert.Equal(settings.InstanceId, again.InstanceId);
        Assert.Equal(7, again.MaxWords);
        Assert.Equal(new[] { "heck" }, again.badWords);
        Assert.Equal(device, again.textToSpeech.DeviceGuid);
        Assert.Equal("Hydrate", again.channelPoints.Rewards.Single().Name);
        Assert.Equal(settings.events.EventStrings.Count, again.events.EventStrings.Count);
        Assert.Contains(again.events.EventStrings, x => x.Type == EventString.Raid && x.String == "raid!" && x.Weight == 2f);
    }

    [Fact]
    public void AnOlderSettingsFileIsMigrated()
    {
        File.WriteAllText(AppPaths.GetDataPath("Settings.json"), @"{
            ""ignoredVoices"": [""Microsoft David""], ""ignoredUsers"": [""nightbot""],
            ""defaultVoice"": { ""name"": ""en"", ""rate"": 1.5, ""volume"": 0.5, ""pitch"": 1.0 },
            ""highlightVoice"": null,
            ""channelPoints"": { ""rewards"": [ { ""id"": ""r1"", ""name"": ""Hydrate"", ""cost"": 5, ""voice"": { ""name"": ""en-us"", ""rate"": 1, ""volume"": 1, ""pitch"": 1 } } ] },
            ""events"": { ""voice"": null, ""eventStrings"": [ { ""type"": 7, ""weight"": 0, ""string"": ""host"", ""enabled"": true }, { ""type"": 8, ""weight"": 0, ""string"": ""raid"", ""enabled"": true } ] },
            ""customCommands"": { ""commands"": [ { ""command"": ""!robot"", ""voice"": null } ] },
            ""bot"": { ""accessToken"": ""a"", ""refreshToken"": ""r"", ""expiresAt"": 123 },
            ""streamlabs"": { ""refreshToken"": ""slr"" }
        }");

        var settings = BotSettings.ReadConfig();

        var ignored = settings.ignoredVoicesProfiles.Single();
        Assert.Equal("Global", ignored.Name);
        Assert.Equal(new[] { "Microsoft David" }, ignored.Voices);
        Assert.Equal(new[] { "nightbot" }, ignored.Users);
        Assert.Equal(ignored.Id, settings.IgnoredVoicesProfile);
        Assert.Equal(EventString.Raid, settings.events.EventStrings.Single().Type);
        Assert.NotEqual(Guid.Empty, settings.InstanceId);

        var profiles = new ProfileRepository();
        var defaultVoice = profiles.FindProfile(settings.DefaultVoice).Voices.Single();
        Assert.Equal("en", defaultVoice.Name);
        Assert.Equal(1.5, defaultVoice.Rate);
        Assert.Equal("Reward Hydrate", profiles.FindProfile(settings.channelPoints.Rewards.Single().Voice).Name);

        using (var tokens = TokenStore.Open())
        {
            Assert.True(tokens.TryGetToken(KnownGuids.BotKey, out var bot));
            Assert.Equal(("a", "r", 123L), (bot.AccessToken, bot.RefreshToken, bot.ExpiresIn));
            Assert.True(tokens.TryGetToken(KnownGuids.StreamlabsKey, out var streamlabs));
            Assert.Equal("slr", streamlabs.RefreshToken);
        }

        var saved = JObject.Parse(File.ReadAllText(AppPaths.GetDataPath("Settings.json")));
        Assert.Equal(6, saved.Value<int>("version"));
        Assert.False(saved.ContainsKey("bot"));
    }

    [Fact]
    public void AnOlderSettingsFileWithOnlyItsIgnoredUsersIsMigrated()
    {
        File.WriteAllText(AppPaths.GetDataPath("Settings.json"), @"{
            ""ignoredUsers"": [""nightbot""], ""defaultVoice"": null, ""highlightVoice"": null, ""channelPoints"": { ""rewards"": [] },
            ""events"": { ""voice"": null }, ""customCommands"": { ""commands"": [] }
        }");

        var ignored = BotSettings.ReadConfig().ignoredVoicesProfiles.Single();
        Assert.Empty(ignored.Voices);
        Assert.Equal(new[] { "nightbot" }, ignored.Users);
    }

    [Fact]
    public void VoiceProfilesSurviveARestart()
    {
        var profiles = new ProfileRepository();
        var profile = profiles.AddProfile("Narrator");
        var voice = new VoiceSettings { Name = "en-gb", Rate = 1.2, Pitch = 0.9, Volume = 0.8f };
        var device = Guid.NewGuid();
        profiles.AddVoice(profile, voice);
        profiles.SetAudioDevice(profile, device);
        profiles.Save();

        var reopened = new ProfileRepository();
        var back = reopened.FindProfile(profile.Id);
        Assert.Equal("Narrator", back.Name);
        Assert.Equal(device, back.AudioDevice);
        Assert.Equal(voice, back.Voices.Single());
    }

    [Fact]
    public void ViewersSurviveARestart()
    {
        var settings = new BotSettings();
        var profiles = new ProfileRepository();
        var cache = new ViewerCache(settings, profiles);
        cache.LoadCache();
        var voice = Guid.NewGuid();
        var viewer = cache.UpsertViewer(new TwitchUser { UserId = "1001", Login = "alice", DisplayName = "Alice", Role = ViewerRole.Moderator });
        cache.SetNickname(viewer, "Al");
        cache.SetIgnored(viewer, true);
        cache.TrySetForced(viewer, true);
        viewer.Voice = voice;
        cache.Save();

        var reopened = new ViewerCache(settings, profiles);
        reopened.LoadCache();
        var back = reopened.FindViewerByName("alice");
        Assert.Equal(("1001", "Alice", "Al", ViewerRole.Moderator), (back.Id, back.Display, back.Nickname, back.Role));
        Assert.True(back.Ignored && back.Forced && !back.Regular);
        Assert.Equal(voice, back.Voice);
    }

    [Fact]
    public void TokensSurviveARestart()
    {
        using (var tokens = TokenStore.Open())
            tokens.SaveTokens(KnownGuids.BroadcasterKey, "access", "refresh", 3600);

        using (var tokens = TokenStore.Open())
        {
            Assert.True(tokens.TryGetToken(KnownGuids.BroadcasterKey, out var token));
            Assert.Equal(("access", "refresh", 3600L), (token.AccessToken, token.RefreshToken, token.ExpiresIn));
            Assert.True(tokens.DeleteToken(KnownGuids.BroadcasterKey));
            Assert.False(tokens.TryGetToken(KnownGuids.BroadcasterKey, out _));
        }
    }

    [Fact]
    public void VoiceHistoryIsKeptPerViewer()
    {
        var viewer = new Viewer { Id = "2002", Name = "bob" };
        var voice = new VoiceSettings { Name = "en-us", Rate = 1.1, Pitch = 1, Volume = 0.7f };
        using (var history = new VoiceHistoryStore())
            history.SaveVoiceSettings(viewer, voice);

        using (var history = new VoiceHistoryStore())
        {
            Assert.Equal(voice, history.GetPastVoicesFor(viewer).Single().ToSettings());
            history.ClearPastVoicesFor(viewer);
            Assert.Equal(0, history.GetPastVoicesCountFor(viewer));
        }
    }

    [Fact]
    public void RedemptionsAreKept()
    {
        using (var store = new RewardRedemptionStore())
            store.Redeem(new Viewer { Id = "3003" }, "red-1", "r1", "Hydrate", 100);

        using (var db = new LiteDatabase(new ConnectionString { Filename = AppPaths.GetDataPath("ChannelPointRedemptionDatabase"), Connection = ConnectionType.Shared }))
        {
            var row = db.GetCollection<RewardRedemptionStore.RewardRedemption>("rewardRedemptions").FindAll().Single(x => x.RedemptionId == "red-1");
            Assert.Equal(("3003", "r1", "Hydrate", 100), (row.UserId, row.RewardId, row.Name, row.Cost));
        }
    }

    [Fact]
    public void UnixPlaceholderGivesSeconds()
    {
        var seconds = long.Parse(TemplateFormatter.Format("%unix%"));
        Assert.InRange(seconds, DateTimeOffset.Now.ToUnixTimeSeconds() - 5, DateTimeOffset.Now.ToUnixTimeSeconds());
    }
}
