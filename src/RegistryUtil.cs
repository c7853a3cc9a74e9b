using System;
using System.Collections.Generic;

using Microsoft.Win32;

namespace NationalInstruments.Cvi.VS2008
{
  /// <summary>
  /// Every public member is static. The private constructor stops anyone creating an instance. Each
  /// method turns any exception into a CviException and keeps the original as the inner exception.
  /// </summary>
  internal sealed class RegistryUtil
  {
    private RegistryUtil()
    {
    }

    #region KeyValue tests
    //---------------------------------------------------------------------
    // KeyExists
    // Tests existence of a registry key. Will return false if the key or
    // any parent in keyName does not exist.
    //---------------------------------------------------------------------
    public static bool KeyExists(RegistryKey hive, string keyName)
    {
      try {
        bool exists = false;

        // OpenSubKey returns null rather than throwing when the key or any parent is missing, so a
        // null result means the key does not exist.
        using (RegistryKey readKey = hive.OpenSubKey(keyName)) {
          exists = (readKey != null);

          // NOTE: we must not call key.Close() until we are completely done with the
          // key, unless we have retrieved what we needed already. Once closed, we
          // will be unable to access any of its values or subkeys.
          if (readKey != null) {
            readKey.Close();
          }
        }

        return exists;
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }

    //---------------------------------------------------------------------
    // ValueExists
    // Tests existence of a registry value, specified by keyName:valueName. 
    // Will return false if the value does not exist, or if the key or
    // any parent in keyName does not exist.
    //---------------------------------------------------------------------
    public static bool ValueExists(RegistryKey hive, string keyName, string valueName)
    {
      try {
        bool exists = false;

        using (RegistryKey readKey = hive.OpenSubKey(keyName)) {
          if (readKey != null) {
            object regValue = readKey.GetValue(valueName);
            // GetValue returns null for a missing value name, so a value that exists with any type
            // counts as present.
            exists = (regValue != null);

            // NOTE: we must not call key.Close() until we are completely done with the
            // key, unless we have retrieved what we needed already. Once closed, we
            // will be unable to access any of its values or subkeys.
            readKey.Close();
          }
        }

        return exists;
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }
    #endregion

    #region GetValue methods
    //---------------------------------------------------------------------
    // GetStringValue
    // Returns string; empty string if not found.
    //---------------------------------------------------------------------
    public static string GetStringValue(RegistryKey hiveKey, string regKey, string regValue)
    {
      try {
        using (RegistryKey key = hiveKey.OpenSubKey(regKey)) {
          if (key == null) {
            return string.Empty;
          }

          object readVal = key.GetValue(regValue);
          key.Close();
          // Non-string values are converted with ToString. Surrounding whitespace is always
          // trimmed, so the caller cannot tell a missing value from an all-blank one.
          return (readVal == null) ? string.Empty : readVal.ToString().Trim();
        }
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }

    //---------------------------------------------------------------------
    // SetStringValue
    //---------------------------------------------------------------------
    public static void SetStringValue(RegistryKey hiveKey, string regKey, string regValue, string setting)
    {
      try {
        // CreateSubKey creates any missing keys along the path and opens the key for writing, so a
        // write never fails just because the key is absent.
        using (RegistryKey key = hiveKey.CreateSubKey(regKey)) {
          key.SetValue(regValue, setting);
          key.Close();
        }
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }

    //---------------------------------------------------------------------
    // GetDwordValue
    // Returns int; zero if not found
    //---------------------------------------------------------------------
    public static int GetDwordValue(RegistryKey hiveKey, string regKey, string regValue)
    {
      try {
        using (RegistryKey key = hiveKey.OpenSubKey(regKey)) {
          if (key == null) {
            return 0;
          }

          object readVal = key.GetValue(regValue);
          key.Close();
          if (readVal == null) {
            return 0;
          }

          int setting = 0;
          try {
            // Unboxing succeeds only for a boxed int, which is what a DWORD read returns. A QWORD
            // or string value throws here.
            setting = (int)readVal;
          }
          catch (InvalidCastException) {
            // cast failed because value was not an int
            // We don't care because we handle it below.
          }

          // A value of the wrong type gives 0, the same result as a missing value.
          return setting;
        }
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }

    //---------------------------------------------------------------------
    // SetDwordValue
    //---------------------------------------------------------------------
    public static void SetDwordValue(RegistryKey hiveKey, string regKey, string regValue, int setting)
    {
      try {
        using (RegistryKey key = hiveKey.CreateSubKey(regKey)) {
          key.SetValue(regValue, setting);
          key.Close();
        }
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }

    //---------------------------------------------------------------------
    // GetBoolValue
    // Returns bool; true if reg value is nonzero, false if zero or
    // not found.
    //---------------------------------------------------------------------
    public static bool GetBoolValue(RegistryKey hiveKey, string regKey, string regValue)
    {
      try {
        // GetDwordValue already returns 0 for a missing value or one of another type, so those
        // cases read as false.
        return (GetDwordValue(hiveKey, regKey, regValue) != 0);
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }

    //---------------------------------------------------------------------
    // SetBoolValue
    // Set true to output a dword value of 1 else false will output a
    // dword value of 0
    //---------------------------------------------------------------------
    public static void SetBoolValue(RegistryKey hiveKey, string regKey, string regValue, bool setting)
    {
      SetDwordValue(hiveKey, regKey, regValue, setting ? 1 : 0);
    }
    #endregion
    
    #region KeyValue Enumeration
    // This method returns a listing of the value names within the specified key
    // Since names are typically what matter and not the actual values associated with
    // the name, they are the only content this method exposes.
    //---------------------------------------------------------------------
    // GetStringValueNames
    // Returns listing of value names; empty list if not found.
    //---------------------------------------------------------------------
    public static List<string> GetStringValueNames(RegistryKey hiveKey, string regKey)
    {
      try {
        List<string> valueNames = new List<string>();
        using (RegistryKey key = hiveKey.OpenSubKey(regKey)) {
          if (key != null) {
            // If the key is missing, the method returns an empty list, not null.
            valueNames.AddRange(key.GetValueNames());
          }
        }

        return valueNames;
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }

    //---------------------------------------------------------------------
    // GetStringValues
    // Returns listing of the values for each value name; empty list if not found.
    //---------------------------------------------------------------------
    public static string[] GetStringValues(RegistryKey hiveKey, string regKey)
    {
      try {
        List<string> values = new List<string>();
        using (RegistryKey key = hiveKey.OpenSubKey(regKey)) {
          if (key != null) {
            string[] valueNames = key.GetValueNames();
            foreach (string valueName in valueNames) {
              object readVal = key.GetValue(valueName);
              if (readVal != null) {
                // Only REG_SZ-style values that read back as string are kept. Multi-string, binary
                // and DWORD values are skipped, so the result may have fewer items than
                // GetStringValueNames returns.
                string readStringVal = readVal as string;
                if (readStringVal != null) {
                  values.Add(readStringVal);
                }
              }
            }
          }
        }

        string[] valueList = new string[values.Count];
        values.CopyTo(valueList, 0);
        return valueList;
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }

    //---------------------------------------------------------------------
    // GetSubKeyNames
    // Returns listing of sub key names; empty list if not found
    //---------------------------------------------------------------------
    public static string[] GetSubKeyNames(RegistryKey hiveKey, string regKey)
    {
      try {
        using (RegistryKey key = hiveKey.OpenSubKey(regKey)) {
          if (key != null) {
            return key.GetSubKeyNames();
          }
        }

        // A missing key gives an empty array, never null.
        return new string[0];
      }
      catch (Exception e) {
        throw new CviException(e.Message, e);
      }
    }
    #endregion
  }
}
