// Stand-in for Xamarin.Android's Android.Content, Android.Content.PM and Android.Content.Res:
// context services, shared preferences kept in a file, the packaged assets and resource ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content.Res;

namespace Android.Content
{
    public class Context
    {
        public const string AudioService = "audio";
        public const string InputMethodService = "input_method";

        static AssetManager assets;
        static Resources resources;

        /// <summary>The app's private files folder (Android's files dir), chosen by the host.</summary>
        public virtual string FilesDir => Android.App.Application.Context.FilesDir;

        /// <summary>
        /// Assets are read from an Assets folder beside the program, not from the app package as on
        /// Android.
        /// </summary>
        public AssetManager Assets => assets ??= new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
        public Resources Resources => resources ??= new Resources();
        public string PackageName => Resources.ResourceClass?.Namespace;

        public object GetSystemService(string name)
        {
            if (name == AudioService) return ((Android.App.Application)Android.App.Application.Context).Audio;
            if (name == InputMethodService) return new Android.Views.InputMethods.InputMethodManager();
            return null;
        }

        static readonly Dictionary<string, SharedPreferences> prefs = new Dictionary<string, SharedPreferences>();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (prefs)
            {
                // Each name is kept as a JSON file, where Android keeps shared_prefs/name.xml.
                string file = Path.Combine(FilesDir, "shared_prefs", name + ".json");
                if (!prefs.TryGetValue(file, out var p))
                    prefs[file] = p = new SharedPreferences(file);
                return p;
            }
        }
    }

    public enum FileCreationMode { Private = 0 }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        long GetLong(string key, long defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    /// <summary>Preferences of one name, kept as a JSON object of strings in one file.</summary>
    class SharedPreferences : ISharedPreferences
    {
        readonly string file;
        readonly Dictionary<string, string> values;

        public SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
        }

        string Get(string key) { lock (values) return values.TryGetValue(key, out var v) ? v : null; }

        /// <summary>
        /// Every value is stored as a string, so a key written with PutInt can be read back with
        /// GetString or GetLong here; Android throws ClassCastException for such a type mismatch.
        /// </summary>
        public bool GetBoolean(string key, bool defValue) => Get(key) is string v ? bool.Parse(v) : defValue;
        public string GetString(string key, string defValue) => Get(key) ?? defValue;
        public long GetLong(string key, long defValue) => Get(key) is string v ? long.Parse(v) : defValue;
        public int GetInt(string key, int defValue) => Get(key) is string v ? int.Parse(v) : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();
            public Editor(SharedPreferences owner) { this.owner = owner; }

            // A null value removes the key, as on the platform.
            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => PutString(key, value ? "true" : "false");
            public ISharedPreferencesEditor PutLong(string key, long value) => PutString(key, value.ToString());
            public ISharedPreferencesEditor PutInt(string key, int value) => PutString(key, value.ToString());

            public bool Commit()
            {
                lock (owner.values)
                {
                    foreach (var c in changes)
                    {
                        if (c.Value == null) owner.values.Remove(c.Key);
                        else owner.values[c.Key] = c.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(owner.file));
                    File.WriteAllText(owner.file, JsonSerializer.Serialize(owner.values));
                }
                // Commit always returns true here, and a failed write throws instead; Android
                // returns false when the write fails.
                return true;
            }
        }
    }

    public class Intent
    {
        /// <summary>What starting this intent opens (run by Activity.StartActivity).</summary>
        internal Action Start;
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { SingleInstance = 3 }
    public enum ScreenOrientation { Landscape = 0 }
    [Flags]
    public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.Content.Res
{
    /// <summary>The packaged assets: files under the Assets folder beside the program.</summary>
    public class AssetManager
    {
        readonly string root;
        internal AssetManager(string root) { this.root = root; }

        /// <summary>Names in an asset folder; empty when there is no such folder.</summary>
        public string[] List(string path)
        {
            string dir = Path.Combine(root, path.Trim('/'));
            if (!Directory.Exists(dir)) return new string[0];
            return Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>Opens a packaged asset; throws when it is missing.</summary>
        public Stream Open(string path)
        {
            return File.OpenRead(Path.Combine(root, path.TrimStart('/')));
        }
    }

    /// <summary>Resource ids: the fields of the app's generated Resource class.</summary>
    public class Resources
    {
        Type resourceClass;

        /// <summary>The app's Resource class (a type named Resource with nested Raw), found in the loaded assemblies.</summary>
        internal Type ResourceClass
        {
            get
            {
                if (resourceClass == null)
                {
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (asm.IsDynamic) continue;
                        Type[] types;
                        try { types = asm.GetTypes(); }
                        catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                        resourceClass = types.FirstOrDefault(t => t != null && t.Name == "Resource" && t.GetNestedType("Raw") != null);
                        if (resourceClass != null) break;
                    }
                }
                return resourceClass;
            }
        }

        /// <summary>The id of a resource by name and type ("raw", "drawable"), or 0 if there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored here, and the lookup is made by reflection over the Resource
            // class.
            Type kind = ResourceClass?.GetNestedType(char.ToUpperInvariant(defType[0]) + defType.Substring(1));
            var field = kind?.GetField(name);
            return field == null ? 0 : Convert.ToInt32(field.GetValue(null));
        }
    }
}
