/*
 * Builds PDF documents and images for the PDF layer. Images from an embedded resource or a stream
 * are decoded with SkiaSharp and split into an RGB byte plane and an optional alpha plane.
 */
using System.IO;
using System.Reflection;
using OxyPlot;
using SkiaSharp;
using CYMENIA.OxyPlot.PDF;
using CYMENIA.PDF;

namespace CYMENIA.Android.Services
{
    class AndroidPdfFactory : IPdfFactory
    {
        protected readonly Assembly _resourceAssembly;
        protected readonly string _resourceRootPath;

        public AndroidPdfFactory(Assembly resourceAssembly, string resourceRootPath)
        {
            _resourceAssembly = resourceAssembly;
            _resourceRootPath = resourceRootPath;
        }

        public IPdfDocument CreateDocument(string name)
        {
            return new DefaultPdfDocument(this, name);
        }

        public IPdfImage CreateImageFromResource(string resourceName)
        {
            // The root path is joined with no separator added, so it has to end in whatever
            // separates resource names.
            string resource = _resourceRootPath + resourceName;

            using (Stream stream = _resourceAssembly.GetManifestResourceStream(resource))
            {
                return CreateImageFromStream(resourceName, stream);
            }
        }

        public IPdfImage CreateImageFromStream(string name, Stream stream)
        {
            var bitmap = SKBitmap.Decode(stream);

            // Each pixel takes three bytes for RGB plus one alpha byte in its own array. Example:
            // a 2x2 bitmap gives 12 RGB bytes and 4 alpha bytes, both in row-major order.
            byte[] data = new byte[bitmap.Width * bitmap.Height * 3];
            byte[] alphaData = new byte[bitmap.Width * bitmap.Height];

            int dataIndex = 0;
            int alphaIndex = 0;
            bool hasAlpha = false;

            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);
                    alphaData[alphaIndex++] = pixel.Alpha;

                    data[dataIndex++] = pixel.Red;
                    data[dataIndex++] = pixel.Green;
                    data[dataIndex++] = pixel.Blue;

                    // The alpha plane is kept only if at least one pixel is not fully opaque.
                    if (pixel.Alpha != byte.MaxValue)
                    {
                        hasAlpha = true;
                    }
                }
            }

            // Eight bits per component in DeviceRGB. A fully opaque image is written with no alpha
            // plane.
            var image = new PortableDocumentImage(bitmap.Width, bitmap.Height, 8, data, hasAlpha ? alphaData : null, true, ColorSpace.DeviceRGB);
            return new DefaultPdfImage(name, image);
        }
    }
}
