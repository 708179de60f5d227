/*
 * Keeps an access token, a refresh token and an expiry for each Guid key as one AuthToken document
 * in the "voice" collection of a LiteDB file. Open builds a store and opens the shared database. A
 * store made with the bare constructor has a null db, so TryGetToken returns false and SaveToken
 * does nothing. SaveToken is the single write path: SaveTokens and UpdateRefreshToken build a
 * TwitchSession and pass it through it, and TryGetToken copies stored fields back into a new
 * TwitchSession.
 */
using LiteDB;
using System;
using System.IO;

/// <summary>
/// Stored document whose Id is the key every lookup uses, so there is at most one record per Guid.
/// </summary>
public class AuthToken
{
    [BsonId]
    public Guid Id { get; set; }

    [BsonField("accessToken")]
    public string AccessToken { get; set; }

    [BsonField("refreshToken")]
    public string RefreshToken { get; set; }


    [BsonField("expiresIn")]
    public long ExpiresIn { get; set; }
}


/// <summary>
/// Fixed Guids that can be passed as record keys to the store's methods.
/// </summary>
public static class KnownGuids
{
    public static System.Guid BroadcasterKey = Guid.Parse("6B3EF998-2205-492A-ADE4-0179C0F4A505");
    public static Guid BotKey = Guid.Parse("2FB74692-696D-437A-9B60-8A5A3B1CD114");
    public static Guid StreamlabsKey = Guid.Parse("7413FB07-CCB5-4BC6-92F3-69D845BB90C6");
    public static Guid IntegrationKey = Guid.Parse("95146BC9-551C-4A3F-8CD7-47E559538CAE");
}


public partial class TokenStore : IDisposable
{
    /// <summary>
    /// Null until InternalLoad runs; Dispose uses ?. so disposing an unopened store does nothing.
    /// </summary>
    private LiteDatabase db = null;
    public TokenStore()
    {
    }


    public bool HasRefreshToken(Guid key)
    {
        ILiteCollection<AuthToken> collection = db.GetCollection<AuthToken>("voice");
        BsonValue id = new BsonValue(key);

        AuthToken item = collection.FindById(id);

        if (item == null)
        {
            return false;
        }


        // A record that exists but holds a null or empty refresh token counts as having none.
        return !string.IsNullOrEmpty(item.RefreshToken);
    }

    public bool TryGetToken(Guid key, out TwitchSession tokens)
    {
        AuthToken item = null;
        tokens = null;
        if (db != null)
        {
            // FindById gives null when no record has this Id, which is reported as false with
            // tokens left null.
            item = db.GetCollection<AuthToken>("voice").FindById(new BsonValue(key));

            if (item == null)
            {
                return false;
            }
            tokens = new TwitchSession();
            tokens.AccessToken = item.AccessToken;
            tokens.RefreshToken = item.RefreshToken;
            tokens.ExpiresIn = item.ExpiresIn;
            return true;

        }

        return false;
    }


    public void SaveToken(Guid id, TwitchSession tokens)
    {
        AuthToken token;

        if (db == null)
        {
            return;
        }

        ILiteCollection<AuthToken> collection = db.GetCollection<AuthToken>("voice");
        AuthToken stored = collection.FindById(new BsonValue(id));

        // An existing record gets all three fields overwritten, so any field left unset in the
        // session replaces the stored value.
        if (stored != null)
        {
            stored.AccessToken = tokens.AccessToken;
            stored.RefreshToken = tokens.RefreshToken;
            stored.ExpiresIn = tokens.ExpiresIn;
            collection.Update(stored);
        }
        else
        {
            token = new AuthToken();
            token.Id = id;
            token.AccessToken = tokens.AccessToken;
            token.RefreshToken = tokens.RefreshToken;
            token.ExpiresIn = tokens.ExpiresIn;
            collection.Insert(token);
        }

    }


    public void SaveTokens(Guid id, string accessToken, string refreshToken, long expiresIn)
    {
        TwitchSession session = new TwitchSession();
        session.AccessToken = accessToken;
        session.RefreshToken = refreshToken;
        session.ExpiresIn = expiresIn;
        SaveToken(id, session);
    }


    /// <summary>
    /// Only RefreshToken is set here; SaveToken then writes null access token and zero ExpiresIn
    /// over the stored record.
    /// </summary>
    public void UpdateRefreshToken(Guid id, string value)
    {
        TwitchSession session = new TwitchSession();
        session.RefreshToken = value;
        SaveToken(id, session);
    }


    public bool DeleteToken(Guid key)
    {
        // Delete reports whether a record with this Id was removed, so a missing key yields false.
        return db.GetCollection<AuthToken>("voice").Delete(new BsonValue(key));
    }


    private static string DatabaseDirectory => AppPaths.GetDataPath("data");

    public static TokenStore Open()
    {
        var backing = new TokenStore();
        // The bare constructor opens nothing; this call is what makes the store usable.
        backing.InternalLoad();
        return backing;
    }

    /// <summary>
    /// Opens the database in the data folder, creating the folder first. Shared mode lets another
    /// store on the same file (the settings migration's) open it too.
    /// </summary>
    private void InternalLoad()
    {
        Directory.CreateDirectory(DatabaseDirectory);
        db = new LiteDatabase(new ConnectionString { Filename = Path.Combine(DatabaseDirectory, "tokens.db"), Connection = ConnectionType.Shared });
    }

    public void Dispose()
    {
        db?.Dispose();
    }
}
