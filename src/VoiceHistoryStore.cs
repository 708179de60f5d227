/*
 * Keeps a history of voice settings per viewer in the "pastVoices" collection of a LiteDB file,
 * one VoiceRecord per save. The constructor opens the database at once, so each instance holds an
 * open shared connection until Dispose. Add, AddRange and SaveVoiceSettings only append records
 * and nothing updates them. Reads, counts and deletes match on UserId, and GetPastVoicesFor orders
 * by Timestamp. ToSettings turns a stored record back into VoiceSettings.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


public partial class VoiceHistoryStore : IDisposable
{
    public class VoiceRecord
    {
        [BsonId]
        public ObjectId Id { get; set; }

        [BsonField("userId")]
        public string UserId { get; set; }

        [BsonField("timestamp")]
        public DateTime Timestamp { get; set; } = DateTime.Now;


        [BsonField("voiceName")]
        public string VoiceName { get; set; }


        [BsonField("voiceRate")]
        public double VoiceRate { get; set; }



        [BsonField("voiceVolume")]
        public float VoiceVolume { get; set; }


        [BsonField("voicePitch")]
        public double VoicePitch { get; set; }

        public VoiceSettings ToSettings()
        {
            VoiceSettings settings = new VoiceSettings();
            settings.Name = VoiceName;
            settings.Rate = VoiceRate;
            settings.Pitch = VoicePitch;
            settings.Volume = VoiceVolume;
            return settings;
        }
    }



    private int _entryLimit;
    private LiteDatabase _database;
    private const string CollectionName = "pastVoices";
    private static string DatabaseDirectory => AppPaths.GetDataPath("data");

    public VoiceHistoryStore()
    {
        Load();
    }


    public void Add(VoiceRecord entry)
    {
        var col = _database.GetCollection<VoiceRecord>(CollectionName);

        col.Insert(entry);

    }

    public void SaveVoiceSettings(Viewer user, VoiceSettings voiceSetting)
    {
        // A null viewer is ignored and nothing is stored.
        if (user == null)
        {
            return;
        }
        ILiteCollection<VoiceRecord> collection = _database.GetCollection<VoiceRecord>(CollectionName);


        var item = new VoiceRecord();

        item.UserId = user.Id;
        item.VoiceName = voiceSetting.Name;

        item.VoiceRate = voiceSetting.Rate;
        item.VoiceVolume = voiceSetting.Volume;
        item.VoicePitch = voiceSetting.Pitch;

        // Each call inserts a new record, so the same settings saved twice give two history
        // entries.
        collection.Insert(item);

    }


    /// <summary>
    /// A viewer's saved voices, newest first.
    /// </summary>
    public List<VoiceRecord> GetPastVoicesFor(Viewer user)
        => _database.GetCollection<VoiceRecord>(CollectionName).Find(x => x.UserId == user.Id).OrderByDescending(x => x.Timestamp).ToList();

    public int GetPastVoicesCountFor(Viewer user)
        => _database.GetCollection<VoiceRecord>(CollectionName).Count(x => x.UserId == user.Id);

    /// <summary>
    /// Removes every record for this viewer; GetPastVoicesCountFor then returns zero.
    /// </summary>
    public void ClearPastVoicesFor(Viewer user)
        => _database.GetCollection<VoiceRecord>(CollectionName).DeleteMany(x => x.UserId == user.Id);

    public void AddRange(List<VoiceRecord> items)
    {
        // An empty list returns early without touching the collection.
        if (items.Count == 0)
        {
            return;
        }
        ILiteCollection<VoiceRecord> collection = _database.GetCollection<VoiceRecord>(CollectionName);
        // InsertBulk writes in batches of 5000 documents, so a list of 12000 goes in as 5000, 5000
        // and 2000.
        collection.InsertBulk(items, 5000);
    }


    /// <summary>
    /// Opens the database in the data folder, creating the folder first. Shared mode lets another
    /// store on the same file (the viewer-file migration's) open it too.
    /// </summary>
    private void Load()
    {
        Directory.CreateDirectory(DatabaseDirectory);
        _database = new LiteDatabase(new ConnectionString { Filename = Path.Combine(DatabaseDirectory, "pastVoices.db"), Connection = ConnectionType.Shared });
    }

    public void Dispose()
    {
        // There is no null check here because the constructor always sets _database.
        _database.Dispose();
    }
}
