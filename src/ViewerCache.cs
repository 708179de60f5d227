/*
 * Keeps an in-memory table of chat viewers keyed by id, fills it from user lists that callers pass
 * in, and loads and saves it as a versioned JSON file. Callers send snapshots of chat users into
 * the upsert, merge, diff and refresh methods. These update existing Viewer objects in place or
 * add new ones, and several of them raise ViewerChanged or NewViewers when they add entries. One
 * static lock guards the dictionary and most per-viewer setters, so every instance shares it.
 * LoadCache must run before Save does anything: it migrates older file layouts step by step to
 * version 4, fills the table and sets the static loaded flag that Save checks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Twitch.Common.Enums;

public class ViewerCache
{
    /// <summary>
    /// Schema version taken from the loaded file and written back by Save. It stays 0 until
    /// LoadCache has read a file.
    /// </summary>
    private int _version;
    /// <summary>
    /// Read by CanSpeak for the permission flags and by ResetVoice for the default voice.
    /// </summary>
    private readonly BotSettings _settings;
    /// <summary>
    /// Used only while migrating a legacy file, to turn each user's stored voice into a profile.
    /// </summary>
    private readonly ProfileRepository _profiles;
    /// <summary>
    /// Raised with a single viewer when UpsertViewer, AddViewer or MarkViewerAbsent inserts a new
    /// entry. It is never raised when an existing entry is updated.
    /// </summary>
    public event EventHandler<Viewer> ViewerChanged;
    /// <summary>
    /// Raised with a batch: the entries added by MergeViewers or RefreshViewers, or the whole table
    /// after LoadCache.
    /// </summary>
    public event EventHandler<System.Collections.Generic.IList<Viewer>> NewViewers;
    /// <summary>
    /// Static, so all ViewerCache instances serialize on the same monitor. Set in the static
    /// constructor.
    /// </summary>
    private static readonly object _lock;
    [JsonIgnore]
    private static bool _loaded;
    [JsonIgnore]
    private static readonly JsonSerializerSettings _serializerSettings;
    [JsonIgnore]
    private static readonly JsonSerializer _serializer;

    /// <summary>
    /// Keyed by the viewer's Id string, using the default case-sensitive string comparison.
    /// </summary>
    private readonly System.Collections.Generic.IDictionary<string, Viewer> _viewers = new System.Collections.Generic.Dictionary<string, Viewer>();
    /// <summary>
    /// Used by the diff and snapshot methods for LINQ set operations. The hash uses the Id, or the
    /// case-insensitive name when the Id is empty, which matches how AreSameViewer compares.
    /// </summary>
    private readonly FuncEqualityComparer<Viewer> _comparer = new FuncEqualityComparer<Viewer>(AreSameViewer, x => string.IsNullOrEmpty(x.Id) ? StringComparer.OrdinalIgnoreCase.GetHashCode(x.Name ?? string.Empty) : x.Id.GetHashCode());

    public ViewerCache(BotSettings settings, ProfileRepository profiles)
    {
        _settings = settings;
        _profiles = profiles;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Viewer UpsertViewer(TwitchUser source)
    {
        lock (_lock)
        {
            // The lookup key is the user id converted to text. An existing entry is updated in
            // place and no event is raised.
            if (_viewers.TryGetValue(source.UserId.ToString(), out Viewer e))
            {
                // A default role in the source is treated as unknown, so it does not overwrite a
                // role already stored.
                if (source.Role != default(ViewerRole))
                    e.Role = source.Role;
                e.Present = true;
                e.SetSource("<viewer-source>");
                e.Name = source.UserLogin();
                e.Display = source.GetName();
                e.LastActive = DateTime.Now;
                e.Subscribed = source.IsSubscribed;
                e.Type = "<viewer-type>";
                return e;
            }

            // Only a viewer that was not in the table is inserted. ViewerChanged is raised while
            // the lock is still held.
            var viewer = new Viewer(source);
            _viewers.Add(viewer.Id, viewer);
            ViewerChanged?.Invoke(this, viewer);
            return viewer;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Viewer AddViewer(Viewer viewer)
    {
        lock (_lock)
        {
            // An existing entry takes the name, display name and role of the argument, including a
            // default role, which UpsertViewer and MergeViewers skip.
            if (_viewers.TryGetValue(viewer.Id.ToString(), out Viewer e))
            {
                e.Name = viewer.Name;
                e.Display = viewer.Display;
                e.Role = viewer.Role;
                e.SetSource("<viewer-source>");
                e.Type = e.Type;
                e.Present = true;
                e.LastActive = DateTime.Now;
                return e;
            }

            // The passed object itself becomes the cache entry, and its Present flag is left as
            // the caller set it.
            _viewers.Add(viewer.Id, viewer);
            ViewerChanged?.Invoke(this, viewer);
            return viewer;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Viewer MarkViewerAbsent(Viewer viewer)
    {
        lock (_lock)
        {
            // For a known viewer only the role, and the source tag with it, may change. Presence
            // and LastActive stay as they are.
            if (_viewers.TryGetValue(viewer.Id.ToString(), out Viewer e))
            {
                if (viewer.Role != default(ViewerRole))
                {
                    e.Role = viewer.Role;
                    e.SetSource("<viewer-source>");
                }

                return e;
            }

            // An unknown viewer is stored as absent with LastActive at DateTime.MinValue, so it
            // counts as never active.
            viewer.LastActive = default;
            viewer.Present = false;

            _viewers.Add(viewer.Id, viewer);
            ViewerChanged?.Invoke(this, viewer);

            return viewer;
        }
    }

    /// <summary>
    /// Null as the first argument always gives false, even when both are null. Different runtime
    /// types are never equal.
    /// </summary>
    private static bool AreSameViewer(Viewer viewer, Viewer other)
    {
        if (viewer != null)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(viewer, other))
                return true;

            if (viewer.GetType() != other.GetType())
                return false;

            // Only when both Ids are null or empty does the name decide, ignoring case. For
            // example, Id "" with Name "Bob" equals Id null with Name "bob". Otherwise the Ids
            // must match exactly.
            if (string.IsNullOrEmpty(viewer.Id) && string.IsNullOrEmpty(other.Id))
                return string.Equals(viewer.Name, other.Name, StringComparison.OrdinalIgnoreCase);

            return viewer.Id == other.Id;
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public (List<Viewer>, List<Viewer>) DiffViewers(List<TwitchUser> sources)
    {
        var stopwatch = Stopwatch.StartNew();
        // Sources with an empty login are dropped. The rest become fresh Viewer objects used only
        // for comparison.
        var incoming = sources.Where(x => !string.IsNullOrEmpty(x.UserLogin())).Select(x => new Viewer(x)).ToList();
        var known = GetViewers();

        // Intersect and Except yield distinct elements from their first sequence. So present holds
        // the cached instances, while added holds the fresh objects that this method does not put
        // into the dictionary. Example: cache {A,B} and incoming {B,C} give present [B], added [C]
        // and removed [A].
        var present = known.Intersect(incoming, _comparer).ToList();
        var added = incoming.Except(present, _comparer).ToList();
        var removed = known.Except(incoming, _comparer).ToList();

        foreach (var i in present)
        {
            i.LastActive = DateTime.Now;
            i.Present = true;
        }

        foreach (var i in added)
        {
            i.LastActive = DateTime.Now;
            i.Present = true;
        }

        // Cached viewers missing from the incoming list are marked absent. This list is not
        // returned.
        foreach (var i in removed)
        {
            i.Present = false;
        }

        stopwatch.Stop();

        // Elapsed milliseconds go to the console, not to the log.
        Console.WriteLine(string.Format("Таймер: {0}", stopwatch.Elapsed.TotalMilliseconds));

        return (present, added);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public (List<Viewer>, List<Viewer>) DiffPresentViewers(List<TwitchUser> sources, bool present = true)
    {
        var stopwatch = Stopwatch.StartNew();
        var incoming = sources.Where(x => !string.IsNullOrEmpty(x.UserLogin())).Select(x => new Viewer(x)).ToList();

        // Same matching as DiffViewers, but nothing is marked absent, and the Present value for
        // both groups comes from the parameter.
        var matched = GetViewers().Intersect(incoming, _comparer).ToList();
        var added = incoming.Except(matched, _comparer).ToList();

        foreach (var i in matched)
        {
            i.LastActive = DateTime.Now;
            i.Present = present;
        }

        foreach (var i in added)
        {
            i.LastActive = DateTime.Now;
            i.Present = present;
        }

        stopwatch.Stop();
        Console.WriteLine(string.Format("Таймер: {0}", stopwatch.Elapsed.TotalMilliseconds));
        return (matched, added);
    }

    public (List<Viewer>, List<Viewer>) DiffSubscriptions(List<TwitchUser> sources)
    {
        // Unlike the presence diffs, sources with an empty login are not filtered out here.
        var incoming = sources.Select(x => new Viewer(x)).ToList();
        var known = GetViewers();
        // The cached viewers are split by their current Subscribed flag. Known but unflagged
        // viewers in the list become subscribed, and flagged viewers missing from the list lose
        // the flag. Example: cache A(sub), B(not), C(sub) with list {A,B,D} give subscribed [A,B],
        // unknown [D], and C is cleared.
        var subscribed = known.Where(x => x.Subscribed).Intersect(incoming, _comparer).ToList();
        var newlySubscribed = known.Where(x => !x.Subscribed).Intersect(incoming, _comparer).ToList();
        var unknown = incoming.Except(known, _comparer).ToList();
        var unsubscribed = known.Where(x => x.Subscribed).Except(incoming, _comparer).ToList();

        foreach (var i in newlySubscribed)
        {
            i.Subscribed = true;
        }

        subscribed.AddRange(newlySubscribed);

        foreach (var i in unsubscribed)
        {
            i.Subscribed = false;
        }

        // The first list holds every cached viewer that is now subscribed. The second holds fresh
        // objects for users not in the cache.
        return (subscribed, unknown);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyViewerSnapshot(List<TwitchUser> moderatorSources, List<TwitchUser> vipSources)
    {
        var stopwatch = Stopwatch.StartNew();
        lock (_lock)
        {
            // The moderator list is dereferenced directly, while a null VIP list is treated as
            // empty.
            var moderators = moderatorSources.Select(x => new Viewer(x)).ToList();
            int newModerators = 0;
            int knownModerators = 0;

            foreach (var moderator in moderators)
            {
                // An unknown moderator is inserted with the Moderator role without raising any
                // event. A known one only has its role forced to Moderator.
                if (!_viewers.TryGetValue(moderator.Id, out Viewer existing))
                {
                    moderator.Role = ViewerRole.Moderator;
                    _viewers.Add(moderator.Id, moderator);
                    newModerators++;
                    continue;
                }

                knownModerators++;
                if (existing.Role != ViewerRole.Moderator)
                    existing.Role = ViewerRole.Moderator;
            }

            var vips = vipSources?.Select(x => new Viewer(x)).ToList() ?? new List<Viewer>();
            int newVips = 0;
            int knownVips = 0;

            // VIPs are handled after moderators, so a user in both lists ends up with the Vip
            // role.
            foreach (var vip in vips)
            {
                if (_viewers.TryGetValue(vip.Id, out Viewer existing))
                {
                    knownVips++;
                    if (existing.Role != ViewerRole.Vip)
                        existing.Role = ViewerRole.Vip;
                    continue;
                }

                vip.Role = ViewerRole.Vip;
                _viewers.Add(vip.Id, vip);
                newVips++;
            }

            // Any cached Moderator or Vip found in neither list drops back to Viewer. Broadcasters
            // and other roles are not touched.
            var demoted = _viewers.Select(x => x.Value)
                .Where(x => x.Role == ViewerRole.Moderator || x.Role == ViewerRole.Vip)
                .Except(moderators, _comparer)
                .Except(vips, _comparer)
                .ToList();

            foreach (var i in demoted)
            {
                i.Role = ViewerRole.Viewer;
            }

            stopwatch.Stop();
            // Writes the elapsed time and the four counters to the debug log.
            Log.Debug(string.Format("Таймер Заполнения Пользователей: {0}; Прошло: {1}; Неизвестных: {2}; Вип: {3}; ДобавленныеВипы: {4}; Удалены: {5}",
                stopwatch.Elapsed.TotalMilliseconds, newModerators, knownModerators, newVips, knownVips, demoted.Count));
        }
    }

    public List<Viewer> ConvertViewers(List<TwitchUser> sources)
    {
        var incoming = sources.Select(x => new Viewer(x)).ToList();

        // Every converted viewer goes through MergeViewers, so only the ones new to the cache are
        // returned.
        return MergeViewers(incoming);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<Viewer> MergeViewers(List<Viewer> viewers)
    {
        var added = new List<Viewer>();

        lock (_lock)
        {
            foreach (var j in viewers)
            {
                // If the list repeats an Id, the first copy is inserted and later copies take the
                // update path against it.
                if (_viewers.TryGetValue(j.Id, out Viewer i))
                {
                    // A default role counts as unknown and keeps the stored role.
                    if (j.Role != default(ViewerRole))
                        i.Role = j.Role;
                    i.LastActive = DateTime.Now;
                    i.SetSource("<merged-viewer-source>");
                    i.Name = j.Name;
                    i.Display = j.Display;
                    i.Present = true;
                    i.Type = i.Type;
                    continue;
                }

                // The caller's object itself becomes the cache entry and is reported as new.
                _viewers.Add(j.Id, j);
                added.Add(j);
            }
        }

        // NewViewers is raised after the lock is released, and only when something was added.
        if (added.Count > 0)
            NewViewers?.Invoke(this, added);

        return added;
    }

    public void RefreshViewers(List<TwitchUser> sources, Dictionary<string, BanEntry> timeouts = null)
    {
        // Without a timeout table, every known viewer ends up with TimedOut false.
        if (timeouts == null)
            timeouts = new Dictionary<string, BanEntry>();

        lock (_lock)
        {
            // Matching compares each cached Id with the source user id as text. Each of the three
            // queries scans both collections, so the cost grows with the product of their sizes.
            var known = _viewers.Values.Where(v => sources.Any(s => string.Equals(v.Id, s.UserId.ToString()))).ToList();
            // This query is lazy and runs during the loop below, where each check scans the
            // dictionary again. A repeated source id is therefore added only once, because the
            // second check sees the first insert.
            var newcomers = sources.Where(s => _viewers.Values.All(v => !string.Equals(s.UserId.ToString(), v.Id)));
            var missing = _viewers.Values.Where(v => sources.All(s => !string.Equals(v.Id, s.UserId.ToString()))).ToList();

            foreach (var viewer in known)
            {
                if (_viewers.TryGetValue(viewer.Id, out Viewer existing))
                {
                    var source = sources.First(s => s.UserId.ToString() == viewer.Id);
                    // Role and display name are taken from the matching source unconditionally,
                    // including a default role.
                    existing.Role = source.Role;
                    existing.Display = source.GetName();
                    existing.LastActive = DateTime.Now;
                    existing.Present = true;
                    existing.Subscribed = viewer.Subscribed;
                    // TimedOut is true only when the table has an entry for this user and
                    // HasExpired reports false.
                    existing.TimedOut = timeouts.ContainsKey(source.UserId) && !timeouts[source.UserId].HasExpired();
                }
            }

            var added = new List<Viewer>();

            foreach (var i in newcomers)
            {
                var j = new Viewer(i);
                _viewers.Add(j.Id, j);

                added.Add(j);
            }

            // Unlike MergeViewers, the event is raised here while the lock is still held.
            if (added.Count > 0)
                NewViewers?.Invoke(this, added);

            // Cached viewers absent from the source list stay in the table and are only marked not
            // present.
            foreach (var viewer in missing)
            {
                if (_viewers.TryGetValue(viewer.Id, out Viewer existing))
                {
                    existing.Present = false;
                }
            }
        }
    }

    public List<Viewer> GetViewers()
    {
        lock (_lock)
        {
            // Returns a new list, but its elements are the live cached objects.
            return _viewers.Values.ToList();
        }
    }

    public Viewer GetRandomPresentViewer(bool выбранный = false)
    {
        lock (_lock)
        {
            // Present viewers are sorted by a fresh random Guid and the first is taken. The result
            // is null when no one is present.
            return _viewers.Values.Where(x => x.Present).OrderBy(x => Guid.NewGuid()).FirstOrDefault();
        }
    }

    public Viewer FindViewerById(string id)
    {
        lock (_lock)
        {
            return _viewers.TryGetValue(id, out Viewer e) ? e : null;
        }
    }

    public Viewer FindViewerByDisplayName(string displayName)
    {
        lock (_lock)
        {
            // A linear scan that ignores case and returns the first match in the dictionary's
            // enumeration order.
            return _viewers.Values.FirstOrDefault(x => string.Equals(x.Display, displayName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public Viewer FindViewerByName(string name)
    {
        lock (_lock)
        {
            return _viewers.Values.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public bool TouchViewer(string id)
    {
        lock (_lock)
        {
            // Returns false and changes nothing when the id is not cached.
            if (_viewers.TryGetValue(id, out Viewer e))
            {
                e.LastActive = DateTime.Now;
                return true;
            }
        }

        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearTimeout(string id)
    {
        lock (_lock)
        {
            if (_viewers.TryGetValue(id, out Viewer e))
            {
                Console.WriteLine(e.Name + " Снят с ограничения в чате");
                e.TimedOut = false;
            }
        }
    }

    public Viewer TimeoutViewerByName(string name)
    {
        lock (_lock)
        {
            // Only the first case-insensitive login match is flagged. Null means no viewer has
            // that name.
            var viewer = _viewers.Values.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (viewer != null)
            {
                viewer.TimedOut = true;
            }
            return viewer;
        }
    }

    public Viewer TimeoutViewerById(string id)
    {
        lock (_lock)
        {
            if (_viewers.TryGetValue(id, out Viewer viewer))
            {
                viewer.TimedOut = true;
                return viewer;
            }

            return null;
        }
    }

    public bool CanSpeak(Viewer viewer)
    {
        // The checks run in order and the first match grants access. Forced viewers pass only when
        // AllowForced is on. Example: with Permissions set to Subscriber alone, an unsubscribed
        // moderator reaches the last line and gets false.
        if (_settings.AllowForced && viewer.Forced)
            return true;

        if (viewer.Role == ViewerRole.Broadcaster && _settings.Permissions.HasFlag(UserRole.Broadcaster))
            return true;

        if (viewer.Role == ViewerRole.Moderator && _settings.Permissions.HasFlag(UserRole.Moderator))
            return true;

        if (viewer.Subscribed && _settings.Permissions.HasFlag(UserRole.Subscriber))
            return true;

        if (viewer.Role == ViewerRole.Vip && _settings.Permissions.HasFlag(UserRole.Vip))
            return true;

        if (viewer.Regular && _settings.Permissions.HasFlag(UserRole.Regular))
            return true;

        // When the Viewer permission is set, every viewer passes whatever role they have.
        return _settings.Permissions.HasFlag(UserRole.Viewer);
    }

    public void ClearLastVoice(Viewer viewer)
    {
        lock (_lock)
        {
            viewer.LastVoice = null;
        }
    }

    public void SetLastVoice(Viewer viewer, VoiceSettings voice)
    {
        lock (_lock)
        {
            viewer.LastVoice = voice;
        }
    }

    public void SetLastVoiceDevice(Viewer viewer, VoiceSettings voice, Guid? guid)
    {
        lock (_lock)
        {
            viewer.LastVoice = voice;
            viewer.LastVoiceDevice = guid;
        }
    }

    public void ResetVoice(Viewer viewer)
    {
        lock (_lock)
        {
            // The viewer's voice goes back to the configured default, and the remembered last
            // voice is cleared.
            viewer.Voice = _settings.DefaultVoice;
            viewer.LastVoice = null;
        }
    }

    public void SyncPoint(Viewer viewer)
    {
        lock (_lock) { }
    }

    public List<Viewer> GetIgnoredViewers()
    {
        lock (_lock)
        {
            return _viewers.Values.Where(x => x.Ignored).ToList();
        }
    }

    public void ToggleIgnored(Viewer viewer)
    {
        lock (_lock)
        {
            // XOR with true flips the flag, using the same Ignored flag that SetIgnored and
            // GetIgnoredViewers use.
            viewer.Ignored ^= true;
        }
    }

    public void SetIgnored(Viewer viewer, bool ignored)
    {
        lock (_lock)
        {
            viewer.Ignored = ignored;
        }
    }

    public bool TrySetRegular(Viewer viewer, bool regular)
    {
        lock (_lock)
        {
            // Returns false without writing when the flag already has the requested value.
            if (viewer.Regular == regular)
            {
                return false;
            }

            viewer.Regular = regular;
            return true;
        }
    }

    public bool TrySetForced(Viewer viewer, bool forced)
    {
        lock (_lock)
        {
            // Same no-change check as TrySetRegular, applied to the flag that lets CanSpeak grant
            // access when AllowForced is on.
            if (viewer.Forced == forced)
                return false;

            viewer.Forced = forced;
            return true;
        }
    }

    public void SyncPointWithVoice(Viewer viewer, VoiceSettings voice)
    {
        lock (_lock) { }
    }

    /// <summary>
    /// Drops a viewer from the cache (the chat command "user delete"); no viewer changes nothing.
    /// </summary>
    public void RemoveViewer(Viewer viewer)
    {
        lock (_lock)
        {
            // Removing an id that is not in the table is also a no-op.
            if (viewer != null)
                _viewers.Remove(viewer.Id);
        }
    }

    /// <summary>
    /// Mutes or unmutes a viewer, whose messages are then not read (the chat command "mute");
    /// returns whether the value changed.
    /// </summary>
    public bool SetMuted(Viewer viewer, bool muted)
    {
        lock (_lock)
        {
            // Writes the same Ignored flag as SetIgnored and ToggleIgnored, so a muted viewer
            // shows up in GetIgnoredViewers.
            if (viewer.Ignored == muted)
                return false;

            viewer.Ignored = muted;
            return true;
        }
    }

    public void SetNickname(Viewer viewer, string nickname)
    {
        lock (_lock)
        {
            viewer.Nickname = nickname;
        }
    }

    /// <summary>
    /// The three paths are resolved through AppPaths on every access: the main table, the temporary
    /// file Save writes first, and the backup that File.Replace leaves behind.
    /// </summary>
    private static string CacheFilePath { [MethodImpl(MethodImplOptions.NoInlining)] get => AppPaths.GetDataPath("/ТаблицаПользователей.сер"); }
    private static string TempFilePath { [MethodImpl(MethodImplOptions.NoInlining)] get => AppPaths.GetDataPath("/База.сер"); }
    private static string BackupFilePath { [MethodImpl(MethodImplOptions.NoInlining)] get => AppPaths.GetDataPath(@"/ТаблицаПользователей.bak"); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadCache()
    {
        // Save only leaves the temporary file behind if it failed before the replace or move step.
        // Loading still goes on from the main file.
        if (File.Exists(TempFilePath))
            Log.Error("<unfinished-save-found>");

        if (!File.Exists(CacheFilePath))
        {
            // With no file yet, the flag is set first so that Save is not skipped, and an empty
            // table is written at once.
            _loaded = true;
            Save();
            return;
        }

        TextReader reader = null;
        JsonTextReader jsonReader = null;
        JObject json = null;
        bool needsSave = false;

        try
        {
            reader = new StreamReader(CacheFilePath);
            jsonReader = new JsonTextReader(reader);

            // If parsing throws, the finally block closes the readers and the exception propagates
            // with the loaded flag still false, so later Save calls write nothing over the file.
            json = (JObject)JToken.ReadFrom(jsonReader);

            json.TryGetValue("version", out JToken jsonVersion);
            // A missing or non-integer "version" marks the oldest layout, in which each top-level
            // property is one user.
            bool isLegacy = jsonVersion == null || jsonVersion.Type != JTokenType.Integer;

            if (isLegacy)
            {
                var users = new JObject();

                // Each legacy user's stored voice becomes a new profile. The profile id, or null
                // when there was no voice, is written into the user, and the user is re-keyed by
                // its id under "users".
                foreach (var property in json.Properties())
                {
                    var value = property.Value;
                    var voice = value["<voice>"].ToObject<VoiceSettings>();
                    value["<profile-id>"] = CreateProfile(string.Format("<profile-name>", value["<name>"]), voice);
                    ((JObject)value).Remove("<obsolete-v1>");
                    users.Add(value["<id>"].ToString(), value);
                }

                json = new JObject();
                json["version"] = 2;
                json["users"] = users;
                // Profiles are saved once, after every legacy user has been converted.
                _profiles.Save();
            }

            // Short-circuit evaluation keeps jsonVersion, which is null for legacy files, from
            // being read on that path.
            if (isLegacy || jsonVersion.Value<int>() == 2)
            {
                if (json.TryGetValue("users", out JToken jsonUsers) && jsonUsers.Type == JTokenType.Object)
                {
                    foreach (JProperty property in jsonUsers)
                    {
                        // Renames the id, name and display fields in place and sets the type tag
                        // on every user.
                        var user = (JObject)property.Value;
                        var id = user.Value<string>("<user-id>");
                        var name = user.Value<string>("<user-name>");
                        var display = user.Value<string>("<user-display>");
                        user.Remove("<obsolete-id>");
                        user.Remove("<user-name>");
                        user.Remove("<obsolete-display>");
                        user["<new-id>"] = id;
                        user["<new-name>"] = name;
                        user["<new-display>"] = display;
                        user["<type>"] = "<viewer-type>";
                    }
                }

                json["version"] = 3;
                // jsonVersion is read again so that the version-3 check below sees the bumped
                // value and the migrations chain.
                json.TryGetValue("version", out jsonVersion);
                needsSave = true;
            }

            // Moves each user's voice history and reward redemptions out of the JSON into their
            // own stores, then strips those arrays from the user objects.
            if (jsonVersion.Value<int>() == 3)
            {
                if (json.TryGetValue("users", out JToken jsonUsers) && jsonUsers.Type == JTokenType.Object)
                {
                    var voiceRecords = new List<VoiceHistoryStore.VoiceRecord>();
                    var redemptions = new List<RewardRedemptionStore.RewardRedemption>();

                    foreach (JProperty property in jsonUsers)
                    {
                        var user = (JObject)property.Value;
                        var userId = user.Value<string>("<user-id>");

                        if (user.TryGetValue("<voice-history>", out JToken history) && history.Type == JTokenType.Array)
                        {
                            foreach (JObject entry in (JArray)history)
                            {
                                var record = new VoiceHistoryStore.VoiceRecord();
                                record.UserId = userId;
                                record.Timestamp = entry.Value<DateTime>("<timestamp>");
                                var voice = entry["<history-voice>"].ToObject<VoiceSettings>();
                                record.VoiceName = voice.Name;
                                record.VoiceRate = voice.Rate;
                                record.VoicePitch = voice.Pitch;
                                record.VoiceVolume = voice.Volume;
                                voiceRecords.Add(record);
                            }

                            user.Remove("<voice-history>");
                        }

                        if (user.TryGetValue("<redemptions>", out JToken redeemed) && redeemed.Type == JTokenType.Array)
                        {
                            foreach (JObject entry in (JArray)redeemed)
                            {
                                var redemption = new RewardRedemptionStore.RewardRedemption();
                                var redemptionId = entry.Value<string>("<new-id>");
                                var rewardId = entry.Value<string>("<reward-id>");
                                // If the entry has no reward id, the redemption id stands in as
                                // RewardId.
                                redemption.RewardId = string.IsNullOrEmpty(rewardId) ? redemptionId : rewardId;
                                redemption.RedemptionId = redemptionId;
                                redemption.Name = entry.Value<string>("<reward-name>");
                                redemption.RedeemedAt = entry.Value<DateTime>("<redeemed-at>");
                                redemption.Cost = entry.Value<int>("<cost>");
                                redemption.UserId = userId;
                                redemptions.Add(redemption);
                            }

                            user.Remove("<redemptions>");
                        }
                    }

                    // Each store is filled in one call and disposed right after use.
                    var historyStore = new VoiceHistoryStore();
                    historyStore.AddRange(voiceRecords);
                    historyStore.Dispose();

                    var redemptionStore = new RewardRedemptionStore();
                    redemptionStore.InsertBulk(redemptions);
                    redemptionStore.Dispose();
                }

                // A file that already says version 4 skips every step above and needs no save.
                json["version"] = 4;
                json.TryGetValue("version", out jsonVersion);
                needsSave = true;
            }
        }
        finally
        {
            if (jsonReader != null)
                jsonReader.Close();

            if (reader != null)
                reader.Close();
        }

        // Deserializes the migrated tree with the shared load serializer. A null result becomes an
        // empty file object and forces a save.
        var file = json.ToObject<ViewerCacheFile>(FileSerializers.LoadSerializer);

        if (file == null)
        {
            file = new ViewerCacheFile();
            needsSave = true;
        }

        lock (_lock)
        {
            _version = file.Version;
            // The whole table is replaced, and NewViewers then receives every loaded viewer, even
            // when the list is empty.
            _viewers.Clear();

            foreach (var i in file.Users)
            {
                _viewers.Add(i.Key, i.Value);
            }

            NewViewers?.Invoke(this, file.Users.Values.ToList());
        }

        _loaded = true;

        // Written back only if a migration ran or the content was empty.
        if (needsSave)
            Save();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save()
    {
        // Does nothing until LoadCache has finished.
        if (!_loaded)
            return;

        var stopwatch = Stopwatch.StartNew();

        // A named system mutex, named after the cache path with its slashes removed, makes every
        // process that uses the same path write one at a time. WaitOne blocks with no timeout.
        using (var mutex = new Mutex(false, CacheFilePath.Replace("/", "")))
        {
            bool acquired = false;

            try
            {
                acquired = mutex.WaitOne();

                // The dictionary is copied under the lock so serializing works on a snapshot.
                ViewerCacheFile file;
                lock (_lock)
                {
                    file = new ViewerCacheFile
                    {
                        Version = _version,
                        Users = new Dictionary<string, Viewer>(_viewers)
                    };
                }

                // The data goes to the temporary file first. The main file is swapped only after a
                // complete write, and File.Replace keeps the previous version as the backup.
                using (var writer = new StreamWriter(TempFilePath, false))
                {
                    FileSerializers.SaveSerializer.Serialize(writer, file);
                    writer.Flush();
                }

                if (File.Exists(CacheFilePath))
                    File.Replace(TempFilePath, CacheFilePath, BackupFilePath);
                else
                    File.Move(TempFilePath, CacheFilePath);
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so callers never see an exception from Save.
                Log.Error("Невозможно заполнить файл таблицы пользоавателей " + e.Message);
            }
            finally
            {
                if (acquired)
                    mutex.ReleaseMutex();
            }
        }

        stopwatch.Stop();
        Log.Debug($"Пользователи успешно сохранены; Время: {stopwatch.Elapsed.TotalMilliseconds}");
    }

    /// <summary>
    /// Creates the shared lock and builds camel-case JSON settings and a serializer with
    /// ObjectCreationHandling.Replace, so deserializing builds new nested objects instead of
    /// filling existing ones.
    /// </summary>
    static ViewerCache()
    {
        _lock = new object();
        _loaded = false;
        var settings = new JsonSerializerSettings();
        settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
        _serializerSettings = settings;
        var serializer = new JsonSerializer();
        serializer.ContractResolver = new CamelCasePropertyNamesContractResolver();
        serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
        _serializer = serializer;
    }

    private Guid? CreateProfile(string name, VoiceSettings voice)
    {
        // A user without a stored voice gets no profile, and null is written as the profile id.
        if (voice == null)
            return null;

        var profile = _profiles.AddProfile(name);
        _profiles.AddVoice(profile, voice);
        return profile.Id;
    }

    /// <summary>
    /// Routes Equals and GetHashCode to the two delegates given at construction. It adds no null
    /// handling of its own.
    /// </summary>
    public class FuncEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _getHashCode;

        public FuncEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            _equals = equals;
            _getHashCode = getHashCode;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _getHashCode(obj);
        }
    }

    /// <summary>
    /// Shape of the saved file: "version", a "t" timestamp and "users" keyed by viewer id. Save
    /// sets Version from the cache's own version, and the timestamp takes the time the object was
    /// built.
    /// </summary>
    internal class ViewerCacheFile
    {
        [JsonProperty("version")]
        public int Version { get; set; } = 2;

        [JsonProperty("t")]
        public DateTime Timestamp { get; set; } = DateTime.Now;

        [JsonProperty("users")]
        public Dictionary<string, Viewer> Users { get; set; } = new Dictionary<string, Viewer>();
    }
}
