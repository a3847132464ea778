/*
 * Works out and keeps a device quality setting on Android by waiting for two independent sources:
 * the device performance class and remote parameters from the plugin manager. Init sets default
 * thresholds and either handles each source at once or subscribes to its ready event. Each source
 * sets its own flag and calls PartInitialized. Only when both flags are set is the saved quality
 * pushed into DevicePerformance, class changes are subscribed to, and IsInitializedEvent fires.
 * The chosen quality, the first-run state and the low quality button state are stored in
 * PlayerPrefs under the three key strings.
 */
using System;
using UnityEngine;

namespace AndroidTools
{
    public class AndroidQualityChangeManager
    {

        /// <summary>
        /// Created lazily on first access to Instance and then reused.
        /// </summary>
        private static AndroidQualityChangeManager instance;

         public static AndroidQualityChangeManager Instance
         {
             get
             {
                 if (instance == null)
                 {
                     instance = new AndroidQualityChangeManager();
                 }

                 return instance;
             }
         }

        public float minFPSToMediumQuality { get; private set; }
        public float minFPSToChangeQuality { get; private set; }
        public float minFPSInMenuToSlowQuality { get; private set; }
        public float minFPSInMenuToMediumQuality { get; private set; }

        public int mediumQualityName { get; private set; }
        public int slowQualityName { get; private set; }
        public int maxPerformanceLevel { get; private set; }

        public bool doFPSMesurement { get; private set; }
        /// <summary>
        /// Set only from the remote FORCE_FPS_MEASURE parameter, and read in RunFPSMesurement.
        /// </summary>
        private bool forceFPSMeasure;

        public int RAM_MemoryToSlowPerformance { get; private set; }
        public int RAM_MemoryToMediumPerformance { get; private set; }

        public bool isInitialized { get; private set; }

        /// <summary>
        /// Set by UpdateParameters; half of the condition checked in PartInitialized.
        /// </summary>
        private bool initializationPluginManager;
        /// <summary>
        /// Set by DevicePerformanceInitialized; the other half of the condition checked in
        /// PartInitialized.
        /// </summary>
        private bool initializationDevicePerformance;

        public event Action IsInitializedEvent;

        /// <summary>
        /// Holds a DevicePerformanceClass value as an int, or -1 right after PlayerPrefs is read
        /// when nothing has been saved yet.
        /// </summary>
        private int currentQuality;

        
        /// <summary>
        /// PlayerPrefs keys for the first-run state, the low quality button state and the chosen
        /// quality.
        /// </summary>
        private string stringFirstRunFPSCheck = "FirstRunFPSCheck";
        private string lowQualityButtonState = "LowQualityButtonState";
        private string QualitySelected = "QualitySelected";
        
        /// <summary>
        /// Инициализирует класс. Менеджер инициализируется, когда плагин получил значения и определена производительность устройства.
        /// </summary>
        public void Init()
        {
            // Clears the flag first, so callers see the manager as not ready until both sources
            // report again.
            isInitialized = false;
            // Defaults go in before any remote read, because UpdateParameters passes the current
            // values as fallbacks.
            SetupStandardValues();

            if (Performance.DevicePerformance.Instance.IsInitialized)
            {
                DevicePerformanceInitialized();
            }
            else
            {
                Performance.DevicePerformance.Instance.PerformanceInitialized += DevicePerformanceInitialized;
            }

            if (PluginManager.IsPluginManagerReady)
            {
                UpdateParameters();
            }
            else
            {
                PluginManager.PluginManagerIsReadyEvent += UpdateParameters;
            }
        }

        /// <summary>
        /// Устанавливает значения по умолчанию.
        /// </summary>
        void SetupStandardValues()
        {
            minFPSToChangeQuality = 35;
            mediumQualityName = 3;
            slowQualityName = 0;
            doFPSMesurement = false;
            minFPSInMenuToSlowQuality = 30;
            minFPSInMenuToMediumQuality = 45;
            RAM_MemoryToSlowPerformance = 1400;
            RAM_MemoryToMediumPerformance = 2200;
        }

        /// <summary>
        /// Обновляет значения.
        /// </summary>
        internal void UpdateParameters()
        {
            // Each read falls back to the value already in the property, so a missing or
            // unparsable remote value keeps the default from SetupStandardValues.
            minFPSToChangeQuality = ReadFloatParameter("MIN_FPS_TO_CHANGE_QUALITY", minFPSToChangeQuality);

            RAM_MemoryToSlowPerformance = ReadIntParameter("RAM_MEMORY_TO_SLOW_PERFORMANCE", RAM_MemoryToSlowPerformance);

            RAM_MemoryToMediumPerformance = ReadIntParameter("RAM_MEMORY_TO_MEDIUM_PERFORMANCE", RAM_MemoryToMediumPerformance);

            // Unlike the numeric reads this has no fallback: any value other than a
            // case-insensitive "true" sets the flag to false.
            ReadBoolParameter("FORCE_FPS_MEASURE", out forceFPSMeasure);

            initializationPluginManager = true;

            PartInitialized();
        }

        /// <summary>
        /// Инициализирует часть.
        /// </summary>
        private void PartInitialized()
        {
            // Both sources can finish in either order, and whichever comes second makes this true.
            isInitialized = initializationPluginManager && initializationDevicePerformance;

            if (isInitialized)
            {
                InitializeDone();
            }
        }

