// Stand-in for Firefox's installer: makes FOLDER/firefox.exe and FOLDER/defaults/pref, and registers FOLDER as
// Firefox in Mono's registry (HKLM SOFTWARE\Clients\StartMenuInternet), as the installer does on Windows.
// Use: csharp register-firefox.csx -- FOLDER
using System.IO;
using Microsoft.Win32;

string exe = Path.Combine(Path.GetFullPath(Args[0]), "firefox.exe");
DirectoryInfo pref = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(exe), "defaults", "pref"));
File.WriteAllText(exe, "");
using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Clients\\StartMenuInternet\\FIREFOX.EXE"))
{
    key.SetValue(null, "Firefox");
    key.CreateSubKey("shell\\open\\command").SetValue(null, "\"" + exe + "\"");
    key.CreateSubKey("DefaultIcon").SetValue(null, exe + ",0");
}
