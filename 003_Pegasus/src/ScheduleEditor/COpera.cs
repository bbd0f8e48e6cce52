/*
 * Maps an Opera variant code ("VFP", "SQL", "VFP3", "SQL3") to a display name and to a client
 * registry root. It derives the matching server root from the client root and reads settings from
 * the server's System key, falling back to the client's. GetOperaSystemFolder uses that lookup to
 * build the "system" folder under PathToServerDynamic.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Forms;

namespace Pegasus.ScheduleEditor {
	static class COpera {
		internal static string GetVariantDescription(string variant) {
			switch (variant) {
				case "VFP":
					return "Opera II Enterprise";

				case "SQL":
					return "Opera II Enterprise SQL";

				case "VFP3":
					return "Opera 3";

				case "SQL3":
					return "Opera 3 SQL";

				default:
					return string.Empty;
			}
		}

		private static string GetVariantRegistryBaseClient(string variant) {
			switch (variant) {
				case "VFP":
					return "HKEY_LOCAL_MACHINE\\SOFTWARE\\Pegasus\\Client VFP";

				case "SQL":
					return "HKEY_LOCAL_MACHINE\\SOFTWARE\\Pegasus\\Client SQL";

				case "VFP3":
					return "HKEY_LOCAL_MACHINE\\SOFTWARE\\Pegasus\\O3 Client VFP";

				case "SQL3":
					return "HKEY_LOCAL_MACHINE\\SOFTWARE\\Pegasus\\O3 Client SQL";

				default:
					return string.Empty;
			}
		}

		private static string GetVariantRegistryBaseServer(string variant) {
			// The server root is the client root with "Client" replaced by "Server". For example
			// "...\Pegasus\O3 Client SQL" becomes "...\Pegasus\O3 Server SQL". An unknown variant
			// stays empty.
			return GetVariantRegistryBaseClient(variant).Replace("Client", "Server");
		}

		public static string GetOperaRegistrySetting(string variant, string setting) {
			string options = string.Empty;

			try {
				// Registry.GetValue returns null when the key is absent, so ToString throws and
				// the catch leaves options empty. A present key without the value returns the
				// empty default.
				options = Registry.GetValue(GetVariantRegistryBaseServer(variant) + "\\System", setting, string.Empty).ToString();
			} catch {

			}

			if (options == string.Empty) {
				try {
					options = Registry.GetValue(GetVariantRegistryBaseClient(variant) + "\\System", setting, string.Empty).ToString();
				} catch {

				}
			}

			return options;
		}

		public static string GetOperaSystemFolder(string variant) {
			return Path.Combine(GetOperaRegistrySetting(variant, "PathToServerDynamic"), "system");
		}
	}
}
