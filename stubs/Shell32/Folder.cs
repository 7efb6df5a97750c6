// Stand-in for the Windows shell's COM library Shell32 (not served): plain types that let the caller run.
// The shell's own folder objects don't implement them, so a caller that casts one to Folder gets an InvalidCastException.
namespace Shell32
{
    public interface ShellLinkObject
    {
        string Path { get; }
    }

    public interface FolderItem
    {
        object GetLink { get; }
    }

    public interface Folder
    {
        FolderItem ParseName(string name);
    }
}
