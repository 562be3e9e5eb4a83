// Stand-in for the ASCOM Platform: a simulated dome whose azimuth, shutter altitude, shutter, home
// and park state follow its commands. A slew ends at once.
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
	public class Dome : Driver
	{
		private double altitude, azimuth, parkAzimuth = 180;

		public Dome(string progId) : base(progId, "Dome") { }

		public static string Choose(string id) { return Installed("Dome"); }

		// The simulator's setup.
		public double HomeAzimuth { get; set; } = 0;
		public bool CanFindHome { get; set; } = true;
		public bool CanPark { get; set; } = true;
		public bool CanSetAltitude { get; set; } = true;
		public bool CanSetAzimuth { get; set; } = true;
		public bool CanSetPark { get; set; } = true;
		public bool CanSetShutter { get; set; } = true;
		public bool CanSlave { get; set; }
		public bool CanSyncAzimuth { get; set; } = true;

		public double Altitude { get { return altitude; } }
		public double Azimuth { get { return azimuth; } }
		public bool AtHome { get; private set; }
		public bool AtPark { get; private set; }
		public ShutterState ShutterStatus { get; private set; } = ShutterState.shutterClosed;
		public bool Slaved { get { return false; } }
		public bool Slewing { get { return false; } }

		public void FindHome() { SlewToAzimuth(HomeAzimuth); AtHome = true; }

		public void Park() { SlewToAzimuth(parkAzimuth); AtPark = true; }

		public void SetPark() { parkAzimuth = azimuth; }

		public void OpenShutter() { ShutterStatus = ShutterState.shutterOpen; }

		public void CloseShutter() { ShutterStatus = ShutterState.shutterClosed; }

		public void SlewToAltitude(double value)
		{
			Check(value >= 0 && value <= 90, "Altitude");
			altitude = value;
		}

		public void SlewToAzimuth(double value)
		{
			Check(value >= 0 && value < 360, "Azimuth");
			azimuth = value;
			AtHome = AtPark = false;
		}

		/// <summary>Calls the dome's present position this azimuth; it does not move.</summary>
		public void SyncToAzimuth(double value)
		{
			Check(value >= 0 && value < 360, "Azimuth");
			azimuth = value;
		}

		public void AbortSlew() { }
	}
}
