/*
 * Holds what is known about one discovered clock connection: a protocol flag, identity and
 * serials, addresses, and descriptive strings such as name, model and status. Equality and
 * ordering both come from CompareTo, which first compares the normalised protocol and then decides
 * on module serial, clock id or remote address. GetHashCode hashes only that normalised protocol,
 * so it stays consistent with CompareTo. The nested NewVersionBreakdown splits a model string into
 * a ModelType and separate version strings, and version_to_uint32 packs one version string into
 * four bytes. update and update_login_info copy fields from a newer instance into one already
 * stored.
 */
using System;
using System.Linq;

namespace Comms
{
/// <summary>
/// Equals returns true exactly when CompareTo gives zero, so two entries can be equal while their
/// clock ids or addresses differ.
/// </summary>
class ClockConnectionInfo : System.IComparable<ClockConnectionInfo>, System.IEquatable<ClockConnectionInfo>
	{
		/// <summary>
		/// Each protocol constant is a single bit, so the combined values below are masks built
		/// from them.
		/// </summary>
		public const byte ProtocolSerialV1  =   1;
		public const byte ProtocolSerialV3  =   2;
		public const byte ProtocolNetworkV1 =   4;
		public const byte ProtocolNetworkV2 =   8;
    public const byte ProtocolNetworkV3 = 0x10;
		public const byte ProtocolBootLoader =  32;
		public const byte ProtocolBootLoader2 = 64;
		public const byte ProtocolSerialBT = 0x80;
    /// <summary>
    /// 124 is 4+8+16+32+64: network V1, V2 and V3 plus both boot loader bits.
    /// </summary>
    public const byte ProtocolNetwork   = 124;
		/// <summary>
		/// 3 is 1+2, SerialV1 and SerialV3; the Bluetooth bit 0x80 is not included.
		/// </summary>
		public const byte ProtocolSerial    =   3;
        /// <summary>
        /// 255 sets every protocol bit.
        /// </summary>
        public const byte ProtocolAny = 255;
    /// <summary>
    /// 31 is 1+2+4+8+16, the serial and network bits without the loader or Bluetooth bits.
    /// </summary>
    public const byte ProtocolWorking   =  31;
    /// <summary>
    /// 18 is 2+16, SerialV3 and NetworkV3, the two protocols whose model strings DeviceType parses
    /// with NewVersionBreakdown.
    /// </summary>
    public const byte ProtocolV3        =  18;

    private byte		protocol;
		private string		clockId;
    private string authId;
		private string		remoteAddress;
    private string reportedAddress;
    private string localAddress;
    /// <summary>
    /// Starts true; update copies the other value only while this is still true, so once update
    /// clears it, update never sets it again.
    /// </summary>
    private bool requireDetail = true;
    private bool		broadcastOnly;
    private string		productCode;
		private string		moduleSerial;
		private string		clockSerial;
		private string		name;
		private string		model;
		private string		status;
		private bool		insecure;
    private bool seen;
    private string fnversion;
    /// <summary>
    /// Starts at 1 rather than 0.
    /// </summary>
    private UInt32 passCount = 1;
    private uint engineBoots;
    /// <summary>
    /// Stored as the difference between the engine time last set and Helpers.Seconds, so EngineTime
    /// keeps advancing: set to 1000 when Seconds is 400 gives an offset of 600, and 10 seconds
    /// later it reads 1010.
    /// </summary>
    private double engineTimeOffset;

		public bool RequireDetail
		{
			get
			{
				return this.requireDetail;
			}
			set
			{
				this.requireDetail = value;
			}
		}

		public bool Seen
		{
			get
			{
				return this.seen;
			}
			set
			{
				this.seen = value;
			}
		}

		/// <param name='newProtocol'>
		/// New protocol.
		/// </param>
    /// <param name='newId'>
    /// New identifier.
    /// </param>
    public ClockConnectionInfo(byte newProtocol, string newId)
		{
			// Only protocol and id are set here; the string fields start out null.
			this.protocol = newProtocol;
			this.clockId = newId;
		}

		public byte Protocol
		{
			get
			{
				return this.protocol;
			}
		}

