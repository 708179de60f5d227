/*
 * Records channel point reward redemptions in a LiteDB collection in a database file in the app's
 * data folder. The constructor opens the database, and AddRedemption, Redeem and InsertBulk each
 * insert into the same collection until Dispose closes it, so every insert belongs between
 * construction and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LiteDB;

public partial class RewardRedemptionStore : IDisposable
{
    private LiteDatabase _liteDatabase;
    /// <summary>
    /// Stored documents live under this collection name, so changing it leaves earlier redemptions
    /// in a collection this store no longer reads.
    /// </summary>
    private const string Collection = "rewardRedemptions";

    public RewardRedemptionStore()
    {
        Load();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRedemption(RewardRedemption redemption)
    {
        var col = _liteDatabase.GetCollection<RewardRedemption>(Collection);
        col.Insert(redemption);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Redeem(Viewer? identity, string redemptionId, string rewardId, string rewardName, int cost)
    {
        // With no viewer there is no user id to store, so the redemption is dropped without error.
        if (identity is null)
            return;
        
        var col = _liteDatabase.GetCollection<RewardRedemption>(Collection);
        var redemption = new RewardRedemption
        {
            UserId = identity.Id,
            RedemptionId = redemptionId,
            RewardId = rewardId,
            Name = rewardName,
            Cost = cost,
        };
        col.Insert(redemption);
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InsertBulk(List<RewardRedemption> redemptions)
    {
        // An empty list returns before the collection is fetched.
        if (redemptions.Count == 0)
            return;
        
        var col = _liteDatabase.GetCollection<RewardRedemption>(Collection);
        col.InsertBulk(redemptions);
    }

    /// <summary>
    /// Opens the database file in the data folder. Shared mode lets another store on the same file
    /// (the viewer-file migration's) open it too.
    /// </summary>
    private void Load()
    {
        _liteDatabase = new LiteDatabase(new ConnectionString { Filename = DatabasePath, Connection = ConnectionType.Shared });
    }

    public void Dispose()
    {
        _liteDatabase.Dispose();
    }

    private static string DatabasePath => AppPaths.GetDataPath("ChannelPointRedemptionDatabase");

    public class RewardRedemption
    {
        /// <summary>
        /// This code never sets Id; the inserts leave it to LiteDB to assign the ObjectId key.
        /// </summary>
        [BsonId]
        // ReSharper disable once UnusedMember.Global
        public ObjectId Id { get; set; } = null!;
        
        /// <summary>
        /// These BsonField strings are the keys in stored documents, so renaming a property is
        /// harmless, but changing a string stops existing records from mapping back onto it.
        /// </summary>
        [BsonField("userId")]
        public string UserId { get; set; } = null!;
        [BsonField("redemptionId")]
        public string RedemptionId { get; set; } = null!;
        [BsonField("rewardId")]
        public string RewardId { get; set; } = null!;
        [BsonField("name")]
        public string Name { get; set; } = null!;
        [BsonField("cost")]
        public int Cost { get; set; }
        /// <summary>
        /// Set to local time when the object is constructed, not when it is inserted.
        /// </summary>
        [BsonField("redeemedAt")]
        public DateTime RedeemedAt { get; set; } = DateTime.Now;
    }
}
