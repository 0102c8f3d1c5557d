/*
 * Assembles a SQL string from a select clause plus filter fragments, joining the non-blank
 * fragments with AND.
 */
using System.Collections.Generic;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    public class SQLBuilder
    {
        private string _select;
        private List<string> _where;
        public SQLBuilder(string selectClause = "")
        {
            _select = selectClause;
            _where = new List<string>();
        }

        /// <summary>
        /// Returns the builder so calls can be chained. Blank fragments are accepted here and
        /// dropped in Create.
        /// </summary>
        public SQLBuilder Where(string clause)
        {
            _where.Add(clause);
            return this;
        }

        /// <summary>
        /// An empty select gives an empty string. Fragments "", "A = 1" and "B = 2" give "select …
        /// WHERE A = 1 AND B = 2".
        /// </summary>
        public string Create()
        {
            if (string.IsNullOrEmpty(_select))
                return string.Empty;

            string command = _select;

            string where = "";
            for (int i = 0; i < _where.Count; i++)
            {
                string clause = _where[i];
                if (!string.IsNullOrWhiteSpace(clause))
                {
                    if (!string.IsNullOrWhiteSpace(where))
                    {
                        where += " AND ";
                    }

                    where += clause;
                }
            }

            if (!string.IsNullOrEmpty(where))
            {
                command += " WHERE " + where;
            }

            return command;
        }
    }
}
