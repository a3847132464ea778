using System;
using System.Collections.Generic;
using Settings;
using UnityEngine;

namespace ParkingGame.Levels
{
	/// <summary>
	/// A level file: its settings and its elements, grouped by prefab path under Prefabs/PerLevel/.
	/// </summary>
	[Serializable]
	public class LevelData
	{
		public Dictionary<string, List<LevelElementSerializable>> Elements = new Dictionary<string, List<LevelElementSerializable>>();

		public LevelSettings Settings;
	}

	[Serializable]
	public class LevelElementSerializable
	{
		public TransformValue TransformValue { get; set; }

		public Dictionary<object, object> ElementParameters { get; set; }
	}

	/// <summary>
	/// A pose kept as plain floats, since the engine's vector types are not serializable.
	/// A new value is the identity pose with unit scale.
	/// </summary>
	[Serializable]
	public class TransformValue
	{
		private float[] position = { 0, 0, 0 };
		private float[] rotation = { 0, 0, 0, 1 };
		private float[] scale = { 1, 1, 1 };

		public Vector3 Position
		{
			get { return new Vector3(position[0], position[1], position[2]); }
			set { position = new float[] { value.x, value.y, value.z }; }
		}

		public Quaternion Rotation
		{
			get { return new Quaternion(rotation[0], rotation[1], rotation[2], rotation[3]); }
			set { rotation = new float[] { value.x, value.y, value.z, value.w }; }
		}

		public Vector3 Scale
		{
			get { return new Vector3(scale[0], scale[1], scale[2]); }
			set { scale = new float[] { value.x, value.y, value.z }; }
		}
	}

	public enum LevelElementParameters
	{
		MinimumPerformanceClass
	}
}
