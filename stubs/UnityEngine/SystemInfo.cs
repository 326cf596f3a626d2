// Stands in for Unity's SystemInfo and DeviceType: values read from the host machine (settable by the host).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Every property here can be set, unlike Unity, whose SystemInfo properties are read-only.
	/// </summary>
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; set; } =
			Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
		public static string deviceModel { get; set; } = Environment.MachineName;
		public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription;
		public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
		public static string graphicsDeviceName { get; set; } = "None";
		public static int processorCount { get; set; } = Environment.ProcessorCount;
		public static string processorType { get; set; } = CpuName();
		public static DeviceType deviceType { get; set; } = DeviceType.Desktop;

		static string CpuName()
		{
			try
			{
				string line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
				if (line != null) return line.Substring(line.IndexOf(':') + 1).Trim();
			}
			catch (Exception) { }
			return RuntimeInformation.ProcessArchitecture.ToString();
		}
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }
}
