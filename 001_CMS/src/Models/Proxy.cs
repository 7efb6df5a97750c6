namespace VMS
{
    /// <summary>
    /// A stream of a device through the media server (proxy), with the suffixes of its record, PC and mobile streams.
    /// </summary>
    public class Proxy
    {
        public Proxy(string id, string ip, string port, string account, string password, string suffix, string source, string resolution)
        {
            Id = id;
            Ip = ip;
            Port = port;
            Account = account;
            Password = password;
            Suffix = suffix;
            Source = source;
            Resolution = resolution;
        }

        public string Id { get; set; }
        public string Ip { get; set; }
        public string Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string Suffix { get; set; }
        public string Source { get; set; }
        public string Resolution { get; set; }
        public string SuffixPc { get; set; }
        public string SuffixRecord { get; set; }
        public string SuffixMobile { get; set; }
    }
}
