// Stand-in for the Windows registry, which Linux does not have. Only what View calls is here.
// Keys are folders and values are files under the user's config folder
// (Environment.SpecialFolder.ApplicationData), so what is stored outlasts the program.
using System;
using System.IO;

namespace Microsoft.Win32
{
    public static class Registry
    {
        //read anew each time, so the config folder can be pointed elsewhere
        public static RegistryKey CurrentUser
        {
            get { return new RegistryKey(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)); }
        }
    }

    public class RegistryKey
    {
        private string folder;

        internal RegistryKey(string folder)
        {
            this.folder = folder;
        }

        private string pathOf(string name)
        {
            return Path.Combine(folder, name.Replace('\\', Path.DirectorySeparatorChar));
        }

        //null when the key is not there
        public RegistryKey OpenSubKey(string name)
        {
            return Directory.Exists(pathOf(name)) ? new RegistryKey(pathOf(name)) : null;
        }

        public RegistryKey OpenSubKey(string name, bool writable)
        {
            return OpenSubKey(name);
        }

        public RegistryKey CreateSubKey(string name)
        {
            Directory.CreateDirectory(pathOf(name));
            return new RegistryKey(pathOf(name));
        }

        //null for a missing value, an int for a value set as an int
        public object GetValue(string name)
        {
            string file = pathOf(name);
            if (!File.Exists(file))
                return null;
            string text = File.ReadAllText(file);
            int number;
            if (int.TryParse(text, out number))
                return number;
            return text;
        }

        public void SetValue(string name, object value)
        {
            File.WriteAllText(pathOf(name), value.ToString());
        }

        //each value file is closed after its read or write, so nothing is held open
        public void Close()
        {
        }
    }
}
