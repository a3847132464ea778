using System;
using AndroidTools;
using UnityEngine;

namespace Performance
{
    /// <summary>
    /// Performance classes of devices, slowest first.
    /// </summary>
    public enum DevicePerformanceClass
    {
        Slow,
        Medium_Slow,
        Medium,
        Medium_Fast,
        Fast
    }

    /// <summary>
    /// The device's performance class. It is measured from the device's memory against the quality
    /// manager's RAM limits when first used, right after the manager is initialised, and changed
    /// later through SetPerformanceClass.
    /// </summary>
    public class DevicePerformance
    {
        private static DevicePerformance instance;

        public static DevicePerformance Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DevicePerformance();
                    AndroidQualityChangeManager.Instance.Init();
                    instance.Measure();
                }

                return instance;
            }
        }

        public DevicePerformanceClass PerformanceClass { get; private set; }

        public bool IsInitialized { get; private set; }

        public event Action PerformanceInitialized;

        public event Action PerformanceClassChanged;

        private void Measure()
        {
            int memory = SystemInfo.systemMemorySize;

            if (memory < AndroidQualityChangeManager.Instance.RAM_MemoryToSlowPerformance)
            {
                PerformanceClass = DevicePerformanceClass.Slow;
            }
            else if (memory < AndroidQualityChangeManager.Instance.RAM_MemoryToMediumPerformance)
            {
                PerformanceClass = DevicePerformanceClass.Medium;
            }
            else
            {
                PerformanceClass = DevicePerformanceClass.Fast;
            }

            IsInitialized = true;

            if (PerformanceInitialized != null)
            {
                PerformanceInitialized();
            }
        }

        /// <summary>
        /// True when this device's class is slower than or equal to the given one.
        /// </summary>
        public bool ClassSlowerEqual(DevicePerformanceClass performanceClass)
        {
            return PerformanceClass <= performanceClass;
        }

        public void SetPerformanceClass(DevicePerformanceClass performanceClass)
        {
            PerformanceClass = performanceClass;
            SetShaders();

            if (PerformanceClassChanged != null)
            {
                PerformanceClassChanged();
            }
        }

        /// <summary>
        /// Limits the shaders' level of detail to the device's class: 200 on the slowest, 600 on the fastest.
        /// </summary>
        public void SetShaders()
        {
            Shader.globalMaximumLOD = 200 + 100 * (int)PerformanceClass;
        }
    }
}
