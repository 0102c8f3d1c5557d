// XAML is compiled (XamlC) for the whole assembly, so it is checked at build time.
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
