/*
 * Sets the scene's lighting from the local clock hour whenever a level loads or the game restarts.
 * It picks one of three presets by hour, then applies its ambient colors, skybox, exposure, tint
 * and light color.
 */
using System;
using UnityEngine;
using ParkingGame.Gameplay;
using Performance;

public class RealTimeManager: MonoBehaviour
{
	public TimeProperties Day;
	public TimeProperties Night;
	public TimeProperties Afternoon;
	
	Light directionalLight;
	float dayTime;
	
	public string currentIP;
	public string currentCountry;
	public string currentCity;
	public string retrievedCountry;
	public string retrievedCity;
	
	public int conditionID;
	public string conditionName;
	public string conditionImage;
	public string raining;
	
	private void Start()
	{
		if(GameManager.Instance != null)
		{
			// Restart uses the same handler, so the lighting is re-read from the current hour then
			// too.
			GameManager.Instance.LevelLoaded += handleLevelLoaded;
			GameManager.Instance.GameRestart += handleLevelLoaded;
		}
	}
	
	private void OnDestroy()
	{
		if(GameManager.Instance != null)
		{
			GameManager.Instance.LevelLoaded -= handleLevelLoaded;
			GameManager.Instance.GameRestart -= handleLevelLoaded;
		}
	}
	
	public void handleLevelLoaded()
	{
		// Only the whole hour counts, so 18:59 is treated as 18.
		dayTime = DateTime.Now.Hour;
		
		directionalLight = FindObjectOfType<Light>();
		
		
		// The four ranges don't overlap and cover hours 0 to 23, so exactly one preset is applied.
		// Hour 16 selects Afternoon, and hour 5 does too.
		if(dayTime >= 7 && dayTime < 15)
		{
			SetProperties(Day);
		}
		
		if(dayTime >= 15 && dayTime < 19)
		{
			SetProperties(Afternoon);
		}
		
		if(dayTime >= 3 && dayTime < 7)
		{
			SetProperties(Afternoon);
		}
		
		if((dayTime >= 0 && dayTime < 3) || (dayTime >= 19 && dayTime < 24))
		{
			SetProperties(Night);
		}
	}
	
	void SetProperties(TimeProperties properties)
	{
		float mult = 1f;
		
		// Slower devices get ambient colors brightened by 30 percent, so a channel of 0.5 becomes
		// 0.65.
		if (DevicePerformance.Instance.ClassSlowerEqual(DevicePerformanceClass.Medium_Slow))
			mult = 1.3f;

		RenderSettings.ambientSkyColor = properties.grad1 * mult;
		RenderSettings.ambientEquatorColor = properties.grad2 * mult;
		RenderSettings.ambientGroundColor = properties.grad3 * mult;

		RenderSettings.skybox = properties.skybox;
		RenderSettings.skybox.SetFloat("_Exposure",properties.skyboxExposure);
		RenderSettings.skybox.SetColor("_Tint",properties.fogCol);

		if(directionalLight != null)
		{
			directionalLight.color = properties.lightColor;
		}
		
	 }
}
