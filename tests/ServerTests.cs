/*
 * Runs the program end to end against a live MariaDB server. Each test builds its own fixed data,
 * runs the command line, then checks the printed output and the server's state through
 * information_schema and plain queries. Connect, Command, Execute and Query open a fresh
 * connection for each call and bind values as @p0, @p1 and so on, in argument order. Import tests
 * need CreateSource, then Export, then an empty target: the dump supplies the schema, the copied
 * .ibd files supply the data, and the target receives both. Each test uses its own database names
 * and drops and recreates only those.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using Xunit;

namespace CopyDb.Tests
{
    /// <summary>
    /// Jobs against the MariaDB server that tests/run starts; it hands the port, the root
    /// password and the data directory on in COPYDB_TEST_* variables.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// These are null when the variable is unset, and connections and paths built from them
        /// then fail.
        /// </summary>
        static readonly string Port = Environment.GetEnvironmentVariable("COPYDB_TEST_PORT");
        static readonly string Password = Environment.GetEnvironmentVariable("COPYDB_TEST_PASSWORD");
        static readonly string DataDir = Environment.GetEnvironmentVariable("COPYDB_TEST_DATADIR");
        /// <summary>
        /// Through Query, a schema with no tables gives "", which is how a target is shown to still
        /// be empty.
        /// </summary>
        const string Tables = "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = @p0";

        static MySqlConnection Connect(string database)
        {
            return SqlUtils.CreateMySqlConnection("127.0.0.1", Port, database, "root", Password);
        }

        static MySqlCommand Command(MySqlConnection connection, string sql, params object[] values)
        {
            // values[i] is bound as @p{i}, so the SQL must name its placeholders from @p0 upward
            // in the same order as the values.
            MySqlCommand command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        static void Execute(string database, string sql, params object[] values)
        {
            using MySqlConnection connection = Connect(database);
            using MySqlCommand command = Command(connection, sql, values);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The rows of a query, each value followed by ',' and each row by ';'.
        /// </summary>
        static string Query(string database, string sql, params object[] values)
        {
            using MySqlConnection connection = Connect(database);
            using MySqlCommand command = Command(connection, sql, values);
            using MySqlDataReader reader = command.ExecuteReader();
            StringBuilder rows = new StringBuilder();
            while (reader.Read())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    rows.Append(reader.GetValue(i)).Append(',');
                rows.Append(';');
            }
            return rows.ToString();
        }

        /// <summary>
        /// Makes a source database of a parent, a zone and a child that references both, and
        /// returns its dump from mariadb-dump --no-data. child's primary key starts with its
        /// foreign-key column, so it has no secondary index and imports without a .cfg file.
        /// </summary>
        static string CreateSource(string database)
        {
            // Database names are spliced into the SQL inside backticks because identifiers can't
            // be parameters. With latin1, the varchar columns get latin1_swedish_ci, which
            // ConvertCharsetCollation expects before it converts.
            Execute("", "DROP DATABASE IF EXISTS `" + database + "`; CREATE DATABASE `" + database + "` CHARACTER SET latin1");
            // Both of child's foreign keys are on parent_id: one references parent and the other
            // references zone.
            Execute(database, "CREATE TABLE parent (id INT PRIMARY KEY, name VARCHAR(50)) ENGINE=InnoDB;"
                + "CREATE TABLE zone (id INT PRIMARY KEY, name VARCHAR(50)) ENGINE=InnoDB;"
                + "CREATE TABLE child (parent_id INT, id INT, note VARCHAR(50), PRIMARY KEY (parent_id, id),"
                + " CONSTRAINT child_parent FOREIGN KEY (parent_id) REFERENCES parent (id),"
                + " CONSTRAINT child_zone FOREIGN KEY (parent_id) REFERENCES zone (id)) ENGINE=InnoDB");
            Execute(database, "INSERT INTO parent VALUES (1, @p0), (2, @p1), (3, @p2)", "one", "two", "three");
            Execute(database, "INSERT INTO zone VALUES (1, @p0), (2, @p1), (3, @p2)", "north", "south", "east");
            // Every parent_id from 1 to 3 exists in both parent and zone, so both constraints
            // hold. The counts are 3, 3 and 4, the numbers the tests look for.
            Execute(database, "INSERT INTO child VALUES (1, 1, @p0), (1, 2, @p1), (2, 1, @p2), (3, 1, @p3)", "a", "b", "c", "d");
            string dump = Path.Combine(Path.GetTempPath(), database + ".sql");
            // --no-data writes table definitions only. The exit code is checked, so a failed dump
            // stops the test here and not later in the program.
            Process process = Process.Start("mariadb-dump", new[] { "--no-data", "-h127.0.0.1", "-P" + Port, "-uroot", "-p" + Password, "--result-file=" + dump, database });
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return dump;
        }

        /// <summary>
        /// Copies the source's .ibd files out while FLUSH TABLES ... FOR EXPORT holds them.
        /// </summary>
        static string Export(string database)
        {
            string directory = Directory.CreateTempSubdirectory().FullName;
            using MySqlConnection connection = Connect(database);
            // FLUSH ... FOR EXPORT locks the tables on this connection while their .ibd files are
            // copied. UNLOCK TABLES must run on the same connection after the copies, before it is
            // disposed.
            Command(connection, "FLUSH TABLES child, parent, zone FOR EXPORT").ExecuteNonQuery();
            foreach (string table in new[] { "child", "parent", "zone" })
                File.Copy(Path.Combine(DataDir, database, table + ".ibd"), Path.Combine(directory, table + ".ibd"));
            Command(connection, "UNLOCK TABLES").ExecuteNonQuery();
            return directory;
        }

        static string[] Args(string database, string schemaFile, params string[] more)
        {
            // Extra arguments go after the fixed ones. Since the first of two same names wins,
            // appending cannot override a fixed argument; WrongPasswordPrintsException puts its
            // override in front instead.
            return new[] { "/SERVER:127.0.0.1", "/PORT:" + Port, "/DATABASE:" + database, "/USER:root", "/PASSWORD:" + Password, "/PATHSCHEMAFILE:" + schemaFile }.Concat(more).ToArray();
        }

        /// <summary>
        /// Makes the source and its exported .ibd files and an empty target, and returns the
        /// arguments of an import of the source's files into the target's own folder.
        /// </summary>
        static string[] ImportArgs(string source, string target, string mode, out string ibd)
        {
            // The target is created without a character set, and /DATABASEDIRECTORY names the
            // target's own folder under DataDir.
            string schemaFile = CreateSource(source);
            ibd = Export(source);
            Execute("", "DROP DATABASE IF EXISTS `" + target + "`; CREATE DATABASE `" + target + "`");
            return Args(target, schemaFile, "/PATHIBD:" + ibd, "/MODE:" + mode, "/DATABASEDIRECTORY:" + Path.Combine(DataDir, target));
        }

        [Fact]
        public void RowCountsOnly()
        {
            string output = Cli.Run("", Args("counts", CreateSource("counts"), "/ROWCOUNTSONLY:true"));
            Assert.Contains("Database connection verified.", output);
            // The counts are expected as name,count lines, with parent followed directly by child
            // and then the exit message.
            Assert.Contains("parent,3" + Environment.NewLine + "child,4" + Environment.NewLine + "Exiting because ROWCOUNTSONLY is set to True.", output);
        }

        [Fact]
        public void WrongPasswordPrintsException()
        {
            // The first of two same names wins, so the wrong password is the one used.
            string output = Cli.Run("", new[] { "/PASSWORD:wrong" }.Concat(Args("mysql", Cli.SchemaFile(), "/ROWCOUNTSONLY:true")).ToArray());
            Assert.Contains("Encountered Exception", output);
            Assert.Contains("Access denied", output);
            Assert.DoesNotContain("parent,", output);
        }

        [Fact]
        public void ConvertCharsetCollation()
        {
            string[] args = Args("convert", CreateSource("convert"), "/CONVERTCHARSETCOLLATION:utf8mb4@utf8mb4_unicode_ci");
            const string collations = "SELECT DISTINCT COLLATION_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = @p0 AND DATA_TYPE = 'varchar'";

            // Answering n must cancel and leave the varchar collation unchanged; the same
            // arguments are then run again with y.
            string output = Cli.Run("n\n", args);
            Assert.Contains("Cancelled", output);
            Assert.Equal("latin1_swedish_ci,;", Query("", collations, "convert"));

            output = Cli.Run("y\n", args);
            // Splitting on Environment.NewLine lets only whole lines equal to VERIFIED count, and
            // exactly three are expected.
            Assert.Equal(3, output.Split(Environment.NewLine).Count(line => line == "VERIFIED"));
            Assert.Contains("parent,3" + Environment.NewLine + "child,4" + Environment.NewLine + "Done.", output);
            Assert.Equal("utf8mb4_unicode_ci,;", Query("", collations, "convert"));
        }

        [Fact]
        public void ImportCheckFindsEachFile()
        {
            string[] args = ImportArgs("checksource", "checktarget", "TEST", out string ibd);

            // TEST mode should report each .ibd file as verified and leave the target without
            // tables.
            string output = Cli.Run("", args);
            Assert.Contains(Path.Combine(ibd, "parent.ibd") + "...Verified", output);
            Assert.Contains(Path.Combine(ibd, "child.ibd") + "...Verified", output);
            Assert.Contains("Mode is TEST.", output);
            Assert.Equal("", Query("", Tables, "checktarget"));

            // With one file removed, its check reports "Not found." and the run stops before the
            // mode line. The file is not restored, so this run comes last.
            File.Delete(Path.Combine(ibd, "child.ibd"));
            output = Cli.Run("", args);
            Assert.Contains(Path.Combine(ibd, "child.ibd") + "...Not found.", output);
            Assert.Contains("Unable to verify IDBFiles", output);
            Assert.DoesNotContain("Mode is TEST.", output);
        }

        [Fact]
        public void ImportLive()
        {
            string[] args = ImportArgs("livesource", "livetarget", "LIVE", out _);

            // n must cancel before any table is created in the target; y must import, and then
            // each table's rows must match the source's.
            string output = Cli.Run("n\n", args);
            Assert.Contains("Cancelled", output);
            Assert.Equal("", Query("", Tables, "livetarget"));

            output = Cli.Run("y\n", args);
            Assert.Contains("Done.", output);
            foreach (string table in new[] { "parent", "zone", "child" })
            {
                // ORDER BY 1, 2 fixes the row order so that the Query strings can be compared as
                // text.
                string rows = "SELECT * FROM " + table + " ORDER BY 1, 2";
                Assert.Equal(Query("livesource", rows), Query("livetarget", rows));
            }
            // After the import, child must still hold both foreign keys, checked in its SHOW
            // CREATE TABLE text.
            string create = Query("livetarget", "SHOW CREATE TABLE child");
            Assert.Contains("FOREIGN KEY (`parent_id`) REFERENCES `parent` (`id`)", create);
            Assert.Contains("FOREIGN KEY (`parent_id`) REFERENCES `zone` (`id`)", create);
        }
    }
}
