/*
 * Runs the built program as its own process in fresh temporary folders and checks the SQLite
 * database it leaves behind. Each test first seeds the folder with an old or broken database
 * through the Sql helper, then calls Run or Start and Finish. Afterwards it reads tables, columns
 * and the version row back through Column and Tables. DbName is shared across tests and learns the
 * database's file name from one extra run in an empty folder, so its first use also starts the
 * program once.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DbUpgrader.Tests
{
    /// <summary>
    /// Starts the built program as a user does, in a new folder, and reads the database it leaves.
    /// </summary>
    public class UpgraderTests
    {
        // The database's file name: the one file that a first run in an empty folder creates.
        static readonly Lazy<string> DbName = new Lazy<string>(() =>
        {
            string dir = NewFolder();
            Run(dir);
            // Single throws unless the first run left exactly one file, so a create that writes
            // nothing or writes extra files fails whichever test first reads DbName.
            return Path.GetFileName(Directory.GetFiles(dir).Single());
        });

        static string NewFolder()
        {
            // A random name gives each run its own empty folder, so runs never see each other's
            // databases; the folders are not removed afterwards.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static Process Start(string dir)
        {
            // The program is launched through the dotnet host from the test output folder, and the
            // working directory is the new folder, where each test expects the database to appear.
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DbUpgrader.dll"));
            info.WorkingDirectory = dir;
            info.RedirectStandardInput = true;
            // Input is redirected so the test can answer the program's key wait, and output so
            // Finish can read what it printed.
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        static string Run(string dir)
        {
            // No key is typed here; closing input in Finish is what ends the wait.
            return Finish(Start(dir));
        }

        // Closes standard input, which answers the program's wait for a key, and returns what it printed.
        static string Finish(Process p)
        {
            p.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full output pipe cannot block the
            // program while the test waits for it.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Every run must exit with 0, including runs that hit an error, because the program
            // prints errors instead of throwing them.
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        static void Sql(string db, string sql, params object[] values)
        {
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + db))
            {
                c.Open();
                using (SQLiteCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        static string[] Column(string db, string sql)
        {
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + db))
            {
                c.Open();
                using (SQLiteCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        List<string> rows = new List<string>();
                        while (r.Read())
                            rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i].ToString())));
                        return rows.ToArray();
                    }
                }
            }
        }

        static string[] Tables(string db)
        {
            // Sorting by name keeps the expected arrays stable. SQLite's byte order puts capitals
            // before "_" and "_" before lowercase, so "ProductInformation" comes before
            // "Product_Collection", which comes before "Products".
            return Column(db, "select name from sqlite_master where type = 'table' order by name");
        }

        // A database as an old release left it: a few products, assignments and a version row.
        static void MakeOldDatabase(string db, string version, params string[] productIds)
        {
            // Only two product columns are created, so every other checked column must come from
            // the upgrade.
            Sql(db, "create table Products (ProductId TEXT, Title TEXT)");
            foreach (string id in productIds)
                Sql(db, "insert into Products values (@p0, @p1)", id, "Title " + id);
            Sql(db, "create table AssignmentDetails (AssignmentID TEXT NOT NULL, LoginID TEXT NOT NULL)");
            // A null version leaves out the Version table entirely.
            if (version != null)
            {
                Sql(db, "create table Version (VersionNumber TEXT)");
                Sql(db, "insert into Version values (@p0)", version);
            }
        }

        [Fact]
        public void CreateBuildsEveryTableTheLanguageRowAndVersionInAnEmptyFolder()
        {
            string dir = NewFolder();
            Run(dir);

            // Single also proves that a create in an empty folder writes exactly one file.
            string db = Directory.GetFiles(dir).Single();
            Assert.Equal(new[] { "AnnotationFilesData", "AnnotationFilesDataTeacherSubmission", "AssignmentDetails",
                "AttachmentDetails", "Crypto", "ExploreProductInfo", "LanguageApplied", "ProductFilters", "ProductInformation",
                "ProductTinCanInformation", "Product_Collection", "Product_Collection_Details", "Products", "PurchasedProducts",
                "ReaderThemeInfo", "Reader_Types", "TeacherResponseDetails", "Version" }, Tables(db));
            Assert.Equal(new[] { "en-US|EnglishUS" }, Column(db, "select Name, Language from LanguageApplied"));
            Assert.Equal(new[] { "2.1.0" }, Column(db, "select VersionNumber from Version"));
            Assert.Equal(59, Column(db, "select name from pragma_table_info('Products')").Length);
        }

        [Fact]
        public void UpgradeTakesA181DatabaseThroughEveryStepAndKeepsItsRows()
        {
            string dir = NewFolder();
            string db = Path.Combine(dir, DbName.Value);
            // The database is seeded before the run, so the program finds an existing file and
            // upgrades it instead of creating one.
            MakeOldDatabase(db, "1.8.1", "p1", "p2", "p3");

            Run(dir);

            Assert.Equal(new[] { "2.1.0" }, Column(db, "select VersionNumber from Version"));
            // The added columns read back as False and 0 on the rows that existed before the
            // upgrade.
            Assert.Equal(new[] { "p1|Title p1|False|False|0|0|0", "p2|Title p2|False|False|0|0|0", "p3|Title p3|False|False|0|0|0" },
                Column(db, "select ProductId, Title, OptionalUpdate, ForceUpdate, ReaderThemeId, LaunchToolId, Parent from Products order by ProductId"));
            // Four tables are added to the three that were seeded, fewer than a fresh create
            // builds.
            Assert.Equal(new[] { "AnnotationFilesDataTeacherSubmission", "AssignmentDetails", "LanguageApplied", "ProductFilters",
                "Products", "ReaderThemeInfo", "Version" }, Tables(db));
            Assert.Equal(new[] { "en-US|EnglishUS" }, Column(db, "select Name, Language from LanguageApplied"));
            string[] columns = Column(db, "select name from pragma_table_info('Products')");
            // 29 columns, against the 59 from a fresh create.
            Assert.Equal(29, columns.Length);
            Assert.Contains("KeyWords", columns);
            Assert.Contains("AgeTo", columns);
            Assert.Contains("StatusValue", Column(db, "select name from pragma_table_info('AssignmentDetails')"));
        }

        [Fact]
        public void RestoreReplacesTheDatabaseWithTheBackupAndUpgradesIt()
        {
            string dir = NewFolder();
            string db = Path.Combine(dir, DbName.Value);
            // The backup's name comes from the learned name by replacing "db.sqlite" with
            // "db_BackUp.sqlite".
            string backUp = Path.Combine(dir, DbName.Value.Replace("db.sqlite", "db_BackUp.sqlite"));
            MakeOldDatabase(db, "2.1.0", "current");
            MakeOldDatabase(backUp, "1.16.3", "saved");

            Run(dir);

            // The backup file is gone after the run because the restore used it up.
            Assert.False(File.Exists(backUp));
            // Only the backup's "saved" row is left, and its LaunchToolId of 0 shows that the
            // restored 1.16.3 data was upgraded too.
            Assert.Equal(new[] { "saved|0" }, Column(db, "select ProductId, LaunchToolId from Products"));
            Assert.Equal(new[] { "2.1.0" }, Column(db, "select VersionNumber from Version"));
        }

        [Fact]
        public void UpgradeBranches()
        {
            // A database already at 2.1.0 matches no step and is left as it is.
            string dir = NewFolder();
            string db = Path.Combine(dir, DbName.Value);
            MakeOldDatabase(db, "2.1.0", "p1");
            // Comparing every byte fails on any write at all, even one that leaves the rows
            // unchanged.
            byte[] before = File.ReadAllBytes(db);
            Run(dir);
            Assert.Equal(before, File.ReadAllBytes(db));

            // A database with no version goes through every step from 1.8.1 and records 2.1.0.
            dir = NewFolder();
            db = Path.Combine(dir, DbName.Value);
            MakeOldDatabase(db, null, "p1");
            Run(dir);
            Assert.Equal(new[] { "2.1.0" }, Column(db, "select VersionNumber from Version"));
            Assert.Equal(new[] { "p1|False|0" }, Column(db, "select ProductId, OptionalUpdate, Parent from Products"));
            Assert.Contains("ProductFilters", Tables(db));
        }

        [Fact]
        public void ErrorsArePrintedNotThrown()
        {
            // A file that is not a database is left as it was, and SQLite's message is printed.
            string dir = NewFolder();
            string db = Path.Combine(dir, DbName.Value);
            // The text is long enough for SQLite to read it as a header and reject it, rather than
            // treat the file as empty.
            File.WriteAllText(db, "not a database, only text that is long enough to be read as a header");
            string output = Run(dir);
            Assert.Contains("file is not a database", output);
            Assert.Equal("not a database, only text that is long enough to be read as a header", File.ReadAllText(db));

            // A file where the database's folder belongs stops the create: the message and stack
            // trace are printed and the program waits for a key.
            dir = NewFolder();
            // Removing "db.sqlite" from the learned name gives the path of the database's folder,
            // and an empty file is written there.
            File.WriteAllText(Path.Combine(dir, DbName.Value.Replace("db.sqlite", "")), "");
            Process p = Start(dir);
            // The process is still running after one second, which shows it is waiting for a key
            // rather than exiting.
            Assert.False(p.WaitForExit(1000));
            // The line sent here stands in for the key, and Finish then closes input and checks
            // the exit code.
            p.StandardInput.WriteLine();
            output = Finish(p);
            Assert.Contains("already exists", output);
            // The stack trace names the method where the error arose.
            Assert.Contains("at DbUpgrader.Upgrader.CreateDatabase", output);
        }
    }
}