    public string ClockId
		{
			get
			{
				return this.clockId;
			}
		}

    public string AuthID
		{
			get
			{
				return this.authId;
			}
			set
			{
				this.authId = value;
			}
		}


    public string ReportedAddress
    {
      get
      {
        // Falls back to RemoteAddress when no address has been reported, and setting null restores
        // that fallback.
        if( this.reportedAddress != null)
          return this.reportedAddress;
        return this.remoteAddress;
      }

      set
      {
        this.reportedAddress = value;
      }
    }

		public string RemoteAddress
		{
			get
			{
				return this.remoteAddress;
			}
			set
			{
				this.remoteAddress = value;
			}
		}

    public string LocalAddress
    {
      get
      {
        return this.localAddress;
      }
      set
      {
        this.localAddress = value;
      }
    }

    public bool LocalNetwork
    { get; set; }

    public string ProductCode
		{
			get
			{
				return this.productCode;
			}
			set
			{
				this.productCode = value;
			}
		}

		public bool BroadcastOnly
		{
			get
			{
				return this.broadcastOnly;
			}
			set
			{
				this.broadcastOnly = value;
			}
		}

    public string fnVersion
    {
      get
      {
        return this.fnversion;
      }
      set
      {
        this.fnversion = value;
      }
    }

    public int EngineTime
    {
      get
      {
        // The cast to int drops the fractional part of the seconds.
        return (int)(Helpers.Seconds + engineTimeOffset);
      }

      set
      {
        engineTimeOffset = (double)value - Helpers.Seconds;
      }
    }

    public uint EngineBoots
    {
      get
      {
        return engineBoots;
      }
      
      set
      {
        engineBoots = value;
      }
    }


    public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public string Model
		{
			get
			{
				return this.model;
			}
			set
			{
				this.model = value;
			}
		}


		public string DeviceType
		{
			get
			{
				// The switch needs an exact single protocol value; a mask such as ProtocolNetwork,
				// or SerialV1 or SerialBT, falls through to "Unknown".
				switch (this.protocol)
				{
				case ProtocolNetworkV1 :
					return "RCMv1";
        case ProtocolNetworkV2:
          // Model must be set for NetworkV2 entries; the match is case-sensitive, so "tcg" gives
          // "TTMv1".
          if (model.Contains("TCG"))
            return "TCG";
          return "TTMv1";
        case ProtocolSerialV3:
        case ProtocolNetworkV3:
          // The model string is parsed and the enum name is returned, for example "TTM01G", or
          // "UNKNOWN" when the name is not recognised.
          NewVersionBreakdown breakdown = new NewVersionBreakdown(this.model);
          return breakdown.device.ToString();

				case ProtocolBootLoader :
				case ProtocolBootLoader2:
          return "Loader";
        default:
					return "Unknown";
				}
			}
		}

    public static ModelType ModelFromString(string input)
    {
      // Input is upper-cased and stripped of spaces and hyphens, so "ttm-02 g" becomes "TTM02G"; a
      // null input throws before the switch.
      input = input.ToUpperInvariant().Trim()
                  .Replace(" ","")
                  .Replace("-","");
      // Several names share one value; for example TTM01G, TTM02E and TTM02G all give
      // ModelType.TTM01G.
      switch(input)
      {
        case "NTS100":
        case "NTS02E":
        case "NTSXXE":
          return ModelType.NTS02E;
        case "NTS03E":
          return ModelType.NTS03E;
        case "OSA52":
          return ModelType.OSA52;
        case "SYNCMASTER":
        case "MULTISYNC":
        case "TNC100":
        case "TSC100":
          return ModelType.MULTISYNC;
        case "TCGRECOVERY":
          return ModelType.TCGRECOVERY;
        case "TCG02E":
          return ModelType.TCG02E;
        case "TCG02EMPH":
          return ModelType.TCG02E_MPH;
        case "TCG02ET1E1":
          return ModelType.TCG02E_T1E1;
        case "TCG01E":
          return ModelType.TCG01E;
        case "TCG02G":
          return ModelType.TCG02G;
        case "TCG02GMPH":
          return ModelType.TCG02G_MPH;
        case "TCG02GT1E1":
          return ModelType.TCG02G_T1E1;
        case "TCG01G":
          return ModelType.TCG01G;
        case "TCG08E":
          return ModelType.TCG08E;        
        case "RCMV2":          
          return ModelType.RCMV2;
        case "N1RACKMOUNT":
          return ModelType.N1_RACKMOUNT;
        case "CM300":
          return ModelType.CM300;
        case "TTMRECOVERY":
        case "TTM01E":
        case "N1":
          return ModelType.TTM01E;
        
        case "TTM01G":
        case "TTM02E":
        case "TTM02G":
          return ModelType.TTM01G;

        case "PTPTRANSLATOR":
          return ModelType.PTP_TRANSLATOR;
        case "PTPRP":
        case "PRPTP":
          return ModelType.PRPTP;
        case "IRIGBTESTER":
          return ModelType.IRIGBTESTER;        
      }
      // Any name not listed gives UNKNOWN rather than an error.
      return ModelType.UNKNOWN;
    }

