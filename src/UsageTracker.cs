/*
 * Logs text-to-speech character usage to a LiteDB collection in its own database file. LogUsage
 * unpacks a SpeechRequest's provider and character counts into SaveUsage, which inserts one
 * TtsUsage document per call. CloseDatabase disposes the database, so it must come after the last
 * save.
 */
using System;
using System.Runtime.CompilerServices;
using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Speaker.Enums;

public class UsageTracker
{
    /// <summary>
    /// The constructor opens this, in shared mode like the other stores.
    /// </summary>
    private LiteDatabase _liteDatabase;
    private const string Collection = "usage";

    public UsageTracker()
    {
        _liteDatabase = new LiteDatabase(new ConnectionString { Filename = DatabasePath, Connection = ConnectionType.Shared });
    }

    public void LogUsage(string? userId, SpeechRequest args)
    {
        SaveUsage(userId, args.Provider, args.CharacterCount, args.SsmlCharacterCount);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveUsage(string? userId, VoiceType voice, int count, int ssmlCount)
    {
        var col = _liteDatabase.GetCollection<TtsUsage>(Collection);
        // The voice is stored as its enum number, so renumbering VoiceType members changes how
        // rows already saved are read.
        var usage = new TtsUsage
        {
            UserId = userId,
            VoiceType = (int)voice,
            CharacterCount = count,
            SsmlCharacterCount = ssmlCount,
        };
        col.Insert(usage);
    }
    
    private static string DatabasePath => AppPaths.GetDataPath("TtsUsageDatabase");
    private static string MigrationPath => AppPaths.GetDataPath("TtsUsage.json");

    public void CloseDatabase()
    {
        _liteDatabase.Dispose();
    }

    public class TtsUsage
    {
        [BsonId]
        // ReSharper disable once UnusedMember.Global
        public ObjectId Id { get; set; } = null!;
        
        /// <summary>
        /// Null when the caller has no user id; SaveUsage stores it unchanged.
        /// </summary>
        [BsonField("userId")]
        public string? UserId { get; set; }
        /// <summary>
        /// Local time at construction, which SaveUsage does just before the insert.
        /// </summary>
        [BsonField("timestamp")]
        public DateTime Timestamp { get; set; } = DateTime.Now;
        [BsonField("voiceType")]
        public int VoiceType { get; set; }
        [BsonField("characterCount")]
        public int CharacterCount { get; set; }
        [BsonField("ssmlCharacterCount")]
        public int SsmlCharacterCount { get; set; }
    }
}
