// Stand-in for a module's self-extracting package (pac), made for the test data of this machine;
// not the maker's packager. A package is this program followed by the marker line below and a zip
// archive: "-silent -f:FOLDER" extracts the archive into FOLDER. Its exit code is the number of files
// extracted; 0 is a failure, the utility's RESULT_FAILED_UNPACK_EXE.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

class Pac
{
    static int Main(string[] args)
    {
        string folder = null;
        foreach (string arg in args)
        {
            if (arg.StartsWith("-f:"))
            {
                folder = arg.Substring(3).Trim('"');
            }
        }
        if (folder == null)
        {
            return 0;
        }

        byte[] self = File.ReadAllBytes(typeof(Pac).Assembly.Location);
        byte[] marker = Encoding.ASCII.GetBytes("\n--PAC-PAYLOAD--\n");
        int at = self.Length - marker.Length;
        while (at >= 0 && !matches(self, at, marker))
        {
            at--;
        }
        if (at < 0)
        {
            return 0;
        }

        int start = at + marker.Length;
        int extracted = 0;
        using (ZipArchive zip = new ZipArchive(new MemoryStream(self, start, self.Length - start)))
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                string path = Path.Combine(folder, entry.FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.ExtractToFile(path, true);
                extracted++;
            }
        }
        return extracted;
    }

    static bool matches(byte[] data, int at, byte[] marker)
    {
        for (int i = 0; i < marker.Length; i++)
        {
            if (data[at + i] != marker[i])
            {
                return false;
            }
        }
        return true;
    }
}
