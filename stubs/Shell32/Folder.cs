// Stand-in for the Windows shell's COM library Shell32 (not served): the shell's own COM types that the CMS casts
// to (their interface ids from shldisp.h), with only the members called, reached through IDispatch by name.
// Where the shell runs, the objects it gives cast to them; nothing here works without it.
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport, Guid("88A05C00-F000-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ShellLinkObject
    {
        /// <summary>
        /// Read-only here; Shell32's Path can also be set.
        /// </summary>
        string Path { get; }
    }

    [ComImport, Guid("FAC32C80-CBE4-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem
    {
        object GetLink { get; }
    }

    [ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        FolderItem ParseName(string name);
    }
}
