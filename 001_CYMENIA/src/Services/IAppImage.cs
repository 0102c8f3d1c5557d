/*
 * Disposable decoded image with a size, exportable as a PNG stream.
 */
using System;
using System.IO;

namespace CYMENIA.Services
{
    public interface IAppImage : IDisposable
    {
        int Width { get; }
        int Height { get; }

        Stream AsPngStream();
    }
}
