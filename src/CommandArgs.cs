using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CopyDb
{
    /// <summary>
    /// CommandArgs
    /// </summary>
    public class CommandArgs : Dictionary<string,NVP>
    {
        /// <summary>
        /// CommandArgs Constructor
        /// </summary>
        /// <param name="args">string[]</param>
        public CommandArgs(String[] args)
        {
            // Arguments take the form "/NAME:value" or "NAME=value". Anything else, including a
            // bare "/NAME", splits into a part count other than 2 and is dropped.
            int index = 0;
            while (index < args.Length)
            {
                string arg = args[index];
                index++;
                String[] pair = null;
                if (arg.StartsWith("/"))
                {
                    arg = arg.Substring(1);
                    pair = arg.Split(new char[] { ':' });

                    // Only the first ':' separates name from value, so a value that contains
                    // colons survives. For example, "/PATHIBD:C:\data" becomes PATHIBD and
                    // "C:\data".
                    if (pair.Length > 2)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 1; i < pair.Length; i++)
                        {
                            sb.Append(pair[i]);
                            if (i <(pair.Length-1)) sb.Append(":");
                        }

                        pair = new String[] { pair[0], sb.ToString().Trim() };
                    }
                }
                else
                {
                    pair = arg.Split(new char[] { '=' });
                }

                if (2 != pair.Length) continue;

                // Keys are stored upper-cased, and the first occurrence of a name wins. NVP keeps
                // the name as typed.
                if (ContainsKey(pair[0].ToUpper())) continue;

                Add(pair[0].ToUpper(), new NVP(pair[0], pair[1]));
            }
        }
        /// <summary>
        /// Contains and Get look the name up exactly as given, so callers must pass it upper-cased.
        /// </summary>
        public bool Contains(string name)
        {
            return ContainsKey(name);
        }

        /// <summary>
        /// HasCommandLineItems returns true if all the items in commanLine exist on the command line.
        /// </summary>
        /// <param name="commandList">string</param>
        /// <returns>bool</returns>
        public bool Has(string commandList)
        {
            //AllCommands must exist in the command line
            commandList = commandList.ToUpper();
            // Names must be upper-case-insensitive and comma-separated with no spaces. "PATHIBD,
            // MODE" would look up " MODE" and fail.
            String[] strAllCommands = commandList.Split(new char[] { ',' });
            if (0 == strAllCommands.Length) return false;

            foreach (string commandName in strAllCommands)
            {
                if (!ContainsKey(commandName)) return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieve command args item as type T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">string</param>
        /// <returns>T</returns>
        public T Get<T>(string name)
        {
            T value = default(T);

            try
            {
                // A missing name or an unconvertible value gives default(T). For example, PORT
                // "abc" gives 0 and a missing ROWCOUNTSONLY gives false.
                value = (T)Convert.ChangeType(this[name].Value, typeof(T));
            }
            catch
            {
                value = default(T);
            }
            return value;
        }
        /// <summary>
        /// Retrieve command args item as type T coalescing to the coalesce parameter
        /// if the name does not exist or of the type T cannot be read.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">string</param>
        /// <returns>T</returns>
        public T Coalesce<T>(string name, T coalesce)
        {
            T value = default(T);

            try
            {
                // The fallback is used when the name is absent or its value cannot be converted.
                if (!Contains(name))
                    value = coalesce;
                else
                    value = (T)Convert.ChangeType(this[name].Value, typeof(T));
            }
            catch
            {
                value = coalesce;
            }
            return value;
        }

        /// <summary>
        /// Coalesce to T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public T Coalesce<T>(string name)
        {
            T value = default(T);

            try
            {
                value = (T)Convert.ChangeType(this[name].Value, typeof(T));
            }
            catch
            {
                value = default(T);
            }
            return value;
        }
    }
} // namespace CopyDb
