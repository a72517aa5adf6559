// The start: the user-interface platform the CAD program gives the plug-in's Eto.Forms calls (the clipboard only).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eto;
using Eto.Drawing;
using Eto.Forms;

public class HostEtoPlatform : Platform
{
    private static HostEtoPlatform s_platform;

    public HostEtoPlatform()
    {
        // Only the clipboard handler is registered. Eto builds a new HostClipboard for each
        // Clipboard it creates, and they all share one static store.
        Add<Clipboard.IHandler>(() => new HostClipboard());
    }

    public override string ID => "Host";

    // Once per process; later threads see it through Eto's global instance.
    public static void Start()
    {
        // The null check lets Start run once per session: later calls keep the first platform
        // instead of initializing Eto again.
        if (s_platform == null)
        {
            s_platform = new HostEtoPlatform();
            Platform.Initialize(s_platform);
        }
    }
}

// An in-memory clipboard, shared by every Clipboard instance; setting text prints it as the host's echo.
public class HostClipboard : WidgetHandler<Clipboard>, Clipboard.IHandler
{
    private const string TextType = "text/plain";
    private const string HtmlType = "text/html";
    /// <summary>
    /// Entries are keyed by type string. Text and Html use the two MIME constants, Image uses
    /// "image" and Uris uses "uris", and any other type passed to SetData or SetObject adds its own
    /// key. Because the dictionary is static, its contents outlive every clipboard instance.
    /// </summary>
    private static readonly Dictionary<string, object> s_data = new Dictionary<string, object>();

    public string[] Types => s_data.Keys.ToArray();
    public bool ContainsText => s_data.ContainsKey(TextType);
    public bool ContainsHtml => s_data.ContainsKey(HtmlType);
    /// <summary>
    /// This checks the values under every key, so an Image stored under any type, not just "image",
    /// makes ContainsImage true. ContainsUris works the same way.
    /// </summary>
    public bool ContainsImage => s_data.Values.OfType<Image>().Any();
    public bool ContainsUris => s_data.Values.OfType<Uri[]>().Any();

    public string Text
    {
        get => GetString(TextType);
        set
        {
            SetString(value, TextType);
            // Only the Text setter echoes to the console; Html and direct SetString calls store
            // silently.
            Console.WriteLine("Clipboard text:" + Environment.NewLine + value);
        }
    }

    public string Html
    {
        get => GetString(HtmlType);
        set => SetString(value, HtmlType);
    }

    public Image Image
    {
        get => GetObject("image") as Image;
        set => SetObject(value, "image");
    }

    public Uri[] Uris
    {
        get => GetObject("uris") as Uri[];
        set => SetObject(value, "uris");
    }

    public void SetString(string value, string type) => s_data[type] = value;
    public void SetData(byte[] value, string type) => s_data[type] = value;
    public void SetObject(object value, string type) => s_data[type] = value;
    public bool TrySetObject(object value, string type)
    {
        s_data[type] = value;
        // Assigning to the dictionary replaces any existing entry, so this never fails and always
        // reports success.
        return true;
    }

    public string GetString(string type)
    {
        s_data.TryGetValue(type, out object value);
        // Bytes stored through SetData are decoded as UTF-8, so SetData(bytes, "text/plain") can
        // be read back through Text. A missing key, or a value that is neither bytes nor a string,
        // gives null.
        return value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : value as string;
    }

    public byte[] GetData(string type)
    {
        s_data.TryGetValue(type, out object value);
        // This mirrors GetString: a stored string comes back UTF-8 encoded.
        return value is string text ? Encoding.UTF8.GetBytes(text) : value as byte[];
    }

    public bool Contains(string type) => s_data.ContainsKey(type);
    public object GetObject(string type) => s_data.TryGetValue(type, out object value) ? value : null;
    public object GetObject(string type, Type objectType) => GetObject(type) is object value && objectType.IsInstanceOfType(value) ? value : null;
    public T GetObject<T>(string type) => GetObject(type) is T value ? value : default(T);

    public bool TryGetObject(string type, Type objectType, out object value)
    {
        value = GetObject(type, objectType);
        // A stored null counts as absent, so TryGetObject reports false after TrySetObject(null,
        // type).
        return value != null;
    }

    public void Clear() => s_data.Clear();
}
