// Stand-in for the maker's DataAccessLibrary (not served), its MySQL class: the database server named in the
// program's config file (the same one that DataAccess reads), tried for real through MySqlConnector, and set anew.
using System.Xml;
using MySqlConnector;

namespace DataAccessLibrary
{
    public class MySQL_DataAccess
    {
        private readonly string StrConfig;

        // The server of the config file's connection string
        public string strDBHost_;

        public MySQL_DataAccess()
        {
            StrConfig = DataAccess.ProgramConfigFile();
            strDBHost_ = new MySqlConnectionStringBuilder(DataAccess.ReadConnectionString(StrConfig)).Server;
        }

        public bool TryConnectToDB(string host, string port)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(DataAccess.ReadConnectionString(StrConfig));
            builder.Server = host;
            builder.Port = uint.Parse(port);
            try
            {
                using (MySqlConnection conn = new MySqlConnection(builder.ConnectionString))
                {
                    conn.Open();
                }
                return true;
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        // Points the config file's connection string at another server
        public void SetDBIP(string ip)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(StrConfig);
            XmlAttribute attr = doc.SelectSingleNode("/configuration/connectionStrings/add").Attributes["connectionString"];
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(attr.Value);
            builder.Server = ip;
            attr.Value = builder.ConnectionString;
            doc.Save(StrConfig);
            strDBHost_ = ip;
        }
    }
}
