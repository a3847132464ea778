using System.Collections.Generic;
using UnityEngine;

namespace ParkingGame.Levels
{
	/// <summary>
	/// An object placed by a level: LevelDataManager builds it from LevelData and sets
	/// ElementSerializable; saving a level reads ElementSerializable back. Subclasses keep their
	/// settings in elementParameters through ElementParametersSaving/ElementParametersLoaded.
	/// </summary>
	public class LevelElement : MonoBehaviour
	{
		public string elementPath;

		protected Dictionary<object, object> elementParameters = new Dictionary<object, object>();

		// The pose the level data gave, restored by ResetTransformToDefault.
		private TransformValue defaultTransform;

		public LevelElementSerializable ElementSerializable
		{
			get
			{
				ElementParametersSaving();
				LevelElementSerializable element = new LevelElementSerializable();
				element.TransformValue = new TransformValue();
				element.TransformValue.Position = transform.position;
				element.TransformValue.Rotation = transform.rotation;
				element.TransformValue.Scale = transform.localScale;
				element.ElementParameters = elementParameters;
				return element;
			}
			set
			{
				defaultTransform = value.TransformValue;
				ResetTransformToDefault();
				elementParameters = value.ElementParameters;
				ElementParametersLoaded();
			}
		}

		protected virtual void Awake()
		{
			LevelElementManager.Instance.Elements.Add(this);
		}

		protected virtual void OnDestroy()
		{
			LevelElementManager.Instance.Elements.Remove(this);
		}

		protected virtual void ElementParametersSaving()
		{
		}

		protected virtual void ElementParametersLoaded()
		{
		}

		public virtual void ResetObjectState()
		{
		}

		public void ResetTransformToDefault()
		{
			if (defaultTransform != null)
			{
				transform.position = defaultTransform.Position;
				transform.rotation = defaultTransform.Rotation;
				transform.localScale = defaultTransform.Scale;
			}
		}

		public void SetCollidersState(bool enabled)
		{
			foreach (Collider collider in GetComponentsInChildren<Collider>(true))
			{
				collider.enabled = enabled;
			}
		}
	}

	/// <summary>
	/// A level element built into a scenery prefab. The scenery owns it, so it is not registered
	/// with LevelElementManager and a level reload does not destroy it; SceneryDataManager lists it.
	/// </summary>
	public class NestedLevelElement : LevelElement
	{
		protected override void Awake()
		{
		}

		protected override void OnDestroy()
		{
		}
	}

	public class Obstacle : LevelElement
	{
	}

	/// <summary>
	/// Marks a level that has a story: a failed run plays the story's failure dialog.
	/// </summary>
	public class StoryLevelElement : LevelElement
	{
	}

	/// <summary>
	/// The elements of the loaded level that registered themselves in Awake.
	/// </summary>
	public class LevelElementManager
	{
		private static LevelElementManager instance;

		public static LevelElementManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LevelElementManager();
				}
				return instance;
			}
		}

		public List<LevelElement> Elements { get; private set; }

		private LevelElementManager()
		{
			Elements = new List<LevelElement>();
		}

		/// <summary>
		/// Destroys the elements of the previous level before a new one is built.
		/// </summary>
		public void ClearElements()
		{
			foreach (LevelElement element in Elements.ToArray())
			{
				if (element != null)
				{
					Object.DestroyImmediate(element.gameObject);
				}
			}
			Elements.Clear();
		}
	}
}
