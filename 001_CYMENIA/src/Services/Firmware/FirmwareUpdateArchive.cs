/*
 * Reads a firmware update zip by finding the entry named manifest.json, deserializing it with
 * Newtonsoft.Json into ManifestContainer, and choosing one manifest section to supply a dat file
 * and a bin file. Both entries are copied fully into memory streams during construction, so the
 * archive can be disposed as soon as the constructor returns, which is what Load does. IsValid
 * reports whether both copies were found. FirmwareUpdateMetadata and FirmwareUpdateItemMetadata
 * are separate JSON shapes that describe available updates, and nothing in this code reads them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using CYMENIA.Common.Util;

namespace CYMENIA.Services.Firmware
{
    public class FirmwareUpdateArchive
    {
        /// <summary>
        /// Buffered copy of the chosen section's dat_file entry, positioned at 0; null when the
        /// manifest, the section or the entry is missing.
        /// </summary>
        private MemoryStream _initStream;

        /// <summary>
        /// Buffered copy of the chosen section's bin_file entry, with the same null cases as the
        /// init stream.
        /// </summary>
        private MemoryStream _binStream;

        /// <summary>
        /// Sections are checked in a fixed order and only the first non-null one is used, so a
        /// manifest that has both application and bootloader yields the application files. A
        /// missing manifest or one with no known section leaves both streams null without throwing.
        /// </summary>
        public FirmwareUpdateArchive(ZipArchive archive)
        {
            // The null-conditional covers a zip with no manifest.json, where
            // LoadManifestFromArchive returns null.
            var manifest = LoadManifestFromArchive(archive)?.manifest;
            if (manifest != null)
            {
                if (manifest.application != null)
                {
                    _initStream = LoadEntryFromArchive(archive, manifest.application.dat_file);
                    _binStream = LoadEntryFromArchive(archive, manifest.application.bin_file);
                }
                else if (manifest.bootloader != null)
                {
                    _initStream = LoadEntryFromArchive(archive, manifest.bootloader.dat_file);
                    _binStream = LoadEntryFromArchive(archive, manifest.bootloader.bin_file);
                }
                else if (manifest.bootloader_application != null)
                {
                    _initStream = LoadEntryFromArchive(archive, manifest.bootloader_application.dat_file);
                    _binStream = LoadEntryFromArchive(archive, manifest.bootloader_application.bin_file);
                }
                else if (manifest.softdevice_bootloader_application != null)
                {
                    _initStream = LoadEntryFromArchive(archive, manifest.softdevice_bootloader_application.dat_file);
                    _binStream = LoadEntryFromArchive(archive, manifest.softdevice_bootloader_application.bin_file);
                }
            }
        }

        /// <summary>
        /// Both entries must exist, so a manifest whose bin_file names an absent entry is invalid
        /// even when the dat entry loaded.
        /// </summary>
        public bool IsValid => _initStream != null && _binStream != null;

        /// <summary>
        /// Returns the same instance on every call, so reading it moves its Position for any later
        /// reader too.
        /// </summary>
        public MemoryStream GetInitStream()
        {
            return _initStream;
        }

        public MemoryStream GetBinStream()
        {
            return _binStream;
        }

        /// <summary>
        /// Disposing the ZipArchive here also disposes source, because the constructor's default
        /// leaveOpen is false; this is fine since the entries were already copied into memory.
        /// </summary>
        public static FirmwareUpdateArchive Load(Stream source)
        {
            using (var archive = new ZipArchive(source))
            {
                return new FirmwareUpdateArchive(archive);
            }
        }

        /// <summary>
        /// Matches on the entry Name, which is the file name without any folder, so a manifest.json
        /// inside a folder is found too; with several matches, the first in entry order wins.
        /// Malformed JSON is not caught here and propagates out of the constructor.
        /// </summary>
        private static ManifestContainer LoadManifestFromArchive(ZipArchive archive)
        {
            using (var stream = archive.Entries.Where(x => x.Name == "manifest.json").FirstOrDefault()?.Open())
            {
                if (stream == null)
                    return null;

                using (var jsonReader = new JsonTextReader(new StreamReader(stream)))
                    return JsonSerializer.CreateDefault().Deserialize<ManifestContainer>(jsonReader);
            }
        }
        
        /// <summary>
        /// Uses the same Name matching as the manifest lookup; a null name or an absent entry
        /// returns null instead of throwing.
        /// </summary>
        private static MemoryStream LoadEntryFromArchive(ZipArchive archive, string name)
        {
            var entry = archive.Entries.Where(x => x.Name == name).FirstOrDefault();
            if (entry != null)
            {
                using (var stream = entry.Open())
                {
                    var result = new MemoryStream();
                    stream.CopyTo(result);
                    // Rewinds after CopyTo, which leaves the position at the end, so consumers
                    // read from the first byte.
                    result.Position = 0;
                    return result;
                }
            }

            return null;
        }
    }

    [JsonObject]
    public class ManifestContainer
    {
        /// <summary>
        /// The manifest JSON is expected to wrap its sections in a top-level "manifest" object; the
        /// public field names double as the JSON keys.
        /// </summary>
        public FirmwareManifest manifest;
    }

    [JsonObject]
    public class FirmwareManifest
    {
        public ManifestPart application;
        public ManifestPart bootloader;
        public ManifestPart bootloader_application;
        public ManifestPart softdevice_bootloader_application;
    }

    [JsonObject]
    public class ManifestPart
    {
        public string bin_file;
        public string dat_file;
    }

    public class FirmwareUpdateMetadata
    {
        [JsonProperty("items")]
        public FirmwareUpdateItemMetadata[] Items { get; set; }
    }

    public class FirmwareUpdateItemMetadata
    {
        [JsonProperty("updateVersion")]
        public BasicVersion UpdateVersion { get; set; }

        [JsonProperty("minimumTargetVersion")]
        public BasicVersion MinimumTargetVersion { get; set; }

        [JsonProperty("maximumTargetVersion")]
        public BasicVersion MaximumTargetVersion { get; set; }

        /// <summary>
        /// Software and firmware versions the package brings; zero (also when the key is absent)
        /// means the package holds no such part.
        /// </summary>
        [JsonProperty("softwareVersion", NullValueHandling = NullValueHandling.Ignore)]
        public BasicVersion SoftwareVersion { get; set; } = new BasicVersion(null);

        /// <summary>
        /// NullValueHandling.Ignore makes an explicit JSON null skip the setter too, so the
        /// initializer's BasicVersion(null) stays in place, just as it does for an absent key.
        /// </summary>
        [JsonProperty("firmwareVersion", NullValueHandling = NullValueHandling.Ignore)]
        public BasicVersion FirmwareVersion { get; set; } = new BasicVersion(null);

        [JsonProperty("details")]
        public string Details { get; set; }

        [JsonProperty("releaseDate")]
        public string ReleaseDate { get; set; }

        [JsonProperty("targetSerialNumbers")]
        public string[] TargetSerialNumbers { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("debug")]
        public bool IsDebug { get; set; }
    }
}
