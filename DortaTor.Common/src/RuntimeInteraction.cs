using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace DortaTor.Common
{
    /// <summary>
    /// Represents a static class that contains methods for accessing the Windows registry.
    /// </summary>
    public static class RuntimeInteraction
    {
        private const string _KEY_PREFIX = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";
        private const string _KEY_VERSION = "Version";
        private const string _KEY_SP = "SP";

        #region Public Methods

        /// <summary>
        /// Returns an array of System.Version that represents the versions of the .NET Framework Runtime installed on this computer.
        /// </summary>
        public static Version[] GetRuntimeVersions() 
        {
            List<Version> versions = new List<Version>();
            RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(_KEY_PREFIX);
            string[] ndpSubKeys = ndpKey.GetSubKeyNames();
            foreach (string subKeyName in ndpSubKeys) 
            {
                if ('1' == subKeyName[1]) 
                {
                    versions.Add(new Version(subKeyName.TrimStart('v')));
                }
                else 
                {
                    RegistryKey v4Key = ndpKey.OpenSubKey(subKeyName);
                    // Keys such as "v4" and "CDF" hold no Version value of their own.
                    string v4Version = (string)v4Key.GetValue(_KEY_VERSION);
                    if (null != v4Version) 
                    {
                        versions.Add(new Version(v4Version));
                    }
                    v4Key.Close();
                }
            }
            ndpKey.Close();
            return (versions.ToArray());
        }

        /// <summary>
        /// Returns associated logic values of whether a .NET Framework Runtime having the specified version <paramref name="major"/>.<paramref name="minor"/> is installed on this computer.
        /// </summary>
        /// <param name="major">Version major number</param>
        /// <param name="minor">Version minor number</param>
        /// <returns>True if the specified version is installed, False if it is not.</returns>
        public static bool CheckForRuntime(int major, int minor) 
        {
            return (CheckForRuntime(major, minor, 0));
        }

        /// <summary>
        /// Returns associated logic values of whether a .NET Framework Runtime having the specified version <paramref name="major"/>.<paramref name="minor"/> and the minimum service pack <paramref name="servicePack"/> is installed on this computer.
        /// </summary>
        /// <param name="major">Version major number</param>
        /// <param name="minor">Version minor number</param>
        /// <param name="servicePack">Minimum service pack the specified version must have.</param>
        /// <returns>True if the specified version is installed, False if it is not.</returns>
        public static bool CheckForRuntime(int major, int minor, int servicePack) 
        {
            return (_ContainsVersion(new Version(major, minor), servicePack));
        }

        #endregion

        #region Private Methods

        private static bool _ContainsVersion(Version version, int servicePack) 
        {
            RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(_KEY_PREFIX);
            string[] ndpSubKeys = ndpKey.GetSubKeyNames();

            foreach (string subkeyName in ndpSubKeys) 
            {
                // Names such as "v4" and "CDF" do not parse as a version and are passed over.
                Version v;
                if (Version.TryParse(subkeyName.TrimStart('v'), out v) && v.Major == version.Major && v.Minor == version.Minor) 
                {
                    RegistryKey vKey = ndpKey.OpenSubKey(subkeyName);
                    if ('1' == subkeyName[1]) 
                    {
                        if (v.CompareTo(version) >= 0) 
                        {
                            return (_CheckServicePack(vKey, servicePack));
                        }
                    }
                    else if (null != vKey.GetValue(_KEY_VERSION))
                    {
                        Version v4 = new Version((string)vKey.GetValue(_KEY_VERSION));
                        if (v4.CompareTo(version) >= 0) 
                        {
                            return (_CheckServicePack(vKey, servicePack));
                        }
                    }
                }
            }

            return ( false );
        }

        private static bool _CheckServicePack(RegistryKey keyVersion, int servicePack) 
        {
            if (servicePack > 0) 
            {
                int lsp = (int)keyVersion.GetValue(_KEY_SP);
                return (lsp >= servicePack);
            }
            return (true);
        }

        #endregion
    }
}
