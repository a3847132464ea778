/*
 * Loads read-only TextAsset data bundled under Unity Resources and deserializes it. The abstract
 * base fixes the load path, and the two subclasses pick binary or XML format by overriding
 * Serialize and Deserialize. A missing asset yields default(T) without logging.
 */
using UnityEngine;

namespace DataManagement
{
    public class BinaryResourcesDataManager : ResourcesDataManager
    {
        protected override byte[] Serialize<T>(T toSerialize)
        {
            return Serializer.Serialize(toSerialize);
        }

        protected override T Deserialize<T>(byte[] serializedData)
        {
            return Serializer.Deserialize<T>(serializedData);
        }
    }
    public class XMLResourcesDataManager : ResourcesDataManager
    {
        protected override byte[] Serialize<T>(T toSerialize)
        {
            return Serializer.SerializeXML(toSerialize);
        }

        protected override T Deserialize<T>(byte[] serializedData)
        {
            return Serializer.DeserializeXML<T>(serializedData);
        }
    }
    public abstract class ResourcesDataManager
    {
        protected readonly string loadingError = "==== DATA LOADING: Error loading at ";

        public T LoadData<T>(string path)
        {
            byte[] serializedDataFile = ReadDataFile(path);
            
            T data = default(T);
            if (serializedDataFile != null)
            {
                data = Deserialize<T>(serializedDataFile);
            }

            return data;
        }

        protected virtual byte[] ReadDataFile(string path)
        {
            // The path is relative to a Resources folder and has no extension; the 'as' cast gives
            // null when the asset is not a TextAsset.
            TextAsset data = Resources.Load(path) as TextAsset;
            if (data != null)
            {
                return data.bytes;
            }
            return null;
        }

        protected abstract byte[] Serialize<T>(T toSerialize);
        protected abstract T Deserialize<T>(byte[] serializedData);
    }
}
