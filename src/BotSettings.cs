/*
 * Loads, migrates and saves the bot's JSON settings file, and exposes each setting as a property
 * that can raise change notifications. ReadConfig is the entry point: it either creates a fresh
 * file or parses the existing one, runs Migrate step by step over the raw JSON, deserializes the
 * result, and then calls HookChangeEvents so nested objects report their changes through this
 * object's PropertyChanged. Save writes to a working file and then swaps it into place under a
 * named mutex built from the file path. The static _initialized flag ties the two together: Save
 * does nothing until ReadConfig has set it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using Serilog.Events;

public class BotSettings : INotifyPropertyChanged
{
	/// <summary>
	/// Raised through ChangeNotifier by the notifying setters, and also by HookChangeEvents with
	/// dotted names such as "Settings.TTS.Property.X" for changes in nested objects and
	/// collections.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Save writes to the working file first and then moves or replaces it into this path;
	/// File.Replace keeps the previous contents in the backup file.
	/// </summary>
	[JsonIgnore]
	private static string DataFile => AppPaths.GetDataPath("Settings.json");
	[JsonIgnore]
	private static string WorkingFile => AppPaths.GetDataPath("Settings.json.working");
	[JsonIgnore]
	private static string BackupFile => AppPaths.GetDataPath("Settings.json.backup");

	/// <summary>
	/// Static, so it is shared by every instance; only ReadConfig sets it, and until then any call
	/// to Save returns without writing.
	/// </summary>
	[JsonIgnore]
	private static bool _initialized = false;

	[JsonIgnore]
	private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
	{
		ContractResolver = new CamelCasePropertyNamesContractResolver(),
		ObjectCreationHandling = ObjectCreationHandling.Replace
	};

	/// <summary>
	/// Used by ReadConfig to deserialize the migrated JSON. With Replace, collections read from the
	/// file take the place of the defaults rather than being added to them.
	/// </summary>
	[JsonIgnore]
	private static readonly JsonSerializer Serializer = new JsonSerializer
	{
		ContractResolver = new CamelCasePropertyNamesContractResolver(),
		ObjectCreationHandling = ObjectCreationHandling.Replace
	};

	private static object _lock = new object();

	private Guid _instanceId;
	private string _instanceName = "Default";
	private LogEventLevel _logLevel = LogEventLevel.Debug;
	private string _updateChannel = "stable";
	private bool _enabled;
	private bool _whisperCommands;
	private bool _sayEverything;
	private bool _sayUserName;
	private string _userSaidPostfix = "said";
	private bool _silenceCommandOutput;
	private double _lastSpokeGraceSeconds;
	private bool _sayUsernameLastDifferent;
	private bool _swapNameWithNickname;
	private bool _allowForced;
	private bool _saveAudio;
	private float _volume = 1f;
	private string _audioFolder;
	private bool _ignoreExclamation;
	private bool _ignoreTwitchEmotes;
	private bool _ignoreBttvEmotes;
	private bool _ignoreFfzEmotes;
	private bool _ignore7TvEmotes;
	private bool _ignoreCheerEmotes;
	private bool _highlightVoiceOverride;
	private bool _allowFirstEmote;
	private string _notAllowedText = "Message not allowed";
	private UrlFilterMode _urlFilter;
	private int _maxWords = 25;
	private bool _stickyRandomVoice;
	private UrlFilterMode _badWordFilter;
	/// <summary>
	/// Combined with bitwise OR, so by default five roles are set at once; a stored value replaces
	/// the whole combination.
	/// </summary>
	private UserRole _permissions = UserRole.Broadcaster | UserRole.Moderator | UserRole.Subscriber | UserRole.Vip | UserRole.Regular;
	private Guid? _defaultVoice;
	private Guid? _highlightVoice;
	private bool _stopAndSkipOnMessageDeleted = true;
	private bool _stopAndSkipOnTimeout = true;
	private bool _stopAndSkipOnBan = true;
	private Guid? _ignoredVoicesProfile;

	/// <summary>
	/// A public field with no change notification. A newly created file is saved with 5, so its
	/// next read enters Migrate at the version-5 step.
	/// </summary>
	[JsonProperty("version")]
	public int? Version = 5;

	/// <summary>
	/// InstanceId, InstanceName, LogLevel and UpdateChannel assign their fields directly, so
	/// changing them raises no PropertyChanged.
	/// </summary>
	[JsonProperty("instanceId")]
	public Guid InstanceId
	{
		get => _instanceId;
		set => _instanceId = value;
	}

	[JsonProperty("instanceName")]
	public string InstanceName
	{
		get => _instanceName;
		set => _instanceName = value;
	}

	[JsonProperty("logLevel")]
	public LogEventLevel LogLevel
	{
		get => _logLevel;
		set => _logLevel = value;
	}

	[JsonProperty("updateChannel")]
	public string UpdateChannel
	{
		get => _updateChannel;
		set => _updateChannel = value;
	}

	/// <summary>
	/// A plain field, so toggling it raises no PropertyChanged and HookChangeEvents does not watch
	/// it.
	/// </summary>
	[JsonProperty("speakingEnabled")]
	public bool speakingEnabled = true;

	/// <summary>
	/// From here on, setters pass the current PropertyChanged delegate to
	/// ChangeNotifier.SetProperty together with the property name.
	/// </summary>
	[JsonProperty("enabled")]
	public bool Enabled
	{
		get => _enabled;
		set => ChangeNotifier.SetProperty(this, ref _enabled, value, PropertyChanged, nameof(Enabled));
	}

	[JsonProperty("whisperCommands")]
	public bool WhisperCommands
	{
		get => _whisperCommands;
		set => ChangeNotifier.SetProperty(this, ref _whisperCommands, value, PropertyChanged, nameof(WhisperCommands));
	}

	/// <summary>
	/// Because the serializer uses ObjectCreationHandling.Replace, a file holding ["say"] yields
	/// just ["say"], not "tts", "overlay" and "say".
	/// </summary>
	[JsonProperty("speakingCommands")]
	public ObservableCollection<string> speakingCommands =
		new ObservableCollection<string>()
		{
			"tts",
			"overlay"
		};

	[JsonProperty("sayEverything")]
	public bool SayEverything
	{
		get => _sayEverything;
		set => ChangeNotifier.SetProperty(this, ref _sayEverything, value, PropertyChanged, nameof(SayEverything));
	}

	[JsonProperty("sayUserName")]
	public bool SayUserName
	{
		get => _sayUserName;
		set => ChangeNotifier.SetProperty(this, ref _sayUserName, value, PropertyChanged, nameof(SayUserName));
	}

	[JsonProperty("userSaidPostfix")]
	public string UserSaidPostfix
	{
		get => _userSaidPostfix;
		set => ChangeNotifier.SetProperty(this, ref _userSaidPostfix, value, PropertyChanged, nameof(UserSaidPostfix));
	}

	[JsonProperty("silenceCommandOutput")]
	public bool SilenceCommandOutput
	{
		get => _silenceCommandOutput;
		set => ChangeNotifier.SetProperty(this, ref _silenceCommandOutput, value, PropertyChanged, nameof(SilenceCommandOutput));
	}

	[JsonProperty("lastSpokeGraceSeconds")]
	public double LastSpokeGraceSeconds
	{
		get => _lastSpokeGraceSeconds;
		set => ChangeNotifier.SetProperty(this, ref _lastSpokeGraceSeconds, value, PropertyChanged, nameof(LastSpokeGraceSeconds));
	}

	[JsonProperty("sayUsernameLastDifferent")]
	public bool SayUsernameLastDifferent
	{
		get => _sayUsernameLastDifferent;
		set => ChangeNotifier.SetProperty(this, ref _sayUsernameLastDifferent, value, PropertyChanged, nameof(SayUsernameLastDifferent));
	}

	[JsonProperty("swapNameWithNickname")]
	public bool SwapNameWithNickname
	{
		get => _swapNameWithNickname;
		set => ChangeNotifier.SetProperty(this, ref _swapNameWithNickname, value, PropertyChanged, nameof(SwapNameWithNickname));
	}

	[JsonProperty("allowForced")]
	public bool AllowForced
	{
		get => _allowForced;
		set => ChangeNotifier.SetProperty(this, ref _allowForced, value, PropertyChanged, nameof(AllowForced));
	}

	[JsonProperty("saveAudio")]
	public bool SaveAudio
	{
		get => _saveAudio;
		set => ChangeNotifier.SetProperty(this, ref _saveAudio, value, PropertyChanged, nameof(SaveAudio));
	}

	[JsonProperty("volume")]
	public float Volume
	{
		get => _volume;
		set => ChangeNotifier.SetProperty(this, ref _volume, value, PropertyChanged, nameof(Volume));
	}

	[JsonProperty("audioFolder")]
	public string AudioFolder
	{
		get => _audioFolder;
		set => ChangeNotifier.SetProperty(this, ref _audioFolder, value, PropertyChanged, nameof(AudioFolder));
	}

	/// <summary>
	/// Replaced as a whole on load, like the other collections. Changes to it are not forwarded by
	/// HookChangeEvents.
	/// </summary>
	[JsonProperty("ignorePrefixes")]
	public ObservableCollection<string> ignorePrefixes =
		new ObservableCollection<string>()
		{
			"!"
		};

	[JsonProperty("ignoreExclamation")]
	public bool IgnoreExclamation
	{
		get => _ignoreExclamation;
		set => ChangeNotifier.SetProperty(this, ref _ignoreExclamation, value, PropertyChanged, nameof(IgnoreExclamation));
	}

	[JsonProperty("ignoreTwitchEmotes")]
	public bool IgnoreTwitchEmotes
	{
		get => _ignoreTwitchEmotes;
		set => ChangeNotifier.SetProperty(this, ref _ignoreTwitchEmotes, value, PropertyChanged, nameof(IgnoreTwitchEmotes));
	}

	[JsonProperty("ignoreBttvEmotes")]
	public bool IgnoreBttvEmotes
	{
		get => _ignoreBttvEmotes;
		set => ChangeNotifier.SetProperty(this, ref _ignoreBttvEmotes, value, PropertyChanged, nameof(IgnoreBttvEmotes));
	}

	[JsonProperty("ignoreFfzEmotes")]
	public bool IgnoreFfzEmotes
	{
		get => _ignoreFfzEmotes;
		set => ChangeNotifier.SetProperty(this, ref _ignoreFfzEmotes, value, PropertyChanged, nameof(IgnoreFfzEmotes));
	}

	[JsonProperty("ignore7TvEmotes")]
	public bool Ignore7TvEmotes
	{
		get => _ignore7TvEmotes;
		set => ChangeNotifier.SetProperty(this, ref _ignore7TvEmotes, value, PropertyChanged, nameof(Ignore7TvEmotes));
	}

	[JsonProperty("ignoreCheerEmotes")]
	public bool IgnoreCheerEmotes
	{
		get => _ignoreCheerEmotes;
		set => ChangeNotifier.SetProperty(this, ref _ignoreCheerEmotes, value, PropertyChanged, nameof(IgnoreCheerEmotes));
	}

	[JsonProperty("allowedEmotes")]
	public ObservableCollection<string> allowedEmotes =
		new ObservableCollection<string>();

	[JsonProperty("highlightVoiceOverride")]
	public bool HighlightVoiceOverride
	{
		get => _highlightVoiceOverride;
		set => ChangeNotifier.SetProperty(this, ref _highlightVoiceOverride, value, PropertyChanged, nameof(HighlightVoiceOverride));
	}

	[JsonProperty("allowFirstEmote")]
	public bool AllowFirstEmote
	{
		get => _allowFirstEmote;
		set => ChangeNotifier.SetProperty(this, ref _allowFirstEmote, value, PropertyChanged, nameof(AllowFirstEmote));
	}

	[JsonProperty("notAllowedText")]
	public string NotAllowedText
	{
		get => _notAllowedText;
		set => ChangeNotifier.SetProperty(this, ref _notAllowedText, value, PropertyChanged, nameof(NotAllowedText));
	}

	[JsonProperty("urlFilter")]
	public UrlFilterMode UrlFilter
	{
		get => _urlFilter;
		set => ChangeNotifier.SetProperty(this, ref _urlFilter, value, PropertyChanged, nameof(UrlFilter));
	}

	[JsonProperty("maxWords")]
	public int MaxWords
	{
		get => _maxWords;
		set => ChangeNotifier.SetProperty(this, ref _maxWords, value, PropertyChanged, nameof(MaxWords));
	}

	[JsonProperty("badWords")]
	public ObservableCollection<string> badWords =
		new ObservableCollection<string>();

	[JsonProperty("stickyRandomVoice")]
	public bool StickyRandomVoice
	{
		get => _stickyRandomVoice;
		set => ChangeNotifier.SetProperty(this, ref _stickyRandomVoice, value, PropertyChanged, nameof(StickyRandomVoice));
	}

	[JsonProperty("badWordFilter")]
	public UrlFilterMode BadWordFilter
	{
		get => _badWordFilter;
		set => ChangeNotifier.SetProperty(this, ref _badWordFilter, value, PropertyChanged, nameof(BadWordFilter));
	}

	[JsonProperty("permissions")]
	public UserRole Permissions
	{
		get => _permissions;
		set => ChangeNotifier.SetProperty(this, ref _permissions, value, PropertyChanged, nameof(Permissions));
	}

	/// <summary>
	/// Nested settings objects. HookChangeEvents subscribes to the instances present when it runs,
	/// so it has to be called after deserialization has swapped these for the loaded ones.
	/// </summary>
	[JsonProperty("events")]
	public AlertSettings events = new AlertSettings();

	[JsonProperty("channelPoints")]
	public ChannelPointSettings channelPoints = new ChannelPointSettings();

	[JsonProperty("customCommands")]
	public CustomCommandSettings customCommands = new CustomCommandSettings();

	[JsonProperty("defaultVoice")]
	public Guid? DefaultVoice
	{
		get => _defaultVoice;
		set => ChangeNotifier.SetProperty(this, ref _defaultVoice, value, PropertyChanged, nameof(DefaultVoice));
	}

	[JsonProperty("highlightVoice")]
	public Guid? HighlightVoice
	{
		get => _highlightVoice;
		set => ChangeNotifier.SetProperty(this, ref _highlightVoice, value, PropertyChanged, nameof(HighlightVoice));
	}

	[JsonProperty("stopAndSkipOnMessageDeleted")]
	public bool StopAndSkipOnMessageDeleted
	{
		get => _stopAndSkipOnMessageDeleted;
		set => ChangeNotifier.SetProperty(this, ref _stopAndSkipOnMessageDeleted, value, PropertyChanged, nameof(StopAndSkipOnMessageDeleted));
	}

	[JsonProperty("stopAndSkipOnTimeout")]
	public bool StopAndSkipOnTimeout
	{
		get => _stopAndSkipOnTimeout;
		set => ChangeNotifier.SetProperty(this, ref _stopAndSkipOnTimeout, value, PropertyChanged, nameof(StopAndSkipOnTimeout));
	}

	[JsonProperty("stopAndSkipOnBan")]
	public bool StopAndSkipOnBan
	{
		get => _stopAndSkipOnBan;
		set => ChangeNotifier.SetProperty(this, ref _stopAndSkipOnBan, value, PropertyChanged, nameof(StopAndSkipOnBan));
	}

	[JsonProperty("ignoredVoicesProfile")]
	public Guid? IgnoredVoicesProfile
	{
		get => _ignoredVoicesProfile;
		set => ChangeNotifier.SetProperty(this, ref _ignoredVoicesProfile, value, PropertyChanged, nameof(IgnoredVoicesProfile));
	}

	/// <summary>
	/// HookChangeEvents forwards add and remove events on this list, but not edits made inside an
	/// existing profile.
	/// </summary>
	[JsonProperty("ignoredVoicesProfiles")]
	public ObservableCollection<IgnoreProfile> ignoredVoicesProfiles =
		new ObservableCollection<IgnoreProfile>();

	[JsonProperty("textToSpeech")]
	public TextToSpeechSettings textToSpeech = new TextToSpeechSettings();

	[JsonProperty("replacements")]
	public ObservableCollection<ReplacementRule> replacements =
		new ObservableCollection<ReplacementRule>();

	[JsonProperty("streamlabs")]
	public StreamlabsSettings streamlabs = new StreamlabsSettings();

	[JsonProperty("streamElements")]
	public StreamElementsSettings streamElements = new StreamElementsSettings();

	[JsonProperty("websockets")]
	public WebSocketSettings websockets = new WebSocketSettings();

	// Event handlers
	internal void HookChangeEvents()
	{
		// Writes every forwarded or direct property name to the console; a null name is printed as
		// an empty line.
		PropertyChanged += (_, x) => Console.WriteLine(x.PropertyName ?? "");

		// Each nested PropertyChanged is re-raised on this object, with the inner property name
		// appended to a fixed prefix.
		events.PropertyChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.Events.Property." + x.PropertyName);
		events.EventStrings.CollectionChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.Events.Strings");
		channelPoints.PropertyChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.Channelpoints.Property." + x.PropertyName);
		channelPoints.Rewards.CollectionChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.Channelpoints.Rewards");
		customCommands.PropertyChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.CustomCommands.Property." + x.PropertyName);
		customCommands.Commands.CollectionChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.CustomCommands.Commands");
		// Collection changes are reported under one fixed name, whatever the kind of change.
		replacements.CollectionChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.Replacements");
		ignoredVoicesProfiles.CollectionChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.IgnoredVoices.Profiles");
		textToSpeech.PropertyChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.TTS.Property." + x.PropertyName);
		speakingCommands.CollectionChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.SpeakingCommands");
		badWords.CollectionChanged += (_, x) => ChangeNotifier.Raise(this, PropertyChanged, "Settings.BadWords");
	}

	// Read/write
	public void Save()
	{
		// Keeps a default-constructed instance from overwriting the file before ReadConfig has
		// run.
		if (!_initialized) return;
		var sw = Stopwatch.StartNew();
		// A backslash in a named mutex is read as a namespace separator, and .NET on Linux refuses a
		// slash, so both are stripped from the path. Every process saving the same file then shares
		// one lock.
		using (var fileMutex = new Mutex(false, DataFile.Replace("\\", "").Replace("/", "")))
		{
			var locked = false;
			try
			{
				// Blocks with no timeout until any other holder of the same named mutex releases
				// it.
				locked = fileMutex.WaitOne();
				// false overwrites any leftover working file rather than appending to it.
				using (var file = new StreamWriter(WorkingFile, false))
				{
					FileSerializers.SaveSerializer.Serialize(file, this);
					file.Flush();
				}
				// With no data file, the working file is simply moved into place. Otherwise
				// File.Replace swaps it in and moves the old data file to the backup path. The
				// loop runs again only if the data file is still missing afterwards.
				do
					if (!File.Exists(DataFile))
					{
						File.Move(WorkingFile, DataFile);
						break;
					}
					else File.Replace(WorkingFile, DataFile, BackupFile);
				while (!File.Exists(DataFile));
			}
			catch (Exception x)
			{
				// Failures are logged and not rethrown, so callers cannot tell whether the save
				// succeeded.
				Log.Error("Failed to save settings: " + x.Message);
			}
			finally
			{
				// Releases the mutex only if WaitOne reported ownership; releasing an unowned
				// mutex would throw.
				if (locked)
					fileMutex.ReleaseMutex();
			}
		}
		// The timing covers the wait for the mutex as well as the write.
		sw.Stop();
		Log.Debug(string.Format("Config save took {0:N0} ms", sw.Elapsed.TotalMilliseconds));
	}

	public static BotSettings ReadConfig()
	{
		// This default instance is kept only when no data file exists; otherwise it is replaced by
		// the deserialized one.
		BotSettings config = new BotSettings();

		// A leftover working file is only reported. It is neither loaded nor removed, and the next
		// Save overwrites it.
		if (File.Exists(WorkingFile))
			Log.Error("Settings working file found, the last save may not have completed");

		// First run: the new instance keeps its field defaults, gets a fresh id and is written out
		// at once.
		if (!File.Exists(DataFile))
		{
			config.InstanceId = Guid.NewGuid();
			config.InstanceName = "Default";
			// This must be set before Save, or the first save would return without writing.
			_initialized = true;
			config.Save();
		}
		else
		{
			// The JSON is migrated as a raw JObject before being bound to the class, so old shapes
			// never reach the typed properties. A parse error is not caught here and goes to the
			// caller.
			var settings = JObject.Parse(File.ReadAllText(DataFile));
			var migrated = Migrate(ref settings);
			// Uses the Replace serializer, so nested objects and collections are the loaded ones,
			// not the field initializers.
			config = settings.ToObject<BotSettings>(Serializer);
			if (config == null)
				throw new ArgumentNullException("config");
			// A missing or empty id is treated like a migration change, so the new id is persisted
			// straight away.
			if (config.InstanceId == Guid.Empty)
			{
				config.InstanceId = Guid.NewGuid();
				migrated = true;
			}
			// Set before the conditional Save so that Save does not return early; the file is
			// rewritten only when something changed.
			_initialized = true;
			if (migrated)
				config.Save();
		}

		// Runs on both paths, after the final instance exists, so the handlers attach to the
		// objects that were loaded.
		config.HookChangeEvents();
		return config;
	}

	private static bool Migrate(ref JObject settings)
	{
		// Created only by the version-2 step; CreateVoiceProfile relies on it and is called only
		// inside that step.
		ProfileRepository repository = null;
		var changed = false;

		// Turns an old inline voice into a new profile holding that voice and returns the
		// profile's id, which is stored in place of the voice object. A null voice yields null, so
		// the setting becomes null and no profile is created.
		Guid? CreateVoiceProfile(string name, VoiceSettings voiceEntry)
		{
			if (voiceEntry == null)
				return null;
			var profile = repository.AddProfile(name);
			repository.AddVoice(profile, voiceEntry);
			return profile.Id;
		}

		// Each step ends by writing a new version number and reading the token back, so the
		// following `if` sees the bumped value. A file at version 2 therefore runs the steps for
		// 2, 3, 4 and 5 in one call and ends at 6.
		settings.TryGetValue("version", out var version);
		if (version != null && version.Value<int>() == 0)
		{
			settings["version"] = 7;
			settings.TryGetValue("version", out version);
		}

		// V1: ignored voices moved into a profile
		if (version == null || version.Type != JTokenType.Integer)
		{
			// Example: no version, with "ignoredUsers": ["a"] → one profile named "Global" whose
			// Users list is ["a"]. It becomes the only entry in ignoredVoicesProfiles and the
			// selected ignoredVoicesProfile, and the old keys are removed.
			if (settings.ContainsKey("ignoredVoices") || settings.ContainsKey("ignoredUsers"))
			{
				var ignoredProfile = new IgnoreProfile();
				ignoredProfile.Id = Guid.NewGuid();
				ignoredProfile.Name = "Global";
				// A missing key falls back to an empty array, so either list may be absent.
				foreach (var ignoredVoice in settings["ignoredVoices"] ?? new JArray())
					ignoredProfile.Voices.Add(ignoredVoice.ToString());
				foreach (var ignoredUser in settings["ignoredUsers"] ?? new JArray())
					ignoredProfile.Users.Add(ignoredUser.ToString());
				settings["ignoredVoicesProfiles"] = new JArray { JObject.FromObject(ignoredProfile) };
				settings["ignoredVoicesProfile"] = ignoredProfile.Id;
				settings.Remove("ignoredVoices");
				settings.Remove("ignoredUsers");
			}
			// Runs even when neither old key exists, so any file with a missing or non-integer
			// version moves straight on to the version-2 step.
			settings["version"] = 2;
			settings.TryGetValue("version", out version);
			changed = true;
		}

		// V2: voices replaced by voice profiles
		if (version.Value<int>() == 2)
		{
			// Loads the existing profiles so that new ones are added to them rather than written
			// over them.
			repository = new ProfileRepository();
			repository.Load();

			// Each old inline voice object is read as VoiceSettings and replaced by the id of a
			// new profile, or by null when the voice is null.
			var defaultVoice = settings["defaultVoice"].ToObject<VoiceSettings>();
			settings["defaultVoice"] = CreateVoiceProfile("Default", defaultVoice);
			var highlightVoice = settings["highlightVoice"].ToObject<VoiceSettings>();
			settings["highlightVoice"] = CreateVoiceProfile("Highlight", highlightVoice);

			// Profiles are named from the reward or command name, e.g. a reward named "Hydrate"
			// gives the profile "Reward Hydrate".
			foreach (var reward in settings["channelPoints"]["rewards"])
			{
				var rewardVoice = reward["voice"].ToObject<VoiceSettings>();
				reward["voice"] = CreateVoiceProfile(string.Format("Reward {0}", reward["name"]), rewardVoice);
			}

			var eventSettings = settings["events"];
			var eventVoice = eventSettings["voice"].ToObject<VoiceSettings>();
			eventSettings["voice"] = CreateVoiceProfile("Events", eventVoice);

			foreach (var command in settings["customCommands"]["commands"])
			{
				var commandVoice = command["voice"].ToObject<VoiceSettings>();
				command["voice"] = CreateVoiceProfile(string.Format("Command {0}", command["name"]), commandVoice);
			}

			// The repository is saved before the version is bumped.
			repository.Save();
			// Reached only after repository.Save, so a failed profile save leaves the version at
			// 2.
			settings["version"] = 3;
			settings.TryGetValue("version", out version);
			changed = true;
		}

		// V3: logins moved into the token store
		if (version.Value<int>() == 3)
		{
			// Copies each account's login object from the settings into the token store under its
			// fixed key.
			var tokenStore = TokenStore.Open();
			var accounts = new Dictionary<Guid, string>();
			accounts[KnownGuids.BroadcasterKey] = "broadcaster";
			accounts[KnownGuids.BotKey] = "bot";
			accounts[KnownGuids.IntegrationKey] = "integration";
			// An account is copied only when its key holds a JSON object; a missing key or a value
			// of any other type is skipped.
			foreach (var account in accounts)
				if (settings.TryGetValue(account.Value, out var accountToken) && accountToken.Type == JTokenType.Object)
				{
					var login = (JObject)accountToken;
					var accessToken = login.Value<string>("accessToken");
					var refreshToken = login.Value<string>("refreshToken");
					// The expiry is read as a long, as stored in the old login object.
					var expires = login.Value<long>("expiresAt");
					tokenStore.SaveTokens(account.Key, accessToken, refreshToken, expires);
				}
			// Only the Streamlabs refresh token is moved; its other fields stay in the settings
			// JSON.
			if (settings.TryGetValue("streamlabs", out var streamlabsToken) && streamlabsToken.Type == JTokenType.Object)
			{
				var streamlabsRefresh = ((JObject)streamlabsToken).Value<string>("refreshToken");
				tokenStore.UpdateRefreshToken(KnownGuids.StreamlabsKey, streamlabsRefresh);
			}
			tokenStore.Dispose();
			// Of the account keys copied above, only "bot" is removed from the settings here.
			settings.Remove("bot");
			settings["version"] = 4;
			settings.TryGetValue("version", out version);
			changed = true;
		}

		// V4: instance id
		if (version.Value<int>() == 4)
		{
			// Generates an id when the key is absent or JsonHelper.IsNullOrEmpty reports it as
			// empty; an existing id is kept.
			if (!settings.TryGetValue("instanceId", out var instanceId) || JsonHelper.IsNullOrEmpty(instanceId))
				settings["instanceId"] = Guid.NewGuid();
			settings["version"] = 5;
			settings.TryGetValue("version", out version);
			changed = true;
		}

		// V5: removed event type 7
		if (version.Value<int>() == 5)
		{
			// The casts expect "events" to be an object and "eventStrings" an array of objects.
			if (settings.TryGetValue("events", out var eventsToken))
			{
				var eventsObject = (JObject)eventsToken;
				if (eventsObject.TryGetValue("eventStrings", out var eventStrings))
				{
					// Builds a new array that keeps only the entries whose type is not 7, e.g.
					// types [1, 7, 3] → [1, 3].
					var kept = new JArray();
					foreach (var item in (JArray)eventStrings)
					{
						var entry = (JObject)item;
						if (entry.Value<int>("type") != 7)
							kept.Add(entry);
					}
					eventsObject["eventStrings"] = kept;
				}
			}
			else if (!settings.TryGetValue("instanceId", out var instanceId) || JsonHelper.IsNullOrEmpty(instanceId))
				settings["instanceId"] = Guid.NewGuid();
			// The version is bumped whether or not any entries were dropped.
			settings["version"] = 6;
			settings.TryGetValue("version", out version);
			changed = true;
		}

		// True when any step ran; ReadConfig then saves the migrated settings.
		return changed;
	}
}
