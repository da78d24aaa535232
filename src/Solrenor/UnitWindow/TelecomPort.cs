/*
 * A tab that groups a telecom clock port and two telecom data ports under one shared T1/J1/E1 mode
 * selector. The constructor builds the three child tabs and registers them as sub-tabs. It also
 * binds the combo box to the telecoms.mode setting through SetComboBox and GetComboBox. CanShow
 * must run before the tab is displayed: it places only the children that can show into the inner
 * tab control, then selects T1. Each later change of selection pushes the chosen mode to every
 * child.
 */
#region -- Using --

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Solrenor.UnitWindow
{
   internal class TelecomPort: UserTabControl
   {
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      private CheckBox cbBinarySeconds;

      private ComboBox cbT1E1J1;

      private ToolTip ttT1J1E1 = new ToolTip();

      private TabControl tcTabs;

      protected override void Dispose( bool disposing )
      {
         if ( disposing && ( components != null ) )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }

      private void InitializeComponent()
      {
         this.cbBinarySeconds = new System.Windows.Forms.CheckBox();
         this.cbT1E1J1 = new System.Windows.Forms.ComboBox();
         this.tcTabs = new System.Windows.Forms.TabControl();
         this.SuspendLayout();
         // 
         // cbBinarySeconds
         // 
         this.cbBinarySeconds.AutoSize = true;
         this.cbBinarySeconds.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.cbBinarySeconds.Location = new System.Drawing.Point( 86, 19 );
         this.cbBinarySeconds.Name = "cbBinarySeconds";
         this.cbBinarySeconds.Size = new System.Drawing.Size( 136, 17 );
         this.cbBinarySeconds.TabIndex = 3;
         this.cbBinarySeconds.Text = "Binary seconds in code";
         this.cbBinarySeconds.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.cbBinarySeconds.UseVisualStyleBackColor = true;
         // 
         // cbT1E1J1
         // 
         this.cbT1E1J1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.cbT1E1J1.FormattingEnabled = true;
         this.cbT1E1J1.Items.AddRange( new object[] { "T1 (1.544 MHz)",
            "J1 (1.544 MHz)",
            "E1 (2.048 MHz)" } );
         this.cbT1E1J1.Location = new System.Drawing.Point( 277, 0 );
         this.cbT1E1J1.Name = "cbT1E1J1";
         this.cbT1E1J1.Size = new System.Drawing.Size( 112, 21 );
         this.cbT1E1J1.TabIndex = 5;
         this.cbT1E1J1.SelectedIndexChanged += new System.EventHandler( this.cbT1E1J1_SelectedIndexChanged );
         // 
         // tcTabs
         // 
         this.tcTabs.Location = new System.Drawing.Point( 3, 11 );
         this.tcTabs.Name = "tcTabs";
         this.tcTabs.SelectedIndex = 0;
         this.tcTabs.Size = new System.Drawing.Size( 388, 226 );
         this.tcTabs.TabIndex = 4;
         // 
         // TelecomPort
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.BackColor = System.Drawing.Color.White;
         this.Controls.Add( this.cbT1E1J1 );
         this.Controls.Add( this.tcTabs );
         this.Name = "TelecomPort";
         this.Size = new System.Drawing.Size( 394, 240 );
         this.ResumeLayout( false );

      }

      private List<UserTabControl> AllTabControls = new List<UserTabControl>();

      public enum T1J1E1
      {
         /// <summary>
         /// The numeric values match the positions of the combo box items: T1, J1, E1.
         /// </summary>
         T1_Mode = 0x00,
         J1_Mode = 0x01,
         E1_Mode = 0x02
      }

      internal override void SetCallbackParentWindow( ParentWindowUpdate callthis )
      {
         this.WindowUpdater = callthis;
      }

      public TelecomPort( string name, KAV.KavSet config, HasChanged changed )
         : base( config )
      {
         InitializeComponent();
         MyChangeFunct = changed;
         MyName = name;


         // The children are kept in AllTabControls as well as in MySubTabs, so that CanShow and
         // the mode handler can reach them.
         AllTabControls.Add( new TelecomClockPort( "P13/P14", config, changed ) );
         AllTabControls.Add( new TelecomDataPort( "P15", config, changed, 1 ) );
         AllTabControls.Add( new TelecomDataPort( "P16", config, changed, 2 ) );

         foreach ( UserTabControl tabControl in AllTabControls )
         {
            MySubTabs.Add( tabControl );
         }



         MyStaticElements.Add( "cbT1E1J1",
               new UserElement( new NewDispatcher( SetComboBox ),
                                new NewFetcher( GetComboBox ),
                                 new string[] { "telecoms.mode" },
                                 new string[] { "Telecom Output Mode" },
                                 new Control[] { cbT1E1J1 } ) );

         ttT1J1E1.SetToolTip( cbT1E1J1, "T1 - used in North America,\nJ1 - used in Japan and South Korea,\nE1 - used in Europe" );
      }

      public override bool CanShow()
      {
         foreach ( UserTabControl userControl in AllTabControls )
         {
            if ( userControl.CanShow() )
            {
               TabPage tb = new TabPage( userControl.PanelName );
               tb.Controls.Add( userControl );

               tcTabs.TabPages.Add( tb );
            }

         }
         // With no showable child this returns false and leaves the selector unset. Otherwise,
         // setting SelectedIndex from its initial -1 to 0 raises cbT1E1J1_SelectedIndexChanged,
         // which enables the tabs and pushes T1_Mode to the children.
         if ( tcTabs.TabPages.Count == 0 )
            return false;

         cbT1E1J1.SelectedIndex = 0;

         return true;
      }

      private void cbT1E1J1_SelectedIndexChanged( object sender, EventArgs e )
      {
         ComboBox cb = ( ComboBox )sender;
         base.cbSelectedIndexChanged( sender, e );

         T1J1E1 newState;
         switch ( cb.Text )
         {


            case "T1 (1.544 MHz)":
               newState = T1J1E1.T1_Mode;
               tcTabs.Enabled = true;
               break;
            case "J1 (1.544 MHz)":
               newState = T1J1E1.J1_Mode;
               tcTabs.Enabled = true;
               break;
            case "E1 (2.048 MHz)":
               newState = T1J1E1.E1_Mode;
               tcTabs.Enabled = true;
               break;
            // Text matching none of the three items disables the inner tabs and returns early, so
            // the children's mode is left unchanged.
            default:
               tcTabs.Enabled = false;
               return;
         }

         // The foreach casts each child to TelecomUserControl, so every control added to
         // AllTabControls must derive from that type.
         foreach ( TelecomUserControl tuc in this.AllTabControls )
         {
            tuc.Set_T1J1E1( newState );
         }

      }



   }




}