    public enum ModelType
    {
      NTS02E,
      NTS03E,
      OSA52,
      MULTISYNC,
      TCGRECOVERY,
      TCG02E,
      TCG02E_MPH,
      TCG02E_T1E1,
      TCG01E,
      TCG02G,
      TCG02G_MPH,
      TCG02G_T1E1,
      TCG01G,
      TCG08E,
      RCMV2,
      N1_RACKMOUNT,
      TTM01E,
      TTM01G,
      PTP_TRANSLATOR,
      CM300,
      PRPTP,
      IRIGBTESTER,
      UNKNOWN
    }


    /// <summary>
    /// Each version string stays null when the parsed model string has no part in that position.
    /// </summary>
    public class NewVersionBreakdown
    {
      public ModelType device = ModelType.UNKNOWN;
      public int subDevice;
      public string netVerString;
      public string hostVerString;
      public string gpsVerString;
      public string ldrVerString;
      public string oscVerString;
      public string fpgaVerString;

      public NewVersionBreakdown( string input)
      {
        // Split the device name String
        // eg TNC100 [Rn.nn.nnn], GPS:Yn.nn.nn 
        // or TTM01G [Dn.nn.nnn], GPS:Yn.nn.nn, Loader:Wn.nn.nn
        // or TNC100 Rn.nn.nnn
        // or TTM02G Rn.nn.nnn Loader Ln.nn.nnn
        // new RCM2
        // RCM2 R2.44.133/1.1.34 [Tn.nn.nnn], GPS:n.nn, FPGA:0xnn, Loader:Ln.nn.nnn
        int bidx = input.IndexOf('[');
        string devstr;
        if (bidx != -1)
        {
          // With a '[' present, the device name is everything before it, so it may contain spaces;
          // ModelFromString later removes them.
          devstr = input.Substring(0, bidx).TrimEnd();
        }
        else
        {
          // Without a '[', only the first space-separated word is the device name.
          devstr = input.Split(new char[] {' '})[0];
        }

        // The check is case-sensitive and changes how two- and three-item lists are assigned
        // below.
        bool isRecovery = devstr.Contains("Recovery");
        // Get remainder of string
        string remainder = input.Substring(devstr.Length).Trim(new char[] { ' ', '[', ']' });
        // When the text after the name contains no comma, this split is replaced by a split on
        // '/', so "TNC100 Rn.nn.nnn" gives one item, which becomes the network version.
        string[] items = remainder.Split(new char[] { ',' });
        // old exchange GPS card - no commas in strings, 
        // Support this by splitting the remainder on '/'

        if (input.Substring(devstr.Length).Count((char x) => { return x == ','; }) == 0)
          items = input.Substring(devstr.Length).Trim().Split(new char[] { '/' });

        // Turn device Id into enum
        // Get the configuration type with subdevice unwrapping
        string devString;
        // A name without '/' makes Split('/')[1] throw IndexOutOfRangeException, and the catch
        // sets subDevice to 0; with '/', the first run of digits after it is read, so
        // "RCMV2/ab12c3" gives 12.
        try
        {
          devString = devstr.Split('/')[1];
          devstr = devstr.Split('/')[0];
          this.subDevice = 0;
          for (int i = 0; i < devString.Length; i++)
          {
            if (devString[i] < '0' || devString[i] > '9')
            {
              if (this.subDevice != 0)
                break;
            }
            else
            {
              this.subDevice *= 10;
              this.subDevice += devString[i] - '0';
            }
          }

        }
        catch (Exception)
        {
          this.subDevice = 0;
        }
        // Only the text before '/' is looked up.
        this.device = ClockConnectionInfo.ModelFromString(devstr);

        // Remove whitespace before parse
        items = items.Select( x => { return x.Trim(); }).ToArray();
        Array.ForEach(items, x => { x.Trim(); });

        // The item count selects the field layout; more than five items leaves every version
        // string null.
        switch (items.Length)
        {
        case 1:
          this.netVerString = items[0];
          break;
        // TTM01G, PTP translator and IRIG-B tester strings carry network then loader; other
        // non-recovery strings carry host then network.
        case 2:
          // New TNC circuit or multisync card R<ver> is first item
          // HOST<ver>,GPS<ver>

          if (this.device == ModelType.TTM01G || this.device == ModelType.PTP_TRANSLATOR || this.device == ModelType.IRIGBTESTER)
          {
            // New Style TTM or PTP translator 
            // "Rn,Ln" or "Wn,Wn"
            this.netVerString = items[0];
            this.ldrVerString = items[1];
          }
          else if (isRecovery && items[0].First() >= '0' && items[0].First() <= '9')
          {
            // major/minor version no of loader.
            this.netVerString = items[0];
            // A recovery string whose first item starts with a digit is read as network then
            // loader.
            this.ldrVerString = items[1];
          }
          else
          {
            this.hostVerString = items[0];
            this.netVerString = items[1];
          }
          break;
        // Three items are read as host, network, loader for recovery strings, host, network, GPS
        // for the TCG E variants, network, FPGA, loader for PRPTP, and network, GPS, loader
        // otherwise.
        case 3:
          // New exchange or recovery mode circuit - RCM2 LTD 
          // F<ver>Host, R<ver>Network, Ln.nn.nnnLoader

          if (isRecovery)
          {
            this.hostVerString = items[0];
            this.netVerString = items[1];
            this.ldrVerString = items[2];
          }
          else if (this.device == ModelType.TCG01E || this.device == ModelType.TCG02E || this.device == ModelType.TCG02E_MPH || this.device == ModelType.TCG02E_T1E1)
          {
            this.hostVerString = items[0];
            this.netVerString = items[1];
            this.gpsVerString = items[2];
          }
          else if (this.device == ModelType.PRPTP)
          {
            this.netVerString = items[0];
            this.fpgaVerString = items[1];
            this.ldrVerString = items[2];
          }
          else
          {
            this.netVerString = items[0];
            this.gpsVerString = items[1];
            this.ldrVerString = items[2];
          }
          break;
        // Four items are read as host, network, GPS and loader.
        case 4:
          this.hostVerString = items[0];
          this.netVerString = items[1];
          this.gpsVerString = items[2];
          this.ldrVerString = items[3];
          break;

        case 5:
          // oscillator, only seen on RCM2
          this.hostVerString = items[0];
          // With five items the oscillator version sits second, between host and network.
          this.oscVerString = items[1];
          this.netVerString = items[2];
          this.gpsVerString = items[3];
          this.ldrVerString = items[4];
          break;
        }
        UInt32 version = 0;

        if (this.netVerString != null)
        {
          try
          {
            char split = this.netVerString.First( x => { return x > '9';});
            string [] majmin = this.netVerString.Split(new char [] { '.', split });
            UInt32 [] versionComponents = majmin.Select( x => { return x.Length > 0 ? Convert.ToUInt32(x) : 0; }).ToArray();

            if( versionComponents.Length > 0)
              version |= versionComponents[0] << 24;
            if( versionComponents.Length > 1)
            {
              version |= versionComponents[1] << 16;
              version |= (UInt32)split << 8;
            }
            if( versionComponents.Length > 2)
              version |= versionComponents[2];
          }
          catch (Exception)
          {
            version = 0x03020800;
          }
        }// if (this.netVerString != null)
      } // NewVersionBreakdown ( string )


