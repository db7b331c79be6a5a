using Microsoft.Win32;
using System;
using System.Drawing;
using System.Management;
using System.Text;
using Rectangle = System.Drawing.Rectangle;

namespace Ixnetix
{
	internal class SysInformation
	{
			/// <summary>
			/// This method never throws. Any exception discards everything collected so far, and
			/// only "Exception: message" is returned.
			/// </summary>
			public static string GetSystemInformation()
			{
				try
				{
					StringBuilder sysInfo = new StringBuilder();

					// Текстовая версия операционной системы
					String OSName = GetOSName();
					String updateVersion = GetUpdateRevision();

					sysInfo.AppendLine($"Windows Version: {OSName} {updateVersion}");

					// Разрешение экрана
					Rectangle resolution = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
					sysInfo.AppendLine($"Screen Size: {resolution.Width}x{resolution.Height}");

					// Название процессора
					using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select Name from Win32_Processor"))
					using (ManagementObjectCollection processors = searcher.Get())
					foreach (ManagementObject obj in processors)
					{
						sysInfo.AppendLine($"Processor Name: {obj["Name"]}");
						obj.Dispose();
					}

					// Объем оперативной памяти
					ulong memSize = 0;
					using (ManagementObjectSearcher mem = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory"))
					using (ManagementObjectCollection memoryModules = mem.Get())
					foreach (ManagementObject obj in memoryModules)
					{
						// Capacity is in bytes and summed over all modules. For example, two
						// modules of 8589934592 bytes add up to 17179869184.
						memSize += (ulong)obj["Capacity"];
						obj.Dispose();
					}
					// Integer division truncates to whole MB, so 17179869184 bytes prints as 16384
					// MB.
					sysInfo.AppendLine($"Total RAM: {memSize / (1024 * 1024)} MB");

					return sysInfo.ToString();
				}
				catch (Exception ex)
				{
					return $"Exception: {ex.Message}";
				}
			}


			/// <summary>
			/// A missing key, ProductName or CurrentBuild gives "Unknown Windows Version". Registry
			/// exceptions are not caught here; the caller's catch handles them.
			/// </summary>
			private static string GetOSName()
			{
				// Для Windows 10/11 обычно:
				// - Product Name: HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProductName
				// - Build Number: HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\CurrentBuild
				// - Release ID: HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ReleaseId
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
				{
					if (key != null)
					{
						string productName = key.GetValue("ProductName") as string;
						string currentBuild = key.GetValue("CurrentBuild") as string;

						if (productName != null && currentBuild != null)
						{
							// Windows 11 хранит в ProductName "Windows 10"; отличается номером сборки (с 22000)
							if (productName.Contains("Windows 10") && int.TryParse(currentBuild, out int build) && build >= 22000)
								productName = productName.Replace("Windows 10", "Windows 11");

						// Если это Windows 10/11, то имя может содержать и номер сборки.
						// Однако, чтобы упростить, возвращаем весь продукт-идентификатор.
						if (productName.Contains("Windows 10") || productName.Contains("Windows 11"))
							{
								return $"{productName} (Build {currentBuild})"; // Пример: Windows 10 Pro (Build 19043)
							}

							// Если Windows 7/8/8.1, значения могут отличаться, но принцип тот же.

							// В любом случае возвращаем весь "текст" версии Windows:
							return productName;
						}
					}
				}

				return "Unknown Windows Version";
			}

			/// <summary>
			/// DisplayVersion is preferred over ReleaseId. Empty or missing values in both give
			/// "Unknown Revision", and registry errors also end there.
			/// </summary>
			private static string GetUpdateRevision()
			{
				try
				{
					// Открываем ветку реестра
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
					{
						if (key != null)
						{
							// Например, ReleaseId или DisplayVersion 
							string releaseId = key.GetValue("ReleaseId") as string;
							string displayVersion = key.GetValue("DisplayVersion") as string;

							// Если хотим просто два значения:
							if (!string.IsNullOrEmpty(displayVersion))
								return displayVersion;
							if (!string.IsNullOrEmpty(releaseId))
								return releaseId;
						}
					}
				}
				catch (Exception)
				{
					// ошибки доступа к реестру игнорируются
				}
				return "Unknown Revision";
			}
	}
}
