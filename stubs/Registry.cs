// Stand-in for the Windows registry (Microsoft.Win32.Registry and RegistryKey), compiled into
// BradaRio.Shared.Modules when not building on Windows. A key is a folder and a value is a file
// holding its text; LocalMachine is the folder HKEY_LOCAL_MACHINE under the folder that the
// environment variable REGISTRY_ROOT names.
using System;
using System.IO;

namespace Microsoft.Win32
{
    public static class Registry
    {
        public static RegistryKey LocalMachine =>
            new RegistryKey(Path.Combine(Environment.GetEnvironmentVariable("REGISTRY_ROOT") ?? string.Empty, "HKEY_LOCAL_MACHINE"));
    }

    public sealed class RegistryKey : IDisposable
    {
        private readonly string _path;

        internal RegistryKey(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Null where the key's folder is missing, as for a key that does not exist. A name may
        /// hold several levels, split by backslashes.
        /// </summary>
        public RegistryKey OpenSubKey(string name)
        {
            var path = Path.Combine(_path, name.Replace('\\', Path.DirectorySeparatorChar));
            return Directory.Exists(path) ? new RegistryKey(path) : null;
        }

        /// <summary>
        /// The value's text without a trailing line break, or null where its file is missing.
        /// </summary>
        public object GetValue(string name)
        {
            var path = Path.Combine(_path, name);
            return File.Exists(path) ? File.ReadAllText(path).TrimEnd('\r', '\n') : null;
        }

        /// <summary>
        /// A folder holds no handle, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
