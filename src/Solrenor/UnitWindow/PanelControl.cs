/*
 * An empty auto-scrolling user control, 380 by 153 by default, with designer setup and disposal of
 * its component container.
 */
using System.Windows.Forms;

namespace Solrenor.UnitWindow;

public class PanelControl : UserControl
{
	private System.ComponentModel.IContainer components;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.SuspendLayout();
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.AutoScroll = true;
		base.Name = "PanelControl";
		base.Size = new System.Drawing.Size(380, 153);
		this.ResumeLayout(false);
	}

	public PanelControl()
	{
		InitializeComponent();
	}
}
