/*
 * Holds the configured session mark items in a list that is created by the constructor and cannot
 * be replaced.
 */
using System.Collections.Generic;
using CYMENIA.Data.SessionMarks;

namespace CYMENIA.Data.SessionMarks
{
    public class SessionMarksConfiguration
    {
        public SessionMarksConfiguration()
        {
            Items = new List<SessionMarksItemConfiguration>();
        }

        public List<SessionMarksItemConfiguration> Items { get; }
    }
}
