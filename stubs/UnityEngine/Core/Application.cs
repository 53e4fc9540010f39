// Stand-in for the Unity engine (UnityEngine.Application, RuntimePlatform, NetworkReachability, PlayerPrefs, Resources,
// JsonUtility, ISerializationCallbackReceiver): a player that runs (not the editor) with its folders under the working
// directory, Quit ending the frame loop, PlayerPrefs in a file under persistentDataPath, Resources holding no assets
// (built-in ones are empty objects), JsonUtility through Newtonsoft.Json over the fields Unity serializes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static string version => "1.33.156"; // the newest save version the game upgrades to (SavedGame)
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        private static string Folder(string name, bool create)
        {
            var path = Path.Combine(Directory.GetCurrentDirectory(), name).Replace('\\', '/');
            if (create) Directory.CreateDirectory(path);
            return path;
        }
        public static string dataPath => Folder("Dorvoria_Data", false);
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string persistentDataPath => Folder("PersistentData", true);

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which opens the URL in the system's handler,
        /// such as a browser.
        /// </summary>
        public static void OpenURL(string url) { }
        public static void Quit() => PlayerLoopRunner.RequestQuit();

        [ThreadStatic] private static bool t_InLog;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (t_InLog) return;
            t_InLog = true;
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception) { }
            finally { t_InLog = false; }
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JToken> s_Values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JToken> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                try { s_Values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
                return s_Values ??= new Dictionary<string, JToken>();
            }
        }

        private static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v.Type == JToken.FromObject(defaultValue).Type ? v.ToObject<T>() : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static void Save()
        {
            if (s_Values == null) return;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
        }
    }

    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance) => ResourcesAPI.ActiveAPI.LoadAsset(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll(typeof(T), true).Cast<T>().ToArray();
        public static Object InstanceIDToObject(int instanceID) { lock (Object.s_Live) return Object.s_Live.TryGetValue(instanceID, out var o) && !o.m_Destroyed ? o : null; }

        // Built-in assets (primitive meshes...): one empty object of the type per path, made on first use.
        static readonly Dictionary<string, Object> s_Builtin = new Dictionary<string, Object>();
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!s_Builtin.TryGetValue(path, out Object asset))
                (s_Builtin[path] = asset = (Object)Activator.CreateInstance(typeof(T), true)).name = path;
            return asset as T;
        }
    }

    // The project holds no Resources folder content: loads find nothing unless the game installs its own overrideAPI.
    public class ResourcesAPI
    {
        private static readonly ResourcesAPI s_Default = new ResourcesAPI();
        public static ResourcesAPI overrideAPI { get; set; }
        internal static ResourcesAPI ActiveAPI => overrideAPI ?? s_Default;
        protected internal ResourcesAPI() { }
        protected virtual Object Load(string path, Type systemTypeInstance) => null;
        internal Object LoadAsset(string path, Type systemTypeInstance) => Load(path, systemTypeInstance);
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MaxDepth = 64,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            var o = JsonConvert.DeserializeObject<T>(json, s_Settings);
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            // The whole text is read first: a malformed one changes nothing, as with Unity's parser.
            JsonSerializer.Create(s_Settings).Populate(JToken.Parse(json).CreateReader(), objectToOverwrite);
            (objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(ValueType) && !(typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly); t = t.BaseType)
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(ObjectCopier.IsSerialized));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                var type = ((FieldInfo)member).FieldType;
                if (typeof(Object).IsAssignableFrom(type)) p.Converter = ObjectReference.Instance;
                else if (typeof(Object).IsAssignableFrom(ObjectCopier.ElementType(type) ?? typeof(void))) p.ItemConverter = ObjectReference.Instance;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (objectType.IsValueType || objectType.GetConstructor(Type.EmptyTypes) != null) return c;
                c.DefaultCreator = () => System.Runtime.Serialization.FormatterServices.GetUninitializedObject(objectType);
                return c;
            }
        }

        // Unity writes references to engine objects as their instance id.
        private sealed class ObjectReference : JsonConverter
        {
            public static readonly ObjectReference Instance = new ObjectReference();
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject(); writer.WritePropertyName("instanceID"); writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0); writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                int id = JObject.Load(reader)["instanceID"]?.Value<int>() ?? 0;
                lock (Object.s_Live) return Object.s_Live.TryGetValue(id, out var o) && objectType.IsInstanceOfType(o) ? o : null;
            }
        }
    }
}
