using System.Threading.Tasks;

namespace CYMENIA.Util
{
    /// <summary>
    /// Nothing to do, as an awaitable.
    /// </summary>
    public static class NoOp
    {
        public static Task Task() => System.Threading.Tasks.Task.CompletedTask;
    }
}
