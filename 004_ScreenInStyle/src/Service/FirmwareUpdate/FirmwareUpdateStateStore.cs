/*
 * Keeps per-product check state in a dictionary that is loaded once from a JSON file at
 * construction and written back whole after each Save, and after a Delete that removed an entry.
 * Load and LoadAll read only from memory, so changes made to the file by others after construction
 * are not seen. A missing, unreadable or malformed file yields an empty state rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal class FirmwareUpdateStateStore : IFirmwareUpdateStateStore
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(FirmwareUpdateStateStore));

        private readonly string _filePath;
        /// <summary>
        /// In-memory copy of the file, keyed by product code; every read uses it, and every flush
        /// serializes all of it.
        /// </summary>
        private Dictionary<string, ProductCheckState> _cache;

        /// <summary>
        /// Uses a fixed file path under the machine-wide common application data folder.
        /// </summary>
        public FirmwareUpdateStateStore() : this(GetDefaultFilePath())
        {
        }

        public FirmwareUpdateStateStore(string filePath)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            _cache = LoadFromFile();
        }

        public ProductCheckState Load(string productCode)
        {
            // Returns null for an unknown code; the lookup is case-sensitive because the
            // dictionary is built with the default string comparer.
            return _cache.TryGetValue(productCode, out var state) ? state : null;
        }

        public void Save(string productCode, ProductCheckState state)
        {
            _cache[productCode] = state;
            FlushToFile();
        }

        public IReadOnlyList<(string ProductCode, ProductCheckState State)> LoadAll()
        {
            // Returns a new list, so later Save or Delete calls do not change what the caller
            // already holds.
            return _cache.Select(kv => (kv.Key, kv.Value)).ToList();
        }

        public void Delete(string productCode)
        {
            // Writes only when an entry was actually removed, so deleting an unknown code does no
            // disk I/O.
            if (_cache.Remove(productCode))
            {
                FlushToFile();
            }
        }

        private Dictionary<string, ProductCheckState> LoadFromFile()
        {
            try
            {
                if (!File.Exists(_filePath))
                {
                    return new Dictionary<string, ProductCheckState>();
                }

                var json = File.ReadAllText(_filePath);
                // A file whose JSON is the literal null deserializes to null, which is mapped to
                // an empty dictionary.
                return JsonConvert.DeserializeObject<Dictionary<string, ProductCheckState>>(json)
                    ?? new Dictionary<string, ProductCheckState>();
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to load firmware update state store. Returning empty state.", ex);
                return new Dictionary<string, ProductCheckState>();
            }
        }

        private void FlushToFile()
        {
            var directory = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Writes to a sibling .tmp file first and then swaps it in, so a crash mid-write
            // leaves the previous file intact rather than truncated.
            var json = JsonConvert.SerializeObject(_cache, Formatting.Indented);
            var tmpPath = _filePath + ".tmp";
            File.WriteAllText(tmpPath, json);

            if (File.Exists(_filePath))
            {
                // File.Replace needs an existing destination, hence the Move branch for the first
                // write; passing null keeps no backup copy.
                File.Replace(tmpPath, _filePath, null);
            }
            else
            {
                File.Move(tmpPath, _filePath);
            }
        }

        private static string GetDefaultFilePath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "EVSATOR",
                "Screen InStyle",
                "fwu_states.json");
        }
    }
}
