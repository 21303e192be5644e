/*
 * Saves and reads the scan engine choice as a string under a per-user registry key, and falls back
 * to "V2.0" when the key or the value is absent.
 */
using Microsoft.Win32;

namespace TSScan_Client.Settings
{
	internal class ScanEngineSettings
	{
		internal static void Save(string Value)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\QuaroRio\\TSScan", true);
			bool flag = registryKey == null;
			if (flag)
			{
				// CreateSubKey also creates any missing parent keys, so the first save works on a
				// fresh profile.
				registryKey = Registry.CurrentUser.CreateSubKey("Software\\QuaroRio\\TSScan");
			}
			registryKey.SetValue("ScanEngine", Value);
		}

		internal static string Read()
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\QuaroRio\\TSScan", true);
			bool flag = registryKey == null;
			string result;
			if (flag)
			{
				result = "V2.0";
			}
			else
			{
				// If the stored value is not a string, this cast throws instead of falling back to
				// the default.
				bool flag2 = (string)registryKey.GetValue("ScanEngine") == null;
				if (flag2)
				{
					result = "V2.0";
				}
				else
				{
					result = (string)registryKey.GetValue("ScanEngine");
				}
			}
			return result;
		}
	}
}
