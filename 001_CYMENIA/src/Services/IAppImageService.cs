/*
 * Loads an image from a stream, with optional maximum width and height.
 */
using System.IO;
using System.Threading.Tasks;

namespace CYMENIA.Services
{
    public interface IAppImageService
    {
        Task<IAppImage> LoadAsync(Stream source, int? maxWidth, int? maxHeight);
    }
}
