/*
 * Reads and writes single objects as JSON files with Newtonsoft.Json and logs any failure. The
 * static constructor installs process-wide serializer defaults. Every serializer built here with
 * CreateDefault starts from those defaults: DeserializeAsync can add caller settings on top, while
 * SerializeAsync always uses the defaults alone, so written objects carry type names. Reading is
 * limited by LocalTypesBinder. Both methods do their file work synchronously and return a task
 * that has already completed.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Data.DataAccess.Local.JSON
{
    internal static class JSONFileStorage
    {
        /// <summary>
        /// Sets process-wide defaults that every CreateDefault serializer starts from: enums as
        /// camel-case strings, non-public default constructors allowed, and type names written and
        /// read, with reading limited to the types accepted by LocalTypesBinder.
        /// </summary>
        static JSONFileStorage()
        {
            // This assignment affects all code in the process that uses JsonConvert defaults. It
            // takes effect the first time this class is used, and the lambda builds a fresh
            // settings object each time defaults are requested.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings() 
                { 
                    Converters = { new StringEnumConverter() {NamingStrategy = new CamelCaseNamingStrategy() } }, 
                    ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor, 
                    TypeNameHandling =  TypeNameHandling.All,
                    SerializationBinder = new LocalTypesBinder()
                };
        }

        /// <summary>
        /// Resolves type names read from a file only to application types, generic collections,
        /// primitives, strings and enums.
        /// </summary>
        private sealed class LocalTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The base binder resolves the name first, and a failure there propagates
                // unchanged. The resolved type is then checked.
                Type type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                    throw new JsonSerializationException("Type '" + typeName + "' is not permitted in this file.");
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, so int[] and CYMENIA types' arrays
                // pass.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                // Every type argument of a closed generic is checked before the generic
                // definition. For example, List<SomeCYMENIAType> passes, and Dictionary<string,
                // Uri> fails on Uri.
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    foreach (Type argument in type.GetGenericArguments())
                        if (!IsAllowed(argument))
                            return false;
                    type = type.GetGenericTypeDefinition();
                }
                // typeof(Nullable<>) is the open definition, reached after the generic branch, so
                // Nullable<int> passes once int has been accepted.
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Nullable<>))
                    return true;
                string ns = type.Namespace ?? string.Empty;
                // The check is by namespace only, so any type in these namespaces or under
                // "CYMENIA." is accepted, including nested types, which report their outer
                // namespace.
                return ns == "System.Collections.Generic" || ns == "System.Collections.ObjectModel"
                    || ns == "CYMENIA" || ns.StartsWith("CYMENIA.", StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Deserializes the file into a new object using Newtonsoft.Json JSON.NET deserialization.
        /// </summary>
        public static async Task<T> DeserializeAsync<T>(string filePath, bool throwErrors = false, JsonSerializerSettings settings = null) where T : class, new()
        {
            // The null check is outside the try, so it is never logged and ignores throwErrors.
            // Since the method is async, the exception lands in the returned task.
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            T result = null;
            string typeName = typeof(T).Name;

            try
            {
                // A missing file returns null with nothing logged.
                if (File.Exists(filePath))
                {
                  using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // An empty file is logged as a warning and returns null. Creating a
                        // replacement object is left to callers such as the providers.
                        if( fileStream.Length > 0 )
                        {
                            using (var reader = new JsonTextReader(new StreamReader(fileStream)))
                            {
                                // CreateDefault applies JsonConvert.DefaultSettings first and then
                                // any given settings; with null, only the defaults are used. A
                                // file that holds the JSON literal null also yields null.
                                result = JsonSerializer.CreateDefault(settings).Deserialize<T>(reader);
                            }
                        }
                        else
                        {
                            Log.Warning(typeName + ": can not deserialize an empty file; a new '" + typeName + "' will be created and serialized");
                        }
                    }
                }
            }
            catch(Exception err)
            {
                Log.Error(typeName + ": failed to deserialize ; \"" + err.Message + "\"", err);
                // Capture().Throw() rethrows with the original stack trace. Without throwErrors,
                // the error is only logged and null is returned.
                if (throwErrors)
                {
                    ExceptionDispatchInfo.Capture(err).Throw();
                }
            }

            await Task.FromResult(true);
            return result;
        }

        /// <summary>
        /// Serializes the file to JSON into using Newtonsoft.Json JSON.NET serialization.
        /// </summary>
        public static async Task SerializeAsync<T>(string filePath, T @object, bool throwErrors = false)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            string typeName = typeof(T).Name;

            try
            {
                // FileMode.Create truncates an existing file before anything is written.
                using (var fileStream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (var writer = new JsonTextWriter(new StreamWriter(fileStream)))
                    {
                        // No settings can be passed, so type names are written under the default
                        // TypeNameHandling.All. The writer flushes when it is disposed, before the
                        // file stream closes.
                        JsonSerializer.CreateDefault().Serialize(writer, @object);
                    }
                }
            }
            catch (Exception err)
            {
                Log.Error(typeName + ": failed to serialize ; \"" + err.Message + "\"", err);
                // Serialization errors are logged and then always rethrown with the original stack
                // trace.
                ExceptionDispatchInfo.Capture(err).Throw();
            }
            await Task.FromResult(true);
        }
    }
}
