// Stand-in for the maker's DataAccessLibrary (not served): runs the callers' SQL for real,
// on SQLite through Microsoft.Data.Sqlite or on MySQL (MariaDB) through MySqlConnector.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Data.Sqlite;
using MySqlConnector;

namespace DataAccessLibrary
{
    public class DataAccess
    {
        public const string SQLITE_FILE = "avm600system.db3";

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool SetDllDirectory(string path);

        static DataAccess()
        {
            // On Windows the build lays the SQLite engine out per bitness under runtimes\
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetDllDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtimes", Environment.Is64BitProcess ? "win-x64" : "win-x86", "native"));
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        }

        readonly bool IsMySQL;
        readonly string StrConnection;

        /// <param name="dbClass">"SQLite..." or "MySQL..." (the text of the dbclass file)</param>
        /// <param name="connKey">SQLite: the database file; MySQL: the config file that holds the connection string.
        /// Empty: the program's own database file or config file.</param>
        public DataAccess(string dbClass, string connKey)
        {
            IsMySQL = dbClass != null && dbClass.Contains("MySQL");
            if (IsMySQL)
            {
                StrConnection = ReadConnectionString(string.IsNullOrEmpty(connKey) ? ProgramConfigFile() : connKey);
            }
            else
            {
                string strFile = string.IsNullOrEmpty(connKey) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SQLITE_FILE) : connKey;
                StrConnection = new SqliteConnectionStringBuilder { DataSource = strFile, Pooling = false }.ToString();   // the file is free between calls (an import replaces it)
            }
        }

        // The running program's own config file (CMS.exe.config)
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ProgramConfigFile()
        {
            return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        }

        // The first connection string of the config file's <connectionStrings>
        internal static string ReadConnectionString(string strConfig)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(strConfig);
            XmlNode node = doc.SelectSingleNode("/configuration/connectionStrings/add");
            if (node == null || node.Attributes["connectionString"] == null)
                throw new InvalidOperationException("No connection string in " + strConfig);
            return node.Attributes["connectionString"].Value;
        }

        DbConnection Open()
        {
            DbConnection conn;
            if (IsMySQL)
                conn = new MySqlConnection(StrConnection);
            else
                conn = new SqliteConnection(StrConnection);
            conn.Open();
            return conn;
        }

        public DataSet GetInfoData(string strSql)
        {
            DataSet ds = new DataSet();
            using (DbConnection conn = Open())
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = strSql;
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    do
                    {
                        DataTable dt = new DataTable();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string strName = reader.GetName(i);
                            dt.Columns.Add(dt.Columns.Contains(strName) ? strName + i : strName, typeof(object));
                        }
                        while (reader.Read())
                        {
                            object[] values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            dt.Rows.Add(values);
                        }
                        if (reader.FieldCount > 0)
                            ds.Tables.Add(dt);
                    } while (reader.NextResult());
                }
            }
            return ds;
        }

        // Returns the rows affected, -1 when the statement failed
        int Execute(IEnumerable<string> listSql, string strParam = null, byte[] data = null)
        {
            try
            {
                int iCount = 0;
                using (DbConnection conn = Open())
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    foreach (string strSql in listSql)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = trans;
                            cmd.CommandText = strSql;
                            if (strParam != null)
                            {
                                DbParameter param = cmd.CreateParameter();
                                param.ParameterName = strParam;
                                param.Value = (object)data ?? DBNull.Value;
                                cmd.Parameters.Add(param);
                            }
                            iCount += cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
                return iCount;
            }
            catch (DbException ex)
            {
                Debug.WriteLine("DataAccess: " + ex.Message);
                return -1;
            }
        }

        public bool UpdateInfoData(string strSql)
        {
            return Execute(new[] { strSql }) >= 0;
        }

        public int AddInfoData(string strSql)
        {
            return Execute(new[] { strSql });
        }

        public bool UpdateBatchInfoData(List<string> listSql)
        {
            return Execute(listSql) >= 0;
        }

        public bool AddBatchInfoData(List<string> listSql)
        {
            return Execute(listSql) >= 0;
        }

        // The SQL names one parameter (@floor_image, ...) that takes the image's bytes
        public int AddMapInfoData(string strSql, byte[] data)
        {
            Match match = Regex.Match(strSql, @"@\w+");
            return Execute(new[] { strSql }, match.Success ? match.Value : null, data);
        }
    }
}
