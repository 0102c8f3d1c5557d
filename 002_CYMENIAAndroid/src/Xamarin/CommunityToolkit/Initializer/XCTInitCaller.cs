/*
 * Exposes one method that calls Helpers.XCT.Init.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit() => Helpers.XCT.Init ();
	}
}
