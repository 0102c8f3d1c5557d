using System.Collections.Generic;
using System.Net.Http;

namespace CYMENIA.Common.Diagnostics
{
    /// <summary>
    /// The parts of a multipart/mixed upload.
    /// </summary>
    public class MixedContentList : List<HttpContent>
    {
    }
}
