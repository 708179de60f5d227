using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal class LocalizedResources
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    internal LocalizedResources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan == null)
                resourceMan = new global::System.Resources.ResourceManager(Module.q<string>(1379427055), typeof(LocalizedResources).Assembly);
            return resourceMan;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }

    internal static global::System.Drawing.Bitmap ImageFirst
    {
        get
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(Module.p<string>(1870955685), resourceCulture);
        }
    }

    internal static global::System.Drawing.Bitmap ImageSecond
    {
        get
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(Module.p<string>(-1176472449), resourceCulture);
        }
    }

    internal static global::System.Drawing.Bitmap ProfileImagePlaceholder
    {
        get
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(Module.t<string>(1657859328), resourceCulture);
        }
    }

    internal static global::System.Drawing.Bitmap ImageFourth
    {
        get
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(Module.r<string>(650182414), resourceCulture);
        }
    }

    internal static string ChangelogStyle
    {
        get
        {
            return ResourceManager.GetString(Module.t<string>(1098939133), resourceCulture);
        }
    }

    internal static global::System.Drawing.Bitmap ImageFifth
    {
        get
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(Module.q<string>(2042386632), resourceCulture);
        }
    }

    internal static global::System.Drawing.Icon IconResource
    {
        get
        {
            return (global::System.Drawing.Icon)ResourceManager.GetObject(Module.q<string>(-379458540), resourceCulture);
        }
    }

    internal static global::System.Drawing.Bitmap ImageSixth
    {
        get
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(Module.s<string>(-1225254472), resourceCulture);
        }
    }

    internal static global::System.Drawing.Bitmap ImageSeventh
    {
        get
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(Module.q<string>(-871443343), resourceCulture);
        }
    }
}
