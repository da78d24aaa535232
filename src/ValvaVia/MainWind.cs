/*
 * Lists the clocks found on the network and opens configuration windows for them, either online
 * through a login and a Dispatcher or offline from a stored config. It also saves and loads clock
 * lists. DiscoveryHelper owns the list view's rows; this form wires list events to it and keeps
 * two lists: the dispatchers it holds for logins and the open editor windows. Configure runs a
 * background task that pings the clock, logs in, reads the banner and all settings, then builds a
 * UnitWind. Every UI step of that task goes through Invoke or BeginInvoke. Dispatcher timeout,
 * loss and address events come back to handlers here. Two timers poll for offline configs and
 * refresh clock info.
 */
namespace ValvaVia
{
	using ApplicationBranding;
	using Comms;
	using CommonForms;
	using static ValvaVia.HelpDictionary;
	using KAV;
	using ListViewSorter;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading;
	using System.Windows.Forms;
	using System.Threading.Tasks;
	using Solrenor.UnitWindow;
	using Solrenor.Windows;

	public partial class MainWind : Form
	{
		/// <summary>
		/// Dispatchers created by login_RequestComms. A later login with the same username and
		/// equal ConnectionInfo reuses one from this list; an entry is removed when it raises
		/// NoMoreUsers.
		/// </summary>
		private List<Dispatcher> activeDispatchers = new List<Dispatcher>();
		/// <summary>
		/// Open editor windows, added when created and removed in editor_FormClosed;
		/// MainFormClosing asks each of them through CanClose.
		/// </summary>
		private List<UnitWind> activeEditors = new List<UnitWind>();
		private delegate void ProgressDelegate(int value);
		/// <summary>
		/// Comparer used by lvUnit; lvUnit_ColumnClick changes its column and order before
		/// re-sorting.
		/// </summary>
		private ListViewColumnSorter lvUnitColumnSorter = new ListViewColumnSorter();
		/// <summary>
		/// Position of the Address column in the designer's column order (Name, Address, Model,
		/// Status).
		/// </summary>
		private readonly int lvAddressIndex = 1;
		ToolTip tt1 = new ToolTip();

		/// <summary>
		/// Ticks every 500 ms until Program.MyOfflineConfigs exists, then stops itself.
		/// </summary>
		private System.Windows.Forms.Timer checkOffline = new System.Windows.Forms.Timer();

		/// <summary>
		/// Ticks every 2000 ms so DiscoveryHelper can refresh the listed clocks' details.
		/// </summary>
		private System.Windows.Forms.Timer refreshList = new System.Windows.Forms.Timer();

		/// <summary>
		/// InitializeComponent must run first, because DiscoveryHelper is handed lvUnit and
		/// pbDiscover, which it creates.
		/// </summary>
		public MainWind()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			//
			// hook up discovery routines
			//
			discoHelper = new DiscoveryHelper(this, lvUnit, pbDiscover);
			discoHelper.discoMask = 31;
			// Helper events go to this form: a selection change updates the Configure button, a
			// double-click opens Configure, and AddSelected opens the manual address entry.
			discoHelper.SelectionChanged += update_selected_clock_info;
			discoHelper.DoubleClickSelect += pbConfigure_Click;
			discoHelper.AddSelected += addClockToolStripMenuItem_Click;
			discoHelper.clear_list();
			discoHelper.SetColumnWidths(false);
			//
			// hook up other activities
			//
			lvUnit.ItemSelectionChanged += discoHelper.lvClocks_ItemSelectionChanged;
			lvUnit.DoubleClick          += discoHelper.lvClocks_DoubleClick;
			lvUnit.Resize               += discoHelper.lvClocks_Resize;
			lvUnit.Click                += discoHelper.lvClocks_Click;
			lvUnit.KeyPress             += discoHelper.lvCLocks_KeyPress;
			// The designer gives pbDiscover no click handler, so discovery is started only through
			// this hookup.
			pbDiscover.Click            += discoHelper.btnDiscover_Click;

			checkOffline.Tick += OfflineTimeTick;
			checkOffline.Interval = 500;
			checkOffline.Start();

			refreshList.Tick += RefreshListTick;
			refreshList.Interval = 2000;
			refreshList.Start();

