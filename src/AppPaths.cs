using System;
using System.IO;

/// <summary>
/// Where the program keeps its files: its data folder under the user's application data folder,
/// and its own folder.
/// </summary>
public static class AppPaths
{
    private static string DataDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TwitchSpeaker");

    public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

    public static string ArchiveDirectory => GetDataPath("");

    /// <summary>
    /// The path of a file in the data folder, which is created if missing. A leading '/' on the
    /// name is dropped.
    /// </summary>
    public static string GetDataPath(string name)
    {
        Directory.CreateDirectory(DataDirectory);
        return Path.Combine(DataDirectory, name.TrimStart('/'));
    }

    public static string GetDownloadPath(string fileName) => GetDataPath(fileName);
}
