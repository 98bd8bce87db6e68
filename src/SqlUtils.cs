/*
 * Builds pieces of MySQL SQL text and opens connections. It assembles a connection string and
 * opens a pooled connection. It turns string or int collections into parenthesised IN lists and
 * makes quoted string literals. String values pass through SqlString, which doubles quotes and
 * backslashes, while int values and CreateInClauseInt output are appended bare. The deduplicating
 * overloads gather values as Hashtable keys, so their output follows the table's key order rather
 * than the input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Collections;
using MySql.Data.MySqlClient;

namespace CopyDb
{
    public class SqlUtils
    {
        /// <summary>
        /// Read each time CreateMySqlConnection builds a string, so a change here affects only
        /// connections opened afterwards.
        /// </summary>
        public static int COMMAND_TIMEOUT = 300;
        public static int MIN_POOL_SIZE = 10;
        public static int MAX_POOL_SIZE = 100;

        /// <summary>
        /// Returns a connection that is already open, and the caller owns it. Disposing it hands it
        /// back to the pool, since pooling is switched on. Each argument is inserted into the
        /// connection string exactly as given.
        /// </summary>
        public static MySqlConnection CreateMySqlConnection(string datasource, string port, string database, string username, string password)
        {
            try
            {
                string connstring = null;

                StringBuilder sb = new StringBuilder();
                sb.Append("server=").Append(datasource).Append("; ");
                sb.Append("port=").Append(port).Append("; ");
                sb.Append("user id=").Append(username).Append("; ");
                sb.Append("password=").Append(password).Append("; ");
                sb.Append("database=").Append(database).Append("; ");
                sb.Append("SslMode=").Append("None").Append("; ");
                sb.Append("pooling=").Append("true").Append(";");
                sb.Append("allow user variables=").Append("true").Append("; ");
                sb.Append("default command timeout=").Append(COMMAND_TIMEOUT).Append("; ");
                sb.Append("connect timeout=").Append("300").Append(" ");
                connstring = sb.ToString();

                MySqlConnection conn = new MySqlConnection(connstring);
                // Opening here makes connection failures surface from this call. Errors such as
                // MySqlException pass straight through, because the catch below matches only
                // SqlException.
                conn.Open();
                return conn;
            }
            catch (SqlException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Duplicates are dropped through the Hashtable, so ["a","O'B","a"] gives ('a','O''B') in
        /// hashtable order. An empty list gives "()". A null element throws at ContainsKey, and a
        /// non-string element throws when the loop casts it.
        /// </summary>
        public static string CreateInClause(ArrayList list)
        {
            StringBuilder sb = new StringBuilder();
            Hashtable ht = new Hashtable();
            foreach (String s in list)
                if (!ht.ContainsKey(s))
                    ht.Add(s, s);
            list = new ArrayList(ht.Keys);
            sb.Append("(");
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append("'").Append(SqlString((string)list[i])).Append("'");
                if (i < list.Count - 1)
                    sb.Append(",");
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Does the same as the ArrayList overload for a typed list. It dedupes through Hashtable
        /// keys, escapes each value and quotes it, and returns "()" when the list is empty.
        /// </summary>
        public static string CreateInClause(System.Collections.Generic.List<string> list)
        {
            StringBuilder sb = new StringBuilder();
            Hashtable ht = new Hashtable();
            foreach (String s in list)
                if (!ht.ContainsKey(s))
                    ht.Add(s, s);
            ArrayList ar = new ArrayList(ht.Keys);
            sb.Append("(");
            for (int i = 0; i < ar.Count; i++)
            {
                sb.Append("'").Append(SqlString((string)ar[i])).Append("'");
                if (i < ar.Count - 1)
                    sb.Append(",");
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// The strings are appended without quotes or escaping, so each one must already be a valid
        /// numeric literal. For example, ["3","5","3"] becomes (3,5) or (5,3).
        /// </summary>
        public static string CreateInClauseInt(List<string> list)
        {
            ArrayList ar = new ArrayList();
            StringBuilder sb = new StringBuilder();
            Hashtable ht = new Hashtable();
            foreach (String s in list)
                if (!ht.ContainsKey(s))
                    ht.Add(s, s);
            ar = new ArrayList(ht.Keys);
            sb.Append("(");
            for (int i = 0; i < ar.Count; i++)
            {
                sb.Append((string)ar[i]);
                if (i < ar.Count - 1)
                    sb.Append(",");
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Boxed ints as Hashtable keys compare by value, so [7,7,2] collapses to two entries,
        /// ordered by the table.
        /// </summary>
        public static string CreateInClauseInt(List<int> list)
        {
            ArrayList ar = new ArrayList();
            StringBuilder sb = new StringBuilder();
            Hashtable ht = new Hashtable();
            foreach (int s in list)
                if (!ht.ContainsKey(s))
                    ht.Add(s, s);
            ar = new ArrayList(ht.Keys);
            sb.Append("(");
            for (int i = 0; i < ar.Count; i++)
            {
                sb.Append((int)ar[i]);
                if (i < ar.Count - 1)
                    sb.Append(",");
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Unlike CreateInClauseInt, this overload keeps duplicates and input order, so [1,2,2]
        /// gives (1,2,2).
        /// </summary>
        public static string CreateInClause(System.Collections.Generic.List<int> list)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i].ToString());
                if (i < list.Count - 1)
                    sb.Append(",");
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Each single quote and each backslash is doubled, so O'Brien becomes O''Brien and C:\ becomes
        /// C:\\. Surrounding quotes are not added, and a null value throws.
        /// </summary>
        public static string SqlString(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                sb.Append(ch);
                // MySQL reads a backslash in a literal as an escape, so it is doubled too.
                if (ch == '\'' || ch == '\\')
                    sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wraps the escaped text in single quotes, so O'Brien becomes 'O''Brien'. A null value
        /// throws inside SqlString.
        /// </summary>
        public static string ToSqlString(string value)
        {
            StringBuilder sb = new StringBuilder();
            return sb.Append("'").Append(SqlString(value)).Append("'").ToString();
        }
    }
}