      public override string ToString()
      {
        // Present parts are joined in a fixed order with ", " between them, so host "F1" and
        // network "R2" give "Clk:F1, Net:R2"; with no parts the result is an empty string.
        System.Text.StringBuilder s = new System.Text.StringBuilder();
       
        if (this.hostVerString != null)
        {
          s.AppendFormat("{0}Clk:{1}", s.Length > 0 ? ", " : "", this.hostVerString);
        }
        if (this.netVerString != null)
        {
          s.AppendFormat("{0}Net:{1}", s.Length > 0 ? ", " : "", this.netVerString);
        }
        if (this.gpsVerString != null)
        {
          s.AppendFormat("{0}GPS:{1}", s.Length > 0 ? ", " : "", this.gpsVerString);
        }
        if (this.fpgaVerString != null)
        {
          s.AppendFormat("{0}FPGA:{1}", s.Length > 0 ? ", " : "", this.fpgaVerString);
        }
        if (this.oscVerString != null)
        {
          s.AppendFormat("{0}Axm:{1}", s.Length > 0 ? ", " : "", this.oscVerString);
        }

        if (this.ldrVerString != null)
        {
          s.AppendFormat("{0}Ldr:{1}", s.Length > 0 ? ", " : "", this.ldrVerString);
        }
        return s.ToString();

      }


