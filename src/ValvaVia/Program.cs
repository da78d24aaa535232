using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Comms;
using KAV;

namespace ValvaVia
{
	/// <summary>
	/// The start: loads the help text, the object metadata and the offline clock descriptors that
	/// ship inside the program, then runs the main window.
	/// </summary>
	static class Program
	{
		public static HelpDictionary MyHelpDict;
		public static ObjectMetadata MyMetadata = new ObjectMetadata();
		/// <summary>Offline descriptors by name; null until they are loaded in the background.</summary>
		public static Dictionary<string, byte[]> MyOfflineConfigs;

		const string OfflineFolder = "ValvaVia.Data.Offline.";

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			MyHelpDict = HelpDictionary.FromStream(Resource("help.txt"));
			MyMetadata.ParseInfo(Resource("metadata.txt"));
			Task.Factory.StartNew(() => {
				MyOfflineConfigs = Assembly.GetExecutingAssembly().GetManifestResourceNames()
					.Where(x => x.StartsWith(OfflineFolder))
					.ToDictionary(x => x.Substring(OfflineFolder.Length), x => {
						var bytes = new MemoryStream();
						Assembly.GetExecutingAssembly().GetManifestResourceStream(x).CopyTo(bytes);
						return bytes.ToArray();
					});
			});
			Application.Run(new MainWind());
		}

		static Stream Resource(string name)
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceStream("ValvaVia.Data." + name);
		}

		/// <summary>A new stream of the friendly names and formatters that ConfigTranslator parses.</summary>
		public static Stream ObjectFormatters()
		{
			return Resource("object_friendly_sorted.txt");
		}

		/// <summary>
		/// Reads an offline clock descriptor, XML or CSV, into settings with their values and
		/// rights; sections encrypted with a password are skipped when none is given. Null when
		/// the descriptor does not parse.
		/// </summary>
		public static KavSet LoadOfflineConfig(Stream input, string password)
		{
			var data = new MemoryStream();
			input.CopyTo(data);
			data.Position = 0;
			var config = new KavSet();
			if (new StreamReader(data).ReadToEnd().TrimStart('\uFEFF', ' ', '\r', '\n', '\t').StartsWith("<")) {
				data.Position = 0;
				var reader = new AdvancedConfig();
				if (password == null)
					reader.SkipEncrypted = true;
				else
					reader.EncryptionPassword = password;
				return reader.Read(MyMetadata, config, data) == AdvancedConfig.ReadResult.OK && config.Count > 0 ? config : null;
			}
			data.Position = 0;
			return AdvancedConfig.ReadCSV(MyMetadata, config, data) && config.Count > 0 ? config : null;
		}
	}
}
