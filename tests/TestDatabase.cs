// Test helper: a fresh database made from the project's schema file, where both programs look for it.
using System;
using System.IO;
using DataAccessLibrary;
using Microsoft.Data.Sqlite;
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
        SqliteConnection.ClearAllPools();
        Directory.SetCurrentDirectory(Folder);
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
        return new DataAccess("SQLite", File).GetInfoData(sql).Tables[0].Rows[0][0].ToString();
    }
}