      /// <summary>
      /// Only ASCII letters count, so accented letters are skipped like other symbols.
      /// </summary>
      static bool is_alpha(char c)
      {
        return (c >= 'a' && c <= 'z')
            || (c >= 'A' && c <= 'Z');
      }

      /// <summary>
      /// Packs a version into four bytes, most significant first. Each number, letter and dot-ended
      /// field takes one byte, and fewer than four are left-aligned. "R2.44.133" gives 0x52 ('R'),
      /// 0x02, 0x2C, 0x85, so the result is 0x52022C85.
      /// </summary>
      public static UInt32 version_to_uint32(string input)
      {
        bool is_recovery = false;
        UInt32 result = 0;
        UInt32 constructor = 0;
        byte dignum = 0;
        byte count = 0;

        // Null or empty input gives 0, which the version properties return for absent parts.
        if (input == null || input.Length == 0)
          return 0;

        // A leading F, E or D is dropped before parsing.
        if (input[0] == 'F' || input[0] == 'E' || input[0] == 'D')
        {
          // Is a recovery mode circuit ver
          input = input.Substring(1);

          if (input == ".unknown")
          {
            // ".unknown" parses to 0.
            input = "0";
          }
          else
          {
            string[] components = input.Split(new char[] { '-' });
            if (components.Length == 2)
            {
              // Two dash-separated parts are joined and marked recovery, so "F1.2-D3" becomes
              // "1.2D3" and packs to 0x01026203, with 'D' stored as 'b'.
              is_recovery = true;
              input = components[0] + components[1];
            }
            else
            {
              // If there are no qualifiers at all, add an R.
              if (components[0].Count(x => is_alpha(x)) == 0)
                input = components[0] + "R";
              else
                input = components[0];
            }
          }
        }
        // Characters other than digits, ASCII letters and '.' are ignored without ending the
        // current number, so "1-2" reads as 12.
        foreach (char b in input)
        {
          if (b >= '0' && b <= '9')
          {
            constructor *= 10;
            constructor += (byte)(b - '0');
            ++count;
            continue;
          }
          if (is_alpha(b))
          {
            // A letter first stores any number in progress as its own byte, then stores itself as
            // a further byte.
            if (count > 0)
            {
              result <<= 8;
              result |= constructor;
              ++dignum;
            }
            if (is_recovery && b == 'D')
            {
              constructor = (byte)'b';
            }
            else if (is_recovery && b == 'R')
            {
              constructor = (byte)'r';
            }
            else
            {
              constructor = (byte)b;
            }
            result <<= 8;
            result |= constructor;
            constructor = 0;
            ++dignum;
            count = 0;
            continue;
          }
          // A dot stores the current number even if no digits came before it, so "1..2" gives the
          // bytes 1, 0, 2.
          if (b == '.')
          {
            result <<= 8;
            result |= constructor;
            constructor = 0;
            count = 0;
            ++dignum;
          }
        }
        if (count > 0)
        {
          result <<= 8;
          result |= constructor;
          ++dignum;
        }
        // Left-aligning lets short versions compare by their leading bytes; "2.44" becomes
        // 0x022C0000.
        if (dignum < 4)
          result <<= (4 - dignum) * 8;
        return result;
      }

