// Stand-in for Xamarin.Essentials Browser and Launcher: the URL is printed as "[browser] URL".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Both classes print the address, whereas Xamarin.Essentials opens it in an app.
    /// </summary>
    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Console.WriteLine("[browser] " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri)
                return Task.FromResult(false);
            Console.WriteLine("[browser] " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }
}
