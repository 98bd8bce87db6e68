/*
 * Drives the program in-process through its entry point with the console redirected, and checks
 * the printed output: the usage text, the masked settings echo, the order of the schema listing,
 * and errors that stop a run early. Cli.Run swaps Console.Out and Console.In, invokes Main, and
 * restores both streams in a finally block, so a throwing run still leaves the real console for
 * the next test. Args points at port 1, so each run gets past the schema listing and then fails at
 * the connection. CommandArgs, NVPCollection and SqlUtils are also called directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

// Console is process-wide, so tests that swap its streams run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CopyDb.Tests
{
    /// <summary>
    /// Runs the program as a user does, through its entry point, with its input given and its
    /// output caught.
    /// </summary>
    public static class Cli
    {
        /// <summary>
        /// The input string is what the program reads as typed answers, for example "y\n" at a
        /// prompt; the return value is everything written to Console.Out during the call.
        /// </summary>
        public static string Run(string input, params string[] args)
        {
            // Both original streams are kept so that finally can put them back; without that,
            // later tests would write into this run's StringWriter.
            TextWriter output = Console.Out;
            TextReader reader = Console.In;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            Console.SetIn(new StringReader(input));
            try
            {
                // Invoke passes args as Main's single string[] parameter. An exception from Main
                // arrives wrapped in TargetInvocationException and propagates after the streams
                // are restored.
                typeof(CommandArgs).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(output);
                Console.SetIn(reader);
            }
            return writer.ToString();
        }

        /// <summary>
        /// A dump in mysqldump's form whose child table comes before the two parents it references.
        /// </summary>
        public static string SchemaFile()
        {
            string path = Path.GetTempFileName();
            // child's foreign keys reference zone and parent, which come after it in the text, so
            // listing the tables in file order would fail SchemaListsReferencedTableFirst.
            File.WriteAllText(path, @"DROP TABLE IF EXISTS `child`;
CREATE TABLE `child` (
  `parent_id` int(11) NOT NULL,
  `id` int(11) NOT NULL,
  `zone_id` int(11) NOT NULL,
  PRIMARY KEY (`parent_id`,`id`),
  KEY `zone_id` (`zone_id`),
  CONSTRAINT `child_ibfk_1` FOREIGN KEY (`zone_id`) REFERENCES `zone` (`id`),
  CONSTRAINT `child_parent` FOREIGN KEY (`parent_id`) REFERENCES `parent` (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=latin1;
DROP TABLE IF EXISTS `parent`;
CREATE TABLE `parent` (
  `id` int(11) NOT NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=latin1;
DROP TABLE IF EXISTS `zone`;
CREATE TABLE `zone` (
  `id` int(11) NOT NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=latin1;
");
            return path;
        }
    }

    public class ProgramTests
    {
        static string[] Args(string schemaFile)
        {
            // Nothing listens on port 1, so the run ends at the connection.
            return new[] { "/SERVER:127.0.0.1", "/PORT:1", "/DATABASE:db", "/USER:root", "/PASSWORD:secret", "/PATHSCHEMAFILE:" + schemaFile };
        }

        [Fact]
        public void OneArgumentPrintsUsage()
        {
            // "/?" as the only argument should print usage text that starts with the usage line
            // and names the /PATHIBD option.
            string output = Cli.Run("", "/?");
            Assert.StartsWith("USAGE: COPYDB /SERVER:{server} /PORT:{port}", output);
            Assert.Contains("/PATHIBD:{pathibdfiles}", output);
        }

        [Fact]
        public void MissingParameterStopsAfterConfig()
        {
            // /DATABASE is left out. The settings are still echoed with the password shown as
            // eight asterisks, and the run stops before the schema is read.
            string output = Cli.Run("", "/SERVER:127.0.0.1", "/PORT:1", "/USER:root", "/PASSWORD:secret", "/PATHSCHEMAFILE:none.sql");
            Assert.Contains("PASSWORD:********", output);
            Assert.DoesNotContain("secret", output);
            Assert.Contains("One or more required parameters are missing.", output);
            Assert.DoesNotContain("S C H E M A", output);
        }

        [Fact]
        public void SchemaListsReferencedTableFirst()
        {
            string output = Cli.Run("", Args(Cli.SchemaFile()));
            // The referenced tables are numbered from 1 ahead of child, and the expected text also
            // fixes zone before parent.
            Assert.Contains("S C H E M A ***********" + Environment.NewLine + "1)zone" + Environment.NewLine + "2)parent" + Environment.NewLine + "3)child" + Environment.NewLine, output);
            Assert.Contains("Encountered Exception", output);
            Assert.DoesNotContain("Database connection verified.", output);

            // Tables that reference each other have no such order: the listing still ends.
            string cycle = Path.GetTempFileName();
            File.WriteAllText(cycle, "CREATE TABLE `a` (\n  `id` int(11) NOT NULL,\n  PRIMARY KEY (`id`),\n  CONSTRAINT `a_b` FOREIGN KEY (`id`) REFERENCES `b` (`id`)\n) ENGINE=InnoDB;\n"
                + "CREATE TABLE `b` (\n  `id` int(11) NOT NULL,\n  PRIMARY KEY (`id`),\n  CONSTRAINT `b_a` FOREIGN KEY (`id`) REFERENCES `a` (`id`)\n) ENGINE=InnoDB;\n");
            // The run goes on its own task with a 30 second wait, so an ordering loop that never
            // ends fails the test instead of hanging it.
            Task<string> run = Task.Run(() => Cli.Run("", Args(cycle)));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "ordering a cycle did not end");
            Assert.Contains("Cannot order schema", run.Result);
            Assert.Contains("S C H E M A", run.Result);
        }

        [Fact]
        public void UnreadableSchemaFileStops()
        {
            // A dump path that does not exist must stop the run before any schema listing.
            string output = Cli.Run("", Args(Path.Combine(Path.GetTempPath(), "no-such-dump.sql")));
            Assert.Contains("Unable to read schemas", output);
            Assert.DoesNotContain("S C H E M A", output);
        }

        [Fact]
        public void CommandArgsRules()
        {
            // Expected rules: the value after the first colon is kept whole, so "C:\data"
            // survives; of two names that differ only in case, the first wins; an argument with no
            // colon is not stored; Has takes a comma-separated list and matches names regardless
            // of case.
            CommandArgs commandArgs = new CommandArgs(new[] { @"/PATHIBD:C:\data", "/MODE:TEST", "/mode:LIVE", "/BARE" });
            Assert.Equal(@"C:\data", commandArgs.Get<string>("PATHIBD"));
            Assert.Equal("TEST", commandArgs.Get<string>("MODE"));
            Assert.False(commandArgs.Contains("BARE"));
            Assert.True(commandArgs.Has("pathibd,MODE"));
        }

        [Fact]
        public void HelperCalls()
        {
            // Pipe-separated name=value text should round-trip through ToString. CreateInClause
            // should drop duplicates and double quotes and backslashes, so O'x given twice gives
            // ('O''x').
            NVPCollection collection = new NVPCollection("a=1|b=2");
            Assert.Equal("a=1|b=2", collection.ToString());
            Assert.Equal("2", collection.ToDictionary()["b"].Value);
            Assert.Equal("('O''x')", SqlUtils.CreateInClause(new List<string> { "O'x", "O'x" }));
            Assert.Equal(@"('C:\\')", SqlUtils.CreateInClause(new List<string> { @"C:\" }));
        }
    }
}
