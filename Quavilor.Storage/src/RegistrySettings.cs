/*
 * Reads, writes and deletes string and DWORD registry values under LocalMachine, CurrentUser,
 * Users and ClassesRoot. Each public method fixes the hive and value kind and forwards to a
 * private helper, which opens the base key through OpenView and disposes every key it opens. Reads
 * and deletes log errors and swallow them, so a getter returns its fallback of "" or -1 for a
 * missing key, a missing value or a failure alike. Writes create the subkey if needed and rethrow
 * after logging. No state is kept between calls.
 */
using System;
using Quavilor.Foundation.Diagnostics;
using Microsoft.Win32;

namespace Quavilor.Storage
{
	/// <summary>
	/// Provides registry access.
	/// </summary>
	public class RegistrySettings
	{
		public static string GetLocalMachineString(string subkey, string valueName)
		{
			string registryValue = string.Empty;
			object getValue = GetValue(RegistryHive.LocalMachine, subkey, valueName);
			if (getValue != null)
			{
				// Other value kinds are converted too: a DWORD 5 gives "5", and a multi-string
				// value gives its array type name.
				registryValue = Convert.ToString(getValue);
			}
			return registryValue;
		}

		public static void SetLocalMachineString(string subkey, string valueName, string value)
		{
			SetValue(RegistryHive.LocalMachine, subkey, valueName, value, RegistryValueKind.String);
		}

		public static int GetLocalMachineDWord(string subkey, string valueName)
		{
			// A stored -1 cannot be told apart from a missing value or a read failure.
			int registryValue = -1;
			object getValue = GetValue(RegistryHive.LocalMachine, subkey, valueName);
			if (getValue != null)
			{
				// A string value "42" converts to 42; a non-numeric string throws FormatException
				// here, outside GetValue's catch.
				registryValue = Convert.ToInt32(getValue);
			}
			return registryValue;
		}

		public static void SetLocalMachineDWord(string subkey, string valueName, int value)
		{
			SetValue(RegistryHive.LocalMachine, subkey, valueName, value, RegistryValueKind.DWord);
		}

		/// <summary>
		/// The helper catches the exception thrown when the key has child subkeys or does not
		/// exist, so either case only logs.
		/// </summary>
		public static void DeleteLocalMachineSubkey(string subkey)
		{
			DeleteSubKey(RegistryHive.LocalMachine, subkey);
		}

		public static void DeleteLocalMachineValue(string subkey, string valueName)
		{
			DeleteValue(RegistryHive.LocalMachine, subkey, valueName);
		}

		public static void SetCurrentUserString(string subkey, string valueName, string value)
		{
			SetValue(RegistryHive.CurrentUser, subkey, valueName, value, RegistryValueKind.String);
		}

		public static void SetCurrentUserDWord(string subkey, string valueName, int value)
		{
			SetValue(RegistryHive.CurrentUser, subkey, valueName, value, RegistryValueKind.DWord);
		}

		public static string GetCurrentUserString(string subkey, string valueName)
		{
			string registryValue = string.Empty;
			object getValue = GetValue(RegistryHive.CurrentUser, subkey, valueName);
			if (getValue != null)
			{
				registryValue = Convert.ToString(getValue);
			}
			return registryValue;
		}

		public static int GetCurrentUserDWord(string subkey, string valueName)
		{
			int registryValue = -1;
			object getValue = GetValue(RegistryHive.CurrentUser, subkey, valueName);
			if (getValue != null)
			{
				registryValue = Convert.ToInt32(getValue);
			}
			return registryValue;
		}

		public static void DeleteCurrentUserSubkey(string subkey)
		{
			DeleteSubKey(RegistryHive.CurrentUser, subkey);
		}

		public static void DeleteCurrentUserValue(string subkey, string valueName)
		{
			DeleteValue(RegistryHive.CurrentUser, subkey, valueName);
		}

