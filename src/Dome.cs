/*
 * Wraps one ASCOM dome held in a static field, so at most one is open at a time and no handle is
 * passed. CreateDomeDriver fills the field and connects, DeleteDomeDriver disconnects, disposes
 * and clears it, and the getters and DomeCommand act on it only while it is set. Getters map
 * numeric indexes onto dome properties, returning false for indexes without an ASCOM counterpart,
 * when no dome is open or when the driver throws.
 */
using System;
using System.Text;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.DriverAccess;
namespace ascom_clr_cs
{
	public class Dome
	{
		private static ASCOM.DriverAccess.Dome ActDome;

		public static void ChoseDome(out StringBuilder DriverName)
		{
			DriverName = new StringBuilder(ASCOM.DriverAccess.Dome.Choose(""));
		}
	
		/// <summary>
		/// Returns false without change while a dome is already open; the caller must delete it
		/// first.
		/// </summary>
		public static bool CreateDomeDriver(StringBuilder DriverName)
		{
			String n = DriverName.ToString();

			if (ActDome != null)
				return false;

			try
			{
				// If connecting fails, the driver is deleted again, so a later create can try anew.
				ActDome = new ASCOM.DriverAccess.Dome(n);
				ActDome.Connected = true;
				return true;
			}
			catch
			{
				DeleteDomeDriver();
				return false;
			}
		}
	
		public static void DeleteDomeDriver()
		{
			if (ActDome != null)
			{
				try
				{
					// A dome that can't disconnect is still disposed, and ActDome is cleared
					// whatever throws, so a new dome can be created.
					try { ActDome.Connected = false; }
					catch {}
					ActDome.Dispose();
				}
				catch {}
				ActDome = null;
			}
		}
	
		private const int gfAltitude = 0;
		private const int gfAzimuth = 1;
		private const int gfTemperature = 2;
		private const int gfCloudCover = 3;

		private const int gsDomeDescription = 0;
		private const int gsManufacturer = 1;
		private const int gsSerialNumber = 2;
	
		private const int gbConnected = 0;
		private const int gbAtHome = 1;
		private const int gbSyncToHome = 2;
		private const int gbAtPark = 3;
		private const int gbCanFindHome = 4;
		private const int gbCanPark = 5;
		private const int gbCanSetAltitude = 6;
		private const int gbCanMoveAltitude = 7;
		private const int gbCanSetAzimuth = 8;
		private const int gbCanMoveAzimuth = 9;
		private const int gbCanSetPark = 10;
		private const int gbCanSetShutter = 11;
		private const int gbCanSlave = 12;
		private const int gbCanSyncAzimuth = 13;
		private const int gbShutterStatus = 14;
		private const int gbSlaved = 15;
		private const int gbSlewing = 16;
	
		private const int ccInitialize = 1;
		private const int ccUninitialize = 2;
		private const int ccFindHome = 3;
		private const int ccPark = 4;
		private const int ccSetPark = 5;
		private const int ccOpenShutter = 6;
		private const int ccCloseShutter = 7;
		private const int ccSlewToAltitude = 8;
		private const int ccMoveAltitude = 9;
		private const int ccStopAltitude = 10;
		private const int ccSlewToAzimuth = 11;
		private const int ccSyncToAzimuth = 12;
		private const int ccMoveAzimuth = 13;
		private const int ccStopAzimuth = 14;
		private const int ccAbortSlew = 15;

