namespace Comms
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Keeps at most one entry per CompareTo identity by merging repeats into the first match.
  /// </summary>
  internal class ClockConnectionInfoList : List<ClockConnectionInfo>
  {
    public ClockConnectionInfoList()
      : base()
    {
    }

    /// <summary>
    /// Add a new entry to the list if it doesn't already exist - else update the entry in the list.
    /// </summary>
    /// <param name="clockConnectionInfo"></param>
    public ClockConnectionInfo AddUnique(ClockConnectionInfo clockConnectionInfo)
    {
      ClockConnectionInfo existingDevice = null;        // start with unknown

      // Matching uses CompareTo rather than Equals or the hash.
      existingDevice = this.Find(x => { return x.CompareTo(clockConnectionInfo)==0; });

      if ( existingDevice != null)     // already known
      {
        // The stored instance is kept and refreshed, so references held elsewhere stay valid.
        existingDevice.update(clockConnectionInfo);
        return existingDevice;
      }
      // Add a new one
      clockConnectionInfo.Seen = true;
      this.Add(clockConnectionInfo);
      return clockConnectionInfo;
    }

    public int Merge( ClockConnectionInfoList other)
    {
      int newDevices = 0;

      if (other != null)
      {
        foreach (ClockConnectionInfo d in other)
        {
          // If it was added, not just updated
          if (this.AddUnique(d) == d)
            newDevices++;
        }
      }
      return newDevices;
    }
  }




}
