// Stand-in for an application's installer and uninstaller, made for the test data of this machine;
// not a real installer.
//   setup.exe install FILE    writes FILE, the installed application's file that its definition checks
//   setup.exe uninstall KEY   removes the uninstall key KEY (under HKLM) from the registry
using System.IO;
using Microsoft.Win32;

class Setup
{
    static int Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "install")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(args[1]));
            File.WriteAllText(args[1], "installed");
            return 0;
        }
        if (args.Length == 2 && args[0] == "uninstall")
        {
            Registry.LocalMachine.DeleteSubKeyTree(args[1], false);
            return 0;
        }
        return 1;
    }
}
