// Stand-in for the source's hidden-string accessors (Module.m … Module.t, Strings.r,
// ObfuscationMethods.GetString). It decodes nothing and holds no table: a string comes back as the
// placeholder "[" + id + "]", unique per id so keys stay distinct; any other type as default(T).
public static class Module
{
    internal static T Hidden<T>(int id) => typeof(T) == typeof(string) ? (T)(object)("[" + id + "]") : default(T);

    public static T m<T>(int id) => Hidden<T>(id);
    public static T o<T>(int id) => Hidden<T>(id);
    public static T p<T>(int id) => Hidden<T>(id);
    public static T q<T>(int id) => Hidden<T>(id);
    public static T r<T>(int id) => Hidden<T>(id);
    public static T s<T>(int id) => Hidden<T>(id);
    public static T t<T>(int id) => Hidden<T>(id);
}

public static class Strings
{
    public static T r<T>(int id) => Module.Hidden<T>(id);
}

public static class ObfuscationMethods
{
    public static string GetString(int id) => Module.Hidden<string>(id);
}
