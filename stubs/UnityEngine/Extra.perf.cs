// Stand-in for UnityEngine.SystemInfo: the device's memory is this machine's.
namespace UnityEngine
{
    public static partial class SystemInfo
    {
        // Memory in megabytes.
        public static int systemMemorySize => (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
    }
}