      /// <summary>
      /// Each read parses its string again.
      /// </summary>
      public uint hostVersion { get { return version_to_uint32(this.hostVerString); } }
      public uint netVersion { get { return version_to_uint32(this.netVerString); } }
      public uint gpsVersion { get { return version_to_uint32(this.gpsVerString); } }
      public uint loaderVersion { get { return version_to_uint32(this.ldrVerString); } }
      public uint oscillatorVersion { get { return version_to_uint32(this.oscVerString); } }
      public uint fpgaVersion { get { return version_to_uint32(this.fpgaVerString); } }

    }


    public string Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public string ModuleSerial
		{
			get
			{
				return this.moduleSerial;
			}
			set
			{
				this.moduleSerial = value;
			}
		}

		public string ClockSerial
		{
			get
			{
				return this.clockSerial;
			}
			set
			{
				this.clockSerial = value;
			}
		}

		public uint PassCount
		{
			get
			{
				return this.passCount;
			}
			set
			{
				this.passCount = value;
			}
		}

		public bool Insecure
		{
			get
			{
				return this.insecure;
			}
			set
			{
				this.insecure = value;
			}
		}

		/// <summary>
		/// Null sorts before any string. Leading zeros and all spaces are skipped, so "00 12 3"
		/// equals "123". Character codes are compared, not numbers, so "9" sorts after "10".
		/// </summary>
		public static int CompareSerial(string serialA, string serialB)
		{
			// compare by serial number
			// msb = to lsb
			// ' ' < 0

			if (serialA == null || serialB == null)
			{
				if (serialA == serialB)
					return 0;
				if (serialA == null)
					return -1;
				return 1;
			}
			
			int i = 0;
			int j = 0;
			while (i < serialA.Length && "0 ".Contains(serialA[i]))
				i++;
			while (j < serialB.Length && "0 ".Contains(serialB[j]))
				j++;
			while (i < serialA.Length && j < serialB.Length)
			{
				if (serialA[i] == ' ')
				{
					i++;
					continue;
				}
				if (serialB[j] == ' ')
				{
					j++;
					continue;
				}
				if (serialA[i] != serialB[j])
					return serialA[i] - serialB[j];
				i++;
				j++;
			}
			// When A still has characters left, it sorts after B.
			if (i != serialA.Length)
				return 1;
			return j == serialB.Length ? 0 : -1;
		}

		/// <summary>
		/// NetworkV1, NetworkV2 and both loader protocols collapse to NetworkV2, so the same clock
		/// seen over either network version or in a loader compares as one entry; other values are
		/// returned unchanged.
		/// </summary>
		private static byte normalise_protocol(byte p)
		{
			switch (p)
			{
			case ProtocolSerialV1:
				return ProtocolSerialV1;
			case ProtocolNetworkV1:
      case ProtocolNetworkV2:
      case ProtocolBootLoader:
			case ProtocolBootLoader2:
				return ClockConnectionInfo.ProtocolNetworkV2;
			case ProtocolSerialV3:
				return ClockConnectionInfo.ProtocolSerialV3;
      case ProtocolNetworkV3:
        return ClockConnectionInfo.ProtocolNetworkV3;
			default:
				return p;
			}
		}

		#region IEquatable implementation

		public bool Equals(ClockConnectionInfo obj)
		{
			return CompareTo(obj) == 0;
		}

