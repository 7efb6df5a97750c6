// Test helper: a fresh database made from the project's schema file, where both programs look for it.
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using DataAccessLibrary;
using Xunit;

// The programs find their database and files in the program's folder and the current directory: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestDatabase
{
    public static readonly string Folder = AppContext.BaseDirectory;
    public static readonly string File = Path.Combine(Folder, "avm600system.db3");

    // Makes avm600system.db3 from avm600system.sql in the test's folder: the CMS's program folder and,
    // as the current directory, the HealthCheck's
    public static void Create()
    {
        // The HealthCheck looks for the database in the current directory, so it must point here
        // before anything runs.
        Directory.SetCurrentDirectory(Folder);
        // File.Delete does nothing when the file is absent, so a first run needs no check.
        System.IO.File.Delete(File);
        System.IO.File.Delete(Path.Combine(Folder, "dbclass"));
        Execute(System.IO.File.ReadAllText(Path.Combine(Folder, "avm600system.sql")));
    }

    public static void Execute(string sql)
    {
        Assert.True(new DataAccess("SQLite", File).UpdateInfoData(sql), sql);
    }

    public static string Scalar(string sql)
    {
        // Throws when the query returns no rows.
        return new DataAccess("SQLite", File).GetInfoData(sql).Tables[0].Rows[0][0].ToString();
    }

    // Every HtLang["key"] that the program's sources (001_CMS or 002_HealthCheck) read stands in Language_English.csv
    public static void AssertLanguageFileHoldsTheKeysOf(string program)
    {
        // A key is the text before the first comma of each line.
        var keys = System.IO.File.ReadAllLines(Path.Combine(Folder, "Language_English.csv")).Select(line => line.Split(',')[0]).ToList();
        foreach (string file in Directory.GetFiles(Path.Combine(TestsFolder(), "..", program, "src"), "*.cs", SearchOption.AllDirectories))
            foreach (Match m in Regex.Matches(System.IO.File.ReadAllText(file), @"[Hh]tLang\[""([^""]+)""\]"))
                Assert.Contains(m.Groups[1].Value, keys);
    }

    /// <summary>
    /// CallerFilePath is filled in at compile time, so this is the folder of this source file, not
    /// the build output; the program folders sit beside it.
    /// </summary>
    static string TestsFolder([CallerFilePath] string path = "")
    {
        return Path.GetDirectoryName(path);
    }
}
