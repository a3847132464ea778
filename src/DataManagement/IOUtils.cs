using System.IO;
using UnityEngine;

namespace DataManagement
{
	public static class IOUtils
	{
		/// <summary>
		/// The folder of the player's data files, ending in a slash.
		/// </summary>
		public static string DataPath
		{
			get { return Application.persistentDataPath + "/"; }
		}

		public static void CreateDirectory(string directory)
		{
			Directory.CreateDirectory(directory);
		}
	}
}
