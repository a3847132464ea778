using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Turns data into bytes and back: binary (level files, saved data) and XML (config files).
/// Bytes that do not hold a T give default(T).
/// </summary>
public static class Serializer
{
	public static byte[] Serialize<T>(T data)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			new BinaryFormatter().Serialize(stream, data);
			return stream.ToArray();
		}
	}

	public static T Deserialize<T>(byte[] data)
	{
		try
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				return (T)new BinaryFormatter().Deserialize(stream);
			}
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("Deserialization failed: " + e.Message);
			return default(T);
		}
	}

	public static byte[] SerializeXML<T>(T data)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			new XmlSerializer(typeof(T)).Serialize(stream, data);
			return stream.ToArray();
		}
	}

	public static T DeserializeXML<T>(byte[] data)
	{
		try
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("XML deserialization failed: " + e.Message);
			return default(T);
		}
	}
}