			// Setting the custom sorter makes the list order by lvUnitColumnSorter's column and
			// order.
			lvUnit.ListViewItemSorter = lvUnitColumnSorter;

			// The tooltip for pbDiscover is set first, then the "Discovery" help entries are
			// applied to the form's direct child controls.
			var accessor = new HelpAccessor(Program.MyHelpDict);
			tt1.SetToolTip(pbDiscover, "Click Discover to search for clocks on the local network.");
			accessor.ApplyHelp(tt1, "Discovery", Controls.OfType<Control>());
		}

		/// <summary>
		/// Runs on the UI thread, so update_clock_info may touch lvUnit directly.
		/// </summary>
		private void RefreshListTick(object sender, EventArgs e)
		{
			discoHelper.update_clock_info();
		}

		/// <summary>
		/// The timer stops as soon as the offline config collection exists, even when it is empty.
		/// The Offline button is enabled and coloured only if the collection has at least one entry
		/// at that moment.
		/// </summary>
		private void OfflineTimeTick(object sender, EventArgs e)
		{
			if (Program.MyOfflineConfigs != null)
			{
				if (Program.MyOfflineConfigs.Count > 0)
				{
					pbOffline.Enabled = true;
					pbOffline.BackColor = Branding.ColorBrand;
				}
				checkOffline.Stop();
			}
		}

		/// <summary>
		/// CanClose is called on every editor, and closing is cancelled unless all of them agree.
		/// For example, with 3 editors where 2 agree, 2 != 3 and the close is cancelled; with no
		/// editors, 0 == 0 and the close goes ahead. The dispatcher loop iterates a copy, since
		/// DispatcherNoMoreUsers removes entries from activeDispatchers.
		/// </summary>
		private void MainFormClosing(object sender, FormClosingEventArgs e)
		{
			if (activeEditors.Count(x => x.CanClose()) != activeEditors.Count)
			{
				e.Cancel = true;
			} 
			else
			{
				// Closing, the main window lets go of the log-ins' dispatchers that no clock window took.
				foreach (Dispatcher dispatcher in activeDispatchers.ToList())
					dispatcher.Disassociate(this);
			}
		}

		/// <summary>
		/// Applies branding over the designer's colours and title. Configure starts grey and
		/// disabled, and its brand colour is parked in Tag so update_selected_clock_info can
		/// restore it.
		/// </summary>
		private void MainWindowLoad(object sender, EventArgs e)
		{
			string ver = Application.ProductVersion;
			//
			// setup GUI
			//
			pbDiscover.BackColor = Branding.ColorBrand;
			pbOffline.BackColor = Color.LightGray;
			pbQuit.BackColor = Branding.ColorBrand;
			pbConfigure.BackColor = Color.LightGray;
			pbConfigure.Enabled = false;
			pbConfigure.Tag = Branding.ColorBrand;
			pictMainLogo.Image = Branding.Logo;
			Text = string.Format("{0} Clock Configuration Tool - Version {1}", Branding.Name, ver);
			Icon = Branding.WindowIcon;
		}

		/// <summary>
		/// Configure is enabled only when the first selected row's Tag is a ClockConnectionInfo.
		/// This relies on MainWindowLoad having stored a Color in pbConfigure.Tag.
		/// </summary>
		private void update_selected_clock_info(object sender, EventArgs e)
		{
			int index = -1;
			if (lvUnit.SelectedIndices.Count > 0) {
				index = lvUnit.SelectedIndices[0];
				if (lvUnit.Items[index].Tag is ClockConnectionInfo) {
					pbConfigure.BackColor = (Color)pbConfigure.Tag;
					pbConfigure.Enabled = true;
					return;
				}
			}
			pbConfigure.BackColor = Color.LightGray;
			pbConfigure.Enabled = false;
		}

		private void pbQuit_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Values of 100 or more wrap to 0, so 42 shows 42 and 100 clears the bar. The bar uses the
		/// default 0 to 100 range, so a negative value would make ProgressBar.Value throw.
		/// </summary>
		private void ProgressValue(int value)
		{
			if (value >= 100) {
				value = 0;
			}
			pbProgress.Value = value;
			pbProgress.Refresh();
		}

