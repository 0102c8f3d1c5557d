#if __ANDROID__
using Android.OS;
#elif __IOS__
#elif NETFX_CORE
#endif
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using OxyPlot;
using CYMENIA.Common.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace CYMENIA
{
    /// <summary>
    /// Loads embedded resources such as images, sounds and databases
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This class is not overly complex at this point.")]
    public static class ResourceHelper
    {
        #region enum ResourceType
        public enum ResourceType
        {
            Image,
            Sound,
            Database
        }
        #endregion

        static readonly Dictionary<string, byte[]> loadedResources = new Dictionary<string, byte[]>();
        static readonly Dictionary<string, PortableDocumentImage> loadedImages = new Dictionary<string, PortableDocumentImage>();

        public static Stream LoadResourceStream(ResourceType type, string resourceName)
        {
            var path = GetResourcePath(type, resourceName);

            return LoadResourceStream(path);
        }

        public static Stream LoadResourceStream(string path) {
            var stream = typeof(ResourceHelper).GetTypeInfo().Assembly.GetManifestResourceStream(path);

            if(stream == null)
                Log.Warning("failed to load resource " + path);

            return stream;
        }

        public static byte[] LoadResource(ResourceType type, string resourceName)
        {
            var path = GetResourcePath(type, resourceName);
            if (loadedResources.ContainsKey(path))
                return loadedResources[path];

            byte[] data = null;

            using (var stream = LoadResourceStream(path))
            {
                if (stream != null)
                {
                    var length = stream.Length;
                    data = new byte[length];
                    stream.Read(data, 0, (int)length);
                    loadedResources.Add(path, data);
                }
            }

            return data;
        }

        /// <summary>
        /// Loads an image contained as an embedded resource.
        /// </summary>
        /// <returns>The image.</returns>
        /// <param name="resourceName">Resource name which can be obtained from the resource_list.json.</param>
        public static PortableDocumentImage LoadImage(string resourceName)
        {
#if FULLSUITE
            if (loadedImages.ContainsKey(resourceName))
                return loadedImages[resourceName];

            var image = default(PortableDocumentImage);
            var data = LoadResource(ResourceType.Image, resourceName);

            if (data != null)
            {
                image = PortableDocumentImage.FromBytes(data);
                loadedImages.Add(resourceName, image);
            }

            return image;
#else
            return null;
#endif
        }

        static string GetResourcePath(ResourceType type, string resourceName)
        {
            var basePath = "CYMENIA.Resources";
            switch (type)
            {
                case ResourceType.Image:
                    basePath += ".Images";
                    break;
                case ResourceType.Sound:
                    basePath += ".Sounds";
                    break;
                case ResourceType.Database:
                    basePath += ".Databases";
                    break;
            }

            return basePath + "." + resourceName;
        }
    }
}
