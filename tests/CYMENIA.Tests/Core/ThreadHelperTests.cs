using System;
using System.Threading.Tasks;
using CYMENIA.Threading;
using Xunit;

namespace CYMENIA.Tests.Core
{
    public class ThreadHelperTests
    {
        /// <summary>The devices' command waits: a task that fails before the time limit is a failure, not a success.</summary>
        [Fact]
        public async Task TimeoutAfterReportsATaskThatFaultsBeforeTheDelayAsAFailure()
        {
            var task = Task.Run<int>(async () =>
            {
                await Task.Delay(50);
                throw new InvalidOperationException("write failed");
            });

            Assert.Equal(TaskResponse.Failure, await task.TimeoutAfter(TimeSpan.FromSeconds(5)));
        }
    }
}
