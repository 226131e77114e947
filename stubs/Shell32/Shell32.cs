// Compile-level stand-in for the Windows shell COM interop (Shell32, "Microsoft Shell Controls And
// Automation"), used by Global.GetDetails/GetVideoLength, which nothing calls. It answers the basic
// file columns (0 name, 1 size, 3 date modified) from the file system; other columns are empty.
using System.IO;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object dir)
        {
            return Directory.Exists(dir as string) ? new Folder((string)dir) : null;
        }
    }

    public class Folder
    {
        private readonly string path;

        public Folder(string path)
        {
            this.path = path;
        }

        public FolderItem ParseName(string name)
        {
            FileInfo fi = new FileInfo(Path.Combine(path, name));
            return fi.Exists ? new FolderItem(fi) : null;
        }

        public string GetDetailsOf(object item, int column)
        {
            FolderItem fItem = item as FolderItem;
            switch (column)
            {
                case 0: return fItem == null ? "Name" : fItem.File.Name;
                case 1: return fItem == null ? "Size" : fItem.File.Length.ToString();
                case 3: return fItem == null ? "Date modified" : fItem.File.LastWriteTime.ToString();
                default: return "";
            }
        }
    }

    public class FolderItem
    {
        public FolderItem(FileInfo file)
        {
            File = file;
        }

        public FileInfo File { get; private set; }
    }
}
