/*
 * Supplies the user interface layout for one product type: it has no per-port tabs, and a single
 * Ethernet group at index 0 holds Basic, NTP server, PTP, PTP Advanced and PTP TLV tabs, all built
 * from the same config and change callback.
 */
using System.Collections.Generic;
using Solrenor.UnitWindow;

namespace Solrenor.ProductCodes
{
	class N1 : SpecificProduct
	{

		/// <summary>
		/// Returns an empty list, so this product shows no port tabs.
		/// </summary>
		override public List<UnitWindow.UserTabControl> Get_Ports(UserTabControl.HasChanged change, KAV.KavSet config)
		{
			List<UnitWindow.UserTabControl> ret = new List<UnitWindow.UserTabControl>();


			return ret;
		}
		override public List<UnitWindow.UserTabGroup> Get_Networks(UserTabControl.HasChanged change, KAV.KavSet config)
		{
			List<UnitWindow.UserTabGroup> ret = new List<UnitWindow.UserTabGroup>();

			UserTabGroup net;
			net = new UserTabGroup("ETH - Ethernet", 0);
			net.Add(new BasicTab("Basic", config, change));
			net.Add(new NtpPanelServer("NTP", config, change));
			net.Add(new PtpTab("PTP", config, change));
			net.Add(new PtpAdvancedTab("PTP Advanced", config, change));
			net.Add(new PtpPanelTlvs("PTP TLVS", config, change));


			ret.Add(net);
			return ret;
		}
	}
}