    /// <summary>
    /// Built from the normalised protocol, clock id bytes and RemoteAddress, which must not be
    /// null. Module serial is not included, so entries equal by serial alone may give different strings.
    /// </summary>
    public string HashString
    {
      get
      {
        // Each character of the clock id is cut to a byte and written as dashed hex, so id "AB"
        // under NetworkV1 gives "8:41-42:" followed by the address.
        if (clockId == null)
          return String.Format("{0}:{1}:{2}", normalise_protocol(protocol), "null", this.RemoteAddress.ToString());
        else
          return String.Format("{0}:{1}:{2}", normalise_protocol(protocol), BitConverter.ToString(clockId.Select(x => { return (byte)x; }).ToArray()), this.RemoteAddress.ToString());
      }
    }

    public override Int32 GetHashCode()
    {
      // Equality may rest on serial, clock id or address, so only the normalised protocol is hashed.
      return normalise_protocol(protocol).GetHashCode();
    }


    #endregion

    #region IComparable implementation

    public int CompareTo(ClockConnectionInfo other)
		{
			int diff;
			// The protocol is compared first, so entries with different normalised protocols never
			// match on serial, id or address.
			byte localProtocol = normalise_protocol(protocol);
			byte otherProtocol = normalise_protocol(other.Protocol);
			if ((diff = localProtocol.CompareTo(otherProtocol)) != 0)
				return diff;
      // When both module serials are non-empty, the serial alone decides, and clock id and address
      // are ignored.
      if (this.moduleSerial != null && this.moduleSerial.Length > 0 && other.moduleSerial != null && other.moduleSerial.Length > 0)
         return CompareSerial(this.moduleSerial, other.moduleSerial);
      // if both are null, compare by IP address.
      if (this.clockId == null && other.clockId != null)
        return -1;
      if (this.clockId != null && other.clockId == null)
        return 1;
      // This comparison uses string.CompareTo and needs this entry's remote address to be set.
      if (this.clockId == null && other.clockId == null)
        return this.remoteAddress.CompareTo(other.remoteAddress);
			// With both ids present, the id decides even if the addresses differ.
			return this.clockId.CompareTo(other.clockId);

    }
  

		#endregion

    /// <summary>
    /// ClockConnectionInfoList.AddUnique calls this on the matching stored entry. It copies most
    /// fields but keeps clockId, authId, the engine fields and LocalNetwork, and marks the entry as
    /// seen.
    /// </summary>
    public void update(ClockConnectionInfo other)
    {
      // The protocol is overwritten, so the stored entry takes the newer protocol even though
      // matching used the normalised value.
      this.protocol = other.protocol;
      this.RemoteAddress = other.RemoteAddress;
      this.ReportedAddress = other.ReportedAddress;
      this.LocalAddress = other.LocalAddress;
      this.Model = other.Model;
			this.Name = other.Name;
			this.Status =  other.Status;
      this.fnVersion = other.fnVersion;
      this.PassCount = other.PassCount;
      this.ModuleSerial = other.ModuleSerial;
      // A null serial from the other entry never erases a known clock serial.
      if( other.clockSerial != null && this.clockSerial != other.clockSerial)
        this.clockSerial = other.clockSerial;
			this.Insecure =  other.Insecure;
			this.BroadcastOnly = other.BroadcastOnly;
      this.ProductCode = other.ProductCode;
      // RequireDetail can go from true to false here but never back.
      if (this.RequireDetail)
        this.RequireDetail = other.RequireDetail;
      this.Seen = true;
    }

    /// <summary>
    /// Copies only the descriptive fields; addresses, status, the broadcast flag, RequireDetail and
    /// Seen are left as they are.
    /// </summary>
    public void update_login_info(ClockConnectionInfo other)
    {
      this.protocol = other.protocol;
      this.Model = other.Model;
      this.Name = other.Name;
      this.fnVersion = other.fnVersion;
      this.PassCount = other.PassCount;
      this.Insecure =  other.Insecure;
			this.ModuleSerial = other.ModuleSerial;
      this.ProductCode = other.ProductCode;

      if( other.clockSerial != null && this.clockSerial != other.clockSerial)
        this.clockSerial = other.clockSerial;

    }


  }
}
