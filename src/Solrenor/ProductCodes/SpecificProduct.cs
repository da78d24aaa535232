/*
 * Picks the product class that matches a connected clock and builds that product's tab groups.
 * GetProductInfo reads the product code and sysDescr from the config set. It chooses a subclass by
 * the product code's first letter, and falls back to the model type parsed from sysDescr. It then
 * calls BuildPortString. PortString is shared state that Get_Port and Get_Networks read, so it
 * must be filled before those calls. Subclasses override the virtual members to supply their own
 * access list, tabs, receiver type and port handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solrenor.UnitWindow;

namespace Solrenor.ProductCodes
{
	class SpecificProduct
	{
		internal string MyProductCode;

		/// <summary>
		/// Empty until BuildPortString runs. Each entry ends in a single digit that Get_Networks
		/// turns back into a sub-device index.
		/// </summary>
		private List<string> PortString = new List<string>();
		/// <summary>
		/// A new array is built on each read, so callers cannot change the shared list.
		/// </summary>
		virtual internal string[] AccessString { get { return new string[] { "info", "clock", "io", "notifications", "maintenance", "security", "gps", "network", "ntp", "ptp", "test" }; } }

		public virtual bool IsBPA()
		{
			return false;
		}
		public virtual string[] Get_Access()
		{
			 return  AccessString.ToArray();
		}

		protected enum Plugin
		{
			TTL = 0,
			SERIAL = 4,
			HVMOSFET = 5,
			AMPASSIVE = 8,
			AMACTIVE = 13,
			NONE = 12
		}

		public virtual string[] Get_Port()
		{
			return PortString.ToArray();
		}

		/// <summary>
		/// The loop runs while i &lt;= TOTALRCM, so sub-devices 0 to 5 (six in all) are probed.
		/// </summary>
		private static int TOTALRCM = 5;
		public virtual void BuildPortString(KAV.KavSet config)
		{
			// Clearing first keeps repeated calls from adding duplicate ports.
			PortString.Clear();
			//lets build our port list up
			for (int i = 0; i <= TOTALRCM; i++)
			{
				string MacAddress = "";
				string SerialNO = "";
				int idx = 0;
				idx = i;
				KAV.KavElement value;
				// Only valid elements count. A sub-device with neither a serial number nor a MAC
				// address adds no port.
				if (config.TryGetValue(new Comms.ObjectName("system.serial_number", i).Full, out value) && value.IsValid)
				{
					SerialNO = value.String;
				}
				if (config.TryGetValue(new Comms.ObjectName("system.mac_address", i).Full, out value) && value.IsValid)
				{
					MacAddress = value.String;
				}
				{
					//its there lets go
					if ((MacAddress != "") || (SerialNO != ""))
					{
						//we need to overwrite the id - as we only get one cadidate - so use it
						if (config.TryGetValue(new Comms.ObjectName("system.sub_device_index", i).Full, out value) && value.IsValid)
						{
							// When the sub-device reports its own index, that value replaces the
							// loop counter for naming the port.
							idx = value.Int32;
						}
						// Index 0 becomes "ADMIN/ETH1". Index 2 becomes "ETH3", one above the
						// zero-based index.
						if (idx == 0)
							PortString.Add("ADMIN/ETH1");//handled as a special
						else
							PortString.Add("ETH" + (idx + 1).ToString()); //offset as the initial index is 0
					}
				}
			}
		}

		public virtual bool Get_SubDeviceSupport(bool SubDeviceSupport)
		{

			// Returns the caller's flag unchanged; subclasses may override this.
			return SubDeviceSupport;
		}
		public enum Receiver
		{
			FibreSlave,
			GPS,
			GNSS
		}
		public virtual Receiver Get_GNSS()
		{

			// Defaults to GPS unless a subclass overrides it.
			return Receiver.GPS;
		}

		public virtual List<UnitWindow.UserTabControl> Get_Ports(UserTabControl.HasChanged change, KAV.KavSet config)
		{
			List<UnitWindow.UserTabControl> ret = new List<UnitWindow.UserTabControl>();
			return ret;
		}
		public virtual List<UnitWindow.UserTabGroup> Get_Networks(UserTabControl.HasChanged change, KAV.KavSet config)
		{
			List<UnitWindow.UserTabGroup> ret = new List<UnitWindow.UserTabGroup>();
				
					UserTabGroup net;
					KAV.KavElement value;
					int idx = 0;
					// The sub-device index of the unit itself, read without an index suffix,
					// defaults to 0 when absent.
					if (config.TryGetValue("system.sub_device_index", out value))
					{
						idx = value.Int32;
					}
					foreach (var portName in PortString)
					{
						// Only the name's last character is used: "ADMIN/ETH1" gives '1' - '1' = 0
						// and "ETH3" gives 2.
						int newidx = (portName.Last() - '1');
						if (newidx == 0)
						{
							//admin na is special
							net = new UserTabGroup("ADMIN" + "/ETH" + (1).ToString() + " - Ethernet", newidx);
						}
						else { net = new UserTabGroup("ETH" + (newidx + 1).ToString() + " - Ethernet", newidx); }
						
						net.Add(new BasicTab("Basic", config, change));
						net.Add(new NtpTab("NTP", config, change));
						net.Add(new PtpTab("PTP", config, change));
						// SNMP tabs are added only for protocol versions above 1. A valid
						// snmp.enable element selects SNMPTab, and otherwise SNMPNewTab is used.
						if (config.TryGetValue("system.protocol_version", out value) && (value.Int32 > 1)) //if snmp capable
						{
							if (config.TryGetValue("snmp.enable", out value) && value.IsValid)
							{							
								net.Add(new SNMPTab("SNMP", config, change));
							}
							else
							{
								net.Add(new SNMPNewTab("SNMP", config, change));
							}
						}
						net.Add(new NotificationsTab("Notifications", config, change));
						
						//network Settings are special - only 1 per so if not primary device index - swap it
						foreach (UserTabControl uic in net.Controls)
						if (!(newidx == idx)) { (uic).setIndex(newidx);  }
						// Before this, every control in a group whose index differs from the
						// unit's own index was re-pointed to that group's index. The group
						// matching the unit keeps its controls' default index.
						ret.Add(net);
					}			
			return ret;
		}

		//return back the hardware specific product
		public static SpecificProduct GetProductInfo(KAV.KavSet config)
		{
			string ProductCode = "";
			string version = "";
			string sysDescr = "";
			string model = "";
			KAV.KavElement value;
			SpecificProduct ret = null;
			if (config.TryGetValue("system.product_code", out value)) ProductCode = value.String;
			if (config.TryGetValue("snmp.sysDescr", out value)) sysDescr = value.String;
			if (config.TryGetValue("system.version", out value)) version = value.String;

			// Keeps the text before the first '[', trimmed and upper-cased, so " abc/p2 [x]"
			// becomes "ABC/P2".
			model = sysDescr.Split('[').First().Trim().ToUpper();
			int modulerev = 0;
			if (model.Contains("/P"))
			{
				try
				{
					// A "/P" suffix is read as the module revision: "ABC/P2" gives 2. A
					// non-numeric suffix is swallowed and leaves 0, but the suffix is still cut
					// from the model.
					modulerev = System.Convert.ToInt32((model.Substring(model.IndexOf("/P") + 2)).Trim());
				}
				catch { ; }
				model = (model.Substring(0, model.IndexOf("/P")));
			}
			Comms.ClockConnectionInfo.ModelType modeltype = Comms.ClockConnectionInfo.ModelFromString(model);
			if ((ProductCode != null) && (ProductCode.Length > 0))
			{
				// Product code letters take priority over the model text. An empty code skips
				// straight to the model fallback.
				switch (ProductCode[0])
				{
					case 'E':
						if (modulerev > 0)
						{
							ret = new NTS_100_Px(ProductCode);
						}
						else
						{
							ret = new NTS_100(ProductCode);
						}
						break;
					case 'F':
						// For 'F' and 'K', a code longer than three characters with 'E' third is
						// treated as TC hardware: "F1E…" gives TCG01G and any other second
						// character gives TCG02G.
						if ((ProductCode.Length >3) && (ProductCode[2] == 'E'))
						{
							//looks like its a TC
							switch (ProductCode[1])
							{
								//expansion based version							
								case '1':
									ret = new TCG01G(ProductCode);
									break;
								default:
									ret = new TCG02G(ProductCode);
									break;
							}
						}
						else
						{
							if (modulerev > 0)
							{
								ret = new NTS_200_Px(ProductCode);
							}
							else
							{
								ret = new NTS_200(ProductCode);
							}
						}
						break;
					case 'H':
					case 'I':
						ret = new TNC100();
						break;
					case 'K':
						if ((ProductCode.Length >3) && (ProductCode[2] == 'E'))
						{
							//looks like its a TC
							switch (ProductCode[1])
							{
								//expansion based version							
								case '1':
									ret = new TCG01G(ProductCode);
									break;
								default:
									ret = new TCG02G(ProductCode);
									break;
							}

						}	
						else
							ret = new OSA_52();
						break;
					case 'Q':
						ret = new TCG01G(ProductCode);
						break;
					case 'R': //new products with sfp's iGPS and TCLS
						ret = new TCG02G(ProductCode);
						break;
					case 'S':
						ret = new PTPTranslator(config);
						break;
					case 'N':
						// For 'N' and 'T', the model text decides between TTM01E and TTM02E.
						if (modeltype == Comms.ClockConnectionInfo.ModelType.TTM01E)
						{
							ret = new TTM01E(config);
						}
						else
						{
							ret = new TTM02E(config);
						}

						break;
					case 'T':
						if (modeltype == Comms.ClockConnectionInfo.ModelType.TTM01E)
						{
							ret = new TTM01E(config);
						}
						else
						{
							ret = new TTM02E(config);
						}

						break;
					case 'U':
						ret = new TTM02E(config);

						break;
					default:
						break;
				}
			}
			// Reached when the product code is empty or has an unlisted first letter. Each model
			// maps to a fixed product code string, and unknown models become TNC100, so ret is
			// never null below.
			if (ret == null)
			{
				switch (Comms.ClockConnectionInfo.ModelFromString(model))
				{
					case Comms.ClockConnectionInfo.ModelType.TCG02E_T1E1:
					case Comms.ClockConnectionInfo.ModelType.TCG02G_T1E1:
						ret = new TCG02G("R1-LLPP-M3CFCF");
						break;
					case Comms.ClockConnectionInfo.ModelType.TCG02E_MPH:
					case Comms.ClockConnectionInfo.ModelType.TCG02G_MPH:
						ret = new TCG02G("R1-LLPP-M2CFCF");
						break;
					case Comms.ClockConnectionInfo.ModelType.TCG02E:
					case Comms.ClockConnectionInfo.ModelType.TCG02G:
						ret = new TCG02G("R1-LLPP");
						break;
					case Comms.ClockConnectionInfo.ModelType.TCG01E:
					case Comms.ClockConnectionInfo.ModelType.TCG01G:
						ret = new TCG01G("Q1-LLPP");
						break;
					case Comms.ClockConnectionInfo.ModelType.MULTISYNC:
						ret = new TNC100();
						break;
					case Comms.ClockConnectionInfo.ModelType.NTS02E:
						if (modulerev > 0)
						{
							ret = new NTS_100_Px("E1-T3BGG");
						}
						else
						{
							ret = new NTS_100("E1-T3BGG");
						}
						break;
					case Comms.ClockConnectionInfo.ModelType.NTS03E:
						if (modulerev > 0)
						{
							ret = new NTS_200_Px("F3-T3BGGGGG");
						}
						else
						{
							ret = new NTS_200("F3-T3BGGGGG");
						}
						break;
					case Comms.ClockConnectionInfo.ModelType.N1_RACKMOUNT:
						ret = new N1();
						break;
					case Comms.ClockConnectionInfo.ModelType.PTP_TRANSLATOR:
						ret = new PTPTranslator(config);
						break;
					case Comms.ClockConnectionInfo.ModelType.TTM01G:
						ret = new TTM02E(config);

						break;
					case Comms.ClockConnectionInfo.ModelType.TTM01E:
						ret = new TTM01E(config);

						break;
					default:
						ret = new TNC100();
						break;
				}
			}
			// Builds the port list before returning, so Get_Port and Get_Networks see this
			// config's ports.
			ret.BuildPortString(config);
			return (ret);
		}

	}
}
