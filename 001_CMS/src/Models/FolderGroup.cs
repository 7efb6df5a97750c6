namespace VMS
{
    /// <summary>
    /// A record folder other than the default one, with the number of devices that record into it.
    /// </summary>
    public class FolderGroup
    {
        public FolderGroup(string path, int count)
        {
            Path = path;
            Count = count;
        }

        public string Path { get; set; }
        public int Count { get; set; }
    }
}
