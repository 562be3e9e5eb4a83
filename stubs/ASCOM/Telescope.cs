// Stand-in for the ASCOM Platform: a simulated equatorial mount. A goto slews at 90 degrees a second
// and ends by itself; syncs, parking and homing end at once.
using System;
using System.Collections;
using System.Collections.Generic;
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
	public class AxisRate : IRate
	{
		public AxisRate(double minimum, double maximum) { Minimum = minimum; Maximum = maximum; }
		public double Minimum { get; }
		public double Maximum { get; }
	}

	public class AxisRates : IAxisRates
	{
		private readonly List<IRate> rates;
		public AxisRates(IEnumerable<IRate> rates) { this.rates = new List<IRate>(rates); }
		public int Count { get { return rates.Count; } }
		public IEnumerator GetEnumerator() { return rates.GetEnumerator(); }
	}

	public class Telescope : Driver
	{
		private const double SlewDegreesPerSecond = 90;
		private double ra, dec, targetRa, targetDec, parkRa, parkDec = 90, siteLatitude, siteLongitude;
		private bool tracking;
		private PierSide sideOfPier = PierSide.pierUnknown;
		private DateTime slewEnd;
		private bool goingTo;
		private TimeSpan clockOffset;

		public Telescope(string progId) : base(progId, "Telescope") { }

		public static string Choose(string id) { return Installed("Telescope"); }

		/// <summary>The simulator's setup of the rate ranges, in degrees a second, of both axes.</summary>
		public static AxisRate[] Ranges { get; set; } = { new AxisRate(0, 5) };

		public AlignmentModes AlignmentMode { get; set; } = AlignmentModes.algGermanPolar;
		public bool CanFindHome { get; set; } = true;
		public bool CanPark { get; set; } = true;
		public bool CanSetPark { get; set; } = true;
		public bool CanUnpark { get; set; } = true;
		public bool CanPulseGuide { get; set; } = true;
		public bool CanSetTracking { get; set; } = true;
		public bool CanSetPierSide { get; set; } = true;
		public bool CanSlew { get; set; } = true;
		public bool CanSync { get; set; } = true;

		/// <summary>
		/// The axis argument is ignored: both axes get the same ranges here, while an ASCOM driver
		/// may report different ranges for each axis.
		/// </summary>
		public IAxisRates AxisRates(TelescopeAxes axis) { return new AxisRates(Ranges); }

		/// <summary>The rate each axis was last told to move at by MoveAxis, primary first.</summary>
		public double[] MoveRates { get; } = new double[2];

		public bool AtHome { get; private set; }
		public bool AtPark { get; private set; }
		/// <summary>
		/// Always false here, since PulseGuide only records the pulse; an ASCOM driver reports true
		/// while a pulse is still running.
		/// </summary>
		public bool IsPulseGuiding { get { return false; } }

		private void Arrive()
		{
			if (goingTo && DateTime.UtcNow >= slewEnd)
			{
				ra = targetRa;
				dec = targetDec;
				goingTo = false;
			}
		}

		public double RightAscension { get { Arrive(); return ra; } }
		public double Declination { get { Arrive(); return dec; } }
		public bool Slewing { get { Arrive(); return goingTo || MoveRates[0] != 0 || MoveRates[1] != 0; } }

		public bool Tracking
		{
			get { return tracking; }
			set { if (!CanSetTracking) throw new NotSupportedException("Tracking"); tracking = value; }
		}

		public DriveRates TrackingRate { get; set; } = DriveRates.driveSidereal;

		public PierSide SideOfPier
		{
			get { return sideOfPier; }
			set { if (!CanSetPierSide) throw new NotSupportedException("SideOfPier"); sideOfPier = value; }
		}

		public double SiteLatitude
		{
			get { return siteLatitude; }
			set { Check(value >= -90 && value <= 90, "SiteLatitude"); siteLatitude = value; }
		}

		public double SiteLongitude
		{
			get { return siteLongitude; }
			set { Check(value >= -180 && value <= 180, "SiteLongitude"); siteLongitude = value; }
		}

		/// <summary>The mount's clock: the machine's UTC clock plus the offset that setting it made.</summary>
		public DateTime UTCDate
		{
			get { return DateTime.UtcNow + clockOffset; }
			set { clockOffset = value.ToUniversalTime() - DateTime.UtcNow; }
		}

		private void CheckTarget(double rightAscension, double declination)
		{
			Check(rightAscension >= 0 && rightAscension < 24, "RightAscension");
			Check(declination >= -90 && declination <= 90, "Declination");
			if (AtPark) throw new InvalidOperationException("parked");
		}

		public void SlewToCoordinatesAsync(double rightAscension, double declination)
		{
			CheckTarget(rightAscension, declination);
			Arrive();
			double degrees = Math.Max(Math.Abs(rightAscension - ra) * 15, Math.Abs(declination - dec));
			slewEnd = DateTime.UtcNow.AddSeconds(degrees / SlewDegreesPerSecond);
			targetRa = rightAscension;
			targetDec = declination;
			goingTo = true;
			AtHome = false;
		}

		public void SyncToCoordinates(double rightAscension, double declination)
		{
			CheckTarget(rightAscension, declination);
			goingTo = false;
			ra = rightAscension;
			dec = declination;
		}

		/// <summary>Stops a goto where the mount stands, and any move of an axis.</summary>
		public void AbortSlew()
		{
			goingTo = false;
			MoveRates[0] = MoveRates[1] = 0;
		}

		/// <summary>A rate of 0 stops the axis; any other must lie, as a magnitude, in a range.</summary>
		public void MoveAxis(TelescopeAxes axis, double rate)
		{
			bool inRange = rate == 0;
			foreach (AxisRate r in Ranges)
				inRange |= Math.Abs(rate) >= r.Minimum && Math.Abs(rate) <= r.Maximum;
			Check(inRange, "Rate");
			if (AtPark) throw new InvalidOperationException("parked");
			MoveRates[(int)axis] = rate;
			AtHome = false;
		}

		public void SetPark()
		{
			parkRa = RightAscension;
			parkDec = Declination;
		}

		/// <summary>
		/// CanPark is not checked, nor are CanSetPark, CanUnpark, CanFindHome, CanSlew or CanSync
		/// in the matching methods, whereas in ASCOM such a call throws when its Can flag is false.
		/// </summary>
		public void Park()
		{
			AbortSlew();
			ra = parkRa;
			dec = parkDec;
			tracking = false;
			AtPark = true;
		}

		public void Unpark() { AtPark = false; }

		public void FindHome()
		{
			if (AtPark) throw new InvalidOperationException("parked");
			AbortSlew();
			AtHome = true;
		}

		/// <summary>The guide pulses received, in order.</summary>
		public readonly List<(GuideDirections Direction, int Duration)> Pulses = new List<(GuideDirections, int)>();

		public void PulseGuide(GuideDirections direction, int duration)
		{
			if (!CanPulseGuide) throw new NotSupportedException("PulseGuide");
			Pulses.Add((direction, duration));
		}
	}
}
