/*
 * Carries no message or data; catching its type is the whole signal.
 */
using System;

namespace CYMENIA.Cloud
{
    public class CloudLoginRequiredException : Exception
    {
        public CloudLoginRequiredException()
        {
        }
    }
}