        /// <summary>
        /// Действия при успешной инициализации.
        /// </summary>
        private void InitializeDone()
        {
            // A saved choice that differs from the class DevicePerformance holds now is pushed
            // into it, so the stored quality wins over the detected one.
            if (currentQuality != (int)Performance.DevicePerformance.Instance.PerformanceClass)
            {
                Performance.DevicePerformance.Instance.SetPerformanceClass((Performance.DevicePerformanceClass)currentQuality);
            }

            // From here on, every class change is written back to PlayerPrefs by
            // PerformanceClassChangedHandler.
            Performance.DevicePerformance.Instance.PerformanceClassChanged += PerformanceClassChangedHandler;

            OnInit();
        }
        
        /// <summary>
        /// Действия при инициализации.
        /// </summary>
        public virtual void OnInit()
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call can't leave a null to invoke.
            var handler = IsInitializedEvent;

            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Устанавливает параметры для данного устройства. Вызывается после инициализации класса Device Performance.
        /// </summary>
        private void DevicePerformanceInitialized()
        {
            // Unsubscribes at once, so the handler does its work only once for the subscription
            // made in Init.
            Performance.DevicePerformance.Instance.PerformanceInitialized -= DevicePerformanceInitialized;

            // -1 marks that no quality has been saved before.
            currentQuality = PlayerPrefs.GetInt(QualitySelected, -1);

            if (currentQuality == -1)
            {
                // First run: a device whose class is Slow or slower starts on Slow, and any faster
                // device starts on Fast. The result is saved so later runs skip this choice.
                if (Performance.DevicePerformance.Instance.ClassSlowerEqual(Performance.DevicePerformanceClass.Slow))
                {
                    currentQuality = (int)Performance.DevicePerformanceClass.Slow;
                }
                else
                {
                    currentQuality = (int)Performance.DevicePerformanceClass.Fast;
                }

                PlayerPrefs.SetInt(QualitySelected, currentQuality);
            }

            initializationDevicePerformance = true;

            PartInitialized();
        }

        /// <summary>
        /// Реакция на смену класса производительности.
        /// </summary>
        void PerformanceClassChangedHandler()
        {
            currentQuality = (int)Performance.DevicePerformance.Instance.PerformanceClass;
            PlayerPrefs.SetInt(QualitySelected, currentQuality);
        }

        /// <summary>
        /// Читает параметр типа FLoat из плагина.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="startValue"></param>
        /// <returns></returns>
        private float ReadFloatParameter(string parameterName, float startValue)
        {
            // A non-empty remote string is parsed with the invariant culture and with thousands
            // separators allowed, so "1,400.5" gives 1400.5 on any device locale.
            float outputValue = startValue;

            if (PluginManager.GetRemoteParameter(parameterName) != string.Empty)
            {
                if (!float.TryParse(PluginManager.GetRemoteParameter(parameterName), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out outputValue))
                {
                    // A failed TryParse leaves 0 in outputValue, so the fallback has to be put
                    // back by hand; for example "abc" returns startValue rather than 0.
                    outputValue = startValue;
                }
            }

            return outputValue;
        }

        /// <summary>
        /// Читает параметр типа Int из плагина.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="startValue"></param>
        /// <returns></returns>
        private int ReadIntParameter(string parameterName, int startValue)
        {
            int outputValue = startValue;

            // The remote value is fetched twice, once for the emptiness check and once for
            // parsing.
            if (PluginManager.GetRemoteParameter(parameterName) != string.Empty)
            {
                // This uses int.TryParse's default style and the current culture, for example
                // "2200" gives 2200.
                if (!int.TryParse(PluginManager.GetRemoteParameter(parameterName), out outputValue))
                {
                    // Puts the fallback back after a failed parse, which would otherwise leave 0.
                    outputValue = startValue;
                }
            }

            return outputValue;
        }

        /// <summary>
        /// Читает параметр типа Bool из плагина.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="valueToChange"></param>
        private void ReadBoolParameter(string parameterName, out bool valueToChange)
        {
            valueToChange = PluginManager.GetRemoteParameter(parameterName).ToUpper() == "TRUE" ? true : false;
        }

        internal bool RunFPSMesurement()
        {
            // Measurement runs if either flag is set or this is the first run as stored in
            // PlayerPrefs.
            return (doFPSMesurement || forceFPSMeasure || GetFirstRunState() == FirstRunState.FirstRun);
        }

        internal FirstRunState GetFirstRunState()
        {
            // With no stored value this gives FirstRunState cast from 0.
            return (FirstRunState)PlayerPrefs.GetInt(stringFirstRunFPSCheck, 0);
        }

        internal void ChangeFirstRunState(FirstRunState state)
        {
            PlayerPrefs.SetInt(stringFirstRunFPSCheck, (int)state);
        }
        
        internal void ChangeLowQualityButtonState (ButtonQualityState state)
        {
            PlayerPrefs.SetInt(lowQualityButtonState, (int)state);
        }
        
        internal ButtonQualityState GetLowQualityButtonState()
        {
            // With no stored value this gives ButtonQualityState cast from -1.
            return (ButtonQualityState)PlayerPrefs.GetInt(lowQualityButtonState, -1);
        }
    }
}