		/// <summary>
		/// Paths are relative to HKEY_USERS, so the subkey starts with the name of a loaded user
		/// hive.
		/// </summary>
		public static string GetUserString(string subkey, string valueName)
		{
			string registryValue = string.Empty;
			object getValue = GetValue(RegistryHive.Users, subkey, valueName);
			if (getValue != null)
			{
				registryValue = Convert.ToString(getValue);
			}
			return registryValue;
		}

		public static void SetUserString(string subkey, string valueName, string value)
		{
			SetValue(RegistryHive.Users, subkey, valueName, value, RegistryValueKind.String);
		}

		public static int GetUserDWord(string subkey, string valueName)
		{
			int registryValue = -1;
			object getValue = GetValue(RegistryHive.Users, subkey, valueName);
			if (getValue != null)
			{
				registryValue = Convert.ToInt32(getValue);
			}
			return registryValue;
		}

		public static void SetUserDWord(string subkey, string valueName, int value)
		{
			SetValue(RegistryHive.Users, subkey, valueName, value, RegistryValueKind.DWord);
		}

		public static string GetClassString(string subkey, string valueName)
		{
			string registryValue = string.Empty;
			object getValue = GetValue(RegistryHive.ClassesRoot, subkey, valueName);
			if (getValue != null)
			{
				registryValue = Convert.ToString(getValue);
			}
			return registryValue;
		}

		public static void SetClassString(string subkey, string valueName, string value)
		{
			SetValue(RegistryHive.ClassesRoot, subkey, valueName, value, RegistryValueKind.String);
		}

		private static RegistryKey OpenView(RegistryHive registryHive)
		{
			RegistryKey view;

			// This variable is set only for a 32-bit process running on 64-bit Windows.
			bool isWow6432Node = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));

			// The 64-bit view lets a 32-bit process read and write the native keys rather than
			// their WOW6432Node copies.
			if (Environment.Is64BitOperatingSystem || isWow6432Node)
            {
				view = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
            }
            else
            {
				view = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry32);
			}

			return view;
		}

		private static object GetValue(RegistryHive registryHive, string subKey, string valueName)
		{
			object value = null;
			try
			{
				using (RegistryKey registry = OpenView(registryHive))
				{
					using (RegistryKey regKey = registry.OpenSubKey(subKey))
					{
						if (regKey != null)
						{
							// Returns null when the value is absent; a null or empty valueName
							// reads the key's default value.
							value = regKey.GetValue(valueName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Write(ex.Message);
				LogManager.Instance.Write(ex.StackTrace);
			}
			return value;
		}

		private static void SetValue(RegistryHive registryHive, string subKey, string valueName, object value, RegistryValueKind valueKind)
		{
			try
			{
				using (RegistryKey registry = OpenView(registryHive))
				{
					// CreateSubKey opens the key writable and creates any missing levels, so
					// "A\B\C" works when only A exists.
					using (RegistryKey regKey = registry.CreateSubKey(subKey))
					{
						if (regKey != null)
						{
							regKey.SetValue(valueName, value, valueKind);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Errors such as access denied on LocalMachine are logged and passed on, so the
				// caller knows the value was not stored.
				LogManager.Instance.Write(ex.Message);
				LogManager.Instance.Write(ex.StackTrace);
				throw;
			}

		}

		private static void DeleteSubKey(RegistryHive registryHive, string subkey)
		{
			try
			{
				using (RegistryKey registry = OpenView(registryHive))
				{
					// DeleteSubKey throws when the key has child subkeys or does not exist; the
					// catch below logs both cases.
					registry.DeleteSubKey(subkey);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Write(ex.Message);
				LogManager.Instance.Write(ex.StackTrace);
			}
		}

		private static void DeleteValue(RegistryHive registryHive, string subkey, string valueName)
		{
			try
			{
				using (RegistryKey registry = OpenView(registryHive))
				{
					// Write access is requested because DeleteValue needs it; deleting a value
					// that does not exist throws, and the catch below logs it.
					using (RegistryKey rkRegKey = registry.OpenSubKey(subkey, true))
					{
						if (rkRegKey != null)
						{
							rkRegKey.DeleteValue(valueName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Write(ex.Message);
				LogManager.Instance.Write(ex.StackTrace);
			}
		}
	}
}
