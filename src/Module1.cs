using System;
using System.IO;
using System.Management;

namespace ProcessLimiter {
	static class Module1 {
		/// <summary>
		/// The local date and time as the status line shows it.
		/// </summary>
		public static string GetDateTime() {
			return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
		}

		/// <summary>
		/// The name of the user that owns the process with the given id.
		/// </summary>
		public static string GetProcessUser(int id) {
			if( Environment.OSVersion.Platform == PlatformID.Unix ) {
				string uid = null;
				foreach( string line in File.ReadAllLines("/proc/" + id + "/status") ) {
					if( line.StartsWith("Uid:") ) {
						uid = line.Split('\t')[1];
					}
				}
				foreach( string line in File.ReadAllLines("/etc/passwd") ) {
					string[] fields = line.Split(':');
					if( fields.Length > 2 && fields[2] == uid ) {
						return fields[0];
					}
				}
				return uid;
			}

			using( ManagementObject process = new ManagementObject("Win32_Process.Handle='" + id + "'") ) {
				object[] owner = new object[2];
				process.InvokeMethod("GetOwner", owner);
				return (string)owner[0];
			}
		}
	}
}
