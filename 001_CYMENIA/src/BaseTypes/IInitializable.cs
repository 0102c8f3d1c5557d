/*
 * Contract for objects initialized asynchronously, with a completion flag.
 */
using System.Threading.Tasks;

namespace CYMENIA.BaseTypes
{
    public interface IInitializable
    {
        bool Initialized { get; }

        Task InitializeAsync();
    }
}
