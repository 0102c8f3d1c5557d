/*
 * Maps Bluetooth service and characteristic enum members to their UUIDs and back, and each
 * characteristic to the service it belongs to. The static constructor fills these tables once by
 * reflection over the enum attributes, and the extension methods only read them, falling back to
 * Guid.Empty or the Unknown member when a key is missing. Two parsers turn strings into Guids: one
 * expands short Bluetooth UUIDs onto the base UUID, the other places a colon-separated hardware
 * address into the last bytes of a Guid. An exception type wraps a BluetoothError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CYMENIA.IO.Bluetooth
{
    public static class BluetoothHelper
    {
        /// <summary>
        /// Filled in the same loop as the reverse table, so both hold the same pairs unless two
        /// members share a UUID.
        /// </summary>
        private static readonly Dictionary<Guid, BluetoothServiceType> _servicesByIdentifer;
        private static readonly Dictionary<BluetoothServiceType, Guid> _serviceIndentifersByType;

        private static readonly Dictionary<Guid, BluetoothCharacteristicType> _characteristicsByIdentifer;
        private static readonly Dictionary<BluetoothCharacteristicType, Guid> _characteristicIndentifersByType;

        /// <summary>
        /// Built from the BluetoothServiceAttribute on each characteristic member.
        /// </summary>
        private static readonly Dictionary<BluetoothCharacteristicType, BluetoothServiceType> _servicesByCharacteristic;

        /// <summary>
        /// Runs once, before first use of any member. Every member of both enums, Unknown included,
        /// must carry BluetoothUniversalUniqueIdentifierAttribute, and every characteristic member
        /// must also carry BluetoothServiceAttribute; a missing attribute yields null here, the
        /// dereference throws, and the type fails to initialise for every later call.
        /// </summary>
        static BluetoothHelper()
        {
            // Services
            _servicesByIdentifer = new Dictionary<Guid, BluetoothServiceType>();
            _serviceIndentifersByType = new Dictionary<BluetoothServiceType, Guid>();

            foreach ( var serviceType in (BluetoothServiceType[])Enum.GetValues(typeof(BluetoothServiceType)) )
            {
                var field = typeof(BluetoothServiceType).GetTypeInfo().GetDeclaredField(serviceType.ToString());
                var attribute = field.GetCustomAttribute<BluetoothUniversalUniqueIdentifierAttribute>();
                // Indexer assignment overwrites, so if two members share a UUID the one enumerated
                // later wins the reverse lookup; Enum.GetValues lists members in order of their
                // underlying values.
                _servicesByIdentifer[attribute.UniversalUniqueIdentifier] = serviceType;
                _serviceIndentifersByType[serviceType] = attribute.UniversalUniqueIdentifier;

            }

            // Characteristics
            _characteristicsByIdentifer = new Dictionary<Guid, BluetoothCharacteristicType>();
            _characteristicIndentifersByType = new Dictionary<BluetoothCharacteristicType, Guid>();

            _servicesByCharacteristic = new Dictionary<BluetoothCharacteristicType, BluetoothServiceType>();

            foreach ( var characteristicType in (BluetoothCharacteristicType[])Enum.GetValues(typeof(BluetoothCharacteristicType)) )
            {
                var field = typeof(BluetoothCharacteristicType).GetTypeInfo().GetDeclaredField(characteristicType.ToString());
                var attribute = field.GetCustomAttribute<BluetoothUniversalUniqueIdentifierAttribute>();
                _characteristicsByIdentifer[attribute.UniversalUniqueIdentifier] = characteristicType;
                _characteristicIndentifersByType[characteristicType] = attribute.UniversalUniqueIdentifier;

                var serviceAttribute = field.GetCustomAttribute<BluetoothServiceAttribute>();
                _servicesByCharacteristic[characteristicType] = serviceAttribute.Service;
            }
        }

        /// <summary>
        /// Returns Guid.Empty for a value absent from the table, such as an integer cast to the
        /// enum that names no member.
        /// </summary>
        public static Guid GetBluetoothUniveralUniqueIdentifier(this BluetoothServiceType service)
        {
            Guid identifer;

            if (!_serviceIndentifersByType.TryGetValue(service, out identifer))
            {
                return Guid.Empty;
            }

            return identifer;
        }

        /// <summary>
        /// Any UUID not declared on an enum member maps to Unknown.
        /// </summary>
        public static BluetoothServiceType GetBluetoothServiceType(this Guid identifier)
        {
            BluetoothServiceType service;

            if (!_servicesByIdentifer.TryGetValue(identifier, out service))
            {
                return BluetoothServiceType.Unknown;
            }

            return service;
        }

        public static BluetoothServiceType GetBluetoothServiceType(this BluetoothCharacteristicType characteristic)
        {
            BluetoothServiceType serviceType;

            if (!_servicesByCharacteristic.TryGetValue(characteristic, out serviceType))
            {
                return BluetoothServiceType.Unknown;
            }

            return serviceType;
        }

        public static Guid GetBluetoothUniveralUniqueIdentifier(this BluetoothCharacteristicType characteristic)
        {
            Guid identifer;

            if (!_characteristicIndentifersByType.TryGetValue(characteristic, out identifer))
            {
                return Guid.Empty;
            }

            return identifer;
        }

        public static BluetoothCharacteristicType GetBluetoothCharacteristicType(this Guid identifier)
        {
            BluetoothCharacteristicType characteristic;

            if (!_characteristicsByIdentifer.TryGetValue(identifier, out characteristic))
            {
                return BluetoothCharacteristicType.Unknown;
            }

            return characteristic;
        }

        /// <summary>
        /// Accepts the 16-bit form (4 hex digits), the 32-bit form (8 hex digits) and the full
        /// 36-character dashed form; null or empty gives Guid.Empty.
        /// </summary>
        public static Guid ParseUniveralUniqueIdentifier(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return Guid.Empty;
            }

            switch (uuid.Length)
            {
                // A 16-bit value is expanded onto the Bluetooth base UUID: "ABCD" becomes
                // "0000ABCD-0000-1000-8000-00805f9b34fb".
                case 4:
                    uuid = "0000" + uuid + "-0000-1000-8000-00805f9b34fb";
                    break;
                // An 8-digit value fills the whole first group: "1234ABCD" becomes
                // "1234ABCD-0000-1000-8000-00805f9b34fb".
                case 8:
                    uuid += "-0000-1000-8000-00805f9b34fb";
                    break;
                default:
                    // Any other length except 36 is rejected here; a 36-character string that is
                    // not dashed hex still fails below with a FormatException.
                    if (uuid.Length != 36)
                    {
                        throw new InvalidOperationException("Could not parse bluetooth UUID '" + uuid + "': The UUID is not 16, 32 or 128 bits.");
                    }
                    break;
            }

            // Format "D" requires 32 hex digits grouped 8-4-4-4-12 with hyphens.
            return Guid.ParseExact(uuid, "D");
        }

		/// <summary>
		/// Colons are stripped, each pair of hex characters becomes one byte, and the bytes are
		/// copied into a zeroed 16-byte array from index 10. A null address throws on Replace.
		/// </summary>
		public static Guid ParseAndroidUniveralUniqueIdentifier(string address)
        {
            byte[] b = new byte[16];
            string macWithoutColons = address.Replace(":", "");
            // With "AA:BB:CC:DD:EE:FF" the six bytes land at indices 10 to 15; the Guid
            // constructor keeps bytes 8 to 15 in order, so the result prints as
            // 00000000-0000-0000-0000-aabbccddeeff. More than six bytes do not fit after index 10
            // and CopyTo throws, and an odd digit count makes Substring throw on the last
            // character.
            Enumerable.Range(0, macWithoutColons.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(macWithoutColons.Substring(x, 2), 16)).ToArray().CopyTo(b, 10);
            return new Guid(b);
        }
    }

    //================================================================
    public class BluetoothIOException : Exception
    {
        private BluetoothError Error { get; }

        public BluetoothIOException(BluetoothError err)
        {
            Error = err;
        }
    }
}
