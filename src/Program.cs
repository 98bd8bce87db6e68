/*
 * Copies a MySQL database table by table from InnoDB .ibd files, guided by a schema dump, or
 * instead converts the character set and collation of its tables. PerformImport parses the
 * arguments into CommandArgs and a Config, reads the dump into Schemas ordered so that referenced
 * tables come first, opens one MySqlConnection and prints row counts; that single connection is
 * handed to every later step. The run then stops, converts every table, or checks that each
 * table's .ibd file exists and, unless MODE is TEST, rebuilds each table in its own transaction:
 * drop, create without foreign keys, discard tablespace, copy the file, import tablespace,
 * convert, add foreign keys.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace CopyDb
{
    class Program
    {
        /// <summary>
        /// Any single argument prints the usage text, even a valid one such as /SERVER:host; with
        /// no arguments the run continues and stops at the required-parameter check.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length == 1)
            {
                // Doubled braces in the format string print as literal braces, so the output shows
                // /SERVER:{server}.
                System.Console.WriteLine(string.Format("USAGE: COPYDB /SERVER:{{server}} /PORT:{{port}} /ROWCOUNTSONLY:{{true|false}} /CONVERTCHARSETCOLLATION:{{charset@collation}} /DATABASE:{{databasename}} /USER:{{username}} /PASSWORD:{{password}} /PATHSCHEMAFILE:{{pathschemafilename}} /PATHIBD:{{pathibdfiles}} /MODE:{{LIVE|TEST}} /DATABASEDIRECTORY:{{path}}"));
                return;
            }

            PerformImport(args);
        }

        public static void PerformImport(String[] args)
        {
            // Each "/NAME:value" argument becomes an entry keyed by the upper-cased name; text
            // after the first colon is kept whole, so /PATHIBD:C:\ibd yields C:\ibd. A later
            // argument with the same name is ignored.
            CommandArgs commandArgs = new CommandArgs(args);
            Console.WriteLine("*********** C O N F I G ***********");
            // The config is built and shown before the required check, so absent values appear in
            // the listing as empty text and PORT as 0, the default Get returns for a missing or
            // non-numeric value.
            Config config = GetConfig(commandArgs);
            config.Display();

            // Only the connection and schema-file settings are required here; PATHIBD, MODE and
            // DATABASEDIRECTORY are checked later, once the run has passed the row-count and
            // conversion branches.
            if (!commandArgs.Has("SERVER,PORT,DATABASE,USER,PASSWORD,PATHSCHEMAFILE"))
            {
                Console.WriteLine(String.Format("One or more required parameters are missing.  SERVER,PORT,DATABASE,USER,PASSWORD,PATHSCHEMAFILE"));
                return;
            }

            // A null result means reading or parsing the schema file threw, for example because
            // the file does not exist.
            Schemas schemas = GetSchemas(config);
            if (null == schemas)
            {
                Console.WriteLine(String.Format("Unable to read schemas"));
                return;
            }
            Console.WriteLine("*********** S C H E M A ***********");
            schemas.Display();

            Console.WriteLine("*********** V E R I F Y I N G  D A T A B A S E  ***********");

            MySqlConnection sqlConnection = null;
            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(config.Server, config.Port.ToString(), config.Database, config.User, config.Password);
            }
            catch (Exception exception)
            {
                Console.WriteLine(String.Format("Encountered Exception: {0}", exception.ToString()));
                return;
            }
            if (!sqlConnection.State.Equals(ConnectionState.Open))
            {
                Console.WriteLine(String.Format("Unable to connect to databse {0}", config.Database));
                return;
            }
            Console.WriteLine("Database connection verified.");

            // Get table row counts
            GetTableRowCounts(schemas, config, sqlConnection);

            // The value is converted with Convert.ChangeType, so "true" or "TRUE" stops here,
            // while "yes" fails conversion, reads as false, and the run goes on.
            if (commandArgs.Has("ROWCOUNTSONLY") && commandArgs.Get<bool>("ROWCOUNTSONLY").Equals(true))
            {
                Console.WriteLine("Exiting because ROWCOUNTSONLY is set to True.");
                return;
            }

            // This branch runs instead of the .ibd import and does not need PATHIBD, MODE or
            // DATABASEDIRECTORY; row counts are printed again afterwards so they can be compared
            // with the counts printed before conversion.
            if (commandArgs.Has("CONVERTCHARSETCOLLATION"))
            {
                Console.WriteLine("**WARNING** This is a destructive event.  This process will convert tables in {0}", config.Database);
                Console.WriteLine("Please review settings.  Proceed Y/N?");
                String proceed = Console.ReadLine();
                // ReadLine returns null when input is closed, which counts as a refusal; only Y or
                // YES, in any letter case, lets the conversion run.
                if (null == proceed || (!proceed.ToUpper().Equals("Y") && !proceed.ToUpper().Equals("YES")))
                {
                    Console.WriteLine("Cancelled");
                    return;
                }

                ConvertSchema(schemas, config, sqlConnection);
                GetTableRowCounts(schemas, config, sqlConnection);
                Console.WriteLine("Done.");
                // Waits for Enter before the program ends.
                Console.ReadLine();
                return;
            }

            if (!commandArgs.Has("PATHIBD,MODE,DATABASEDIRECTORY"))
            {
                Console.WriteLine(String.Format("One or more required parameters are missing."));
                return;
            }

            Console.WriteLine("*********** V E R I F Y I N G  I D B F I L E S  ***********");

            // Every table's file is checked before anything is dropped, so one absent .ibd file
            // stops the run with the database untouched.
            if (!VerifyIbdFiles(schemas, config))
            {
                Console.WriteLine("Unable to verify IDBFiles");
                return;
            }

            // MODE is compared without regard to case; any value other than TEST, such as LIVE,
            // goes on to the confirmation prompt.
            if (config.Mode.ToUpper().Equals("TEST"))
            {
                Console.WriteLine("Mode is TEST.");
                sqlConnection.Close();
                sqlConnection.Dispose();
                return;
            }

            Console.WriteLine("**WARNING** This is a destructive event.  This process will drop tables in {0}", config.Database);
            Console.WriteLine("Please review settings.  Proceed Y/N?");
            String confirm = Console.ReadLine();
            if (null == confirm || ( !confirm.ToUpper().Equals("Y") && !confirm.ToUpper().Equals("YES")) )
            {
                Console.WriteLine("Cancelled");
                return;
            }

            Console.WriteLine("*********** I M P O R T  ***********");

            // Tables are imported in the order OrderSchemas produced; ImportTable catches its own
            // exceptions, so a failing table is reported and the loop continues with the next one.
            foreach (Schema schema in schemas)
            {
                ImportTable(schema, config, sqlConnection);
            }
            sqlConnection.Close();
            sqlConnection.Dispose();
            Console.WriteLine("Done.");

        } // PerformImport

        /// <summary>
        /// Foreign key checks are switched off for the session before the first ALTER and switched
        /// back on after the last table. An exception leaves the loop, so tables after the failing
        /// one are not converted.
        /// </summary>
        private static void ConvertSchema(Schemas schemas, Config config, MySqlConnection sqlConnection)
        {
            MySqlCommand sqlCommand = null;
            String strTurnOnFk = "SET foreign_key_checks =1;";
            try
            {
                String strTurnOffFk = "SET foreign_key_checks =0;";
                Console.WriteLine(String.Format("{0}", strTurnOffFk));
                sqlCommand = new MySqlCommand(strTurnOffFk, sqlConnection);
                sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();


                foreach (Schema schema in schemas)
                {
                    StringBuilder sb = new StringBuilder();
                    // With /CONVERTCHARSETCOLLATION:utf8mb4@utf8mb4_unicode_ci and table orders,
                    // the statement reads ALTER TABLE `orders` CONVERT TO CHARACTER SET 'utf8mb4'
                    // COLLATE 'utf8mb4_unicode_ci' ;
                    sb.Append("ALTER TABLE ").Append(QuoteName(schema.TableName)).Append(" CONVERT TO CHARACTER SET ").Append(QuoteString(config.CharacterSet)).Append(" COLLATE ").Append(QuoteString(config.Collation)).Append(" ;");
                    String strSql = sb.ToString();
                    System.Console.WriteLine(string.Format("{0}", strSql));

                    sqlCommand = new MySqlCommand(strSql, sqlConnection);
                    sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();

                    // Verify charset and collation has been updated.
                    if (!VerifyCharSetCollation(schema.TableName, config, sqlConnection))
                    {
                        // A failed verification is only reported; the loop goes on with the next
                        // table.
                        Console.WriteLine(string.Format("FAILED to change character set / collation on table {0}", schema.TableName));
                    }
                    else
                        Console.WriteLine(string.Format("VERIFIED"));
                }

                // Reset foreing key checks to 1
                System.Console.WriteLine(string.Format("{0}", strTurnOnFk));
                Console.WriteLine("");
                sqlCommand = new MySqlCommand(strTurnOnFk, sqlConnection);
                sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

            }
            catch (System.Exception exception)
            {
                if (null != sqlCommand)
                {
                    sqlCommand.Dispose();
                    sqlCommand = null;
                }
                System.Console.WriteLine("Exception converting character set :{0}", exception.ToString());
            }
        }

        /// <summary>
        /// Returns true only when every varchar column of the table reports the configured
        /// collation, compared without regard to case; char, text and other column types are not
        /// checked. Any exception prints a message and returns false.
        /// </summary>
        private static bool VerifyCharSetCollation(string tableName, Config config, MySqlConnection sqlConnection)
        {
            MySqlCommand sqlCommand = null;
            MySqlDataReader reader = null;
            bool ok = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SHOW FULL COLUMNS FROM ").Append(QuoteName(tableName)).Append(" ;");
                String strSql = sb.ToString();
                System.Console.WriteLine(string.Format("{0}", strSql));
                sqlCommand = new MySqlCommand(strSql, sqlConnection);
                sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();
                // SHOW FULL COLUMNS returns Field, Type and Collation as its first three columns,
                // which is why indexes 0, 1 and 2 are read.
                while (reader.Read())
                {
                    // Column Name
                    string colName = reader.IsDBNull(0) ? null : reader.GetString(0);
                    // Data Type
                    string dataType = reader.IsDBNull(1) ? null : reader.GetString(1).ToLower();
                    // Collation
                    string collation = reader.IsDBNull(2) ? null : reader.GetString(2).ToLower();
                    if (!dataType.StartsWith("varchar"))
                        continue;
                    // One mismatching column is enough to fail, but the loop still reads every
                    // row.
                    if (!collation.Equals(config.Collation.ToLower()))
                        ok = false;
                }
                reader.Close();
                reader.Dispose();
                sqlCommand.Dispose();
                sqlCommand = null;
                reader = null;
                return ok;
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Exception converting character set :{0}", exception.ToString());
                if (null != reader)
                {
                    reader.Close();
                    reader.Dispose();
                }
                if (null != sqlCommand)
                {
                    sqlCommand.Dispose();
                    sqlCommand = null;
                }
                return false;
            }

        }

        /// <summary>
        /// Prints one "table,count" line per table; an exception ends the loop, so tables after the
        /// failing one get no count.
        /// </summary>
        private static void GetTableRowCounts(Schemas schemas, Config config, MySqlConnection sqlConnection)
        {
            MySqlCommand sqlCommand = null;
            MySqlDataReader reader = null;
            try
            {
                foreach (Schema schema in schemas)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("SELECT COUNT(*) FROM ").Append(QuoteName(schema.TableName)).Append(" ;");
                    String strSql = sb.ToString();
                    sqlCommand = new MySqlCommand(strSql, sqlConnection);
                    sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                    reader = sqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        int rowCount = reader.GetInt32(0);
                        System.Console.WriteLine(string.Format("{0},{1}",
                        schema.TableName,
                        Utility.FormatNumber(rowCount, 0, false)));
                    }
                    reader.Close();
                    reader.Dispose();
                    sqlCommand.Dispose();
                    sqlCommand = null;
                    reader = null;
                } // foreach
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Exception:{0}", exception.ToString());
                if (null != reader)
                {
                    reader.Close();
                    reader.Dispose();
                }
                if (null != sqlCommand)
                {
                    sqlCommand.Dispose();
                    sqlCommand = null;
                }
            }
        }
        /// <summary>
        /// The steps follow InnoDB's tablespace import: the new table's own tablespace must be
        /// discarded before the copied file is put in its place, and IMPORT TABLESPACE then
        /// attaches that file to the table. Foreign keys are added last, once the data is in place.
        /// </summary>
        private static void ImportTable(Schema schema, Config config, MySqlConnection sqlConnection)
        {

            MySqlTransaction transaction = null;
            String readPath = null;
            String writePath = null;
            try
            {
                MySqlCommand sqlCommand = null;
                String strSqlCommand = null;
                StringBuilder sb = null;
                // For PathIbd D:\ibd and table orders, readPath is D:\ibd\orders.ibd and writePath
                // is orders.ibd inside DatabaseDirectory.
                readPath = Path.Combine(config.PathIbd, schema.TableName + Constants.IBD_EXTENSION);
                writePath = Path.Combine(config.DatabaseDirectory, schema.TableName + Constants.IBD_EXTENSION);
                transaction = sqlConnection.BeginTransaction(IsolationLevel.RepeatableRead, "");

                sb = new StringBuilder();
                sb.Append("DROP TABLE IF EXISTS ").Append(QuoteName(schema.TableName)).Append(";");
                strSqlCommand = sb.ToString();
                System.Console.WriteLine(string.Format("{0}", strSqlCommand));
                sqlCommand = new MySqlCommand(strSqlCommand, sqlConnection, transaction);
                sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                // The CREATE TABLE text is sent without its FOREIGN KEY lines. They are added
                // after the data is imported.
                strSqlCommand = Utility.ListToString(schema.SchemaLines, ' ');
                // Only the first schema line, the CREATE TABLE line, is printed, not the whole
                // statement.
                System.Console.WriteLine(string.Format("{0}", schema.SchemaLines[0]));
                sqlCommand = new MySqlCommand(strSqlCommand, sqlConnection, transaction);
                sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                sb = new StringBuilder();
                sb.Append("ALTER TABLE ").Append(QuoteName(schema.TableName)).Append(" DISCARD TABLESPACE;");
                strSqlCommand = sb.ToString();
                System.Console.WriteLine(string.Format("{0}", strSqlCommand));
                sqlCommand = new MySqlCommand(strSqlCommand, sqlConnection, transaction);
                sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                System.Console.WriteLine(string.Format("Copy file {0} -> {1}", readPath, writePath));
                // Overwrites any file already at writePath; an absent source file throws and sends
                // control to the rollback below.
                File.Copy(readPath, writePath, true);

                sb = new StringBuilder();
                sb.Append("ALTER TABLE ").Append(QuoteName(schema.TableName)).Append(" IMPORT TABLESPACE;");
                strSqlCommand = sb.ToString();
                System.Console.WriteLine(string.Format("{0}", strSqlCommand));
                sqlCommand = new MySqlCommand(strSqlCommand, sqlConnection, transaction);
                sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                // Convert Character set / collation
                try
                {
                    // Uses the fixed character set and collation from Constants, not the
                    // command-line values; a failure here is printed and the import still goes on
                    // to the foreign keys and the commit.
                    sb = new StringBuilder();
                    sb.Append("ALTER TABLE ").Append(QuoteName(schema.TableName)).Append(" CONVERT TO CHARACTER SET ").Append(Constants.CHARACTER_SET).Append(" COLLATE ").Append(Constants.COLLATION).Append(";");
                    strSqlCommand = sb.ToString();
                    System.Console.WriteLine(string.Format("{0}", strSqlCommand));
                    sqlCommand = new MySqlCommand(strSqlCommand, sqlConnection, transaction);
                    sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }
                catch(Exception exception)
                {
                    System.Console.WriteLine("Exception converting character set :{0}", exception.ToString());
                }

                if (schema.HasForeignKey)
                {
                    sb = new StringBuilder();
                    // ForeignKeyConstraint holds every FOREIGN KEY line joined with ADD, so one
                    // ALTER TABLE adds them all, for example ALTER TABLE `orders` ADD CONSTRAINT
                    // `fk_c` FOREIGN KEY (`cid`) REFERENCES `customers` (`id`);
                    sb.Append("ALTER TABLE ").Append(QuoteName(schema.TableName)).Append(" ADD ").Append(schema.ForeignKeyConstraint).Append(";");
                    strSqlCommand = sb.ToString();
                    System.Console.WriteLine(string.Format("{0}", strSqlCommand));
                    sqlCommand = new MySqlCommand(strSqlCommand, sqlConnection, transaction);
                    sqlCommand.CommandTimeout = Constants.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }

                // Reached only when every step above, apart from the character set conversion,
                // succeeded.
                transaction.Commit();
                System.Console.WriteLine("");
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine(String.Format("Exception:{0}", exception.ToString()));
                try
                {
                    // If BeginTransaction itself threw, transaction is still null, and the inner
                    // catch prints the exception that Rollback raises.
                    transaction.Rollback();
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(String.Format("Rollback exception:{0}", e.ToString()));
                }
            }




        }

        /// <summary>
        /// Checks every table rather than stopping at the first absent file, so the output lists
        /// all of them; the result is false if any is absent.
        /// </summary>
        private static bool VerifyIbdFiles(Schemas schemas, Config config)
        {
            Boolean verified = true;
            String path = null;
            foreach (Schema schema in schemas)
            {
                path = Path.Combine(config.PathIbd, schema.TableName + Constants.IBD_EXTENSION);
                Console.Write(String.Format("{0}", path));
                if (!File.Exists(path))
                {
                    Console.WriteLine("...Not found.");
                    verified = false;
                }
                else
                    Console.WriteLine("...Verified");
            }
            return verified;
        }

        /// <summary>
        /// Reads the schema dump line by line. A line starting with CREATE TABLE opens a Schema,
        /// the following lines are collected until one whose trimmed text ends with ';', and lines
        /// outside a CREATE TABLE, such as INSERT or SET statements, are ignored. Returns null if
        /// anything throws.
        /// </summary>
        private static Schemas GetSchemas(Config config)
        {
            Schemas schemas = new Schemas();
            try
            {
                using FileStream fileStream = new FileStream(config.PathSchemaFileName, FileMode.Open, FileAccess.Read);
                using StreamReader reader = new StreamReader(fileStream);
                String line = null;
                bool inCreateTable = false;
                Schema schema = null;
                while (null != (line = reader.ReadLine()))
                {
                    // The inCreateTable test keeps a CREATE TABLE line met inside an open
                    // statement as an ordinary body line.
                    if (line.StartsWith("CREATE TABLE") && !inCreateTable)
                    {
                        schema = new Schema();
                        schema.TableName = Utility.BetweenString(line, "`", "`");
                        schema.SchemaLines.Add(line);
                        inCreateTable = true;
                        continue;
                    }
                    if (inCreateTable)
                    {
                        // FOREIGN KEY lines are kept apart and left out of SchemaLines, so the
                        // table can be created before the tables they reference. A later line is
                        // joined with ADD, and the comma ending the earlier one separates the two.
                        if (line.Contains("FOREIGN KEY"))
                        {
                            schema.ForeignKeyConstraint = schema.HasForeignKey ? schema.ForeignKeyConstraint + " ADD " + line : line;
                            schema.HasForeignKey = true;
                            String[] items = line.Split(new char[] { ' ' });
                            schema.ForeignKeyTable = GetForeignKeyTable(items);
                            continue;
                        }

                        if (line.Trim().EndsWith(";"))
                        {
                            // When the lines after the last kept one were FOREIGN KEY lines, that
                            // kept line still ends with the comma that separated them; dropping it
                            // keeps the column list valid. For example "  PRIMARY KEY (`id`),"
                            // followed by a FOREIGN KEY line and ") ENGINE=InnoDB;" becomes "
                            // PRIMARY KEY (`id`)".
                            if (schema.SchemaLines[schema.SchemaLines.Count - 1].EndsWith(","))
                            {
                                string lineLastWithOutComma = schema.SchemaLines[schema.SchemaLines.Count - 1];
                                lineLastWithOutComma = lineLastWithOutComma.Substring(0, lineLastWithOutComma.Length - 1);
                                schema.SchemaLines[schema.SchemaLines.Count - 1] = lineLastWithOutComma;
                            }

                            // End of CREATE TABLE
                            schema.SchemaLines.Add(line);
                            inCreateTable = false;
                            // Schemas are added in file order; OrderSchemas reorders them
                            // afterwards.
                            schemas.Add(schema);
                            schema = null;
                            continue;
                        }


                        schema.SchemaLines.Add(line);
                    }
                }

                reader.Close();
                reader.Dispose();
                fileStream.Close();
                fileStream.Dispose();

                // Order tables based on foreign keys
                OrderSchemas(schemas);

                return schemas;
            }
            catch (Exception exception)
            {
                System.Console.WriteLine(String.Format("Exception:{0}", exception.ToString()));
                return null;
            }

        }



        /// <summary>
        /// Reorders the list in place so that each table with a foreign key comes after the tables
        /// it references.
        /// </summary>
        private static Schemas OrderSchemas(Schemas schemas)
        {
            // Each order reached by a swap. Foreign keys that form a cycle bring an order back.
            HashSet<string> orders = new HashSet<string>();
            // Scans from the start; whenever a table sits before a table it references, the two
            // swap and the scan restarts at index 0, since i = -1 becomes 0 after the increment.
            // For [orders, customers] with orders referencing customers: i=0 finds customers at 1,
            // swaps to [customers, orders] and restarts; on the next pass orders at 1 references
            // index 0 and nothing moves.
            for (int i = 0; i < schemas.Count; i++)
            {
                Schema schema = schemas[i];
                if (schema.HasForeignKey)
                {
                    int foreignKeyIndex = FindForeignKeyLocation(schemas, schema);
                    // A referenced table that is not in the dump stops ordering and leaves the
                    // list as it stands.
                    if (-1 == foreignKeyIndex)
                    {
                        System.Console.WriteLine(String.Format("Cannot locate schema {0}", schema.ForeignKeyTable));
                        return schemas;
                    }
                    // A table that references itself, or only tables already before it, needs no
                    // move.
                    if (i >= foreignKeyIndex)
                        continue;

                    SwapSchemaPositions(schemas, i, foreignKeyIndex);
                    // For a cycle where a references b and b references a: [a,b] swaps to [b,a],
                    // then back to [a,b], then to [b,a] again; that order is already in the set,
                    // so Add returns false and ordering stops.
                    if (!orders.Add(String.Join(",", schemas.Select(s => s.TableName))))
                    {
                        System.Console.WriteLine(String.Format("Cannot order schema {0}, its foreign keys form a cycle", schema.TableName));
                        return schemas;
                    }
                    i = -1;
                }
            }
            return schemas;
        }
        private static void SwapSchemaPositions(Schemas schemas, int schemaIndex, int foreignKeySchemaIndex)
        {
            Schema temp = schemas[schemaIndex];
            schemas[schemaIndex] = schemas[foreignKeySchemaIndex];
            schemas[foreignKeySchemaIndex] = temp;
        }

        /// <summary>
        /// Exact, case-sensitive name match; returns the first matching index or -1.
        /// </summary>
        private static int FindSchemaLocation(Schemas schemas, string tableName)
        {
            for (int i = 0; i < schemas.Count; i++)
            {
                if (schemas[i].TableName.Equals(tableName))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the last place in the list of the tables that the schema's foreign keys
        /// reference, or -1 when one of them is not in the list.
        /// </summary>
        private static int FindForeignKeyLocation(Schemas schemas, Schema schema)
        {
            int location = -1;
            // Each piece of the ADD-joined text is one FOREIGN KEY line; taking the largest index
            // means the table must move behind the last of all the tables it references.
            foreach (String constraint in schema.ForeignKeyConstraint.Split(" ADD "))
            {
                int index = FindSchemaLocation(schemas, GetForeignKeyTable(constraint.Split(new char[] { ' ' })));
                if (-1 == index) return -1;
                location = Math.Max(location, index);
            }
            return location;
        }

        /// <summary>
        /// Takes the element following REFERENCES in the space-split line and passes it to
        /// Utility.BetweenString with backticks, as GetSchemas does for the CREATE TABLE name.
        /// </summary>
        private static string GetForeignKeyTable(string[] elements)
        {
            string strForeignKeyTable = Utility.GetElementAfter(elements, "REFERENCES", 0);
            strForeignKeyTable = Utility.BetweenString(strForeignKeyTable, "`", "`");
            return strForeignKeyTable;
        }

        /// <summary>
        /// Quotes a table name as a MySql identifier.
        /// </summary>
        private static string QuoteName(string name)
        {
            // A backtick inside the name is doubled, so ord`ers becomes `ord``ers`; null becomes
            // the empty identifier ``.
            return "`" + (name ?? "").Replace("`", "``") + "`";
        }

        /// <summary>
        /// Quotes a value as a MySql string literal.
        /// </summary>
        private static string QuoteString(string value)
        {
            if (null == value) return "''";
            // Backslashes are doubled because MySQL's default SQL mode treats them as escapes in
            // string literals, and single quotes are doubled, so O'Brien becomes 'O''Brien'.
            return "'" + value.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Keys are looked up in upper case, matching how CommandArgs stores names. Get returns the
        /// type's default when a name is absent or its value does not convert, so an unset setting
        /// is null and PORT:abc gives 0.
        /// </summary>
        private static Config GetConfig(CommandArgs commandArgs)
        {
            Config config = new Config();
            config.Server = commandArgs.Get<string>("SERVER");
            config.Port = commandArgs.Get<int>("PORT");
            config.Database = commandArgs.Get<string>("DATABASE");
            config.User = commandArgs.Get<string>("USER");
            config.Password = commandArgs.Get<string>("PASSWORD");
            config.PathSchemaFileName = commandArgs.Get<string>("PATHSCHEMAFILE");
            config.PathIbd = commandArgs.Get<string>("PATHIBD");
            config.Mode = commandArgs.Get<string>("MODE");
            config.DatabaseDirectory = commandArgs.Get<string>("DATABASEDIRECTORY");

            if (commandArgs.Has("CONVERTCHARSETCOLLATION"))
            {
                // The value has the form "charset@collation", for example
                // "utf8mb4@utf8mb4_unicode_ci". The part before '@' is the character set and the
                // part after is the collation, which stays empty without '@'.
                String[] characterSetCollation = commandArgs.Get<String>("CONVERTCHARSETCOLLATION").Split(new char[] { '@' });
                config.CharacterSet = characterSetCollation[0];
                // Only the first two parts are used: a@b@c gives character set a and collation b.
                config.Collation = characterSetCollation.Length > 1 ? characterSetCollation[1] : null;
            }

            return config;
        }

    } // class Program
}