		/// <summary>
		/// Progress callback handed to each UnitWind. It marshals onto the bar's thread, and it
		/// swallows any exception, such as one raised when the bar's handle is gone.
		/// </summary>
		private void MyProgress(int value)
		{
			try
			{
				pbProgress.Invoke(new ProgressDelegate(ProgressValue), new object[] { value });
			}
			catch
			{
			}
		}

		/// <summary>
		/// Shows a modal progress dialog while a worker polls the clock, then shows the login
		/// dialog. reLogin is passed to the dialog as tryRelogin. Only a successful login ends
		/// quietly; a cancel or a failed login ends with the offline-mode message.
		/// </summary>
		private void Reconnect(Form parent, Dispatcher dispatcher, bool reLogin)
		{
			if (dispatcher != null)
			{
				using (var progress = new CommsActionInProgress(dispatcher, "Reconnect", "Attempting to reconnect"))
				{

					Task.Factory
					.StartNew(() =>
					{
						bool cont = true;
						// This loop retries until Get returns OK, or CANCELLED once the dialog's
						// Cancel was pressed.
						while (true)
						{
							// Blocks the worker on the call. Any result other than OK or CANCELLED
							// is retried at once, with no pause.
							Result result = dispatcher.Get(null).Result;
							if (result == Result.OK)
							{
								break;
							}
							if (result == Result.CANCELLED)
							{
								cont = false;
								break;
							}
						}
						//
						// hello
						//
						if (cont)
						{
							using (frmLogin login = new frmLogin(dispatcher))
							{
								login.tryRelogin = reLogin;
								DialogResult lRes = DialogResult.No;
								// Invoke blocks the worker until the login dialog closes, so lRes
								// is set before it is tested.
								this.Invoke(new MethodInvoker(() => {
									lRes = login.ShowDialog(parent);
								}));
								if (lRes == DialogResult.OK)
								{
									this.Invoke(new MethodInvoker(() =>
									{
										progress.Close();
									}));
									return;
								}
							}
						}
						//
						// goodbye
						//
						this.Invoke(new MethodInvoker(() =>
						{
							progress.Close();
							using (frmSimpleMessage noconn = new frmSimpleMessage(
								SystemIcons.Warning, "No Connection", "Unable to reestablish communication." + Environment.NewLine + "Entering offline mode.", "Ok"))
							{
								noconn.ShowDialog(parent);
							}
						}));
					});
					// Blocks here until the worker closes the dialog; the using block then
					// disposes it.
					progress.ShowDialog(parent);
				}
			}
		}

		/// <summary>
		/// BeginInvoke keeps the dispatcher's thread from waiting on the prompt. timeoutForm is
		/// kept in a field so Dispatcher_ConnectionLost can cancel a prompt that is still open. The
		/// prompt's parent is the dispatcher's last UnitWind user, or this window.
		/// </summary>
		private void Dispatcher_Timeout(object sender, EventArgs eventArgs)
		{
			Dispatcher dispatcher = sender as Dispatcher;
			this.BeginInvoke(new MethodInvoker(() =>
			{
				timeoutForm = new frmSimpleMessage(SystemIcons.Warning, "Time Out", "The idle timer has expired." + Environment.NewLine + "In 15 Seconds the connection will be closed." + Environment.NewLine + "Click 'Continue' to cancel disconnect", "Continue");
				Form parent = this;
				UnitWind wind = dispatcher.LastUser() as UnitWind;
				if (wind != null)
				{
					parent = wind;
				}
				DialogResult choice = timeoutForm.ShowDialog(parent);
				// Cancel clears timeoutForm before reporting a loss with null args.
				// Dispatcher_ConnectionLost therefore skips its prompt-cancel branch and offers
				// Reconnect or Offline.
				if (choice == DialogResult.Cancel)
				{
					timeoutForm = null;
					Dispatcher_ConnectionLost(dispatcher, null);
				}
				else
				{
					// Continue counts as activity and restarts the idle timer; the closed prompt
					// is let go, so a later loss takes its normal path.
					timeoutForm = null;
					dispatcher.RegisterActivity(this);
				}
			}));
		}

		/// <summary>
		/// Invoke runs the list update on the UI thread and holds the caller until the update is
		/// done.
		/// </summary>
		private void Dispatcher_AddressChanged(object sender, AddressChangedEventArgs e)
		{
			this.Invoke(new MethodInvoker(() =>
			{
				discoHelper.update_address(e.oldAddress, e.newAddress);
			}));
		}

