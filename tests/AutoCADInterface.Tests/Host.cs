/*
 * Provides shared test fixtures. Host imitates the CAD host: it puts an ini file in a fresh
 * temporary folder and hands the folder's base path to a new Commands. TestDatabase rebuilds the
 * PostgreSQL database and supplies the matching host ini. Both rely on process-wide state, namely
 * ServiceLocator registrations and application settings, so the assembly attribute turns off
 * parallel test runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using dorrono.Data;
using dorrono.MVVMHelper;
using dorrono.Translation;
using Npgsql;
using WPFFramework.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AutoCADInterface.Tests
{
    // Plays the CAD host's part: writes the host's ini file and hands the ARX name to a new Commands, as the ARX module does.
    internal static class Host
    {
        public static string Folder { get; private set; }

        public static Commands Start(string ini)
        {
            // Both the scoped and the global registrations are dropped, so a service resolved in
            // an earlier test cannot answer for this one.
            ServiceLocator.RemoveAll();
            ServiceLocator.RemoveGlobal<IimosAPIInterface>();
            ServiceLocator.RemoveGlobal<ISQLConnect>();
            ServiceLocator.RemoveGlobal<IMSGFile>();

            // Each call gets a new GUID-named folder, which keeps the ini, message and export
            // files of different tests apart; Folder always points at the latest one.
            Folder = Path.Combine(Path.GetTempPath(), "AutoCADInterface.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string arxName = Path.Combine(Folder, "dorrono");
            // The ini path is the arx base path plus ".ini"; the settings test expects
            // GetDorronoIniFile to report exactly this form.
            File.WriteAllText(arxName + ".ini", ini);

            Commands commands = new Commands();
            commands.SetCallingArxName(arxName);
            return commands;
        }

        public static object Setting(string key)
        {
            return ServiceLocator.Resolve<IApplicationSettings>().GetSetting(key);
        }

        public static string Settings(params string[] keys)
        {
            // Values are joined with "|" using the invariant culture, so 1.5 stays 1.5 under any
            // locale and a null setting becomes an empty string, as in "1|2|0|".
            return string.Join("|", keys.Select(key => Convert.ToString(Setting(key), CultureInfo.InvariantCulture)));
        }
    }

    // The test database: connection from DORRONO_TEST_* variables (localhost defaults), schema loaded from src/Database/dorrono.sql.
    internal static class TestDatabase
    {
        public static string Server = Environment.GetEnvironmentVariable("DORRONO_TEST_SERVER") ?? "localhost";
        public static string Name = Environment.GetEnvironmentVariable("DORRONO_TEST_DATABASE") ?? "dorrono_test";
        public static string User = Environment.GetEnvironmentVariable("DORRONO_TEST_USER") ?? "dorrono";
        public static string Password = Environment.GetEnvironmentVariable("DORRONO_TEST_PASSWORD") ?? "dorrono";
        public static string Socket = Environment.GetEnvironmentVariable("DORRONO_TEST_SOCKET") ?? "/var/run/postgresql";

        public static string Ini
        {
            // Uses the same server, database and credentials as Scalar, so the code under test
            // sees the database the test seeded.
            get { return $"[ENV]\nIMOSDB_SERVER={Server}\nIMOSDB_DATABASE={Name}\nIMOSDB_USER={User}\nIMOSDB_PASSWD={Password}\nIMOSDB_LOGINMODE=0\n"; }
        }

        public static Commands Start(string sql = "")
        {
            string schema = AppContext.BaseDirectory;
            // Walks up from the test binaries until a folder holds src/Database/dorrono.sql. If
            // none does, GetDirectoryName returns null at the root and Path.Combine then throws.
            while (!File.Exists(Path.Combine(schema, "src", "Database", "dorrono.sql")))
            {
                schema = Path.GetDirectoryName(schema);
            }
            // The schema script and the seed SQL run as one batch, with the seed after the schema.
            Execute(File.ReadAllText(Path.Combine(schema, "src", "Database", "dorrono.sql")) + sql);
            return Host.Start(Ini);
        }

        public static void Execute(string sql)
        {
            Scalar(sql);
        }

        public static object Scalar(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection($"Host={Server};Database={Name};Username={User};Password={Password}"))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    // Returns the first column of the first row, or null when the batch yields no
                    // rows; counts come back as long.
                    return command.ExecuteScalar();
                }
            }
        }
    }
}
