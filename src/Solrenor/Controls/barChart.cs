/*
 * Shows a row of WPF Bar elements inside a WinForms flow panel, each bar wrapped in its own 20×147
 * ElementHost. Initialize creates the bars and hosts in two parallel lists, and SetHeight passes
 * readings to a bar by its 1-based index. Suspend and Resume wrap a batch of updates so the panel
 * lays out once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows;

namespace Solrenor.Controls
{
    internal partial class barChart : UserControl
    {
        /// <summary>
        /// Kept in step with MyBarContainers: the same list position holds a bar and its host, so
        /// SetHeight finds the host without searching.
        /// </summary>
        private System.Collections.Generic.List<Bar> MyBars = new System.Collections.Generic.List<Bar>();
        private System.Collections.Generic.List<ElementHost> MyBarContainers = new System.Collections.Generic.List<ElementHost>();
            

        public barChart()
        {
            InitializeComponent();
        }

        public void Initialize(int LastBar, Bar.Callback enter, Bar.Callback leave)
        {
            for (int i = 0; i < LastBar; i++)
	        {
                Bar NewBar = new Bar();
                
                NewBar.SetCallback(enter, leave);

                if (i < LastBar)
                {
                    NewBar.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                   NewBar.Visibility = System.Windows.Visibility.Hidden;
                }

                MyBars.Add(NewBar);
       
                ElementHost NewBarContainer = new ElementHost();
                NewBarContainer.Size = new System.Drawing.Size(20, 147);
                NewBarContainer.Margin = new System.Windows.Forms.Padding(0);
                
                NewBarContainer.Child = NewBar;
                MyBarContainers.Add(NewBarContainer);
                flpBars.Controls.Add(NewBarContainer);
	        }
        }

        /// <summary>
        /// Index is 1-based, so index 1 uses list slot 0, and an index below 1 or above the bar
        /// count is ignored. From index 15 up, a signal of 0 or less takes the host out of the
        /// panel but keeps it in the list. A positive signal adds it back, after the hosts already
        /// present.
        /// </summary>
        public void SetHeight(int index, int chan, double signal, bool IsUsed)
        {
            if (index < 1 || ((index - 1) >= MyBars.Count))
                return;
            MyBars[index - 1].SetHeight(chan, signal, IsUsed);

            ElementHost ehChildBarContainer = MyBarContainers[index - 1];
            if (index > 14)
            {
                if (signal > 0)
                {
                    if (!flpBars.Contains(ehChildBarContainer))
                    {
                        flpBars.Controls.Add(ehChildBarContainer);
                    }
                }
                else
                {
                    if (flpBars.Contains(ehChildBarContainer))
                    {
                        flpBars.Controls.Remove(ehChildBarContainer);
                    }
                }
            }
        }

        public void DisableBars(int MaxValue)
        {
        }

        /// <summary>
        /// Only the panel's controls are emptied; both lists keep their bars and hosts.
        /// </summary>
        internal void Clear()
        {
            flpBars.Controls.Clear();
        }

        internal void Suspend()
        {
            flpBars.SuspendLayout();
        }

        internal void Resume()
        {
            flpBars.ResumeLayout();
        }
    }
}
