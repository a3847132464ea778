/*
 * Shows the current level's number on a Label each time the GameManager reports a vehicle loaded,
 * subscribing in Start and unsubscribing in OnDestroy.
 */
using System.Collections.Generic;
using ParkingGame.Gameplay;
using UnityEngine;

public class SetLevelName : MonoBehaviour
{
	public Label label;

	private Label Label
	{
		get
		{
			if (label == null)
			{
				label = GetComponent<Label>();
			}
			return label;
		}
	}

	private void Start()
	{
		GameManager.Instance.VehicleLoaded += HandleLevelLoaded;
	}

	private void OnDestroy()
	{
		if (GameManager.Instance)
		{
			GameManager.Instance.VehicleLoaded -= HandleLevelLoaded;
		}
	}

	private void HandleLevelLoaded()
	{
		int result;
		// Strips "level" and parses the rest, so "level12" shows "12". If that fails, only the
		// first two remaining characters are parsed, so "level05b" shows "5". Otherwise the raw
		// name is shown.
		if (int.TryParse(Settings.GameSettings.Instance.levelSettings.LevelName.Replace("level", string.Empty), out result))
		{
			Label.Text = result.ToString();
		}
		else if (int.TryParse(Settings.GameSettings.Instance.levelSettings.LevelName.Replace("level", string.Empty).Remove(2), out result))
		{
			Label.Text = result.ToString();
		}
		else
		{
			Label.Text = Settings.GameSettings.Instance.levelSettings.LevelName;
		}
	}
}
