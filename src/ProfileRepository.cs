/*
 * Keeps the program's voice profiles in memory and persists them to a JSON file in the data
 * folder. Every access to the in-memory list goes through the static SyncRoot lock, and the
 * Profiles property hands out copies so callers can enumerate without holding it. The constructor
 * calls Load, which reads the file, wraps the older bare-array layout into a versioned object, and
 * sets the static _loaded flag. Until that flag is set, Save does nothing. Save writes a temporary
 * file and swaps it in for the config file, keeping the previous copy as a backup, while a named
 * mutex serialises saves across processes. The methods ending in ById do the work, and the
 * overloads taking a profile forward its Id to them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;


public class ProfileRepository
{
    /// <summary>
    /// Shape of the file on disk. JsonProperty fixes the names, so the list is stored under
    /// "aliases" and the save time under "t".
    /// </summary>
    internal class ProfileFile
    {
        [JsonProperty("version")]
        public int Version { get; set; } = 2;
        [JsonProperty("t")]
        public DateTime SavedAt { get; set; } = DateTime.Now;
        [JsonProperty("aliases")]
        public List<VoiceProfile> Profiles { get; set; } = new List<VoiceProfile>();
    }

    /// <summary>
    /// Version read from the file, which Save writes back unchanged.
    /// </summary>
    private int _version;

    public event EventHandler<VoiceProfile> ProfileAdded;
    public event EventHandler<VoiceProfile> ProfileRemoved;

    private static readonly object SyncRoot = new object();

    [JsonIgnore]
    private static bool _loaded = false;

    [JsonIgnore]
    private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    [JsonIgnore]
    private static readonly JsonSerializer Serializer = new JsonSerializer
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    private readonly List<VoiceProfile> _profiles = new List<VoiceProfile>();
    /// <summary>
    /// Returns a snapshot taken under the lock. Adding to or removing from the returned list leaves
    /// the repository untouched, but the VoiceProfile objects are the same instances.
    /// </summary>
    public List<VoiceProfile> Profiles
    {
        get { lock (SyncRoot) return _profiles.ToList(); }
    }

    private static string ConfigFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => AppPaths.GetDataPath("voiceprofiles.json");
    }

    private static string TempFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => AppPaths.GetDataPath("voiceprofiles.json.tmp");
    }

    private static string BackupFilePath
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => AppPaths.GetDataPath("voiceprofiles.json.bak");
    }

    /// <summary>
    /// A new repository loads the profile file at once, so the one the program builds is ready.
    /// </summary>
    public ProfileRepository()
    {
        Load();
    }

    public VoiceProfile AddProfile(string name)
    {
        VoiceProfile profile = null;

        lock (SyncRoot)
        {
            // MakeUniqueName reaches Profiles, which takes SyncRoot again. This works because
            // Monitor locks are re-entrant on the same thread.
            var uniqueName = MakeUniqueName(name);

            profile = new VoiceProfile
            {
                Id = Guid.NewGuid(),
                Name = uniqueName
            };

            // Load calls this on every profile it reads from disk, so new and loaded profiles are
            // set up the same way.
            profile.SubscribeToVoices();
            _profiles.Add(profile);

            // Save re-enters SyncRoot and then takes the file mutex, keeping the lock order
            // SyncRoot then mutex.
            Save();

            // Handlers run after the file has been written and while SyncRoot is still held.
            ProfileAdded?.Invoke(this, profile);
        }

        return profile;
    }

    /// <summary>
    /// Compares case-insensitively over a snapshot, so "Main" matches "main".
    /// </summary>
    public bool ProfileNameExists(string name) => Profiles.Any(p => string.Equals(name, p.Name, StringComparison.OrdinalIgnoreCase));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string MakeUniqueName(string name)
    {
        // A null name is treated as empty for the first check. For example, with "Alto" and "Alto
        // (1)" taken, "Alto" fails, "Alto (1)" fails, and "Alto (2)" is returned.
        var candidate = name ?? "";
        var counter = 1;
        while (ProfileNameExists(candidate))
        {
            candidate = string.Format("{0} ({1})", name, counter);
            counter++;
        }

        return candidate;
    }

    public void RenameProfile(VoiceProfile profile, string name)
    {
        // A null or empty name leaves the profile untouched rather than clearing its name.
        if (profile == null || string.IsNullOrEmpty(name))
            return;

        RenameProfileById(profile.Id, name);
    }

    public void RenameProfileById(Guid? profileId, string name)
    {
        // Null and Guid.Empty both count as no id, and the same guard opens each method named
        // ById.
        if (profileId == null || profileId == Guid.Empty)
            return;

        lock (SyncRoot)
        {
            // An unknown id is ignored without any signal to the caller.
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                profile.Name = name;
            }
        }
    }

    public void RemoveProfile(VoiceProfile profile)
    {
        RemoveProfileById(profile.Id);
    }

    public void RemoveProfileById(Guid? profileId)
    {
        if (profileId == null || profileId == Guid.Empty)
            return;

        lock (SyncRoot)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                _profiles.Remove(profile);
                // ProfileRemoved fires only when a profile was actually found and removed, and it
                // runs inside the lock.
                ProfileRemoved?.Invoke(this, profile);
            }
        }
    }

    public VoiceProfile FindProfileByName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        VoiceProfile profile;

        lock (SyncRoot)
        {
            // Returns the first case-insensitive name match, or null if none is found.
            profile =
                _profiles.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        return profile;
    }

    public VoiceProfile FindProfile(Guid? profileId, params Guid?[] fallbackIds)
    {
        var id = profileId;
        // Returns null at once only when there is neither a usable primary id nor any fallback.
        // When fallbacks are present, the search goes ahead even for an empty primary id.
        if ((id == null || id == Guid.Empty) && fallbackIds.Length == 0)
            return null;

        VoiceProfile result = null;

        lock (SyncRoot)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == id);
            if (profile == null)
            {
                // Fallbacks are tried in the order given, and the first hit wins. For example,
                // FindProfile(a, b, c) with a unknown and both b and c present returns b's
                // profile.
                for (var i = 0; i < fallbackIds.Length; i++)
                {
                    var fallbackId = fallbackIds[i];

                    profile = _profiles.FirstOrDefault(p => p.Id == fallbackId);
                    if (profile != null)
                        break;
                }
            }

            if (profile != null)
                result = profile;
        }

        return result;
    }

    public void UpdateProfileName(VoiceProfile profile, string name)
    {
        if (profile == null)
            return;

        // The name is not checked here, so a null or empty name is stored as given.
        UpdateProfileNameById(profile.Id, name);
    }

    public void UpdateProfileNameById(Guid? profileId, string name)
    {
        if (profileId == null || profileId == Guid.Empty)
            return;

        lock (SyncRoot)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                profile.Name = name;
            }
        }
    }

    public void AddVoice(VoiceProfile profile, VoiceSettings voice)
    {
        AddVoiceById(profile.Id, voice);
    }

    public void AddVoiceById(Guid? profileId, VoiceSettings voice)
    {
        if (profileId == null || profileId == Guid.Empty)
            return;

        lock (SyncRoot)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            // The null-conditional makes a missing profile a no-op.
            profile?.Voices.Add(voice);
        }
    }

    public void SetAudioDevice(VoiceProfile profile, Guid? audioDevice)
    {
        if (profile == null)
            return;

        SetAudioDeviceById(profile.Id, audioDevice);
    }

    public void SetAudioDeviceById(Guid? profileId, Guid? audioDevice)
    {
        if (profileId == null || profileId == Guid.Empty)
            return;

        lock (SyncRoot)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            if (profile != null)
            {
                // A null device is stored as given.
                profile.AudioDevice = audioDevice;
            }
        }
    }

    public void RemoveVoice(VoiceProfile profile, VoiceSettings voice)
    {
        if (profile == null || voice == null)
            return;

        RemoveVoiceById(profile.Id, voice);
    }

    public void RemoveVoiceById(Guid? profileId, VoiceSettings voice)
    {
        if (profileId == null || profileId == Guid.Empty)
            return;

        lock (SyncRoot)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            profile?.Voices.Remove(voice);
        }
    }

    public void ClearVoices(VoiceProfile profile)
    {
        if (profile == null)
            return;

        ClearVoicesById(profile.Id);
    }

    public void ClearVoicesById(Guid? profileId)
    {
        if (profileId == null || profileId == Guid.Empty)
            return;

        lock (SyncRoot)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == profileId);
            profile?.Voices.Clear();
        }
    }

    public VoiceSettings FindVoice(Guid? profileId, params Guid?[] fallbackIds)
    {
        var id = profileId;
        // Unlike FindProfile, an empty primary id returns null even when fallbacks are supplied.
        if (id == null || id == Guid.Empty)
            return null;

        lock (SyncRoot)
        {
            var profile = _profiles.FirstOrDefault(p => p.Id == id);
            if (profile == null)
            {
                for (var i = 0; i < fallbackIds.Length; i++)
                {
                    var fallbackId = fallbackIds[i];

                    profile = _profiles.FirstOrDefault(p => p.Id == fallbackId);
                    if (profile != null)
                        break;
                }
            }

            // Returns the matched profile's GetRandomVoice result, or null when no profile
            // matched. The call happens inside the lock.
            return profile?.GetRandomVoice();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load()
    {
        // A leftover temp file means an earlier Save never replaced the config with it. Load only
        // logs this, and the next Save overwrites the temp file.
        if (File.Exists(TempFilePath))
            Log.Error("[SoundMixer] Both the profile file and its temporary file exist - please delete the temporary file if you no longer need it!");

        // With no file yet, the repository starts empty and writes a fresh file. _loaded must be
        // set first, or Save would return without writing.
        if (!File.Exists(ConfigFilePath))
        {
            _loaded = true;
            Save();
            return;
        }

        JObject json;
        var needsSave = false;

        using (var reader = new StreamReader(ConfigFilePath))
        {
            var token = JToken.ReadFrom(new JsonTextReader(reader));

            // A bare JSON array is the older layout. It is wrapped as the aliases of a version 2
            // object and marked to be rewritten in the new shape.
            if (token.Type == JTokenType.Array)
            {
                var aliases = (JArray)token;
                json = new JObject();
                json["version"] = 2;
                json["aliases"] = aliases;
                needsSave = true;
            }
            else
            {
                json = (JObject)token;
                json.TryGetValue("version", out var version);
            }
        }

        // If conversion yields null, an empty file object takes its place and is saved.
        var file = json.ToObject<ProfileFile>(FileSerializers.LoadSerializer);
        if (file == null)
        {
            file = new ProfileFile();
            needsSave = true;
        }

        lock (SyncRoot)
        {
            // The in-memory list is replaced wholesale, so calling Load again discards changes
            // that were not saved.
            _version = file.Version;
            _profiles.Clear();

            foreach (var profile in file.Profiles)
            {
                profile.SubscribeToVoices();
                _profiles.Add(profile);
            }
        }

        // Set only after the list is filled, because the Save below would otherwise skip writing.
        _loaded = true;

        if (needsSave)
            Save();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save()
    {
        if (!_loaded)
            return;

        var stopwatch = Stopwatch.StartNew();

        // The mutex name is the config path with backslashes and slashes removed, because a named
        // kernel mutex treats backslash as a namespace separator and .NET on Linux refuses a slash. Every
        // process saving the same file therefore contends for one lock. The list and its voices are
        // copied and written under SyncRoot, taken before the mutex as AddProfile takes it before
        // saving, so the two locks are never taken in opposite orders.
        lock (SyncRoot)
        using (var mutex = new Mutex(false, ConfigFilePath.Replace(@"\", "").Replace("/", "")))
        {
            bool hasHandle = false;
            try
            {
                hasHandle = mutex.WaitOne();
                var file = new ProfileFile();
                file.Version = _version;
                file.Profiles = new List<VoiceProfile>(_profiles);

                // Writing to the temp file first means the real config file is never left
                // half-written. The false argument truncates any leftover temp file.
                using (var writer = new StreamWriter(TempFilePath, false))
                {
                    FileSerializers.SaveSerializer.Serialize(writer, file);
                    writer.Flush();
                }

                if (File.Exists(ConfigFilePath))
                {
                    // Replace moves the temp file into place and keeps the prior config as the
                    // .bak file.
                    File.Replace(TempFilePath, ConfigFilePath, BackupFilePath);
                }
                else if (!File.Exists(ConfigFilePath))
                {
                    // On the first save there is no file to replace, so the temp file is simply
                    // renamed.
                    File.Move(TempFilePath, ConfigFilePath);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers such as AddProfile carry on with
                // the in-memory change kept.
                Log.Error("[LightSwitchKeySetMaster] Unable to save configuration file: " + ex.Message);
            }
            finally
            {
                // ReleaseMutex throws if this thread does not own the mutex, so it is released
                // only when WaitOne succeeded.
                if (hasHandle)
                    mutex.ReleaseMutex();
            }
        }

        stopwatch.Stop();
        // n0 rounds to whole milliseconds with group separators, so 1234.6 ms is logged as 1,235.
        Log.Debug(string.Format("[SoundMixer] [Config] Took {0:n0} ms to save config file", stopwatch.Elapsed.TotalMilliseconds));
    }
}
