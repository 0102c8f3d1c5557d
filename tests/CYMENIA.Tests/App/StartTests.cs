using Xunit;

namespace CYMENIA.Tests.App
{
    public class StartTests
    {
        [Fact]
        public void FirstRunShowsTheFirstPageThenTheSetupSteps()
        {
            using (var app = new HostApp())
            {
                var screens = app.Run("wait 2", "tap 5", "wait 1");

                Assert.Contains("[StartPage]", screens[0]);
                Assert.Contains("Create athlete profile", screens[1]);
                Assert.Contains("button \"NEXT\"", screens[1]);
                Assert.Contains("== Summit Cloud ==", screens[3]);
                Assert.DoesNotContain("! ", app.Errors);
            }
        }
    }
}