		/// <summary>
		/// The cases are tested in order. An open idle prompt is cancelled. PASS_CHANGE reconnects
		/// with re-login. Null args or TIMEOUT offer Reconnect or Offline. Any other reason shows a
		/// notice only when the loss was not requested.
		/// </summary>
		private void Dispatcher_ConnectionLost(object sender, ConnectionLostEventArgs eventArgs)
		{
			Dispatcher dispatcher = sender as Dispatcher;
			Form parent = this;
			// The parent is chosen on the calling thread, before the work is queued to the UI
			// thread.
			UnitWind wind = dispatcher.LastUser() as UnitWind;
			if (wind != null)
			{
				parent = wind;
			}
			this.BeginInvoke(new MethodInvoker(() =>
			{
				if (timeoutForm != null)
				{
					timeoutForm.Cancel();
				}
				else if (eventArgs != null && eventArgs.reason == ConnectionLostEventArgs.Reason.PASS_CHANGE)
				{
					Reconnect(parent, dispatcher, true);
				}
				else if (eventArgs == null || eventArgs.reason == ConnectionLostEventArgs.Reason.TIMEOUT)
				{
					frmSimpleMessage lost = new frmSimpleMessage(SystemIcons.Warning, "Connection Lost", "Connection with clock has been lost."
						+ Environment.NewLine + "Click \"Reconnect\" to attempt to reconnect,"
						+ Environment.NewLine + "or \"Offline\" to continue editing in offline mode.", "Reconnect", "Offline");
					// Only DialogResult.Yes starts Reconnect; any other result does nothing
					// further.
					switch (lost.ShowDialog(parent))
					{
						case DialogResult.Yes:
							//
							// reconnect
							//
							Reconnect(parent, dispatcher, false);
							break;
						case DialogResult.No:
							break;
						default:
							break;
					}
				}
				else if (!eventArgs.requested)
				{
					// Exceptions raised while showing the notice over a window that is being torn
					// down are swallowed.
					try
					{
						if (!parent.IsDisposed)
						{
							using (frmSimpleMessage lostCon = new frmSimpleMessage(SystemIcons.Warning, "Connection Lost", "Connection with clock has been lost." + Environment.NewLine + "Will now enter offline mode.", "Ok"))
							{
								lostCon.ShowDialog(parent);
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}));
		}

		/// <summary>
		/// Once removed, the next login for this clock and user builds a new dispatcher instead of
		/// reusing this one.
		/// </summary>
		private void DispatcherNoMoreUsers(object sender, EventArgs e)
		{
			if (sender is Dispatcher) {
				Dispatcher dispatcher = sender as Dispatcher;
				int index = activeDispatchers.IndexOf(dispatcher);
				if (index != -1) {
					activeDispatchers.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// A cached dispatcher whose username and ConnectionInfo match replaces args.dispatcher. If
		/// there is no match and none was supplied, a new one is built from the discovered
		/// connection after a blocking metadata refresh. If the connection is missing or the
		/// refresh is not OK, args.dispatcher stays as it was.
		/// </summary>
		private void login_RequestComms(object sender, RequestCommsEventArgs args)
		{
			Dispatcher fromCache = activeDispatchers.FirstOrDefault(x => x.Username == args.username && x.ConnectionInfo.Equals(args.info));
			if (fromCache != null)
			{
				args.dispatcher = fromCache;
			}
			if (args.dispatcher == null)
			{
				ClockConnection conn = discoHelper.disco.GetClockConnection(args.info);
				if (conn != null)
				{
					if (conn.RefreshMetadata(CancellationToken.None).Result == Result.OK)
					{
						Dispatcher dispatcher = new Dispatcher(conn, Program.MyMetadata, args.username);
						dispatcher.NoMoreUsers += DispatcherNoMoreUsers;
						// The main window becomes a user of the new dispatcher; pbConfigure_Click
						// and MainFormClosing later release it with Disassociate.
						dispatcher.Associate(this);
						activeDispatchers.Add(dispatcher);
						args.dispatcher = dispatcher;
					}
				}
			}
		}

		/// <summary>
		/// Ignores senders that are not UnitWind; a window already removed is skipped.
		/// </summary>
		private void editor_FormClosed(object sender, EventArgs e)
		{
			UnitWind wind = sender as UnitWind;
			if (wind == null)
			{
				return;
			}
			int index = activeEditors.IndexOf(wind);
			if (index != -1)
			{
				activeEditors.RemoveAt(index);
			}
		}

		/// <summary>
		/// Reached from the Configure button, the context menu and a double-click. Clocks whose
		/// Protocol is Password are skipped here with no message.
		/// </summary>
		private void pbConfigure_Click(object sender, EventArgs e)
		{
			if (lvUnit.SelectedIndices.Count > 0)
			{
				ClockConnectionInfo info = (ClockConnectionInfo)lvUnit.SelectedItems[0].Tag;
				if (info.Protocol != ClockConnectionProtocol.Password)
				{
					// Shown modeless at the end of this method; the worker closes it on every
					// path.
					CommsActionInProgress wnd = new CommsActionInProgress("Connecting", "Establising Connection...");
					{
						Task.Factory
						.StartNew(() => {
							//
							// check it's still alive
							//
							ClockConnectionInfo clock = null;
							// A null result means the clock did not answer, and the worker falls
							// through to the shared error message.
							clock = discoHelper.disco.Ping(info, 5000, default(CancellationToken)).Result;

							if (clock != null)
							{
								//
								// disposed by its form or by change
								//
								Dispatcher dispatcher;
								UnitWind editor;

								info.update_login_info(clock);
								//
								// create a window sided dispatcher
								//
								if ((ModifierKeys & Keys.Control) == 0) {
								
									//
									// if we're already editting it, just re-focus the window
									//
									editor = activeEditors.FirstOrDefault(x => x.MyDispatcher != null && x.MyDispatcher.Online && x.MyDispatcher.ConnectionInfo.Equals(info));
									// This check runs only when Ctrl was not held. An online
									// editor with equal connection info is focused instead of
									// starting another login.
									if (editor != null)
									{
										this.Invoke(new MethodInvoker(() =>
										{
											wnd.Close();
											editor.BringToFront();
										}));
										return;
									}
								}
								//
								// log in
								//
								dispatcher = null;

								// The dialog is shown on the UI thread. login_RequestComms
								// supplies its dispatcher. A cancelled or failed login leaves
								// dispatcher null, which leads to the shared error message.
								using (frmLogin login = new frmLogin(info)) 
								{
									login.requestComms += login_RequestComms;
									this.Invoke(new MethodInvoker(() =>
									{
										wnd.Close();
										if (login.ShowDialog(this) == DialogResult.OK)
										{
											dispatcher = login.Dispatcher;
										}
									}));
								}
								
								if (dispatcher != null)
								{
									//
									// check for banner text, read it if so
									//
									KavSet banner = new KavSet("system.login_banner");
									// oldAccess and text are kept so the banner and its access can
									// be copied into the editor's config after GetAll.
									KavElement.AccessType oldAccess = KavElement.AccessType.ReadOnly;
									string text = null;
									if (dispatcher.Get(banner).Result == Result.OK)
									{
										if (banner.Accessable("system.login_banner"))
										{
											if (banner["system.login_banner"].IsSet())
											{
												text = banner["system.login_banner"].String;
											}
											oldAccess = banner["system.login_banner"].Access;
											//
											// show dialog box
											//
											if (text != null)
											{
												MessageBoxEx displayBanner = new MessageBoxEx();
												// Declining the banner releases the dispatcher and
												// returns without the error dialog; wnd was already
												// closed before the login dialog.
												if (displayBanner.Show(text, "Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
												{
													//
													// clean up dispatcher/conn
													//
													dispatcher.Disassociate(this);
													dispatcher = null;
													return;
												}
											}
										}
									}
									//
									// open a window
									//
									editor = activeEditors.FirstOrDefault(x => x.MyDispatcher == dispatcher);
									// Matches by dispatcher instance, so this happens when
									// login_RequestComms returned a cached dispatcher. The
									// existing editor is refreshed instead of a second one being
									// opened.
									if (editor != null)
									{
										//
										// we're already editing it
										//
										this.Invoke(new MethodInvoker(() =>
										{
											wnd.Close();
											editor.BringToFront();
											editor.refresh_settings(editor.RequireRefresh);
										}));
										//
										// clean up dispatcher/conn
										//
										dispatcher.Disassociate(this);
										// Each handler is removed before it is added, so a
										// dispatcher passed through here again stays subscribed
										// once per event.
										dispatcher.AddressChanged -= Dispatcher_AddressChanged;
										dispatcher.AddressChanged += Dispatcher_AddressChanged;
										dispatcher.ConnectionLost -= Dispatcher_ConnectionLost;
										dispatcher.ConnectionLost += Dispatcher_ConnectionLost;
										dispatcher.ConnectionTimeout -= Dispatcher_Timeout;
										dispatcher.ConnectionTimeout += Dispatcher_Timeout;
										dispatcher = null;
										return;
									}
									else
									{
										// Filled by GetAll and handed to the new editor.
										KavSet config = new KavSet();
										//
										// get boot stuff
										//
										if (dispatcher.GetAll(config).Result == Result.OK)
										{
											// Puts the banner text that was read earlier, with its
											// original access, into the config. With no banner but
											// a file.size.user key, an empty banner is added
											// instead.
											if (text != null)
											{
												config.Set("system.login_banner", text);
												config.SetAccess("system.login_banner", oldAccess, KavElement.SourceSubsystem.ConfigTool | KavElement.SourceSubsystem.ValueSet);
											}
											else if (config.ContainsKey("file.size.user"))
											{
												//
												// since the value didn't exist authority will not be retrieved
												// the user needs to be able to delete the contents of this element
												// at some point.  This forces authority to exist.
												//
												config.Set("system.login_banner", string.Empty);
												config.SetAccess("system.login_banner", oldAccess, KavElement.SourceSubsystem.ConfigTool | KavElement.SourceSubsystem.Network);
											}
											// The timeout is 0 for insecure connections or when
											// session_timeout is not accessible; otherwise it is
											// the value times 1000, so 300 gives 300000.
											int timeout;
											if (dispatcher.ConnectionInfo.Insecure || !config.Accessable("user.own.session_timeout"))
											{
												timeout = 0;
											}
											else
											{
												timeout = config["user.own.session_timeout"].Int32 * 1000;
											}
											this.Invoke(new MethodInvoker(() =>
											{
												wnd.Close();
												// Built on the UI thread and added to activeEditors
												// before the dispatcher's timeout is set with the
												// editor as its user.
												editor = new UnitWind(dispatcher, config, MyProgress);
												activeEditors.Add(editor);
												dispatcher.SetTimeout(editor, timeout);
												editor.FormClosed += editor_FormClosed;
												editor.Show();
											}));
											//
											// clean up dispatcher/conn
											//
											dispatcher.Disassociate(this);
											// The main window has released the dispatcher, so it
											// is now held by the editor; its events are still
											// routed to this window's handlers.
											dispatcher.AddressChanged -= Dispatcher_AddressChanged;
											dispatcher.AddressChanged += Dispatcher_AddressChanged;
											dispatcher.ConnectionLost -= Dispatcher_ConnectionLost;
											dispatcher.ConnectionLost += Dispatcher_ConnectionLost;
											dispatcher.ConnectionTimeout -= Dispatcher_Timeout;
											dispatcher.ConnectionTimeout += Dispatcher_Timeout;
											dispatcher = null;
											return;
										}
										else
										{
											// GetAll failed, so the dispatcher is released and the
											// shared error message follows.
											dispatcher.Disassociate(this);
										}
									}
								}
							}
							// Shared failure path: no ping answer, a cancelled or failed login, or
							// a failed GetAll.
							Invoke(new MethodInvoker(() =>
							{
								wnd.Close();
								using (frmSimpleMessage fail = new frmSimpleMessage(SystemIcons.Asterisk, "Error", "Unable to retrieve information from clock.", "Ok"))
								{
									fail.ShowDialog(this);
								}
							}));
						});

						// The window is shown modeless; the worker closes it through Invoke,
						// which also disposes it.
						wnd.Show(this);
					}
				}
			}
		}

		/// <summary>
		/// Holding Ctrl opens a file picker for XML or CSV files; otherwise the OfflineClocks list
		/// supplies the stream. The loaded config gets user.own.name set to "admin" as read-only,
		/// and it opens in an editor with no dispatcher.
		/// </summary>
		private void OffLine_Click(object sender, EventArgs e)
		{
			System.IO.Stream stream = null;
			if ((ModifierKeys & Keys.Control) == Keys.Control) {
				OpenFileDialog ofd = new OpenFileDialog();
				ofd.Filter = "Clock Descriptor XML (*.xml,*.csv)|*.xml;*.csv";
				if (ofd.ShowDialog(this) == DialogResult.OK) {
					stream = ofd.OpenFile();
				}
			} else {
				using (OfflineClocks offline = new OfflineClocks()) {
					if (offline.ShowDialog(this) == DialogResult.OK) {
						stream = offline.Selected;
					}
				}
			}
			if (stream != null) {
				KavSet config = Program.LoadOfflineConfig(stream, null);
				stream.Close();
				if (config != null) {
					config.Set("user.own.name", "admin");
					config.SetAccess("user.own.name", KavElement.AccessType.ReadOnly, KavElement.SourceSubsystem.Network | KavElement.SourceSubsystem.ConfigTool);
					UnitWind editor = new UnitWind(null, config, MyProgress);
					activeEditors.Add(editor);
					editor.FormClosed += editor_FormClosed;
					editor.Show();
				}
			}
		}

		/// <summary>
		/// Configure, Remove and the separator are hidden when nothing is selected; Add and the
		/// save and load items always show.
		/// </summary>
		private void lvUnit_ContextOpen(object sender, CancelEventArgs e)
		{
			int openIndex = lvUnit_ContextMenu.Items.IndexOf(tsmOpen);
			int remIndex = lvUnit_ContextMenu.Items.IndexOf(tsmRemove);
			int sepIndex = lvUnit_ContextMenu.Items.IndexOf(toolStripSeparator1);

			bool visible = lvUnit.SelectedItems.Count > 0;
			lvUnit_ContextMenu.Items[openIndex].Visible = visible;
			lvUnit_ContextMenu.Items[remIndex].Visible = visible;
			lvUnit_ContextMenu.Items[sepIndex].Visible = visible;
		}

		/// <summary>
		/// Clicking the sorted column flips its order. Clicking another column sorts it ascending,
		/// so column 2 clicked twice goes ascending, then descending.
		/// </summary>
		private void lvUnit_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (e.Column == lvUnitColumnSorter.SortColumn) {
				if (lvUnitColumnSorter.Order == SortOrder.Ascending) {
					lvUnitColumnSorter.Order = SortOrder.Descending;
				} else {
					lvUnitColumnSorter.Order = SortOrder.Ascending;
				}
			} else {
				lvUnitColumnSorter.SortColumn = e.Column;
				lvUnitColumnSorter.Order = SortOrder.Ascending;
			}
			lvUnit.Sort();
		}

		/// <summary>
		/// The dialog returns null on cancel, and in that case nothing is added.
		/// </summary>
		private void addClockToolStripMenuItem_Click(object sender, EventArgs e)
		{
			IpAddressEntry entry = new IpAddressEntry();
			IPAddress answer = entry.ShowDialog();
			if (answer != null)
			{
				discoHelper.ManualAdd(answer.ToString());
			}
		}

		private void removeClockToolStripMenuItem_Click(object sender, EventArgs e)
		{
			discoHelper.RemoveSelected();
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Appends to the chosen file, so saving twice to one file writes the header twice. Each
		/// row with a parsable address becomes "address name".
		/// </summary>
		private void saveClockListToolStripMenuItem_Click(object sender, EventArgs e)
		{
			//
			// check if the discover list id populated.
			//
			int numItems = lvUnit.Items.Count;
			int i = 0;
			if (numItems > 0) 
			{
				SaveFileDialog saveFileDialog1 = new SaveFileDialog();
				saveFileDialog1.Filter = "Text Files (*.TXT)|*.txt|All Files (*.*)|*.*";
				saveFileDialog1.FilterIndex = 1;
				if (saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					//
					// opent file and save each item.
					//
					System.IO.StreamWriter myStreamWriter = new System.IO.StreamWriter(saveFileDialog1.FileName, true);
					// The header contains '#', so openClockListToolStripMenuItem_Click skips it
					// when the list is read back.
					myStreamWriter.WriteLine("# Solrenor Config Clock IP Address List");
					
					for (; i != numItems; i++)
					{
						IPAddress addr;
						// The address column is parsed back to an IPAddress; rows without one
						// (the "add..." row) are not written.
						if (!IPAddress.TryParse(lvUnit.Items[i].SubItems[lvAddressIndex].Text, out addr))
							continue;
						string name = lvUnit.Items[i].SubItems[lvNameIndex].Text;
						StringBuilder line = new StringBuilder();
						line.Append(addr.ToString());
						line.Append(" ");
						line.Append(name);
						myStreamWriter.WriteLine(line.ToString());
					}
					myStreamWriter.Close();
				}
			}else{
				MessageBox.Show("No Clocks Found to be Saved");
			}
		}

		/// <summary>
		/// Any line that contains '#' anywhere is skipped. Otherwise the first space-separated
		/// token must parse as an IP address. A line "ADDR NAME" adds ADDR, while a blank or bad
		/// line shows a message and reading goes on.
		/// </summary>
		private void openClockListToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			openFileDialog1.Filter = "Text Files (*.TXT)|*.txt|All Files (*.*)|*.*";
			openFileDialog1.FilterIndex = 1;
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				StreamReader sr = new StreamReader(openFileDialog1.FileName);
				string line;
				//
				// read a line at a time and validate data.
				//
				while ((line = sr.ReadLine()) != null)
				{
					if (!line.Contains("#"))
					{
						string[] values = line.Split(' ');
						IPAddress addr;
						if (IPAddress.TryParse(values[0], out addr))
						{
							this.discoHelper.ManualAdd(addr.ToString());
						}
						else
						{
							MessageBox.Show("Illegal File Format");
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes through DiscoveryHelper's own format, tagged with Branding.Name, which differs
		/// from the File menu's text list.
		/// </summary>
		private void saveClockListToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			SaveFileDialog save = new SaveFileDialog();
			save.Title = "Save Clock List";
			save.Filter = "Clock Lists (*.txt)|*.txt";
			if (save.ShowDialog(this) == DialogResult.OK)
			{
				System.IO.Stream stream = save.OpenFile();
				if (this.discoHelper.save_clock_list(stream, Branding.Name))
				{
					MessageBox.Show("Saved clock list.");
				}
				else
				{
					MessageBox.Show("Failed to save clock list.");
				}
				stream.Close();
			}
		}

		/// <summary>
		/// The progress dialog holds the CancellationTokenSource so loading can be cancelled. The
		/// worker opens the file, loads it, closes the dialog and reports. Item1 is the number of
		/// clocks listed and Item2 the number reached: (5,3) shows "3 of 5", (0,0) shows "No clocks
		/// in list.", and (4,4) shows nothing.
		/// </summary>
		private void loadClockListToolStripMenuItem_Click(object sender, EventArgs e)
		{
			CancellationTokenSource cancel = new CancellationTokenSource();
			using (CommsActionInProgress wnd = new CommsActionInProgress(cancel, "Load Clock List", "Attempting to contact listed clocks"))
			{
				OpenFileDialog ofd = new OpenFileDialog();
				ofd.Title = "Load Clock List";
				ofd.Filter = "Clock Lists (*.txt)|*.txt";
				if (ofd.ShowDialog(this) == DialogResult.OK)
				{
					Task.Factory.StartNew(() => {
						System.IO.Stream stream = ofd.OpenFile();
						Tuple<int,int> res = this.discoHelper.load_clock_list(stream, cancel.Token);
						stream.Close();

						this.Invoke(new MethodInvoker(() =>
						{
							wnd.Close();
						}));
						this.Invoke(new MethodInvoker(() =>
						{
							if (res.Item1 != res.Item2)
							{
								MessageBox.Show(string.Format("Successfully contacted {0} of {1} clocks.", res.Item2, res.Item1));
							}
							else if (res.Item1 == 0)
							{
								MessageBox.Show(string.Format("No clocks in list.", res.Item2, res.Item1));
							}
						}));
					});
				}
                // Blocks until the worker closes the dialog; the using block then disposes it.
                wnd.ShowDialog();
			}
		}
	}
}
