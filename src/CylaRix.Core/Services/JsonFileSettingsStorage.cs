/*
 * Keeps string settings in one JSON object file. Every call reads the whole file again and each
 * change rewrites it, so instances sharing a path see each other's writes.
 */
using CylaRix.Core.Contracts;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace CylaRix.Core.Services
{
    public class JsonFileSettingsStorage : ISettingsStorage
    {
        private readonly string _filePath;

        public JsonFileSettingsStorage(string filePath)
        {
            _filePath = filePath;
        }

        public async Task SetAsync(string key, string value)
        {
            // A missing file starts as an empty dictionary, so the first set creates the file with
            // a single key.
            var settings = await LoadAsync();
            settings[key] = value;
            await SaveAsync(settings);
        }

        public async Task<string?> GetAsync(string key)
        {
            var settings = await LoadAsync();
            return settings.TryGetValue(key, out var value) ? value : null;
        }

        public async Task ClearAsync(string key)
        {
            var settings = await LoadAsync();
            // The file is saved only when the key was there, so clearing a missing key leaves the
            // file unchanged, or still absent.
            if (settings.Remove(key))
                await SaveAsync(settings);
        }

        public Task ClearAllAsync()
        {
            File.Delete(_filePath);
            return Task.CompletedTask;
        }

        private async Task<Dictionary<string, string>> LoadAsync()
        {
            if (!File.Exists(_filePath))
                return new();

            var json = await File.ReadAllTextAsync(_filePath);
            // A JSON null literal also yields an empty dictionary.
            return JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new();
        }

        private async Task SaveAsync(Dictionary<string, string> settings)
        {
            // The parent folder is created first; the full path lets a bare file name resolve
            // against the current directory.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath))!);
            await File.WriteAllTextAsync(_filePath, JsonSerializer.Serialize(settings));
        }
    }
}
