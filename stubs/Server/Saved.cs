// What the Twitch sign-in and API stand-ins keep across a restart of this server, as Twitch keeps a
// granted token and an account: one JSON file per service in the folder STUB_STATE names (start.sh
// sets it). Without STUB_STATE (the tests) nothing is kept.
using System.Text.Json;

public static class Saved
{
    private static readonly string folder = Environment.GetEnvironmentVariable("STUB_STATE");

    public static T Load<T>(string name) where T : new()
    {
        string file = folder == null ? null : Path.Combine(folder, name + ".json");
        return file != null && File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) : new T();
    }

    public static void Store<T>(string name, T value)
    {
        if (folder == null)
            return;
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, name + ".json"), JsonSerializer.Serialize(value));
    }
}
