/*
 * Holds the settings that PerformImport reads from the command line and passes to every later
 * step, and prints them one per line so the user can check them before any database work starts.
 */
using System;

namespace CopyDb
{
    /// <summary>
    /// Copy Database Configuration Object
    /// </summary>
    public class Config 
    {

        public string Server { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string PathSchemaFileName { get; set; }
        public string PathIbd { get; set; }
        public string Mode { get; set; }
        public string DatabaseDirectory { get; set; }

        /// <summary>
        /// Set only when CONVERTCHARSETCOLLATION is given, from the part of its value before '@';
        /// otherwise it stays null.
        /// </summary>
        public string CharacterSet { get; set; }

        /// <summary>
        /// Null when CONVERTCHARSETCOLLATION is absent or its value has no '@'.
        /// </summary>
        public string Collation { get; set; }

        /// <summary>
        /// Prints configuration to console window.
        /// </summary>
        public void Display()
        {
            System.Console.WriteLine(string.Format("SERVER:{0}", Server));
            System.Console.WriteLine(string.Format("PORT:{0}", Port));
            System.Console.WriteLine(string.Format("DATABASE:{0}", Database));
            System.Console.WriteLine(string.Format("USER:{0}", User));
            // A set password prints as eight asterisks and an unset one as an empty value, so the
            // real password never reaches the console.
            System.Console.WriteLine(string.Format("PASSWORD:{0}", null == Password ? null : "********"));
            System.Console.WriteLine(string.Format("PATHSCHEMAFILE:{0}", PathSchemaFileName));
            System.Console.WriteLine(string.Format("PATHIBD:{0}", PathIbd));
            System.Console.WriteLine(string.Format("MODE:{0}", Mode));
            System.Console.WriteLine(string.Format("DATABASEDIRECTORY:{0}", DatabaseDirectory));
            System.Console.WriteLine(string.Format("CHARACTERSET:{0}", CharacterSet));
            System.Console.WriteLine(string.Format("COLLATION:{0}", Collation));

        }
    }
}
