/*
 * Reads, writes and deletes values and subkeys under one key path in a chosen registry hive.
 * Initialize must run first to store the path and hive; each operation then opens the subkey
 * afresh, uses it and disposes it. Reads use OpenSubKey, which gives null for a missing key, while
 * writes and deletes use CreateSubKey, which creates the path when it is absent. Every failure is
 * logged and reported as false or null instead of thrown.
 */
using CSharpUtils.Logger;
using Microsoft.Win32;
using System;

namespace CSharpUtils.RegistryUtils
{
    public class RegistryHandler
    {
        private string KeyPath { get; set; }
        /// <summary>
        /// Root hive key taken from Registry; the subkeys opened from it are disposed per call, but
        /// the hive itself is not.
        /// </summary>
        private RegistryKey RegistryKey { get; set; }
        /// <summary>
        /// Starts true and is only ever cleared, by an unknown hive in Initialize; after that,
        /// every operation on this instance refuses, even if Initialize is called again with a
        /// valid hive. Because it starts true, an operation before Initialize reaches a null
        /// RegistryKey, throws and ends in the logged fallback.
        /// </summary>
        private bool CanWeDoRegistryOperations = true;

        public void Initialize(string KeyPath, HKEY_MODES HKEY_MODE)
        {
            try
            {
                this.KeyPath = KeyPath;
                switch (HKEY_MODE)
                {
                    case HKEY_MODES.HKEY_CLASSES_ROOT:
                        RegistryKey = Registry.ClassesRoot;
                        break;
                    case HKEY_MODES.HKEY_CURRENT_USER:
                        RegistryKey = Registry.CurrentUser;
                        break;
                    case HKEY_MODES.HKEY_LOCAL_MACHINE:
                        RegistryKey = Registry.LocalMachine;
                        break;
                    case HKEY_MODES.HKEY_USERS:
                        RegistryKey = Registry.Users;
                        break;
                    case HKEY_MODES.HKEY_CURRENT_CONFIG:
                        RegistryKey = Registry.CurrentConfig;
                        break;
                    // Reached by enum values outside the five listed hives; RegistryKey stays as
                    // it was.
                    default:
                        CanWeDoRegistryOperations = false;
                        Logger.Logger.Instance?.Error($"Invalid hkey used to initialise registry handler: {HKEY_MODE}");
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
            }
        }

        public void GetDataFromRegistry(string DataName, out object Data)
        {
            try
            {
                if (CanWeDoRegistryOperations)
                {
                    // OpenSubKey opens read-only and does not create, so a missing path is
                    // reported rather than created.
                    using (RegistryKey SubKey = RegistryKey.OpenSubKey(KeyPath))
                    {
                        if (SubKey == null)
                        {
                            Logger.Logger.Instance?.Fatal("Key not found");
                            Data = null;
                            return;
                        }

                        // A non-null result is fetched again by a second GetValue call for the
                        // output.
                        if (SubKey.GetValue(DataName) != null)
                        {
                            Data = SubKey.GetValue(DataName);
                        }
                        else
                        {
                            Logger.Logger.Instance?.Error("Value not found");
                            Data = null;
                        }
                    }
                }
                else
                {
                    Logger.Logger.Instance?.Error("Unable to perform get value operation due to improper initialisation");
                    Data = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                Data = null;
            }
        }

        public bool SetDataIntoRegistry(string DataName, object Data, RegistryValueKind RegistryValueKind)
        {
            try
            {
                if (CanWeDoRegistryOperations)
                {
                    // CreateSubKey opens for writing and creates the path when it is absent;
                    // without write access it throws and the method returns false.
                    using (RegistryKey SubKey = RegistryKey.CreateSubKey(KeyPath))
                    {
                        if (SubKey == null)
                        {
                            Logger.Logger.Instance?.Fatal("Key not found");
                            return false;
                        }

                        // Data must suit RegistryValueKind; for example, a string such as "abc"
                        // with DWord throws and returns false.
                        SubKey.SetValue(DataName, Data, RegistryValueKind);
                        return true;
                    }
                }
                else
                {
                    Logger.Logger.Instance?.Error("Unable to perform set value operation due to improper initialisation");
                    return false;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }
        }

        public bool DeleteNameAndDataFromRegistry(string DataName)
        {
            try
            {
                if ( CanWeDoRegistryOperations)
                {
                    // Uses CreateSubKey, so deleting a value from a missing path first creates the
                    // empty key and then fails on the value.
                    using (RegistryKey SubKey = RegistryKey.CreateSubKey(KeyPath))
                    {
                        if (SubKey == null)
                        {
                            Logger.Logger.Instance?.Fatal("Key not found");
                            return false;
                        }

                        // Throws when DataName does not exist, so deleting an absent value logs
                        // Fatal and returns false.
                        SubKey.DeleteValue(DataName);
                        return true;
                    }
                }
                else
                {
                    Logger.Logger.Instance?.Error("Unable to perform set value operation due to improper initialisation");
                    return false;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }

        }

        public bool DeleteKeyTreeFromRegistry(string KeyName)
        {
            try
            {
                if ( CanWeDoRegistryOperations)
                {
                    // Like the value deletion, this creates KeyPath when it is missing before
                    // deleting beneath it.
                    using (RegistryKey SubKey = RegistryKey.CreateSubKey(KeyPath))
                    {
                        if (SubKey == null)
                        {
                            Logger.Logger.Instance?.Fatal("Key not found");
                            return false;
                        }

                        // Removes KeyName, relative to KeyPath, with all its subkeys and values; a
                        // missing KeyName throws and returns false.
                        SubKey.DeleteSubKeyTree(KeyName);
                        return true;
                    }
                }
                else
                {
                    Logger.Logger.Instance?.Error("Unable to perform set value operation due to improper initialisation");
                    return false;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }
        }
    }
}
