/*
 * Runs a WinForms ListView of clocks, where every clock row carries its ClockConnectionInfo in Tag
 * and a row with a null Tag is the "add..." entry. The discover button starts
 * ClockDiscovery.FindClocks. Each clock found is passed to the UI thread through form.Invoke and
 * merged by add_clock_to_list. When the search ends, refresh_clock_list re-queries or removes rows
 * that were not seen. The list can also be loaded from or saved to a text file of address lines,
 * or extended one address at a time. The ListView handlers turn selection, Enter, click and
 * double-click into the three public events, but the owner must wire them itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using KAV;

namespace Comms
{
	class DiscoveryHelper
	{
		public event EventHandler<EventArgs> SelectionChanged;
		public event EventHandler<EventArgs> DoubleClickSelect;
		public event EventHandler<EventArgs> AddSelected;

		Form form;
		ListView lvClocks;
		Button btnDiscover;

		/// <summary>
		/// disco is shared by discovery, single-address queries and file loading; discoMask is the
		/// protocol mask passed to FindClocks.
		/// </summary>
		public ClockDiscovery disco = new ClockDiscovery();
		public byte discoMask = 0xFF;

		/// <summary>
		/// Set when a discovery starts and cleared only in the completion callback on the UI
		/// thread, so overlapping clicks are ignored.
		/// </summary>
		public bool discoInProgress = false;
		/// <summary>
		/// Set by user selection during a discovery so that completion does not raise
		/// SelectionChanged a second time.
		/// </summary>
		public bool selChanged = false;

		public DiscoveryHelper (Form form_, ListView lv_, Button btn_)
		{
			this.form = form_;
			this.lvClocks = lv_;
			this.btnDiscover = btn_;

			// Only the button is wired here; the ListView handlers further down must be attached
			// by the owner.
			btnDiscover.Click += btnDiscover_Click;
		}

		public void btnDiscover_Click (object sender, EventArgs e)
		{
			if (discoInProgress) {
				return;
			}

			Button btn = sender as Button;
			if (btn != null) {
				btn.Enabled = false;
			}

			discoInProgress = true;
			selChanged = false;

			// Every row starts the round as unseen; add_clock_to_list marks replies, and
			// refresh_clock_list later handles the rows still unseen.
			foreach (ListViewItem lvi in lvClocks.Items) {
				if (lvi.Tag is ClockConnectionInfo) {
					(lvi.Tag as ClockConnectionInfo).Seen = false;
				}
			}

			// on_clock_found runs for each reply. The continuation runs off the UI thread, so all
			// list work is passed through form.Invoke, and any exception, such as one from a
			// closed form, is swallowed.
			disco.FindClocks(discoMask, 250, 4,
				on_clock_found).ContinueWith( x => {
					try {
						form.Invoke(new MethodInvoker (() => {
							refresh_clock_list();

							if (!selChanged && SelectionChanged != null)
								SelectionChanged.Invoke (this, EventArgs.Empty);
							discoInProgress = false;
							btnDiscover.Enabled = true;

							// When an AddSelected handler exists the list also holds the "add..."
							// row, so fewer than two items means no clocks; otherwise fewer than
							// one.
							if (lvClocks.Items.Count < (AddSelected==null ? 1 : 2)) {
								using (var f = new CommonForms.frmSimpleMessage (System.Drawing.SystemIcons.Exclamation,
									"No clocks found",
									"Discovery did not find any clocks,"+Environment.NewLine+
									"Please check network and firewall settings."+Environment.NewLine+
									(AddSelected==null ? "" : "Or try manually enter target address by double clicking \"add...\"."),
									"Ok", null))
									f.ShowDialog(form);
							}
						}));
					} catch { }
				});
		}

		/// <summary>
		/// Unseen rows whose protocol is EicsOnly or BroadcastOnly are removed outright. Other
		/// unseen rows are queried directly by address, waiting for each query on this thread, and
		/// are updated if they answer or removed if not. Removals are collected first because
		/// changing Items while enumerating it would break the loop.
		/// </summary>
		public void refresh_clock_list ()
		{
			List<ListViewItem> removals = new List<ListViewItem> ();

			foreach (ListViewItem lvi in lvClocks.Items) {
				ClockConnectionInfo info = lvi.Tag as ClockConnectionInfo;
				if (info != null && !info.Seen) {
					if (info.Protocol == (byte)ClockDiscovery.ProtocolMask.EicsOnly ||
					    info.Protocol == (byte)ClockDiscovery.ProtocolMask.BroadcastOnly) {
						removals.Add (lvi);
					} else {
						var r = disco.QueryClock (info.Protocol, info.RemoteAddress, 1000).Result;
						if (r != null) {
							var j = info.RemoteAddress.LastIndexOf (':');
							var addr = j != -1 ? info.RemoteAddress.Substring (0, j) : info.RemoteAddress;
							info.update (r);
							lvi.SubItems [0].Text = clock_identifier (info);
							lvi.SubItems [1].Text = addr;
							lvi.SubItems [2].Text = info.Model != null ? info.Model : "";
							// The list may have only three columns; the status column is written
							// only when present.
							if (lvi.SubItems.Count > 3)
								lvi.SubItems [3].Text = (info.Status != null ? info.Status : "");
						} else {
							removals.Add (lvi);
						}
					}
				}
			}

			foreach (var lvi in removals) {
				lvClocks.Items.Remove (lvi);
			}
			SetColumnWidths (true);
		}

		/// <summary>
		/// Called by FindClocks for each clock, off the UI thread; it passes the add to the UI
		/// thread and always returns false.
		/// </summary>
		public bool on_clock_found (ClockConnectionInfo clock)
		{
			if (form != null && !form.IsDisposed)
				try {
					form.Invoke(new MethodInvoker (
						() => {
							add_clock_to_list (clock);
						}));
				} catch { }
			return false;
		}

		/// <summary>
		/// Uses the clock name unless it is empty or "TNC01", then the serial, then "name?". It
		/// appends a port suffix from the model's subDevice: 0 gives " (ADMIN/ETH1)", 1 gives "
		/// (ETH2)".
		/// </summary>
		public string clock_identifier(ClockConnectionInfo info)
		{
			var name = new System.Text.StringBuilder ();
			var model = new ClockConnectionInfo.NewVersionBreakdown (info.Model);

			if (info.Name != null && info.Name.Length > 0 && info.Name != "TNC01")
				name.Append (info.Name);
			else if (info.ClockSerial != null && info.ClockSerial.Length > 0)
				name.AppendFormat("{0}", info.ClockSerial);
			else
				name.Append ("name?");
			if (model.subDevice > 0)
				name.AppendFormat (" (ETH{0})", model.subDevice+1);
			else
				name.AppendFormat(" (ADMIN/ETH1)");

			return name.ToString ();
		}

		/// <summary>
		/// Recomputes the four column texts and writes them only when at least one differs from
		/// what is shown. For a broadcast-only clock the status gets a prefix and the address turns
		/// red, which needs UseItemStyleForSubItems turned off for a sub-item colour to apply.
		/// </summary>
		public void refresh_displayed_data(ListViewItem i)
		{
			ClockConnectionInfo info = i.Tag as ClockConnectionInfo;
			if (info == null)
				return;
			var j = info.RemoteAddress.LastIndexOf (':');
			var maddr = j != -1 ? info.RemoteAddress.Substring (0, j) : info.RemoteAddress;
			var mname = clock_identifier (info);
			var mmodel = info.Model != null ? info.Model : "";
			string mstatus;
			if (info.BroadcastOnly)
				mstatus = "Broadcast Only, " + (info.Status != null ? info.Status : "");
			else
				mstatus = (info.Status != null ? info.Status : "");
			if (mname != i.SubItems [0].Text ||
			    maddr != i.SubItems [1].Text ||
				i.SubItems [2].Text != mmodel || 
			    (i.SubItems.Count > 3 && i.SubItems[3].Text != mstatus) ) {
				i.SubItems [0].Text = mname;
				i.SubItems [1].Text = maddr;
				i.SubItems [2].Text = mmodel;
				if (i.SubItems.Count > 3)
					i.SubItems [3].Text = mstatus;
				if (info.BroadcastOnly) {
					i.UseItemStyleForSubItems = false;
					i.SubItems[1].ForeColor = System.Drawing.Color.Red;
					return;
				} else {
					i.UseItemStyleForSubItems = true;
				}
			}
		}

		public void update_address(string oldAddress, string newAddress)
		{
			foreach (ListViewItem lvi in lvClocks.Items) {
				ClockConnectionInfo info = lvi.Tag as ClockConnectionInfo;
				if (info != null) {
					var j = info.RemoteAddress.LastIndexOf (':');
					var addr = j != -1 ? info.RemoteAddress.Substring (0, j) : info.RemoteAddress;
					Console.WriteLine (" {0}<=>{1}", oldAddress, addr );
					if (addr == oldAddress) {
						if (j != -1)
							info.RemoteAddress = String.Format ("{0}:{1}", newAddress, info.RemoteAddress.Substring (j + 1));
						else
							info.RemoteAddress = newAddress;
						System.Net.IPAddress localNetwork;
						// If the local host part does not parse, null is passed as the local
						// network.
						if (!System.Net.IPAddress.TryParse(info.LocalAddress.Split(':').First(), out localNetwork))
							localNetwork = null;

						System.Net.IPAddress newAddr;
						if (System.Net.IPAddress.TryParse (newAddress, out newAddr)) {
							Console.WriteLine (" checking {0}...", newAddr.ToString());
							info.BroadcastOnly = !ClockDiscovery.is_on_local_network(newAddr, localNetwork) && info.LocalNetwork;
							if (info.BroadcastOnly)
								Console.WriteLine (" ... broadcast only");
							else
								Console.WriteLine (" ... ok");
						}
					}
					refresh_displayed_data(lvi);
				}
			}
		}

		public void update_clock_info()
		{
			foreach (ListViewItem lvi in lvClocks.Items) {
				refresh_displayed_data(lvi);
			}
		}

		/// <summary>
		/// Rows equal to info under CompareTo take only its address, broadcast flag and status;
		/// other stored fields are kept.
		/// </summary>
		public void update_clock_info(ClockConnectionInfo info)
		{
			foreach (ListViewItem lvi in lvClocks.Items) {
				ClockConnectionInfo infox = lvi.Tag as ClockConnectionInfo;
				if (infox!=null && infox.CompareTo(info) == 0) {
					infox.RemoteAddress = info.RemoteAddress;
					infox.BroadcastOnly = info.BroadcastOnly;
					infox.Status = info.Status;
					refresh_displayed_data(lvi);
				}
			}
		}

		public void add_clock_to_list(ClockConnectionInfo info)
		{
			ListViewItem match = null;
			int insertsAfter = -1;
			var i = info.RemoteAddress.LastIndexOf (':');
			var addr = i != -1 ? info.RemoteAddress.Substring (0, i) : info.RemoteAddress;
			foreach (ListViewItem lvi in lvClocks.Items) {
				if (lvi.Tag is ClockConnectionInfo) {
					if (lvi.SubItems [1].Text.CompareTo (addr) < 0)
						insertsAfter = lvi.Index;
					if (match == null && ((ClockConnectionInfo)lvi.Tag).CompareTo (info)==0)
						match = lvi;
				}
			}
			if (match == null) {
				match = new ListViewItem (new string [lvClocks.Columns.Count]);
				match.Tag = info;

				insertsAfter = insertsAfter + 1;
				lvClocks.Items.Insert (insertsAfter, match);
			}
			((ClockConnectionInfo)match.Tag).update (info);
			refresh_displayed_data(match);
			info.Seen = true;
		}

		public Tuple<int,int> load_clock_list(Stream src, CancellationToken ct = new CancellationToken())
		{
			if (!src.CanRead)
				return null;

				var r = new StreamReader (src);
			int entries = 0;
			int added = 0;
			var queries = new List<Task<ClockConnectionInfo>> ();
			try {
				while (!r.EndOfStream) {
					var line = r.ReadLine ().Trim();
					if (line.Length == 0 || line [0] == '#')
						continue;

					var ent = new Dictionary<String, String> ();

					int i = 0;
					while (i < line.Length) {
						var j = line.IndexOf (' ', i);
						if (j == -1 || line.Substring (i).StartsWith ("name:"))
							j = line.Length;
						var kv = line.Substring (i, j - i);
						var k = kv.IndexOf (':');
						if (k < 0)
							ent.Add ("address", kv);
						else
							ent.Add (kv.Substring (0, k).Trim (), kv.Substring (k + 1).Trim ());

						i = j + 1;
					}
					System.Net.IPAddress addr;
					if (ent.ContainsKey ("address") && System.Net.IPAddress.TryParse (ent ["address"], out addr)) {
						entries++;
						queries.Add (disco.QueryClock ((byte)ClockDiscovery.ProtocolMask.Unspecified, addr.ToString (), ct));
					}
				}
			} catch {
			} 

			// All queries run at once; WaitAny handles them in completion order, and cancelled
			// ones or a cancelled token add nothing.
			while (queries.Count>0) {
				int i = Task.WaitAny (queries.ToArray ());
				if (!ct.IsCancellationRequested && !queries[i].IsCanceled) {
					var info = queries [i].Result;
					if (info != null)
						form.Invoke (new MethodInvoker (() => {
							added++;
							add_clock_to_list (info);
						}));

				}
				queries.RemoveAt (i);
			}

			return new Tuple<int, int> (entries, added);
		}

		/// <summary>
		/// Writes a '#' header, then one line per clock in the format load_clock_list reads, with
		/// the name last so it may contain spaces. SccOnly or New protocol clocks get protocol:3
		/// and a uniqueID of dash-separated hex bytes, so chars 0x0A,0xFF give "0A-FF".
		/// </summary>
		public bool save_clock_list(Stream dest, string company)
		{
			if (!dest.CanWrite)
				return false;

			var w = new StreamWriter (dest);
			w.WriteLine (string.Format("# {0} Config Clock IP Address List", company));
			foreach (ListViewItem lvi in lvClocks.Items) {
				var i = lvi.Tag as ClockConnectionInfo;
				if (i != null && i.RemoteAddress != null) {
					if ((i.Protocol & ((byte)ClockDiscovery.ProtocolMask.SccOnly | (byte)ClockDiscovery.ProtocolMask.New)) != 0) {
						List<Byte> b = new List<byte> ();
						foreach (char c in i.ClockId)
							b.Add ((byte)c);
						System.Net.IPAddress addr;
						if (System.Net.IPAddress.TryParse (i.RemoteAddress.Split (':').First (), out addr))
							w.WriteLine ("{0} protocol:3 uniqueID:{1} name:{2}",
								addr.ToString (),
								BitConverter.ToString(b.ToArray() ),
								(!String.IsNullOrEmpty(i.Name) ? i.Name : i.ClockSerial.ToString() )
						);
					} else {
						// Packs ClockId after its first char big-endian into 32 bits, so chars
						// 0x01,0x02 give 258.
						UInt32 ix = 0;
						foreach (char c in i.ClockId.Substring(1)) {
							ix <<= 8;
							ix |= c;
						}
						System.Net.IPAddress addr;
						if (System.Net.IPAddress.TryParse (i.RemoteAddress.Split (':').First (), out addr))
						w.WriteLine ("{0} uniqueID:{1} name:{2}",
							addr.ToString (),
							ix,
							(!String.IsNullOrEmpty(i.Name) ? i.Name : i.ClockSerial.ToString() )
						);
					}
				}
			}
			// Flushes without disposing the writer, leaving dest open for the caller.
			w.Flush ();
			return true;
		}

		/// <summary>
		/// The query starts before the modal progress dialog opens because ShowDialog blocks until
		/// the dialog closes. On reply the continuation closes the dialog and adds the clock;
		/// otherwise it leaves a failure message on the dialog. The dialog's Cancel uses cts to
		/// stop the query.
		/// </summary>
		public void ManualAdd(string address)
		{
			var cts = new CancellationTokenSource ();
			var ct = cts.Token;

			using (var d = new Solrenor.Windows.CommsActionInProgress (cts, "Add Clock", String.Format ("Contacting {0}", address))) {
				disco.QueryClock((byte)ClockDiscovery.ProtocolMask.Unspecified, address, ct)
					.ContinueWith ((x) => {
						form.Invoke(new MethodInvoker(() => {
						if (x.Result != null) {
							d.Close ();
							add_clock_to_list (x.Result);
						} else
							d.Result (String.Format ("Unable to contact clock at address {0}.", address));
						}));
				});
				form.Invoke (new MethodInvoker (() => {
					d.ShowDialog (form);
				}));
			}
		}

		public void RemoveSelected()
		{
			// Collected before removal; the "add..." row is never removed.
			List<ListViewItem> removals = new List<ListViewItem> ();
			for (int i = 0; i < lvClocks.SelectedIndices.Count; i++)
				if (lvClocks.SelectedItems [i].Tag is ClockConnectionInfo)
					removals.Add (lvClocks.SelectedItems[i]);
			foreach (var l in removals)
				lvClocks.Items.Remove (l);
		}

		/// <summary>
		/// Selecting raises SelectionChanged at once. Deselecting starts a 100 ms timer instead, so
		/// that moving the selection, which deselects and then selects, stops the timer and yields
		/// a single event.
		/// </summary>
		public void lvClocks_ItemSelectionChanged (object sender, ListViewItemSelectionChangedEventArgs e)
		{
			selChanged = true;
			if (e.IsSelected) {
				if (selTimer != null)
					selTimer.Stop ();
				selTimer = null;
				if (SelectionChanged != null)
					SelectionChanged.Invoke (this, EventArgs.Empty);
			} else {
				if (selTimer != null)
					selTimer.Stop ();
				selTimer = new System.Windows.Forms.Timer ();
				selTimer.Interval = 100;
				selTimer.Tick += SelTimer_Tick;
				selTimer.Start ();
			}
		}
		private System.Windows.Forms.Timer selTimer = null;
		/// <summary>
		/// Raises SelectionChanged only if nothing is selected when the delay ends.
		/// </summary>
		public void SelTimer_Tick (object sender, EventArgs e)
		{
			if (lvClocks.SelectedIndices.Count == 0)
				if (SelectionChanged != null)
					SelectionChanged.Invoke (this, EventArgs.Empty);
			selTimer.Stop ();
			selTimer = null;
		}

		/// <summary>
		/// With auto false, the width left after column 1 is split 25% name, 30% status and the
		/// rest model; a width of 605 with column 1 at 100 gives 125, 150 and 225. With auto true,
		/// each column gets its widest header or cell text plus 5, scaled to fill the width but
		/// never below that measure. For example, 50, 100 and 50 in a 405-wide list become 100, 200
		/// and 100.
		/// </summary>
		public void SetColumnWidths(bool auto)
		{
			if (auto == false) {
				int maxsize = lvClocks.Width - 5 - lvClocks.Columns [1].Width;
				int name = (int)(maxsize * 0.25);
				int status = (int)(maxsize * 0.3);
				int model = maxsize - (status + name);
				lvClocks.Columns [0].Width = name;
				lvClocks.Columns [2].Width = model;
				lvClocks.Columns [3].Width = status;
			} else {
				var width = new float [lvClocks.Columns.Count];

				var gr = lvClocks.CreateGraphics ();
				for (int i = 0; i < lvClocks.Columns.Count; i++) {
					width[i] = gr.MeasureString (lvClocks.Columns[i].Text, lvClocks.Font).Width + 5;
				}
				foreach (ListViewItem lvi in lvClocks.Items) {
					for (int i = 0; i < lvClocks.Columns.Count; i++) {
						float w = gr.MeasureString (lvi.SubItems[i].Text, lvClocks.Font).Width + 5;
						if (w > width [i])
							width [i] = w;
					}
				}

				float total = width.Sum ();
				for (int i = 0; i < lvClocks.Columns.Count; i++) {
					float f = (width [i]/total) * (lvClocks.Width-5);
					if (f < width [i])
						f = width [i];
					lvClocks.Columns [i].Width = (int)Math.Round(f);
				}
			}
		}

		public void lvClocks_Resize (object sender, EventArgs e)
		{
			SetColumnWidths (true);
		}

		/// <summary>
		/// Enter on a clock row raises DoubleClickSelect with the key arguments; on the "add..."
		/// row it raises AddSelected.
		/// </summary>
		public void lvCLocks_KeyPress (object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)13) {
				if (lvClocks.SelectedItems.Count > 0) {
					if (lvClocks.SelectedItems[0].Tag is ClockConnectionInfo) {
						if (DoubleClickSelect != null)
							DoubleClickSelect(sender, e);
					} else if (AddSelected != null)
						AddSelected(this, new EventArgs());
					e.Handled = true;
				}
			}
		}
		/// <summary>
		/// Uses the current mouse position in client coordinates to find the clicked row; only the
		/// "add..." row reacts.
		/// </summary>
		public void lvClocks_Click (object sender, EventArgs e)
		{
			var p = lvClocks.PointToClient (new System.Drawing.Point (Control.MousePosition.X, Control.MousePosition.Y));
			var lvi = lvClocks.GetItemAt (p.X, p.Y);
			if (lvi != null && lvi.Tag == null) {
				if (AddSelected != null)
				    AddSelected (this, new EventArgs ());
			}
		}
		/// <summary>
		/// Ignores a double-click on the "add..." row, but with nothing selected it still raises
		/// DoubleClickSelect.
		/// </summary>
		public void lvClocks_DoubleClick (object sender, EventArgs e)
		{
			if (lvClocks.SelectedIndices.Count > 0) {
				int i = lvClocks.SelectedIndices [0];
				if (!(lvClocks.Items [i].Tag is ClockConnectionInfo))
					return;
			}
			if (DoubleClickSelect != null)
				DoubleClickSelect(sender, e);
		}

		/// <summary>
		/// The "add..." row is created only if AddSelected already has a subscriber, so handlers
		/// must be attached before this call.
		/// </summary>
		public void clear_list()
		{
			lvClocks.Items.Clear ();
			if (AddSelected != null) {
				ListViewItem lvi = new ListViewItem (new String [lvClocks.Columns.Count]);
				lvi.SubItems [0].Text = "add...";
				lvi.Font = new System.Drawing.Font (lvClocks.Font,         
					System.Drawing.FontStyle.Underline);
				lvi.Tag = null;
				lvClocks.Items.Add (lvi);
			}
		}
	}
}
