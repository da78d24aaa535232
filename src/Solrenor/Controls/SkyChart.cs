/*
 * Draws a polar sky plot in which azimuth runs clockwise from the top and rising elevation pulls a
 * point toward the centre. Samples reach UpdateSatPos directly or through the two data-logger
 * methods. UpdateSatPos keeps each satellite's latest position in satInfo and draws trail segments
 * into persistent per-constellation bitmaps. Active samples also lower a per-degree
 * minimum-elevation table that serves as the observed horizon. OnPaint layers the cached grid, the
 * trails, the horizon polygons and the satellite markers, treating numbers up to 32 as GPS and
 * higher ones as GLONASS. Resizing rebuilds the grid and clears the trails, and Print turns on
 * printing mode, which draws the grid straight to the target without fills or smoothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Comms;

namespace Solrenor.Controls;

public class SkyChart : UserControl, IPrintableControl
{
	/// <summary>
	/// Last accepted position and active flag for one satellite number, plus the time of that
	/// sample.
	/// </summary>
	private class SatInfo
	{
		public double azimuth;

		public double elevation;

		public bool active;

		/// <summary>
		/// MinValue makes the first sample's gap far over 60 seconds, so no trail is drawn from the
		/// default 0/0 position.
		/// </summary>
		public DateTime lastUpdate = DateTime.MinValue;
	}

	/// <summary>
	/// Bit flags tested with &amp; against constellation; BOTH is 3.
	/// </summary>
	private static int CONSTELLATION_GPS = 1;

	private static int CONSTELLATION_GLONASS = 2;

	private static int CONSTELLATION_BOTH = CONSTELLATION_GPS | CONSTELLATION_GLONASS;

	/// <summary>
	/// Holds flag values 1 to 3, while the public Constellation property works one lower.
	/// </summary>
	private int constellation = CONSTELLATION_BOTH;

	private bool showHorizon = true;

	private bool showTrails = true;

	private bool showSats = true;

	private Color colorBackground = Color.Black;

	private Color colorWeb = Color.FromArgb(50, 50, 50);

	private Color colorWebText = Color.FromArgb(80, 80, 80);

	private Color colorMask = Color.FromArgb(180, 80, 80, 80);

	private Color colorHorizonGlonass = Color.FromArgb(80, ApplicationBranding.Branding.ColorGLONASS.R, ApplicationBranding.Branding.ColorGLONASS.G, ApplicationBranding.Branding.ColorGLONASS.B);

	private Color colorHorizonGPS = Color.FromArgb(80, ApplicationBranding.Branding.ColorBrand.R, ApplicationBranding.Branding.ColorBrand.G, ApplicationBranding.Branding.ColorBrand.B);

	private Color colorHorizonOutline = Color.FromArgb(136, 255, 255);

	private Color colorTrailGPS = ApplicationBranding.Branding.ColorBrandLight;

	private Color colorTrailGLONASS = ApplicationBranding.Branding.ColorGLONASSLight;

	private Color colorSatelliteGPS = ApplicationBranding.Branding.ColorBrandLight;

	private Color colorSatelliteGLONASS = ApplicationBranding.Branding.ColorGLONASSLight;

	private Color colorSatelliteText = ApplicationBranding.Branding.ColorBrandVLight;

	private Color colorSatelliteACTIVE = Color.FromArgb(255, 169, 40);

	private int selectedSat = 0;

	private Dictionary<int, SatInfo> satInfo = new Dictionary<int, SatInfo>();

	/// <summary>
	/// Indexed by whole degree of azimuth, 0 to 359; 90 means nothing observed yet and paintHorizon
	/// skips such entries.
	/// </summary>
	private double[] minElevationGPS = new double[360];

	private double[] minElevationGLONASS = new double[360];

	private double maskAngle = 0.0;

	private bool printing = false;

	/// <summary>
	/// Cached grid image, rebuilt by UpdateField only when not printing.
	/// </summary>
	private Bitmap field = null;

	/// <summary>
	/// Trail bitmaps only accumulate line segments; ResetTrails is the only thing that clears them.
	/// </summary>
	private Bitmap TrailsGLONASS = null;

	private Bitmap TrailsGPS = null;

	/// <summary>
	/// Raised only from mouse hover when the selection changes, not when SelectedSatellite is set
	/// in code.
	/// </summary>
	public EventHandler<EventArgs> satelliteSelected = null;

	private IContainer components;

	/// <summary>
	/// Index 0 shows GPS, 1 shows GLONASS and 2 shows both; the setter stores value+1 capped at 3,
	/// so 5 also gives both, and -1 stores 0, which hides every trail, horizon and marker.
	/// </summary>
	public int Constellation
	{
		get
		{
			return constellation - 1;
		}
		set
		{
			if ((constellation = value + 1) > 3)
			{
				constellation = 3;
			}
			Invalidate();
		}
	}

	public bool ShowHorizon
	{
		get
		{
			return showHorizon;
		}
		set
		{
			if (showHorizon != value)
			{
				showHorizon = value;
				Invalidate();
			}
		}
	}

	public bool ShowSatellites
	{
		get
		{
			return showSats;
		}
		set
		{
			if (showSats != value)
			{
				showSats = value;
				Invalidate();
			}
		}
	}

	public bool ShowTrails
	{
		get
		{
			return showTrails;
		}
		set
		{
			if (showTrails != value)
			{
				showTrails = value;
				Invalidate();
			}
		}
	}

	/// <summary>
	/// The mask is baked into the grid bitmap, so the grid must be rebuilt before invalidating.
	/// </summary>
	public double MaskAngle
	{
		get
		{
			return maskAngle;
		}
		set
		{
			maskAngle = value;
			UpdateField();
			Invalidate();
		}
	}

	public int SelectedSatellite
	{
		get
		{
			return selectedSat;
		}
		set
		{
			if (selectedSat != value)
			{
				selectedSat = value;
				Invalidate();
			}
		}
	}

	/// <summary>
	/// InitializeComponent must run first because it sets the 290x290 size that the grid and trail
	/// bitmaps take from Width and Height.
	/// </summary>
	public SkyChart()
	{
		DoubleBuffered = true;
		InitializeComponent();
		UpdateField();
		ResetTrails();
		ResetHorizon();
	}

	/// <summary>
	/// printing is assigned only after UpdateField, so a grid bitmap is still built here, and
	/// double buffering is not turned on.
	/// </summary>
	public SkyChart(bool printing)
	{
		InitializeComponent();
		UpdateField();
		ResetTrails();
		ResetHorizon();
		this.printing = printing;
	}

	/// <summary>
	/// Clears grid, trails, horizon and satellites but keeps the mask angle, display flags and
	/// selection.
	/// </summary>
	public void Reset()
	{
		UpdateField();
		ResetTrails();
		ResetHorizon();
		satInfo = new Dictionary<int, SatInfo>();
		Invalidate();
	}

	private static double deg_rad(double degrees)
	{
		return degrees * Math.PI / 180.0;
	}

	/// <summary>
	/// Radius shrinks linearly as (90-e)/91, so the horizon lies at 90/91 of the half-width and
	/// leaves a small margin; width 290, a=90, e=0 gives 143.4+145 = 288.4.
	/// </summary>
	private float x(double a, double e)
	{
		double radius = (double)Width / 2.0;
		return (float)(Math.Sin(deg_rad(a)) * ((90.0 - e) / 91.0) * radius + radius);
	}

	/// <summary>
	/// Cosine is negated so azimuth 0 lies at the top; a=0, e=0 with height 290 gives 145-143.4 =
	/// 1.6.
	/// </summary>
	public float y(double a, double e)
	{
		double radius = (double)Height / 2.0;
		return (float)(0.0 - Math.Cos(deg_rad(a)) * ((90.0 - e) / 91.0) * radius + radius);
	}

	/// <summary>
	/// Inverse of x/y for azimuth: the arctangent of the offset gets 90 on the right half and 270
	/// on the left half, so an offset of (-1,-1) gives 270+45 = 315.
	/// </summary>
	private float a(double x, double y)
	{
		y -= (double)Height / 2.0;
		x -= (double)Width / 2.0;
		if (x == 0.0)
		{
			if (!(y < 0.0))
			{
				return 180f;
			}
			return 0f;
		}
		double angle = Math.Atan(y / x) * 57.29577951308232;
		if (x < 0.0)
		{
			return (float)(270.0 + angle);
		}
		return (float)(90.0 + angle);
	}

	/// <summary>
	/// Scales offsets so that half the size equals 90 degrees of distance, then takes 90 minus the
	/// distance, clamped at 0; the centre gives 90 and a point 145 px out on a 290 control gives 0.
	/// </summary>
	private float e(double x, double y)
	{
		y -= (double)Height / 2.0;
		x -= (double)Width / 2.0;
		x = 90.0 * x / (Width / 2);
		y = 90.0 * y / (Height / 2);
		double elevation = (float)(90.0 - Math.Sqrt(x * x + y * y));
		if (elevation < 0.0)
		{
			elevation = 0.0;
		}
		return (float)elevation;
	}

	/// <summary>
	/// Paints the background disk, elevation rings, azimuth spokes, ring labels and optional mask
	/// onto gfx.
	/// </summary>
	private void paintField(Graphics gfx)
	{
		Pen pen = new Pen(colorWeb);
		Brush brush = new SolidBrush(colorWebText);
		Rectangle rect = new Rectangle(0, 0, base.Width - 1, base.Height - 1);
		if (!printing)
		{
			gfx.SmoothingMode = SmoothingMode.HighQuality;
		}
		gfx.FillRectangle(Brushes.Transparent, rect);
		if (!printing && colorBackground != Color.Transparent)
		{
			using SolidBrush backgroundBrush = new SolidBrush(colorBackground);
			gfx.FillEllipse(backgroundBrush, rect);
		}
		if (!printing)
		{
			gfx.TextRenderingHint = TextRenderingHint.AntiAlias;
		}
		gfx.DrawEllipse(pen, rect);
		// Rings at 15, 30, 45, 60 and 75 degrees; each box spans from the west and north points to
		// the east and south points.
		for (double ring = 15.0; ring <= 75.0; ring += 15.0)
		{
			float left = x(270.0, ring);
			float top = y(0.0, ring);
			gfx.DrawEllipse(pen, left, top, x(90.0, ring) - left, y(180.0, ring) - top);
		}
		// Twelve spokes every 30 degrees, each running from the horizon to the zenith.
		for (double azimuth = 0.0; azimuth <= 330.0; azimuth += 30.0)
		{
			string label = $"{(int)azimuth}°";
			gfx.MeasureString(label, Font);
			gfx.DrawLine(pen, x(azimuth, 0.0), y(azimuth, 0.0), x(azimuth, 90.0), y(azimuth, 90.0));
		}
		for (double ring = 15.0; ring <= 75.0; ring += 15.0)
		{
			string label = $"{(int)ring}°";
			SizeF labelSize = gfx.MeasureString(label, Font);
			// Labels sit 3 degrees below their ring, just outside it near azimuth 15, centred on
			// their measured size.
			gfx.DrawString(label, Font, brush, x(15.0, ring - 3.0) - labelSize.Width / 2f, y(14.0, ring - 3.0) - labelSize.Height / 2f);
		}
		if (maskAngle <= 0.0)
		{
			return;
		}
		gfx.DrawEllipse(new Pen(colorMask), rect);
		// With InterpolationColors, position 0 is the path edge and 1 the centre, so the mask
		// covers the outer maskFraction of the radius; a 30 degree mask shades about the outer
		// third, with a soft edge 0.01 wide on each side.
		double maskFraction = maskAngle / 90.0;
		using GraphicsPath maskPath = new GraphicsPath();
		maskPath.AddEllipse(rect);
		using PathGradientBrush maskBrush = new PathGradientBrush(maskPath);
		ColorBlend blend = new ColorBlend(4);
		blend.Colors = new Color[4]
		{
			colorMask,
			colorMask,
			Color.Transparent,
			Color.Transparent
		};
		blend.Positions = new float[4]
		{
			0f,
			(float)(maskFraction - 0.01),
			(float)(maskFraction + 0.01),
			1f
		};
		maskBrush.CenterPoint = new PointF((float)rect.Width / 2f, (float)Bounds.Height / 2f);
		maskBrush.InterpolationColors = blend;
		gfx.FillRectangle(maskBrush, rect);
	}

	/// <summary>
	/// Allocates a new bitmap at the current size on every call.
	/// </summary>
	private void UpdateField()
	{
		if (!printing)
		{
			field = new Bitmap(Width, Height);
			using Graphics gfx = Graphics.FromImage(field);
			paintField(gfx);
		}
	}

	private void ResetHorizon()
	{
		for (int i = 0; i < 360; i++)
		{
			minElevationGLONASS[i] = 90.0;
			minElevationGPS[i] = 90.0;
		}
	}

	/// <summary>
	/// Replaces both trail bitmaps with empty ones at the current size, discarding all drawn
	/// trails.
	/// </summary>
	private void ResetTrails()
	{
		TrailsGLONASS = new Bitmap(Width, Height);
		Rectangle rect = new Rectangle(0, 0, base.Width - 1, base.Height - 1);
		using (Graphics graphics = Graphics.FromImage(TrailsGLONASS))
		{
			graphics.FillRectangle(Brushes.Transparent, rect);
		}
		TrailsGPS = new Bitmap(Width, Height);
		using Graphics graphics2 = Graphics.FromImage(TrailsGPS);
		graphics2.FillRectangle(Brushes.Transparent, rect);
	}

	/// <summary>
	/// Forwards each non-null satellite record with its own timestamp; since these calls are not
	/// passive, they may trigger repaints.
	/// </summary>
	public void UpdateFromDataLogger(GPSDataLogger logger)
	{
		foreach (GPSSatellite item in logger.satelliteInfo)
		{
			if (item != null)
			{
				UpdateSatPos(item.satNumber, item.azimuth, item.elevation, item.active, item.lastUpdate);
			}
		}
	}

	/// <summary>
	/// Rebuilds everything from recorded history, using the array index as the satellite number.
	/// Each sample's time is FirstSample plus the running sum of tdelta seconds, and the samples
	/// are passive because Reset has already invalidated.
	/// </summary>
	public void SetFromDataLogger(GPSDataLogger logger)
	{
		Reset();
		for (int i = 0; i < logger.satelliteTrail.Length; i++)
		{
			if (logger.satelliteTrail[i] == null)
			{
				continue;
			}
			DateTime dateTime = logger.satelliteTrail[i].FirstSample;
			foreach (SatCord item in logger.satelliteTrail[i])
			{
				dateTime += TimeSpan.FromSeconds(item.tdelta);
				UpdateSatPos(i, item.azimuth, item.elevation, item.active, dateTime, passive: true);
			}
		}
	}

	/// <summary>
	/// An entry is created for sv even when the sample is rejected below.
	/// </summary>
	public void UpdateSatPos(int sv, double azimuth, double elevation, bool active, DateTime stamp = default(DateTime), bool passive = false)
	{
		bool repaint = false;
		if (!satInfo.TryGetValue(sv, out var info))
		{
			satInfo[sv] = (info = new SatInfo());
		}
		// Samples with negative azimuth or elevation at or below 0 change nothing further.
		if (!(azimuth < 0.0 || elevation <= 0.0))
		{
			if (stamp == default(DateTime))
			{
				stamp = DateTime.Now;
			}
			// Wraps only once, so 370 becomes 10.
			if (azimuth > 360.0)
			{
				azimuth -= 360.0;
			}
			if (elevation > 90.0)
			{
				elevation = 90.0;
			}
			// A segment is drawn only if the previous sample is at most 60 s old and both angles
			// moved 2 degrees or less; 120 to 121.5 draws, 120 to 125 does not, and 359 to 1 does
			// not either.
			if ((stamp - info.lastUpdate).TotalSeconds <= 60.0 && Math.Abs(info.azimuth - azimuth) <= 2.0 && Math.Abs(info.elevation - elevation) <= 2.0)
			{
				repaint = showTrails;
				// Numbers up to 32 draw into the GPS bitmap, higher numbers into the GLONASS one.
				using (Graphics graphics = Graphics.FromImage((sv <= 32) ? TrailsGPS : TrailsGLONASS))
				{
					Pen pen;
					if (!printing)
					{
						graphics.SmoothingMode = SmoothingMode.HighQuality;
						pen = new Pen((sv <= 32) ? colorTrailGPS : colorTrailGLONASS);
					}
					else
					{
						pen = new Pen(Color.Black);
					}
					graphics.DrawLine(pen, x(info.azimuth, info.elevation), y(info.azimuth, info.elevation), x(azimuth, elevation), y(azimuth, elevation));
					pen.Dispose();
				}
			}
			// Azimuth is rounded to the table index and clamped, so 359.6 rounds to 360 and is
			// stored at 359.
			if (active)
			{
				int index = (int)Math.Round(azimuth);
				double[] minElevation = ((sv <= 32) ? minElevationGPS : minElevationGLONASS);
				if (index >= minElevation.Length)
				{
					index = minElevation.Length - 1;
				}
				else if (index < 0)
				{
					index = 0;
				}
				// Values only ever go down, so each degree keeps the lowest elevation seen while
				// active.
				if (elevation < minElevation[index])
				{
					minElevation[index] = elevation;
					repaint = showHorizon;
				}
			}
			// Position is stored whether or not a segment was drawn, so the next trail starts from
			// here.
			info.lastUpdate = stamp;
			info.azimuth = azimuth;
			info.elevation = elevation;
			info.active = active;
			// Passive calls never invalidate, which avoids one repaint per sample during bulk
			// loads.
			if (repaint && !passive)
			{
				Invalidate();
			}
		}
	}

	/// <summary>
	/// Joins the observed degrees in azimuth order and skips unobserved ones, so neighbouring
	/// observations connect directly. Two or fewer points draw nothing, and printing draws only the
	/// outline.
	/// </summary>
	private void paintHorizon(Graphics gfx, bool glonass)
	{
		double[] minElevation = (glonass ? minElevationGLONASS : minElevationGPS);
		Color fillColor = (glonass ? colorHorizonGlonass : colorHorizonGPS);
		List<PointF> points = new List<PointF>();
		for (int i = 0; i < 360; i++)
		{
			if (minElevation[i] < 90.0)
			{
				points.Add(new PointF(x(i, minElevation[i]), y(i, minElevation[i])));
			}
		}
		Pen pen = new Pen(colorHorizonOutline);
		Brush brush = new SolidBrush(fillColor);
		if (points.Count <= 2)
		{
			return;
		}
		if (!printing)
		{
			gfx.FillPolygon(brush, points.ToArray());
		}
		gfx.DrawPolygon(pen, points.ToArray());
	}

	/// <summary>
	/// Satellites fade out over 30 s since their last sample and vanish after that; constellation
	/// filtering happens here.
	/// </summary>
	private void paintSatellite(Graphics gfx, int number, bool selected)
	{
		if (!satInfo.TryGetValue(number, out var info) || info == null)
		{
			return;
		}
		double age = (DateTime.Now - info.lastUpdate).TotalSeconds;
		if (!(age > 30.0))
		{
			PointF position = new PointF(x(info.azimuth, info.elevation), y(info.azimuth, info.elevation));
			bool glonass = number > 32;
			if (glonass && (constellation & CONSTELLATION_GLONASS) == 0)
			{
				return;
			}
			if (!glonass && (constellation & CONSTELLATION_GPS) == 0)
			{
				return;
			}
			Color satColor = (glonass ? colorSatelliteGLONASS : colorSatelliteGPS);
			// Age 15 s gives 255*0.5 = 127.5, which rounds to 128; a negative age from a future
			// stamp would exceed 255 and is clamped.
			int alpha = (int)Math.Round(255.0 * (1.0 - age / 30.0));
			if (alpha > 255)
			{
				alpha = 255;
			}
			if (alpha < 0)
			{
				alpha = 0;
			}
			// Sizes derive from the radius: y(0,1) is radius*2/91, about 3.2 px at height 290, and
			// y(0,3) is about 6.4 px.
			float dotSize = y(0.0, 1.0);
			float ringSize = y(0.0, 3.0);
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, satColor)))
			{
				gfx.FillEllipse(brush, position.X - dotSize / 2f, position.Y - dotSize / 2f, dotSize, dotSize);
			}
			// The selected satellite gets an opaque highlight ring, and other active ones get a
			// faded ring.
			if (selected)
			{
				using Pen pen = new Pen(colorSatelliteACTIVE);
				gfx.DrawEllipse(pen, position.X - ringSize / 2f, position.Y - ringSize / 2f, ringSize, ringSize);
			}
			else if (info.active)
			{
				using Pen pen2 = new Pen(Color.FromArgb(alpha, satColor));
				gfx.DrawEllipse(pen2, position.X - ringSize / 2f, position.Y - ringSize / 2f, ringSize, ringSize);
			}
			using SolidBrush textBrush = new SolidBrush(selected ? colorSatelliteACTIVE : colorSatelliteText);
			string label = $"{number}";
			SizeF labelSize = gfx.MeasureString(label, Font);
			// Labels go on the centre side of the dot: to the right in the left half, to the left
			// in the right half, below in the top half and above in the bottom half.
			if (position.X < Width / 2)
			{
				position.X += dotSize;
			}
			else
			{
				position.X -= dotSize / 2f + labelSize.Width;
			}
			if (position.Y < Height / 2)
			{
				position.Y += dotSize / 2f;
			}
			else
			{
				position.Y -= labelSize.Height;
			}
			gfx.DrawString(label, Font, textBrush, position);
		}
	}

	/// <summary>
	/// Chart geometry still comes from the control's Width and Height; bounds supplies only the
	/// offset and the clip size. UpdateField does nothing here because printing is already set.
	/// </summary>
	public void Print(Graphics ctx, RectangleF bounds)
	{
		Rectangle clipRect = new Rectangle(0, 0, (int)bounds.Width, (int)bounds.Height);
		printing = true;
		UpdateField();
		IntPtr hdc = ctx.GetHdc();
		using (Graphics gfx = Graphics.FromHdc(hdc))
		{
			gfx.TranslateTransform(bounds.Left, bounds.Top);
			PaintEventArgs paintEventArgs = new PaintEventArgs(gfx, clipRect);
			OnPaint(paintEventArgs);
		}
		ctx.ReleaseHdc(hdc);
	}

	/// <summary>
	/// Layer order is grid, trails, horizons, then satellites; smoothing settings changed for
	/// screen drawing are restored afterwards.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e)
	{
		if (printing)
		{
			paintField(e.Graphics);
		}
		else
		{
			e.Graphics.DrawImage(field, 0, 0);
		}
		if (showTrails)
		{
			if ((constellation & CONSTELLATION_GPS) != 0)
			{
				// Trail bitmaps are stretched to the current size in case they were built at
				// another size.
				e.Graphics.DrawImage(TrailsGPS, 0, 0, base.Width, base.Height);
			}
			if ((constellation & CONSTELLATION_GLONASS) != 0)
			{
				e.Graphics.DrawImage(TrailsGLONASS, 0, 0, base.Width, base.Height);
			}
		}
		SmoothingMode smoothingMode = e.Graphics.SmoothingMode;
		TextRenderingHint textRenderingHint = e.Graphics.TextRenderingHint;
		if (!printing)
		{
			e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
		}
		if (showHorizon)
		{
			if ((constellation & CONSTELLATION_GPS) != 0)
			{
				paintHorizon(e.Graphics, glonass: false);
			}
			if ((constellation & CONSTELLATION_GLONASS) != 0)
			{
				paintHorizon(e.Graphics, glonass: true);
			}
		}
		if (showSats)
		{
			foreach (int key in satInfo.Keys)
			{
				paintSatellite(e.Graphics, key, key == selectedSat);
			}
		}
		if (!printing)
		{
			e.Graphics.SmoothingMode = smoothingMode;
			e.Graphics.TextRenderingHint = textRenderingHint;
		}
		base.OnPaint(e);
	}

	/// <summary>
	/// The horizon table and satellite positions are kept in angles, so they survive the resize
	/// while pixel-based trails are cleared.
	/// </summary>
	private void SkyChartII_Resize(object sender, EventArgs e)
	{
		UpdateField();
		ResetTrails();
	}

	/// <summary>
	/// Selects the first satellite within 2 degrees of the pointer in both azimuth and elevation,
	/// or -1 when none is found, and raises satelliteSelected only when the selection changes.
	/// </summary>
	private void SkyChartII_MouseMove(object sender, MouseEventArgs args)
	{
		if (!ShowSatellites)
		{
			return;
		}
		float azimuth = a(args.X, args.Y);
		float elevation = e(args.X, args.Y);
		int nearest = -1;
		foreach (KeyValuePair<int, SatInfo> item in satInfo)
		{
			if (Math.Abs(item.Value.azimuth - (double)azimuth) <= 2.0 && Math.Abs(item.Value.elevation - (double)elevation) <= 2.0)
			{
				nearest = item.Key;
				break;
			}
		}
		if (selectedSat != nearest)
		{
			selectedSat = nearest;
			if (satelliteSelected != null)
			{
				satelliteSelected(this, new EventArgs());
			}
			Invalidate();
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Sets the default 290x290 size and transparent background, then attaches the mouse and resize
	/// handlers.
	/// </summary>
	private void InitializeComponent()
	{
		this.SuspendLayout();
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.BackColor = System.Drawing.Color.Transparent;
		base.Name = "SkyChartII";
		base.Size = new System.Drawing.Size(290, 290);
		base.MouseMove += new System.Windows.Forms.MouseEventHandler(SkyChartII_MouseMove);
		base.Resize += new System.EventHandler(SkyChartII_Resize);
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Explicit interface members forward position and size to the underlying control.
	/// </summary>
	int IPrintableControl.Left
	{
		get
		{
			return base.Left;
		}
		set
		{
			base.Left = value;
		}
	}

	int IPrintableControl.Top
	{
		get
		{
			return base.Top;
		}
		set
		{
			base.Top = value;
		}
	}

	int IPrintableControl.Width
	{
		get
		{
			return base.Width;
		}
		set
		{
			base.Width = value;
		}
	}

	int IPrintableControl.Height
	{
		get
		{
			return base.Height;
		}
		set
		{
			base.Height = value;
		}
	}
}
