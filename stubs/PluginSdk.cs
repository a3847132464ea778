// Stand-in for the publisher's plug-in SDK: the remote-config access (PluginManager) and the prefs
// agent (PluginAgents.RemotePrefsAgent). The remote-config server is stood in for by the local file
// RemoteConfig.txt next to PlayerPrefs (Application.persistentDataPath), one "name=value" a line.
using System.IO;
using UnityEngine;

public static class PluginManager
{
	// The values are read from the local file on each request, so the manager is ready at once.
	public static bool IsPluginManagerReady
	{
		get { return true; }
	}

	public static event System.Action PluginManagerIsReadyEvent;

	public static string GetRemoteParameter(string name)
	{
		string file = Path.Combine(Application.persistentDataPath, "RemoteConfig.txt");
		if (File.Exists(file))
		{
			foreach (string line in File.ReadAllLines(file))
			{
				int split = line.IndexOf('=');
				if (split > 0 && line.Substring(0, split).Trim() == name)
				{
					return line.Substring(split + 1).Trim();
				}
			}
		}
		return string.Empty;
	}
}

namespace PluginAgents
{
	/// <summary>
	/// Preferences the SDK would also sync to its server; kept in PlayerPrefs.
	/// </summary>
	public static class RemotePrefsAgent
	{
		public static int GetInt(string key, int defaultValue = 0)
		{
			return PlayerPrefs.GetInt(key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}

		public static string GetString(string key, string defaultValue)
		{
			return PlayerPrefs.GetString(key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}

		public static void Save()
		{
			PlayerPrefs.Save();
		}
	}
}
