/*
 * Windows-only helpers for .rdlevel files. CheckForFileExtension finds a level path among the
 * process's command-line arguments. CheckExtensionAssociation writes the file association under
 * HKEY_CURRENT_USER when it is missing or stale, then tells the shell to refresh.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RDLevelEditor
{
    public static class ExtensionAssociation
    {
        /// <summary>
        /// Used both to rebuild the executable path from Application.dataPath and as the key name
        /// under Applications.
        /// </summary>
        private const string ExeName = "Rhythm Doctor Editor.exe";
        private const string FileRegPath = @"Software\Classes\Applications\";
        private const string OpenAppRegPath = @"\shell\open\command";
        private const string AppAssocPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\";

        /// <summary>
        /// Shell32 notification used after the registry writes so Explorer picks up the new
        /// association.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Returns the first argument that contains the extension anywhere in it, so
        /// "a.rdlevel.bak" also matches. Returns null when there are no arguments or none match.
        /// </summary>
        public static string CheckForFileExtension(string extension)
        {
            var arguments = Environment.GetCommandLineArgs();

            if (arguments.Length == 0)
            {
                return null;
            }

            foreach (var argument in arguments)
            {
                if (argument.Contains(extension))
                {
                    return argument;
                }
            }

            return null;
        }

        public static void CheckExtensionAssociation()
        {
            // Application.dataPath ends in the executable's name plus "_Data". Removing that part
            // and appending the executable name gives the path, which is then converted to
            // backslashes for the registry.
            var applicationLocation = UnityEngine.Application.dataPath.Replace(ExeName.Replace(".exe", string.Empty) + "_Data", string.Empty);
            applicationLocation += "/" + ExeName;
            applicationLocation = applicationLocation.Replace("/", @"\");

            /* Enables icon showing */
            if (Registry.CurrentUser.OpenSubKey(AppAssocPath + @".rdlevel\UserChoice", false) == null ||
                Registry.CurrentUser.OpenSubKey(FileRegPath + ExeName + OpenAppRegPath, false) == null ||
                Registry.CurrentUser.OpenSubKey(FileRegPath + ExeName + OpenAppRegPath, false).GetValue("version") == null ||
                Convert.ToInt32(Registry.CurrentUser.OpenSubKey(FileRegPath + ExeName + OpenAppRegPath, false).GetValue("version")) < 67 ||
                (!Convert.ToString(Registry.CurrentUser.OpenSubKey(FileRegPath + ExeName + OpenAppRegPath, false).GetValue(string.Empty)).Equals("\"" + applicationLocation + "\" \"%1\"") &&
                 Convert.ToInt32(Registry.CurrentUser.OpenSubKey(FileRegPath + ExeName + OpenAppRegPath, false).GetValue("version")) < 67))
            {
                // Reached when the .rdlevel UserChoice key, the open-command key or its version
                // value is missing, or the version is below 67.
                var appName = "Rhythm Doctor Level";
                var registryKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ".rdlevel");
                var registryKeyApplication = Registry.CurrentUser.CreateSubKey(FileRegPath + ExeName);
                var registryKeyAssociation = Registry.CurrentUser.CreateSubKey(AppAssocPath + ".rdlevel");

                // Under Software\Classes\.rdlevel, the icon is taken from the executable's first
                // icon resource (",0"), and the perceived type is Text.
                registryKey.CreateSubKey("DefaultIcon").SetValue(string.Empty, applicationLocation + ",0");
                registryKey.CreateSubKey("PerceivedType").SetValue(string.Empty, "Text");

                registryKeyApplication.SetValue(string.Empty, appName);
                // The open and edit commands pass the clicked file as "%1". The version value 67
                // written next is what the check above reads on later runs.
                registryKeyApplication.CreateSubKey("shell\\open\\command").SetValue(string.Empty, "\"" + applicationLocation + "\" \"%1\"");
                registryKeyApplication.CreateSubKey("shell\\open\\command").SetValue("version", 67);
                registryKeyApplication.CreateSubKey("shell\\edit\\command").SetValue(string.Empty, "\"" + applicationLocation + "\" \"%1\"");
                registryKeyApplication.CreateSubKey("DefaultIcon").SetValue(string.Empty, applicationLocation + ",0");

                // Repeated writes to a and b overwrite each other. The key ends with a to d all
                // set to the executable name and MRUList set to "abcde".
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue(string.Empty, ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("a", ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("b", ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("a", ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("b", ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("a", ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("b", ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("c", ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("d", ExeName);
                registryKeyAssociation.CreateSubKey("OpenWithList").SetValue("MRUList", "abcde");

                // 0x08000000 is the shell's association-changed event, which makes Explorer reload
                // file icons and associations.
                SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
