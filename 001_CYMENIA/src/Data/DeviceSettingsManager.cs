/*
 * Loads and saves per-device settings through a file-based provider. One static semaphore
 * serializes every load and save across all instances. Provider errors are logged, not rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local.JSON;
using CYMENIA.BaseTypes;
using CYMENIA.Threading;
using CYMENIA.Core.Message;

namespace CYMENIA.Data
{
    public sealed class DeviceSettingsManager
    {
        private IDeviceSettingsDataAccessProvider _dataAccess = null;


        public DeviceSettingsManager()
        {
            _dataAccess = new FileDeviceSettingsDataAccessProvider();
        }

        public async Task<DeviceSettingsData> LoadAsync(string deviceIdentification)
        {
            // Fallback kept when the provider throws: an empty settings object for the same
            // device, still initialized below. If the provider returns null instead, Init fails,
            // the error is logged and null is returned.
            var data = new DeviceSettingsData(deviceIdentification);
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                data = await _dataAccess.LoadAsync(deviceIdentification);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            finally
            {
                _sync.Release();
            }

            try
            {
                // Runs outside the semaphore and attaches this manager, so later SetSettings calls
                // save back through SaveAsync.
                data.Init(this);
            }
            catch(Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return data;
        }

        public async Task SaveAsync(DeviceSettingsData data)
        {
            await _sync.WaitAsync().ConfigureAwait(false);
            try
            {
                await _dataAccess.SaveAsync(data);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            finally
            {
                _sync.Release();
            }
        }

        private static SemaphoreSlim _sync = new SemaphoreSlim(1, 1);
    }
}
