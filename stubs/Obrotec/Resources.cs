// Stand-in for the camera vendor's device SDK (Obrotec.Resources): program folders and the
// settings store (JSON file or in memory).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Obrotec.Resources
{
    /// <summary>
    /// Data folder: OBROTEC_PROGRAMDATA, else the common application data folder + Obrotec.
    /// </summary>
    public static class ProgramDataPaths
    {
        public static string GetProgramDataFolder()
        {
            var folder = Environment.GetEnvironmentVariable("OBROTEC_PROGRAMDATA");
            if (string.IsNullOrWhiteSpace(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotec");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GetServiceConfigFile() => Path.Combine(GetProgramDataFolder(), "service-config.json");
        public static string GetAppConfigFile() => Path.Combine(GetProgramDataFolder(), "appsettings.json");
        public static string GetGrpcUnixSocketFolder() => Path.Combine(GetProgramDataFolder(), "sockets");
        public static string GetCameraServicSocketPath() => Path.Combine(GetGrpcUnixSocketFolder(), "camera-service.sock");
        public static string GetDeviceProxySocketPath() => Path.Combine(GetGrpcUnixSocketFolder(), "device-proxy.sock");
    }

    /// <summary>Install folder: OBROTEC_PROGRAMFILES, else the application's own folder.</summary>
    public static class ProgramFilePaths
    {
        public static string GetProgramFilesFolder()
        {
            var folder = Environment.GetEnvironmentVariable("OBROTEC_PROGRAMFILES");
            return string.IsNullOrWhiteSpace(folder) ? AppContext.BaseDirectory : folder;
        }

        public static string GetCameraFramesFolder() => Path.Combine(GetProgramFilesFolder(), "CameraFrames");
    }

    public interface ISettingProvider
    {
        string Description { get; }
        bool TryGet(string key, out string value);
        void Set(string key, string value);
    }

    public interface ISettings
    {
        string GetProviderDescription();
        void SetProvider(ISettingProvider provider);
        string GetString(string key, string defaultValue);
        void SetString(string key, string value);
        bool GetBool(string key, bool defaultValue);
        void SetBool(string key, bool value);
        int GetInt(string key, int defaultValue);
        void SetInt(string key, int value);
        /// <summary>Stored as milliseconds.</summary>
        TimeSpan GetTimeSpan(string key, long defaultMilliseconds);
        void SetTimeSpan(string key, TimeSpan value);
    }

    /// <summary>Typed access over a provider; unparsable stored text reads as the default.</summary>
    public class Settings : ISettings
    {
        private volatile ISettingProvider _provider;

        private Settings(ISettingProvider provider) => _provider = provider;

        public static ISettings Create(ISettingProvider provider) => new Settings(provider);

        public string GetProviderDescription() => _provider.Description;
        public void SetProvider(ISettingProvider provider) => _provider = provider ?? throw new ArgumentNullException(nameof(provider));

        public string GetString(string key, string defaultValue) => _provider.TryGet(key, out var v) ? v : defaultValue;
        public void SetString(string key, string value) => _provider.Set(key, value);
        public bool GetBool(string key, bool defaultValue) => _provider.TryGet(key, out var v) && bool.TryParse(v, out var b) ? b : defaultValue;
        public void SetBool(string key, bool value) => _provider.Set(key, value ? "true" : "false");
        public int GetInt(string key, int defaultValue) =>
            _provider.TryGet(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        public void SetInt(string key, int value) => _provider.Set(key, value.ToString(CultureInfo.InvariantCulture));
        public TimeSpan GetTimeSpan(string key, long defaultMilliseconds) =>
            TimeSpan.FromMilliseconds(_provider.TryGet(key, out var v) && long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ms) ? ms : defaultMilliseconds);
        public void SetTimeSpan(string key, TimeSpan value) => _provider.Set(key, ((long)value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture));
    }

    public class InMemorySettingProvider : ISettingProvider
    {
        private readonly ConcurrentDictionary<string, string> _values = new();
        public static ISettingProvider Create() => new InMemorySettingProvider();
        public string Description => "In-memory settings";
        public bool TryGet(string key, out string value) => _values.TryGetValue(key, out value);
        public void Set(string key, string value) => _values[key] = value;
    }

    /// <summary>
    /// Settings in one JSON object file, values kept as strings. The file is read on every get,
    /// so edits made while running are seen, and rewritten on every set.
    /// </summary>
    public class JsonFileSettingProvider : ISettingProvider
    {
        private static readonly ConcurrentDictionary<string, JsonFileSettingProvider> Instances = new();
        private readonly object _lock = new();
        private readonly string _path;

        private JsonFileSettingProvider(string path) => _path = path;

        public static ISettingProvider GetInstanceForFile(string path) =>
            Instances.GetOrAdd(Path.GetFullPath(path), p => new JsonFileSettingProvider(p));

        public string Description => $"JSON file '{_path}'";

        public bool TryGet(string key, out string value)
        {
            lock (_lock)
            {
                var node = Read()[key];
                value = node is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : node?.ToJsonString();
                return node is not null;
            }
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                var root = Read();
                root[key] = value;
                File.WriteAllText(_path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        private JsonObject Read()
        {
            if (!File.Exists(_path))
                return new JsonObject();
            var text = File.ReadAllText(_path);
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }
    }
}
