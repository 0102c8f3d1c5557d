/*
 * Finds and loads firmware updates for Bluetooth devices using metadata and archives embedded as
 * assembly resources. The first lookup deserializes the metadata JSON into _metadata, drops debug
 * entries, and sets _ready only when that works. FindAvailableUpdateForDeviceAsync filters the
 * entries by the device's serial number and version range and picks one. GetFirmwareUpdateAsync
 * then loads the archive at that entry's Location. Both paths read their data through
 * GetResourceAsync, which copies a manifest resource into a memory stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Newtonsoft.Json;

using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.DeviceInformation;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Util;

namespace CYMENIA.Services.Firmware
{
    public class VO2FirmwareUpdateService
    {
        const string UPDATE_METADATAE_LOCATION = "CYMENIA.Firmware.metadata.json";

        bool _ready;
        FirmwareUpdateMetadata _metadata;

        public VO2FirmwareUpdateService()
        {
            this._ready = false;
        }

        public async Task<FirmwareUpdateItemMetadata> FindAvailableUpdateForDeviceAsync(IBluetoothDevice device)
        {
            // When a previous load failed, _ready is still false, so every lookup tries to load
            // the metadata again.
            if (!this._ready) {
                await this.LoadAllUpdatesAsync();
            }

            if (device.HasServiceHandler<PeldeTixHandler>() == false) {
                return null;
            }
            if (device.HasServiceHandler<DeviceInformationHandler>() == false) {
                return null;
            }

            if (device.Information == null || device.Information.IsValid == false) {
                return null;
            }

            var item = default(FirmwareUpdateItemMetadata);
            // The model number string is what gets parsed as the device's current version.
            var currentVersion = BasicVersion.Parse(device.Information.ModelNumber);
            var currentSerial = device.Information.SerialNumber;
            var items = default(List<FirmwareUpdateItemMetadata>);

            if (this._metadata != null && this._metadata.Items != null && this._metadata.Items.Length > 0) {
                foreach (var update in this._metadata.Items) {

                    // An entry that lists target serials applies only to those devices, and an
                    // entry with a null or empty list applies to any device.
                    if (update.TargetSerialNumbers != null && update.TargetSerialNumbers.Length > 0 &&
                        update.TargetSerialNumbers.Contains(currentSerial) == false) {
                        continue;
                    }
                    // The current version must lie within [MinimumTargetVersion,
                    // MaximumTargetVersion] and be below UpdateVersion: with min 1.0, max 1.2 and
                    // update 1.3, a device at 1.2 qualifies, but one at 1.3 does not.
                    if (currentVersion >= update.UpdateVersion || currentVersion < update.MinimumTargetVersion || currentVersion > update.MaximumTargetVersion) {
                        continue;
                    }

                    if (items == null) {
                        items = new List<FirmwareUpdateItemMetadata>();
                    }
                    items.Add(update);
                }
            }

            if (items != null) {
                if (items.Count == 1) {
                    item = items[0];
                }
                else if (items.Count > 1) {
                    // The loop runs in metadata order. A candidate with target serials always
                    // replaces the current pick, while one without them replaces it only when its
                    // UpdateVersion is higher, so a later untargeted newer entry can still
                    // displace a targeted one.
                    item = items.FirstOrDefault();
                    foreach (var candidate in items) {
                        if (candidate.TargetSerialNumbers != null && candidate.TargetSerialNumbers.Length > 0) {
                            item = candidate;
                        }
                        else if (candidate.UpdateVersion > item.UpdateVersion) {
                            item = candidate;
                        }
                    }
                }
            }

            // This is null when nothing matched or the metadata failed to load.
            return item;
        }

        public async Task<FirmwareUpdateArchive> GetFirmwareUpdateAsync(FirmwareUpdateItemMetadata meta, IProgressCallback progressCallback)
        {
            // The resource stream is disposed once the archive has been loaded from it.
            using (var stream = await this.GetResourceAsync(meta.Location, progressCallback)) {
                return FirmwareUpdateArchive.Load(stream);
            }
        }

        #region Private Functions

        private async Task LoadAllUpdatesAsync()
        {
            try {
                using (var stream = await this.GetResourceAsync(UPDATE_METADATAE_LOCATION, null)) {
                    // A missing resource comes back as an empty stream, so it is reported here as
                    // empty metadata.
                    if (stream.Length > 0) {
                        using (var reader = new JsonTextReader(new StreamReader(stream))) {
                            var serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings {
                                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                            });
                            serializer.Converters.Add(new BasicVersionConverter());
                            this._metadata = serializer.Deserialize<FirmwareUpdateMetadata>(reader);
                        }
                        if (this._metadata != null) {
                            this._metadata.Items = this._metadata.Items.Where((x) => x.IsDebug == false).ToArray();
                        }
                        // _ready is set only after a non-null result.
                        this._ready = this._metadata != null;
                        return;
                    }
                    Log.Error("update metadata is empty.");
                    return;
                }
            }
            catch (Exception ex) {
                // The exception is logged and swallowed, leaving _ready false.
                Log.Error("failed to deserialize update metadata \"" + ex.Message + "\"", ex);
            }
        }

        private async Task<MemoryStream> GetResourceAsync(string name, IProgressCallback progressCallback)
        {
            // Only embedded resource names are served, and names starting with "http" are
            // rejected.
            if (name.StartsWith("http")) {
                throw new NotSupportedException();
            }

            var assembly = this.GetType().GetTypeInfo().Assembly;
            var buffer = new MemoryStream();

            using (var stream = assembly.GetManifestResourceStream(name)) {
                if (stream != null) {
                    await stream.CopyToAsync(buffer);
                    // The buffer is rewound so readers start at the first byte; when the resource
                    // is not found it stays empty.
                    buffer.Position = 0;
                }
            }

            return buffer;
        }

        #endregion
    }
}
