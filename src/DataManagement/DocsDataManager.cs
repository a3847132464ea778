/*
 * Stores serialized objects under string keys as Base64 text in the remote prefs store, and moves
 * any older .txt file under IOUtils.DataPath into that store the first time its key is read.
 * LoadData calls ReadData, which copies a found file into prefs, deletes the file, then reads the
 * value back from prefs. A missing or empty prefs entry yields null bytes, so LoadData logs the
 * path and returns default(T). SaveData serializes the object, writes the Base64 string and saves
 * the prefs at once.
 */
using System.IO;
using UnityEngine;

namespace DataManagement
{
    public class DocsDataManager
    {
        protected readonly string fileExtension = ".txt";
        protected readonly string loadingError = "====DATA LOADING: File not found at ";

        public T LoadData<T>(string path)
        {
            var serializedData = ReadData(path);

            // For value types a missing entry returns the type's zero value, which looks the same
            // as a stored zero.
            T data = default(T);
            if (serializedData != null)
                data = Deserialize<T>(serializedData);
            else
                Debug.Log(loadingError + path);

            return data;
        }

        #region Read
		
        protected virtual byte[] ReadData(string path)
        {
            var fileData = ReadDataFile(path);
            if (fileData != null)
            {
                // The file is deleted only after its bytes are written to prefs, so if that write
                // throws the file is still on disk.
                SaveData(fileData, path);
                ClearOldDataFile(path);
            }
            // Reading back from prefs even after a migration means every load goes through the
            // same Base64 round trip.
            return ReadDataPrefs(path);
        }

        protected virtual byte[] ReadDataFile(string path)
        {
            // Plain concatenation, e.g. path "save/slot1" becomes DataPath + "save/slot1.txt".
            string fullPath = IOUtils.DataPath + path + fileExtension;
            if (File.Exists(fullPath))
            {
                return File.ReadAllBytes(fullPath);
            }
            return null;
        }

        protected virtual void ClearOldDataFile(string path)
        {
            string fullPath = IOUtils.DataPath + path + fileExtension;
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        protected virtual byte[] ReadDataPrefs(string path)
        {
            // The empty-string default makes a missing key and an empty stored value both return
            // null.
            string textLoad = PluginAgents.RemotePrefsAgent.GetString(path, string.Empty);
            if (!string.IsNullOrEmpty(textLoad))
            {
                // FromBase64String throws FormatException if the stored text is not valid Base64.
                return System.Convert.FromBase64String(textLoad);
            }
            return null;
        }

        #endregion
        #region Write

        public void SaveData<T>(string path, T data)
        {
            var serializedData = Serialize(data);
            // A null or zero-length result writes nothing and leaves the previous stored value in
            // place.
            if (serializedData != null && serializedData.Length > 0)
                SaveData(serializedData, path);
        }

        void SaveData(byte[] serialized, string path)
        {
            SaveDataPrefs(serialized, path);
        }

        void SaveDataFile(byte[] serialized, string path)
        {
            path = IOUtils.DataPath + path + fileExtension;
            // Needs a '/' in the full path; otherwise LastIndexOf returns -1 and Substring throws.
            string directory = path.Substring(0, path.LastIndexOf('/'));
            IOUtils.CreateDirectory(directory);
            File.WriteAllBytes(path, serialized);
        }

        void SaveDataPrefs(byte[] serialized, string path)
        {
            PluginAgents.RemotePrefsAgent.SetString(path, System.Convert.ToBase64String(serialized));
            // Save runs after every single write, so each SaveData persists immediately.
            PluginAgents.RemotePrefsAgent.Save();
        }

        #endregion

        protected string GetFullDirectory(string dataPathRelativeDirectory)
        {
            return IOUtils.DataPath + dataPathRelativeDirectory; ;
        }

        protected byte[] Serialize<T>(T toSerialize)
        {
            return Serializer.Serialize(toSerialize);
        }

        protected T Deserialize<T>(byte[] serializedData)
        {
            return Serializer.Deserialize<T>(serializedData);
        }
    }
}
