/*
 * Pairs a session mark type with a label; the constructor sets both, and either can be changed
 * later.
 */
using System;

namespace CYMENIA.Data.SessionMarks
{
    public class SessionMarksItemConfiguration
    {
        public SessionMarksItemConfiguration(SessionMarkType type, string label) 
        { 
            Type = type;
            Label = label;
        }

        public SessionMarkType Type { get; set; }
        public string Label { get; set; }
    }
}
