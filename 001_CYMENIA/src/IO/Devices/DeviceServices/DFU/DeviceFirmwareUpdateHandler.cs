/*
 * Pushes a firmware update archive to a Bluetooth device over two characteristics: a control point
 * for request and response frames, and a packet characteristic for raw data.
 * ApplyFirmwareUpdateAsync loads the archive, then sends the init stream as one command object and
 * the binary stream as one or more data objects. Each object follows the same order: select, set
 * the receipt-notification interval, create, send data, read the checksum, compare it, then
 * execute. SendDataAsync writes 20-byte packets and pauses on a TaskCompletionSource that
 * OnHandleValue completes when a checksum notification arrives. The send loop and the notification
 * callback share the remote-error flag, the interval, the completion source and the cancellation
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;

using CYMENIA.Common;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.IO.Bluetooth;

using CYMENIA.Services.Firmware;

using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.DeviceServices.DFU
{
    public class DeviceFirmwareUpdateHandler : BaseBluetoothHandler<BaseDeviceServiceSettings>
    {
        /// <summary>
        /// Largest write to the packet characteristic, so each object is sent in pieces of at most
        /// this many bytes.
        /// </summary>
        const int MAX_PACKET_SIZE_DEFAULT = 20;

        /// <summary>
        /// Lookup table used by parse to turn a nibble value from 0 to 15 into its upper-case hex
        /// digit.
        /// </summary>
        static readonly char[] HEX_ARRAY = "0123456789ABCDEF".ToCharArray ();

        /// <summary>
        /// OnHandleValue sets this when a control point response other than a checksum carries a
        /// non-success status. SendDataAsync checks it after each packet and aborts if it is set.
        /// It is reset at the start of each update.
        /// </summary>
        bool _remoteErrorOccurred = false;

        /// <summary>
        /// Number of packets between receipt notifications, and 0 means SendDataAsync never waits.
        /// It is set to 1 for the init object and 10 for firmware data, and the same value is sent
        /// to the device.
        /// </summary>
        int _packetsSentBeforeNotificationMax = 0;

        /// <summary>
        /// OnHandleValue completes this with the offset the device reports. WaitForPRN replaces it
        /// after each wait, so the next interval waits on a fresh task.
        /// </summary>
        TaskCompletionSource<uint> _packetsReceivedNotificationCompletion;

        /// <summary>
        /// Copied from ApplyFirmwareUpdateAsync so that packet writes and notification waits time
        /// out against the same token.
        /// </summary>
        CancellationToken _cancelToken;

        /// <summary>
        /// True only while SendDataAsync is looping. Responses to ReadChecksumAsync arrive after
        /// the loop has cleared the flag, so they do not complete the notification task.
        /// </summary>
        bool _expectingPacketReceivedNotifactions = false;

        /// <summary>
        /// Hands the base handler the two DFU characteristics this handler works with.
        /// </summary>
        public DeviceFirmwareUpdateHandler ( IBluetoothDevice device, IBluetoothService serviceInstance )
                                            : base ( "Device Firmware Update", device, serviceInstance, false, new[] {
                                                    BluetoothCharacteristicType.DeviceFirmwareUpdateControlPoint,
                                                    BluetoothCharacteristicType.DeviceFirmwareUpdatePacket } )
        { }

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                // A new empty array on each call, because the handler produces no measurements.
                return new MeasurementType[0];
            }
        }

        /// <summary>
        /// Returns false after reporting through progressCallback.OnUpdateError when the archive
        /// fails to load, is invalid or empty, or when any protocol step throws. Otherwise it
        /// returns true, including when cancellation skipped the firmware stage or stopped sending
        /// early.
        /// </summary>
        public async Task<bool> ApplyFirmwareUpdateAsync ( FirmwareUpdateItemMetadata updateMetaData,
                                                           CancellationToken cancelToken,
                                                           IProgressCallback progressCallback )
        {
            _cancelToken = cancelToken;
            bool r = false;

            // Without this reset, a flag left set by an earlier run would abort the first packet
            // of this one.
            _remoteErrorOccurred = false;

            var fus = DefaultServiceLocator.Get<VO2FirmwareUpdateService> ();

            FirmwareUpdateArchive update = null;

            // A load failure is only logged and leaves update null, so the validity check below
            // reports it through the callback instead of throwing.
            try
            {
                update = await fus.GetFirmwareUpdateAsync ( updateMetaData, progressCallback );
            }
            catch ( Exception e )
            {
                Log.Error ( "failed to load firmware update archive", e );
            }

            try
            {
                if ( update == null || !update.IsValid )
                {
                    r = false;
                    progressCallback.OnUpdateError ( "unexpected error: the update package is not valid or cannot be loaded." );
                    return r;
                }


                // The init stream becomes the command object and the bin stream becomes the data
                // objects; both must be non-empty.
                var initPacket = update.GetInitStream ();
                var payload = update.GetBinStream ();



                if ( initPacket == null || initPacket.Length <= 0 ||
                     payload == null || payload.Length <= 0 )
                {
                    r = false;
                    progressCallback.OnUpdateError ( "unexpected error: the update package is empty." );
                    return r;
                }

                var captureControlPoint = BluetoothService.FindCharacteristic ( BluetoothCharacteristicType.DeviceFirmwareUpdateControlPoint );

                var packet = BluetoothService.FindCharacteristic ( BluetoothCharacteristicType.DeviceFirmwareUpdatePacket );
                             
                // Control point requests and responses go through context, and raw data goes
                // through dataContext. Both contexts are disposed when the update finishes or
                // throws.
                using ( var context = new BluetoothSynchronizedReadWriteContext ( captureControlPoint, cancelToken ) )
                {
                    using ( var dataContext = new BluetoothSynchronizedReadWriteContext ( packet, cancelToken ) )
                    {
                        progressCallback.OnUpdateProgress ( "Sending initialization data", 0f );

                        // Fixed one-second pause before the first control point request; the
                        // firmware stage pauses the same way.
                        await Task.Delay ( 1000 );

                        await SendInitPacketAsync ( context, dataContext, initPacket, progressCallback );

                        // Either the token or the callback can skip the firmware stage; r is still
                        // set to true afterwards.
                        if ( !cancelToken.IsCancellationRequested &&
                             !progressCallback.OnCheckIfCancelled () )
                        {
                            progressCallback.OnUpdateProgress ( "Sending firmware data", 0f );

                            await Task.Delay ( 1000 );

                            await SendFirmwarePacketAsync ( context, dataContext, payload, progressCallback );
                        }

                    }
                }


                r = true;
            }
            catch ( Exception e )
            {
                // Write failures, timeouts that surface as exceptions, unknown responses and
                // FirmwareUpdateException from any step all end here, and the exception's message
                // is reported.
                r = false;
                progressCallback.OnUpdateError ( "unexpected error: " + e.Message );
            }

            return r;
        }

        /// <summary>
        /// Writes data from offset to offset + len to the packet characteristic in writes of up to
        /// 20 bytes and returns the count written. progress and progressTotal only scale the
        /// reported percentage. For example, with progress 4096, progressTotal 10000 and 1000 bytes
        /// sent, it reports 50.96. When the interval is positive, it waits for a receipt
        /// notification after every interval's worth of packets before continuing.
        /// </summary>
        async Task<int> SendDataAsync ( BluetoothSynchronizedReadWriteContext context,
                                        byte[] data, int offset, int len,
                                        long progress, long progressTotal,
                                        IProgressCallback progressCallback )
        {
            // The buffer is reused for every write; only its first bcount bytes are passed to
            // WriteValue, so leftover bytes from an earlier write are not handed over.
            byte [] buffer = new byte[MAX_PACKET_SIZE_DEFAULT];

            int bytesSent = 0;
            long startBytesSent = progress;
            int packetsSent = 0;

            // A fresh completion source, so that a notification completed during an earlier call
            // cannot satisfy this call's first wait.
            _packetsReceivedNotificationCompletion = new TaskCompletionSource<uint >();

            _expectingPacketReceivedNotifactions = _packetsSentBeforeNotificationMax > 0; 

            try 
            {

                int pos = offset;

                // With offset 0 and len 45, the loop writes 20, 20 and then 5 bytes.
                while ( pos < offset + len )
                {
                    int remaining = ( ( offset + len ) - pos );

                    int bcount = Math.Min ( remaining, buffer.Length );

                    Array.Copy ( data, pos, buffer, 0, bcount );

                    pos = pos + bcount;

                    using ( BluetoothSynchronizedReadWrite writeOp = context.WriteValue ( buffer, 0, bcount ) )
                    {
                        var q = await ThreadHelper.TimeoutAfter ( writeOp.Task, TimeSpan.FromSeconds ( 6 ), _cancelToken );

                        // Any result other than Success aborts the whole transfer with
                        // FirmwareUpdateException.
                        if ( q != TaskResponse.Success )
                        {
                            throw new FirmwareUpdateException ( "unexpected error occurred while writing to device." );
                        }
                    }

                    bytesSent += bcount;
                    packetsSent++;

                    // Callback cancellation stops sending but still returns the bytes written so
                    // far, which the caller then checks against the device's checksum offset.
                    if ( progressCallback.OnCheckIfCancelled () )
                    {
                        break;
                    }

                    // OnHandleValue sets this from outside the loop, so it is checked after every
                    // packet rather than once.
                    if ( _remoteErrorOccurred )
                    {
                        throw new FirmwareUpdateException ( "unexpected remote error occurred" );
                    }

                    // With an interval of 10 and 45 packets, the loop waits after packets 10, 20,
                    // 30 and 40. When an interval ends on the final packet, it pauses for 1111 ms
                    // instead of waiting, and the loop then exits.
                    if ( _packetsSentBeforeNotificationMax > 0 &&
                         packetsSent >= _packetsSentBeforeNotificationMax )
                    {
                        remaining = ( ( offset + len ) - pos );

                        if ( remaining > 0 )
                        {
                            // Blocks until OnHandleValue completes the task or the six-second wait
                            // ends; the offset that WaitForPRN returns is discarded here.
                            await WaitForPRN ();

                            packetsSent = 0;
                        }
                        else 
                        {
                            await Task.Delay ( 1111 );
                        }
                    }

                    if ( progressCallback.OnCheckIfCancelled () )
                    {
                        break;
                    }

                    // Counts bytes sent by earlier calls through startBytesSent, so the percentage
                    // runs across all objects rather than restarting with each one.
                    progressCallback?.OnUpdateProgress ( "Sending Data... ", ( ( ( float ) ( startBytesSent + bytesSent ) / ( float ) progressTotal ) * 100f ) );
                }

            }
            finally 
            {
                // Cleared even when an exception is thrown, so later checksum responses do not
                // complete the notification task.
                _expectingPacketReceivedNotifactions = false;    
            }

            // Fixed pause after the last packet, before the caller sends its checksum request on
            // the control point.
            await Task.Delay ( 555 );

            return bytesSent;
        }

        /// <summary>
        /// Waits up to six seconds on the current notification task. It returns the offset the task
        /// carried, or 0 if the task had not completed, and then installs a new completion source
        /// for the next interval.
        /// </summary>
        async Task<int> WaitForPRN ()
        {
            await ThreadHelper.TimeoutAfter ( _packetsReceivedNotificationCompletion.Task , TimeSpan.FromSeconds ( 6 ), _cancelToken );

            uint prn = 0;

            if ( _packetsReceivedNotificationCompletion.Task.IsCompleted )
            {
                prn = await _packetsReceivedNotificationCompletion.Task;
            }

            // Without this replacement, the task that has already completed would satisfy every
            // later wait at once.
            _packetsReceivedNotificationCompletion = new TaskCompletionSource<uint> ();

            return ( int ) prn;
        }

        /// <summary>
        /// Sends the whole init stream as one command object, then compares the device's reported
        /// offset and CRC-32 with local values before executing it.
        /// </summary>
        async Task SendInitPacketAsync ( BluetoothSynchronizedReadWriteContext context,
                                         BluetoothSynchronizedReadWriteContext dataContext,
                                         System.IO.MemoryStream dataStream,
                                         IProgressCallback progressCallback )
        {
            var dataBytes = dataStream.ToArray ();

            int totalSizeInBytes = dataBytes.Length;
            CRC32 dataCrc = new CRC32 ();

            ObjectInfo objectInfo = await SelectObject ( context, DFU.OBJECT_COMMAND );

            // An interval of 1 makes SendDataAsync wait for a notification after every 20-byte
            // packet except the last.
            _packetsSentBeforeNotificationMax = 1;

            await SetPacketReceiptNotifications ( context, _packetsSentBeforeNotificationMax );
            await WriteCreateRequest ( context, DFU.OBJECT_COMMAND, totalSizeInBytes );

            long progress = 0;

            dataCrc.reset ();
            // The CRC is computed over all the init bytes before sending, so it is ready to
            // compare with the device's checksum response.
            dataCrc.update ( dataBytes, 0, totalSizeInBytes );

            int bytesSent = await SendDataAsync ( dataContext, dataBytes, 0, totalSizeInBytes, progress, totalSizeInBytes, progressCallback );

            ObjectChecksum chk = await ReadChecksumAsync ( context );

            // This throws only when the device offset is below bytesSent. For example, 120 sent
            // and 100 received gives 20 and throws, while an equal or larger offset passes on to
            // the CRC check.
            if ( bytesSent - ( int)chk.Offset > 0 )
            {
                throw new FirmwareUpdateException ( $"init data loss sent: {bytesSent} device received: {chk.Offset}");
            }

            // Masks to the low 32 bits so the value compares directly with the unsigned CRC read
            // from the response.
            uint localCrc = ( uint )( dataCrc.getValue () & 0xFFFFFFFFL );

            if ( chk.CRC32 != localCrc )
            {
                throw new FirmwareUpdateException ( "init packet update checksum mismatach" );
            }

            progress = progress + bytesSent;

            // Executes the verified command object; a non-success response throws here, before the
            // firmware stage starts.
            await WriteExecute ( context );
        }

        /// <summary>
        /// Splits the binary stream into chunks no larger than the device's maximum object size and
        /// sends each chunk as its own data object: create, send, verify, execute. The CRC is never
        /// reset between chunks, so after each chunk it covers every byte from the start of the
        /// stream.
        /// </summary>
        async Task SendFirmwarePacketAsync ( BluetoothSynchronizedReadWriteContext context,
                                             BluetoothSynchronizedReadWriteContext dataContext,
                                             System.IO.MemoryStream dataStream,
                                             IProgressCallback progressCallback )
        {
            ObjectInfo objectInfo = await SelectObject ( context, DFU.OBJECT_DATA );

            // The offset and CRC returned by select are overwritten, and the transfer starts at
            // the first byte of the stream.
            objectInfo.Offset = 0;
            objectInfo.CRC32 = 0;

            var dataBytes = dataStream.ToArray ();

            int totalSizeInBytes = dataBytes.Length;

            long maxObjectSize = objectInfo.MaxSize;

            List<ArraySegment<byte>> chunks = new List<ArraySegment<byte>> ();

            int chunkPosition = 0;

            // For example, 10000 bytes with a maximum object size of 4096 gives chunks of 4096,
            // 4096 and 1808 bytes.
            while ( chunkPosition < totalSizeInBytes )
            {
                int bytesInChunk = Math.Min ( ( int ) maxObjectSize, totalSizeInBytes - chunkPosition );

                var chunk = new ArraySegment<byte> ( dataBytes, chunkPosition, bytesInChunk );

                chunks.Add ( chunk );

                chunkPosition += bytesInChunk;
            }

            CRC32 dataCrc = new CRC32 ();
            int currentOffset = 0;
            long progress = 0;
            long totalProgress = totalSizeInBytes;

            // During firmware data, the device sends a notification after every ten packets.
            _packetsSentBeforeNotificationMax = 10;

            await SetPacketReceiptNotifications ( context, _packetsSentBeforeNotificationMax );

            dataCrc.reset ();

            foreach ( var currentChunk in chunks )
            {
                // Callback cancellation stops before the next chunk is created, leaving the rest
                // of the chunks unsent without raising an error.
                if ( progressCallback.OnCheckIfCancelled () )
                {
                    break;
                }

                // currentOffset stays 0, so each chunk is sent whole and each chunk gets its own
                // create request.
                int availableSizeInBytes = currentChunk.Count - currentOffset;

                int availableOffset = currentChunk.Offset + currentOffset;

                if ( currentOffset == 0 )
                {
                    await WriteCreateRequest ( context, DFU.OBJECT_DATA, availableSizeInBytes );
                }

                // The CRC is updated before sending, so after chunk n it covers chunks 1 through
                // n, and the device's reported CRC is compared against that total.
                dataCrc.update ( currentChunk.Array, availableOffset, availableSizeInBytes );

                int bytesSent = await SendDataAsync ( dataContext, currentChunk.Array, availableOffset, availableSizeInBytes,
                                                      progress, totalProgress, progressCallback );

                ObjectChecksum chk = await ReadChecksumAsync ( context );

                // bytesSent counts only this chunk; the check passes whenever the device offset is
                // at least that many bytes.
                if ( bytesSent - ( int ) chk.Offset > 0 )
                {
                    throw new FirmwareUpdateException ( $"firmware update data loss sent: {bytesSent} device received: {chk.Offset}" );
                }

                uint localCrc = ( uint ) ( dataCrc.getValue () & 0xFFFFFFFFL );

                if ( chk.CRC32 != localCrc )
                {
                    throw new FirmwareUpdateException ( "firmware update checksum mismatach" );
                }

                // Moves the base for the percentage reported during the next chunk.
                progress += bytesSent;

                await WriteExecute ( context );

                // Short pause after each execute, before the next chunk's create request.
                await Task.Delay ( 100 );
            }
        }

        /// <summary>
        /// Selects a command or data object and parses the response. Bytes 3 to 6 hold the maximum
        /// object size, 7 to 10 the current offset and 11 to 14 the CRC, each read by BitConverter
        /// in host byte order.
        /// </summary>
        async Task<ObjectInfo> SelectObject ( BluetoothSynchronizedReadWriteContext context, int type )
        {
            // The type byte is patched into the shared array before WriteValue receives it.
            DFU.OP_CODE_SELECT_OBJECT[1] = ( byte ) type;

            using ( BluetoothSynchronizedReadWrite writeOp = context.WriteValue ( DFU.OP_CODE_SELECT_OBJECT ) )
            {
                // The response wait is created before the write is awaited; every control point
                // request below follows the same pattern.
                using ( BluetoothSynchronizedReadWrite responseOp = context.WaitForValue () )
                {
                    await writeOp.Task;
                    await responseOp.Task;

                    var response = responseOp.Value;

                    int status = GetStatusCode ( response, DFU.OP_CODE_SELECT_OBJECT_KEY );

                    // For an extended error, the message carries byte 3, the extended code,
                    // instead of the status.
                    if ( status == SecureDfuError.EXTENDED_ERROR )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Selecting object failed: {0}", response [ 3 ] ) );
                    }
                    else if ( status != DFU.DFU_STATUS_SUCCESS )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Selecting object failed: {0}", status ) );
                    }

                    return new ObjectInfo
                    {
                        MaxSize = System.BitConverter.ToUInt32 ( response, 3 ),
                        Offset = System.BitConverter.ToUInt32 ( response, 7 ),
                        CRC32 = System.BitConverter.ToUInt32 ( response, 11 )
                    };
                }
            }
        }

        /// <summary>
        /// Sends the interval as a 16-bit value, low byte first: 10 becomes 0x0A 0x00, and 300
        /// becomes 0x2C 0x01.
        /// </summary>
        async Task SetPacketReceiptNotifications ( BluetoothSynchronizedReadWriteContext context, int number )
        {
            DFU.OP_CODE_PACKET_RECEIPT_NOTIF_REQ[1] = ( byte ) ( number & 0xFF );
            DFU.OP_CODE_PACKET_RECEIPT_NOTIF_REQ[2] = ( byte ) ( ( number >> 8 ) & 0xFF );

            using ( BluetoothSynchronizedReadWrite writeOp = context.WriteValue ( DFU.OP_CODE_PACKET_RECEIPT_NOTIF_REQ ) )
            {
                using ( BluetoothSynchronizedReadWrite responseOp = context.WaitForValue () )
                {
                    await writeOp.Task;
                    await responseOp.Task;

                    var response = responseOp.Value;

                    int status = GetStatusCode ( response, DFU.OP_CODE_PACKET_RECEIPT_NOTIF_REQ_KEY );

                    if ( status == SecureDfuError.EXTENDED_ERROR )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Sending the number of packets failed: {0}", response [ 3 ] ) );
                    }
                    else if ( status != DFU.DFU_STATUS_SUCCESS )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Sending the number of packets failed: {0}", status ) );
                    }
                }
            }
        }

        /// <summary>
        /// Creates an object of the given size. Any type other than OBJECT_COMMAND selects the data
        /// frame. For example, a size of 4096 is written as bytes 0x00 0x10 0x00 0x00.
        /// </summary>
        async Task WriteCreateRequest ( BluetoothSynchronizedReadWriteContext context, int type, int size )
        {
            byte [] command = type == DFU.OBJECT_COMMAND ? DFU.OP_CODE_CREATE_COMMAND : DFU.OP_CODE_CREATE_DATA;

            command [2] = ( byte ) ( size & 0xFF );
            command [3] = ( byte ) ( ( size >> 8 ) & 0xFF );
            command [4] = ( byte ) ( ( size >> 16 ) & 0xFF );
            command [5] = ( byte ) ( ( size >> 24 ) & 0xFF );


            using ( BluetoothSynchronizedReadWrite writeOp = context.WriteValue ( command ) )
            {
                using ( BluetoothSynchronizedReadWrite responseOp = context.WaitForValue () )
                {
                    await writeOp.Task;
                    await responseOp.Task;

                    var response = responseOp.Value;

                    int status = GetStatusCode ( response, DFU.OP_CODE_CREATE_KEY );

                    if ( status == SecureDfuError.EXTENDED_ERROR )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Creating Command object failed: {0}", response [ 3 ] ) );
                    }
                    else if ( status != DFU.DFU_STATUS_SUCCESS )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Creating Command object failed: {0}", status ) );
                    }
                }
            }
        }

        /// <summary>
        /// Sends the one-byte execute request and checks the status in its response.
        /// </summary>
        async Task WriteExecute ( BluetoothSynchronizedReadWriteContext context )
        {
            using ( BluetoothSynchronizedReadWrite writeOp = context.WriteValue ( DFU.OP_CODE_EXECUTE ) )
            {
                using ( BluetoothSynchronizedReadWrite responseOp = context.WaitForValue () )
                {
                    await writeOp.Task;
                    await responseOp.Task;

                    var response = responseOp.Value;

                    int status = GetStatusCode ( response, DFU.OP_CODE_EXECUTE_KEY );

                    if ( status == SecureDfuError.EXTENDED_ERROR )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Executing object failed: {0}", response [ 3 ] ) );
                    }
                    else if ( status != DFU.DFU_STATUS_SUCCESS )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Executing object failed: {0}", status ) );
                    }
                }
            }
        }

        /// <summary>
        /// Asks the device for the offset and CRC-32 of the bytes it has received so far; bytes 3
        /// to 6 hold the offset and 7 to 10 the CRC.
        /// </summary>
        async Task<ObjectChecksum> ReadChecksumAsync ( BluetoothSynchronizedReadWriteContext context )
        {
            using ( BluetoothSynchronizedReadWrite writeOp = context.WriteValue ( DFU.OP_CODE_CALCULATE_CHECKSUM ) )
            {
                using ( BluetoothSynchronizedReadWrite responseOp = context.WaitForValue () )
                {
                    await writeOp.Task;
                    await responseOp.Task;

                    var response = responseOp.Value;

                    int status = GetStatusCode ( response, DFU.OP_CODE_CALCULATE_CHECKSUM_KEY );

                    if ( status == SecureDfuError.EXTENDED_ERROR )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Receiving Checksum failed: {0}", response[3] ) );
                    }
                    else if ( status != DFU.DFU_STATUS_SUCCESS )
                    {
                        throw new FirmwareUpdateException ( string.Format ( "Receiving Checksum failed: {0}", status ) );
                    }

                    return new ObjectChecksum
                    {
                        Offset = System.BitConverter.ToUInt32 ( response, 3 ),
                        CRC32 = System.BitConverter.ToUInt32 ( response, 7 )
                    };
                }
            }
        }

        /// <summary>
        /// Validates a control point response and returns its status byte. A valid response starts
        /// with the response marker, echoes the request op code in byte 1 and has one of the listed
        /// SecureDfuError statuses in byte 2. Anything else, including null or fewer than 3 bytes,
        /// throws FirmwareUnknownResponseException. A listed failure status is returned rather than
        /// thrown, so each caller builds its own message.
        /// </summary>
        int GetStatusCode ( byte [] response, int request )
        {
            if ( response == null || response.Length < 3 ||
                response [0] != DFU.OP_CODE_RESPONSE_CODE_KEY ||
                response [1] != request ||
               ( response [2] != SecureDfuError.SUCCESS && 
                 response [2] != SecureDfuError.OP_CODE_NOT_SUPPORTED &&
                 response [2] != SecureDfuError.INVALID_PARAM &&
                 response [2] != SecureDfuError.INSUFFICIENT_RESOURCES &&
                 response [2] != SecureDfuError.INVALID_OBJECT &&
                 response [2] != SecureDfuError.UNSUPPORTED_TYPE &&
                 response [2] != SecureDfuError.OPERATION_NOT_PERMITTED &&
                 response [2] != SecureDfuError.OPERATION_FAILED &&
                 response [2] != SecureDfuError.EXTENDED_ERROR ) )
            {
                // With at least 3 bytes, the message is SecureDfuError.parse of byte 2; otherwise
                // a fixed text is used.
                throw new FirmwareUnknownResponseException (
                          response != null && response.Length > 2 ? SecureDfuError.parse ( response [2] ) : "Invalid response received",
                          response, 
                          DFU.OP_CODE_RESPONSE_CODE_KEY,
                          request );
            }

            return response[2];
        }

        /// <summary>
        /// Watches control point values outside the request methods. A checksum response completes
        /// the receipt-notification task while SendDataAsync is sending, and any other response
        /// with a non-success status sets the remote-error flag.
        /// </summary>
        protected override void OnHandleValue ( BluetoothCharacteristicType dataType, byte [] data )
        {
            base.OnHandleValue ( dataType, data );

            switch ( dataType )
            {
                case BluetoothCharacteristicType.DeviceFirmwareUpdateControlPoint:
                {
                    // Frames shorter than 3 bytes are ignored.
                    if ( data == null || data.Length < 3 )
                    {
                        return;
                    }

                    if ( data [ 0 ] == DFU.OP_CODE_RESPONSE_CODE_KEY )
                    {
                        switch ( data [ 1 ] )
                        {
                            case DFU.OP_CODE_CALCULATE_CHECKSUM_KEY:
                            {
                                // Only the offset is passed on; WaitForPRN hands it back to
                                // SendDataAsync, which discards it.
                                UInt32 offset = System.BitConverter.ToUInt32 ( data, 3 );
                                UInt32 crc32 = System.BitConverter.ToUInt32 ( data, 7 );

                                if ( _expectingPacketReceivedNotifactions )
                                {
                                    // TrySetResult ignores further notifications once the task has
                                    // completed, until WaitForPRN installs a new one.
                                    _packetsReceivedNotificationCompletion?.TrySetResult ( offset );
                                }

                            } break;
                            default:
                            {
                                // Once set, the flag stays set until the next
                                // ApplyFirmwareUpdateAsync call clears it.
                                if ( !_remoteErrorOccurred &&
                                     data [ 2 ] != SecureDfuError.SUCCESS )
                                {
                                    _remoteErrorOccurred = true;
                                }
                            } break;
                        }

                    }
                } break;

                // No values from the packet characteristic are handled.
                case BluetoothCharacteristicType.DeviceFirmwareUpdatePacket:
                {

                } break;
            }
        }

        /// <summary>
        /// Formats bytes as upper-case hex pairs joined by dashes; for example, 0x60 0x03 0x01
        /// becomes 60-03-01. Null or empty input returns an empty string.
        /// </summary>
        protected string parse ( byte[] data )
        {
            if ( data == null )
            {
                return "";
            }

            int length = data.Length;

            if ( length == 0 )
            {
                return "";
            }

            // Each byte takes two digits, with a separator between bytes, so n bytes need n*3-1
            // characters: 3 bytes need 8.
            var bytes = new char [ data.Length * 3 - 1 ];

            for ( int j = 0; j < length; j++ )
            {
                int v = data [ j ] & 0xFF;
                bytes [ j * 3 ] = HEX_ARRAY [ ( int ) ( ( uint ) v >> 4 ) ];
                bytes [ j * 3 + 1 ] = HEX_ARRAY [ v & 0x0F ];

                if ( j != length - 1 )
                {
                    bytes [ j * 3 + 2 ] = '-';
                }
            }

            return new string ( bytes );

        }

        /// <summary>
        /// Parsed select response: the checksum fields plus the device's maximum object size.
        /// </summary>
        private class ObjectInfo : ObjectChecksum
        {
            public UInt32 MaxSize;
        }

        /// <summary>
        /// Offset and CRC-32 as the device reports them.
        /// </summary>
        private class ObjectChecksum
        {
            public UInt32 Offset;
            public UInt32 CRC32;
        }
    }
}