		/// <summary>
		/// Temperature and cloud cover are never supplied; altitude and azimuth come straight from
		/// the dome.
		/// </summary>
		public static bool DomeGetValue(int Index, out double Value)
		{
			Value = 0;
			if (Index == gfTemperature || Index == gfCloudCover)
				return false;

			if (ActDome != null)
			{
				try
				{
					switch(Index)
					{
						case gfAltitude:
							Value = ActDome.Altitude;
							return true;
						case gfAzimuth:
							Value = ActDome.Azimuth;
							return true;
						default:
							return false;
					}
				}
				catch
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// The description falls back to "ASCOM" when no dome is open or Description throws, and
		/// counts as answered. Manufacturer and serial are never supplied.
		/// </summary>
		public static bool DomeGetStringParameter(int Index, out StringBuilder Value)
		{
			switch (Index)
			{
				case gsManufacturer:
				case gsSerialNumber:
				Value = new StringBuilder("");
				return false;
			}

			if (ActDome != null)
			{
				try
				{
					if (Index == gsDomeDescription)
					{
						Value = new StringBuilder(ActDome.Description);
						return true;
					}
				}
				catch
				{
					Value = new StringBuilder("ASCOM");
					return true;
				}
			}

			if (Index == gsDomeDescription)
			{
				Value = new StringBuilder("ASCOM");
				return true;
			}

			Value = new StringBuilder("");
			return false;
		}

		/// <summary>
		/// No integer parameters are supported, so every index returns false.
		/// </summary>
		public static bool DomeGetIntegerParameter(int Index, out int Value)
		{
			Value = 0;
			return false;
		}

		/// <summary>
		/// Returns true when the index was answered, with the result in Value; without a dome or on
		/// a throw, false.
		/// </summary>
		public static bool DomeGetBooleanParameter(int Index, out bool Value)
		{
			if (ActDome != null)
			{
				try
				{
					switch(Index)
					{
						case gbConnected:
							Value = ActDome.Connected;
							return true;
						case gbAtHome:
							Value = ActDome.AtHome;
							return true;
						case gbAtPark:
							Value = ActDome.AtPark;
							return true;
						case gbCanFindHome:
							Value = ActDome.CanFindHome;
							return true;
						case gbCanPark:
							Value = ActDome.CanPark;
							return true;
						case gbCanSetAltitude:
							Value = ActDome.CanSetAltitude;
							return true;
						case gbCanSetAzimuth:
							Value = ActDome.CanSetAzimuth;
							return true;
						case gbCanSetPark:
							Value = ActDome.CanSetPark;
							return true;
						case gbCanSetShutter:
							Value = ActDome.CanSetShutter;
							return true;
						case gbCanSlave:
							Value = ActDome.CanSlave;
							return true;
						case gbCanSyncAzimuth:
							Value = ActDome.CanSyncAzimuth;
							return true;
						case gbShutterStatus:
							// Only a fully open shutter reports true; closed, opening, closing and
							// error states all give false.
							Value = ActDome.ShutterStatus == ShutterState.shutterOpen;
							return true;
						case gbSlaved:
							Value = ActDome.Slaved;
							return true;
						case gbSlewing:
							Value = ActDome.Slewing;
							return true;
						// Reported as supported when Azimuth can be read.
						case gbSyncToHome:
							try	
							{
								_ = ActDome.Azimuth;
								Value = true;
								return true;
							}
							catch
							{
								Value = false;
								return true;
							}
						// Always reported as unsupported, whatever the driver says.
						case gbCanMoveAltitude:
						case gbCanMoveAzimuth:
							Value = false;
							return true;

						default:
							Value = false;
							return false;
					}
				}
				catch
				{
					Value = false;
					return false;
				}
			}
			Value = false;
			return false;
		}

		/// <summary>
		/// Value is used only by the slew and sync commands. Initialize, uninitialize and unknown
		/// indexes do nothing, and any driver exception is swallowed, so the caller gets no sign of
		/// failure.
		/// </summary>
		public static void DomeCommand(int Index, double Value)
		{
			if (ActDome != null)
			{
				try
				{
					switch(Index)
					{
						case ccFindHome:
							ActDome.FindHome();
							break;
						case ccPark:
							ActDome.Park();
							break;
						case ccSetPark:
							ActDome.SetPark();
							break;
						case ccOpenShutter:
							ActDome.OpenShutter();
							break;
						case ccCloseShutter:
							ActDome.CloseShutter();
							break;
						case ccSlewToAltitude:
							ActDome.SlewToAltitude(Value);
							break;
						case ccSlewToAzimuth:
							ActDome.SlewToAzimuth(Value);
							break;
						case ccSyncToAzimuth:
							ActDome.SyncToAzimuth(Value);
							break;
						case ccAbortSlew:
							ActDome.AbortSlew();
							break;
						case ccUninitialize:
						case ccInitialize:
						break;
					}
				}
				catch
				{
				}
			}
		}
	}
}
