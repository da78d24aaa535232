/*
 * Holds the data behind the serial-string tab: two colours used when drawing descriptions, one
 * StringInfo per selectable output format, and bit flags that a caller passes as the constructor's
 * stringMask to choose which formats appear. Each StringInfo pairs a numeric code with a combo-box
 * label and a description. GetSerStrings writes the code to "serial.string.1" and SetSerStrings
 * reads it back, while SetSerialString renders the description into the rich text box. Flag bits
 * and stored codes are separate numbering schemes. The constructor tests the flags in a fixed
 * order to build the list, and a stored code is turned into a list position by searching.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Solrenor.UnitWindow
{
    partial class SerialPort
    {
        /// <summary>
        /// Colour for markup tokens. SetSerialString paints text from a '&lt;' through its '&gt;',
        /// or between a pair of double quotes, in this colour, for example &lt;SOH&gt; or the
        /// quoted * quality marker.
        /// </summary>
        private Color HiLite = Color.FromArgb(170, 0, 0);
        /// <summary>
        /// Colour for every description segment after the first apostrophe. SetSerialString
        /// switches to it once the first segment is written, so the transmission notes appear in
        /// this colour and the format summary appears in the box's own fore colour.
        /// </summary>
        private Color Coment = Color.FromArgb(0, 0, 170);

        /// <summary>
        /// Code 0 is the lowest stored value. Its description has no markup and no apostrophe, so
        /// it renders entirely in the default colour.
        /// </summary>
        private StringInfo StringGPS_RAW = new StringInfo(0, "GPS Raw", "A default GPS message");
        /// <summary>
        /// The leading apostrophe on the notes line is a segment separator, not text:
        /// SetSerialString splits on it and drops it. Doubled quotes in these verbatim strings
        /// become single quote characters, which the renderer treats as highlight delimiters.
        /// </summary>
        private StringInfo StringA = new StringInfo(
            3,
            "String-A",
@"String A: <SOH>DDD:HH:MM:SS:YY<CR><LF>

    DDD = day of year
    HH:MM:SS = 24hour format time
    YY = 00 to 99 meaning year 2000 through 2099.
    <CR> = carriage return
    <LF> = line feed

'Transmission is every second.
The start bit of the <SOH> is the on-time point.
Default operation is 9600BD, 8 bit, no parity.");

        private StringInfo StringB = new StringInfo(
            4,
            "String-B",
@"String B: <SOH>DDD:HH:MM:SSQ<CR><LF>

    DDD = day of year
    HH:MM:SS = 24hour format time
    SS = seconds
    Q = time quality indicator:
      <SPACE> = in sync - best quality
      ""."" = error < 1uS
      ""*"" = error < 10uS
      ""#""  = error < 100uS
      ""?"" = error > 100uS
    <CR> = carriage return
    <LF> = line feed

'Transmission is every second.
The start bit of the <SOH> is the on-time point.
Default operation is 9600BD, 8 bit, no parity.");

        private StringInfo StringC = new StringInfo(
            5,
            "String-C",
@"String C: <CR><LF>Q_YY_DDD_HH:MM:SS.000<SPACE><SPACE><SPACE>

    Q = time quality indicator:
      <SPACE> = clock in sync
      ""?"" = clock out of sync
    YY = 00 to 99 meaning year 2000 through 2099,
    HH:MM:SS is the current time.
    <CR> = carriage return
    <LF> = line feed

'Transmission is every second.
The start bit of the <CR> is the on-time point.
Default operation is 9600BD, 8 bit, no parity.");

        private StringInfo StringD = new StringInfo(
            6,
            "String-D",
@"String D: <SOH>DDD:HH:MM:SSQ<CR><LF>

    DDD = day of year
    HH:MM:SS = 24hour format time
    SS = seconds
    Q = time quality indicator:
      <SPACE> = in sync - best quality
      ""."" = error < 1uS
      ""*"" = error < 10uS
      ""#"" = error < 100uS
      ""?"" = error > 100uS
    <CR> = carriage return
    <LF> = line feed

'Transmission is every second.
The start bit of the <CR> is the on-time point.
Default operation is 9600BD, 8 bit, no parity.");

        private StringInfo StringE = new StringInfo(
            7,
            "String-E",
@"String E: <SOH>YYYY:DDD:HH:MM:SSQ<CR><LF>

    YYYY = 4 digit current year
    DDD = day of year
    HH:MM:SS = 24hour format time
    SS = seconds
    Q = time quality indicator:
      <SPACE> = in sync - best quality
      ""."" = error < 1uS
      ""*"" = error < 10uS
      ""#""  = error < 100uS
      ""?"" = error > 100uS
    <CR> = carriage return
    <LF> = line feed

'Transmission is every second.
The start bit of the <SOH> is the on-time point.
Default operation is 9600BD, 8 bit, no parity.");

        private StringInfo StringF = new StringInfo(
            8,
            "String-F",
@"String F: <BEL><CR><LF>1100<CR><LF>44hhmmss<CR><LF>54ddd
  <CR><LF>45hhmmss<CRLF>55ddd<CR><LF><BEL>

    hhmmss = 24hour format time
    ddd = day of the year
    <CR><LF>44 means Local Time follows
    <CR><LF>45 means UTC time follows.

'Transmission is every second.
The start bit of the last <BEL> is the on time point.
Default operation is 9600BD, 8 bit, no parity.");

        /// <summary>
        /// String-G stores code 11, yet the constructor lists it before ZDA (9) and RMC (10), so
        /// combo position and stored code differ. Codes must stay unique because SetSerStrings
        /// finds the entry by code.
        /// </summary>
        private StringInfo StringG = new StringInfo(
            11,
            "String-G",
@"String G: <STX>SWhhmmssddmmyy<LF><CR><ETX>

    <STX> = Start of text
    S = status
    W = day of week
    hhmmss = 24hour format time
    ddmmyy = current day, month and year
    <LF> = line feed
    <CR> = carriage return
    <ETX> = end of text.

'Transmission is every second.
The on time point is when the <ETX> character occurs.
Default operation is 9600BD, 8 bit, 1 stop bit, no parity.");

        /// <summary>
        /// Code 13, enabled only by the STRING_H bit, which STRING_BASE leaves out.
        /// </summary>
        private StringInfo StringH = new StringInfo(
            13,
            "String-H",
@"String H: <STX>D:dd.mm.yy;T:w;U:hh.mm.ss;uvxy<ETX>
    dd.mm.yy = current day, month and year
    w = day of week (1-7, 1 = Monday) 
    hh.mm.ss = 24hour format time
    u = ""#"" if out of sync or <SPACE> if in sync
    v = ""*"" if out of sync or <SPACE> if in sync
    x = ""U"" if UTC, ""S"" if DST or <SPACE> if standard time
    z = ""!"" if DST change pending, ""A"" if leap second pending or <SPACE>

'Transmission is every second, at the beginning of the second.
Default operation is 9600BD, 8 bit, no parity.
");

        /// <summary>
        /// NGTS uses code 1 and IRIG J-17 uses code 2, below every lettered string, even though
        /// their flag bits are 2 and 4.
        /// </summary>
        private StringInfo StringNGTS = new StringInfo(
            1,
            "NGTS",
@"NGTS: TYYNNDDWHHMMU<CR><LF>

    T is a constant
    YY = 2 digit year
    NN = 2 digit month
    DD = 2 digit day of month
    W = day of week (1 = Monday, 7 = Sunday)
    HHMM = current time
    U = time status (1 = UTC time, 0 = Local Time).
    <CR> = carriage return
    <LF> = line feed

'The string describes what the time will be at the end of the next minute and is transmitted every minute, during the last few seconds of the minute.
Default operation is 9600BD, 8 bit, no parity.");

        private StringInfo StringIRIG_J_17 = new StringInfo(
            2,
            "IRIG J-17",
@"IRIG J-17: <SOH>DDD:HH:MM:SS<CR><LF>

    DDD = day of year
    HH:MM:SS = 24hour format time.
    <CR> = carriage return
    <LF> = line feed

'Transmission is every second.
The start bit of the <SOH> is the on-time point.
Default operation is 9600BD, 7 bit, odd parity.
This string is further described in IRIG standard 212-00.");

        private StringInfo StringNMEA_ZDA = new StringInfo(
            9,
            "NMEA ZDA",
@"NMEA ZDA: $GPZDA,hhmmss.ss,dd,mm,yyyy,xx,yy*CC<CR><LF>

    hhmmss.ss = UTC time in 24hour format
    dd,mm,yyyy = UTC date in day, month, year format
    xx,yy = current local time zone offset from UTC in hours and minutes
    CC = ASCII BCD checksum, XOR of all characters between but not including ""$"" and ""*"".
    <CR> = carriage return
    <LF> = line feed

'Transmission is every second, at the beginning of the second.
Default operation is 9600BD, 8 bit, no parity.
This string is further described by the NMEA-0183 standard.");

        private StringInfo StringNMEA_RMC = new StringInfo(
            10,
            "NMEA RMC",
@"NMEA RMC: $GPRMC,hhmmss.ss,a,ddmm.mmmm,n, dddmm.mmmm,w,z.z,y.y,ddmmyy,d.d,v*CC<CR><LF>

    hhmmss.ss = time in 24hour format
    a = status (A = valid, V = invalid)
    ddmm.mmmm,n = latitude: dd = degrees, mm.mmmm = minutes, n = direction (N = north, S = south)
    dddmm.mmmm,w = longitude: dd = degrees, mm.mmmm = minutes, n = direction (W = west, E = east)
    z.z = speed over ground (set to 0.0)
    y.y = track made good (set to 0.0)
    ddmmyy = 24 hour UTC date
    d.d,v = magnetic variation (set to 0.0,E),     CC = ASCII BCD checksum, XOR of all characters between but not including ""$"" and ""*"".
    <CR> = carriage return
    <LF> = line feed

'Transmission is every second, at the beginning of the second.
Default operation is 9600BD, 8 bit, no parity.
This string is further described by the NMEA-0183 standard.");

        /// <summary>
        /// Code 12, enabled only through STRING_MONITOR, which STRING_BASE also leaves out.
        /// </summary>
        private StringInfo StringClockMonitor = new StringInfo(
            12,
            "Clock Monitor",
@"Clock Monitor
The output of this string may be requested by a service agent
in order to better assist with technical support.");

        /// <summary>
        /// Formats offered by this instance, in the constructor's flag-test order. Position i here
        /// equals position i in cbSerialStrings, and the extra "No String" entry sits one past the
        /// end.
        /// </summary>
        private List<StringInfo> strings = new List<StringInfo>();

        /// <summary>
        /// Single-bit flags tested against the constructor's stringMask; each bit enables one
        /// StringInfo. For example, a mask of 8 | 16 = 24 offers only String-A and String-B.
        /// </summary>
        public const uint STRING_RAW = 1;
        public const uint STRING_NGTS = 2;
        public const uint STRING_IRIGJ17 = 4;
        public const uint STRING_A = 8;
        public const uint STRING_B = 16;
        public const uint STRING_C = 32;
        public const uint STRING_D = 64;
        public const uint STRING_E = 128;
        public const uint STRING_F = 256;
        public const uint STRING_G = 512;
        public const uint STRING_H = 1024;
        public const uint STRING_ZDA = 2048;
        public const uint STRING_RMC = 4096;
        public const uint STRING_MONITOR = 8192;
        /// <summary>
        /// Union of every flag except STRING_H and STRING_MONITOR: 16383 - 1024 - 8192 = 7167.
        /// </summary>
        public const uint STRING_BASE = (STRING_RAW | STRING_NGTS | STRING_IRIGJ17 | STRING_A | STRING_B | STRING_C | STRING_D | STRING_E | STRING_F | STRING_G | STRING_ZDA | STRING_RMC);
    }
}
