/*
 * Exposes ASCOM cameras through static methods keyed by an integer handle, so a caller can drive
 * several cameras without holding object references. CreateCameraDriver stores a driver in the
 * Cameras list and returns its index as the handle; the other methods look the driver up by that
 * index, and DeleteCameraDriver disposes it and nulls the slot for reuse. The parameter getters
 * map numeric indexes onto driver properties or fixed answers, returning false for an unknown
 * index or a driver that throws. An exposure runs as StartImageExposure, then polling ImageReady,
 * then GetImage, with rows flipped vertically both in the subframe origin and in the copied
 * pixels.
 */
using System;
using System.Collections;
using System.Text;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.DriverAccess;

namespace ascom_clr_cs
{
	public class Camera
	{
		/// <summary>
		/// Slot list where a handle is the index; a null entry is a freed slot that
		/// CreateCameraDriver fills before growing the list, so handles stay small and stable while
		/// other cameras are open.
		/// </summary>
		private static ArrayList Cameras = new ArrayList(8);

		/// <summary>
		/// Indexes accepted by GetBooleanParameter; the color-sensor group starts at 128 so it
		/// stays apart from the general flags.
		/// </summary>
		private const int gbpConnected = 0;
		private const int gbpSubFrame = 1;
		private const int gbpReadModes = 2;
		private const int gbpShutter = 3;
		private const int gbpCooler = 4;
		private const int gbpFan = 5;
		private const int gbpFilters = 6;
		private const int gbpGuide = 7;
		private const int gbpWindowHeating = 8;
		private const int gbpPreflash = 9;
		private const int gbpAsymmetricBinning = 10;
		private const int gbpMicrometerFilterOffsets = 11;
		private const int gbpPowerUtilization = 12;
		private const int gbpGain = 13;

		//----------------- Color Sensor
		private const int gbpRGB = 128;
		private const int gbpCMY = 129;
		private const int gbpCMYG = 130;
		private const int gbpDebayerXOdd = 131;
		private const int gbpDebayerYOdd = 132;
		private const int gbpInterlaced = 133;

		/// <summary>
		/// Indexes accepted by GetIntegerParameter; firmware, driver and flash versions occupy 128
		/// and up.
		/// </summary>
		private const int gipCameraId = 0;
		private const int gipChipW = 1;
		private const int gipChipD = 2;
		private const int gipPixelW = 3;
		private const int gipPixelD = 4;
		private const int gipMaxBinningX = 5;
		private const int gipMaxBinningY = 6;
		private const int gipReadModes = 7;
		private const int gipFilters = 8;
		private const int gipMinimalExposure = 9;
		private const int gipMaximalExposure = 10;
		private const int gipMaximalMoveTime = 11;
		private const int gipDefaultReadMode = 12;
		private const int gipPreviewReadMode = 13;
		private const int gipMaxWindowHeating = 14;
		private const int gipMaxFan = 15;
		private const int gipMaxGain = 16;

		//----------------- Firmware
		private const int gipFirmwareMajor = 128;
		private const int gipFirmwareMinor = 129;
		private const int gipFirmwareBuild = 130;

		//----------------- Driver
		private const int gipDriverMajor = 131;
		private const int gipDriverMinor = 132;
		private const int gipDriverBuild = 133;

		//----------------- Flash
		private const int gipFlashMajor = 134;
		private const int gipFlashMinor = 135;
		private const int gipFlashBuild = 136;

		/// <summary>
		/// Indexes accepted by GetStringParameter.
		/// </summary>
		private const int gspCameraDescription = 0;
		private const int gspManufacturer = 1;
		private const int gspCameraSerial = 2;
		private const int gspChipDescription = 3;

		/// <summary>
		/// Indexes accepted by GetValue; the gaps between groups are part of the numbering the
		/// callers use.
		/// </summary>
		private const int gvChipTemperature = 0;
		private const int gvHotTemperature = 1;
		private const int gvCameraTemperature = 2;
		private const int gvEnvironmentTemperature = 3;
		private const int gvSupplyVoltage = 10;
		private const int gvPowerUtilization = 11;
		private const int gvADCGain = 20;

		private static ASCOM.DriverAccess.Camera GetCameraFromHandle(int CameraHandle)
		{
			return (ASCOM.DriverAccess.Camera)Cameras[CameraHandle];
		}

		/// <summary>
		/// Returns true when the index was answered and puts the answer in Value, false for an
		/// unknown index or a driver that throws. The first switch gives fixed answers without
		/// touching the driver; the second reads driver capabilities.
		/// </summary>
		public static bool GetBooleanParameter(int CameraHandle, int Index, out bool Value)
		{
			switch (Index)
			{
				case gbpFan:
				case gbpFilters:
				case gbpWindowHeating:
				case gbpPreflash:
				case gbpCMY:
				case gbpCMYG:
				case gbpInterlaced:
				Value = false;
				return true;

				case gbpSubFrame:
					Value = true;
					return true;
			}
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(CameraHandle);
			try
			{
				switch (Index)
				{
					case gbpConnected:
						Value = c.Connected;
						return true;

					case gbpCooler:
						Value = c.CanSetCCDTemperature;
						return true;

					// True when the driver lists named readout modes or supports fast readout,
					// matching the modes that EnumerateReadModes and SetReadMode offer. A driver
					// that throws on ReadoutModes counts as having none.
					case gbpReadModes:
						int m;
						try { m = c.ReadoutModes.Count; }
						catch { m = 0; }
						if (m > 0)
							Value = true;
						else if (c.CanFastReadout)
							Value = true;
						else
							Value = false;
						return true;

					case gbpShutter:
						Value = c.HasShutter;
						return true;

					// Only an RGGB sensor reports true; other Bayer patterns and monochrome give
					// false.
					case gbpRGB:
						Value = (SensorType.RGGB == c.SensorType);
						return true;

					// Odd Bayer offsets shift the debayer pattern by one pixel, e.g. BayerOffsetX
					// 1 gives true and 2 gives false.
					case gbpDebayerXOdd:
						Value = c.BayerOffsetX % 2 != 0;
						return true;

					case gbpDebayerYOdd:
						Value = c.BayerOffsetY % 2 != 0;
						return true;

					case gbpGuide:
						Value = c.CanPulseGuide;
						return true;

					case gbpAsymmetricBinning:
						Value = c.CanAsymmetricBin;
						return true;

					case gbpPowerUtilization:
						Value = c.CanGetCoolerPower;
						return true;

					// Gain counts as supported only if all three gain properties can be read; any
					// throw gives false while the index still counts as answered.
					case gbpGain:
						try
						{
							_ = c.GainMin; _ = c.GainMax;
							_ = c.Gain;
							Value = true;
						}
						catch
						{
							Value = false;
						}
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

		/// <summary>
		/// Same return convention as GetBooleanParameter; the camera id is the handle itself and
		/// the filter count is always 0.
		/// </summary>
		public static bool GetIntegerParameter(int CameraHandle, int Index, out int Value)
		{
			int m;

			switch (Index)
			{
				case gipCameraId:
					Value = CameraHandle;
					return true;

				case gipFilters:
					Value = 0;
					return true;
			}
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(CameraHandle);
			try
			{
				switch (Index)
				{
					case gipChipW:
						Value = c.CameraXSize;
						return true;

					case gipChipD:
						Value = c.CameraYSize;
						return true;

					// PixelSizeX is in micrometres, so this truncates to thousandths: 5.4 becomes
					// 5400.
					case gipPixelW:
						Value = (int)(c.PixelSizeX * 1000);
						return true;

					case gipPixelD:
						Value = (int)(c.PixelSizeY * 1000);
						return true;

					case gipMaxBinningX:
						Value = c.MaxBinX;
						return true;

					case gipMaxBinningY:
						Value = c.MaxBinY;
						return true;

					// ExposureMin is in seconds, converted to microseconds and truncated: 0.001
					// becomes 1000.
					case gipMinimalExposure:
						Value = (int)(c.ExposureMin * 1000 * 1000);
						return true;

					// Count matches EnumerateReadModes: the named list length, else 2 for Slow and
					// Fast, else a single default mode.
					case gipReadModes:
						try { m = c.ReadoutModes.Count; }
						catch { m = 0; }
						if (m > 0)
							Value = c.ReadoutModes.Count;
						else if (c.CanFastReadout)
							Value = 2;
						else
							Value = 1;
						return true;

					case gipFirmwareMajor:
					case gipFirmwareMinor:
					case gipFirmwareBuild:
					case gipDriverMajor:
					case gipDriverMinor:
					case gipDriverBuild:
					case gipFlashMajor:
					case gipFlashMinor:
					case gipFlashBuild:
						Value = 0;
						return true;

					// Gain is reported as a zero-based range; SetGain adds GainMin back, e.g.
					// GainMin 10 and GainMax 50 give 40.
					case gipMaxGain:
						Value = c.GainMax - c.GainMin;
						return true;

					default:
						Value = 0;
						return false;
				}
			}
			catch
			{
				Value = 0;
				return false;
			}
		}

		/// <summary>
		/// A disconnected camera's description is prefixed with "ASCOM [not connected]", and if
		/// Description throws then only the prefix is returned. Manufacturer and serial are empty
		/// but count as answered.
		/// </summary>
		public static bool GetStringParameter(int CameraHandle, int Index, out StringBuilder Value)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(CameraHandle);
			try
			{
				switch (Index)
				{
					case gspCameraDescription:
						if (!c.Connected)
						{
							try { Value = new StringBuilder("ASCOM [not connected] " + c.Description); }
							catch { Value = new StringBuilder("ASCOM [not connected]"); }
						}
						else
							Value = new StringBuilder(c.Description);
						return true;

					case gspManufacturer:
						Value = new StringBuilder("");
						return true;

					case gspCameraSerial:
						Value = new StringBuilder("");
						return true;

					case gspChipDescription:
						// SensorType is appended by its enum name.
						Value = new StringBuilder(c.SensorName + ", " + c.SensorType);
						return true;

					default:
						Value = new StringBuilder("");
						return false;
				}
			}
			catch
			{
				Value = new StringBuilder("");
				return false;
			}
		}

		/// <summary>
		/// Indexes with no ASCOM counterpart return false before the driver is looked up.
		/// </summary>
		public static bool GetValue(int CameraHandle, int Index, out double Value)
		{
			switch (Index)
			{
				case gvCameraTemperature:
				case gvEnvironmentTemperature:
				case gvSupplyVoltage:
				case gvADCGain:
					Value = 0;
					return false;
			}
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(CameraHandle);
			try
			{
				switch (Index)
				{
					case gvChipTemperature:
						Value = c.CCDTemperature;
						return true;
					case gvPowerUtilization:
						// CoolerPower is a percentage, scaled to a fraction: 75 becomes 0.75.
						Value = c.CoolerPower / 100;
						return true;
					case gvHotTemperature:
						Value = c.HeatSinkTemperature;
						return true;
					default:
						Value = 0;
						return false;
				}
			}
			catch
			{
				Value = 0;
				return false;
			}
		}

		/// <summary>
		/// g is an offset from GainMin, the inverse of gipMaxGain: with GainMin 10, g 5 sets Gain
		/// to 15.
		/// </summary>
		public static bool SetGain(int DriverHandle, int g)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				c.Gain = (short)(c.GainMin + g);

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Without asymmetric binning, x is used for both axes, so a request of 2 by 3 becomes 2 by
		/// 2.
		/// </summary>
		public static bool SetBinning(int DriverHandle, int x, int y)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				if (c.CanAsymmetricBin)
				{
					c.BinX = (short)x;
					c.BinY = (short)y;
				}
				else
				{
					c.BinX = (short)x;
					c.BinY = (short)x;
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		public static bool SetTemperature(int DriverHandle, double Temp)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				// The cooler is switched on before the target is set, so a single call starts
				// regulation.
				c.CoolerOn = true;
				c.SetCCDTemperature = Temp;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Index 0 and up walks the named modes; without them but with fast readout, index 0 is
		/// "Slow" and 1 is "Fast". A camera with neither returns false for every index.
		/// </summary>
		public static bool EnumerateReadModes(int DriverHandle, int Index, out StringBuilder Name)
		{
			Name = new StringBuilder("");
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			int m;
			try { m = c.ReadoutModes.Count; }
			catch { m = 0; }
			try
			{
				if (m > 0)
				{
					if (Index < m)
					{
						Name = new StringBuilder((string)c.ReadoutModes[Index]);
						return true;
					}
				}
				else if (c.CanFastReadout)
				{
					switch (Index)
					{
						case 0:
							Name = new StringBuilder("Slow");
							return true;
						case 1:
							Name = new StringBuilder("Fast");
							return true;
						default:
							return false;
					}
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Index follows the same numbering as EnumerateReadModes; with fast readout, any index
		/// above 0 selects fast.
		/// </summary>
		public static bool SetReadMode(int DriverHandle, int Index)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			int m;
			try
			{
				if (!c.Connected)
					return false;

				// As in EnumerateReadModes, a driver that throws on ReadoutModes has no named modes.
				int n;
				try { n = c.ReadoutModes.Count; }
				catch { n = 0; }
				if (n > 0)
				{
					m = (short)Index;
					if ((m >= 0) && (m < n))
					{
						c.ReadoutMode = (short)m;
						return true;
					}
				}
				else if (c.CanFastReadout)
				{
					c.FastReadout = Index > 0;
					return true;
				}
			}
			catch
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// The caller's y is counted from the opposite edge, so it is mirrored within the binned
		/// height: CameraYSize 1000, BinY 2, y 10, d 100 give StartY 500 - 10 - 100 = 390.
		/// </summary>
		public static bool StartImageExposure(int DriverHandle, double ExpTime, bool UseShutter, int x, int y, int w, int d)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				y = c.CameraYSize / c.BinY - y - d;
				c.StartX = x;
				c.StartY = y;
				c.NumX = w;
				c.NumY = d;
				c.StartExposure(ExpTime, UseShutter);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Download true stops the exposure so the image can still be read; false aborts it and
		/// discards the image. Either returns false when the driver lacks that capability.
		/// </summary>
		public static bool AbortExposure(int DriverHandle, bool Download)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				if (Download)
				{
					if (c.CanStopExposure)
					{
						c.StopExposure();
						return true;
					}
					else
						return false;
				}
				else
				{
					if (c.CanAbortExposure)
					{
						c.AbortExposure();
						return true;
					}
					else
						return false;
				}
			}
			catch
			{
				return false;
			}
		}

		public static bool ImageReady(int DriverHandle, out bool Ready)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				Ready = c.ImageReady;
				return true;
			}
			catch
			{
				Ready = false;
				return false;
			}
		}
		/// <summary>
		/// Copies ImageArray, indexed as [x, y], into the caller's 16-bit buffer. wr counts bytes,
		/// two per pixel, so the copy ends once BufferLen bytes are filled even mid-row. Rows are
		/// taken from the last one back to the first, mirroring the y flip in StartImageExposure.
		/// </summary>
		unsafe public static bool GetImage(int DriverHandle, int BufferLen, UInt16* pBufferAdr)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				Array m = (System.Array)c.ImageArray;
				Int32 w = m.GetLength(0), h, i, j;
				int wr = 0;

				if (w <= 0)
					return false;
				if ((h = m.GetLength(1)) <= 0)
					return false;

				for (j = 0; (j < h) && (wr < BufferLen); j++)
				{
					for (i = 0; (i < w) && (wr < BufferLen); i++, wr += 2)
					{
						*pBufferAdr = (UInt16)Convert.ToInt32(m.GetValue(i, h - j - 1));
						pBufferAdr++;
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The chosen name is meant for CreateCameraDriver, which rejects an empty one.
		/// </summary>
		public static void ChooseCamera(out StringBuilder DriverName)
		{
			DriverName = new StringBuilder(ASCOM.DriverAccess.Camera.Choose(""));
		}

		/// <summary>
		/// Fills the first null slot, or appends when none is free, and returns the slot index as
		/// the handle. An empty name or a constructor that throws gives int.MaxValue and false. A
		/// failed connect is ignored, so the camera is still stored and true returned;
		/// DoSetupDialog connects again later.
		/// </summary>
		public static bool CreateCameraDriver(StringBuilder DriverName, out int DriverHandle)
		{
			string n = DriverName.ToString();

			if (n.Length == 0)
			{
				DriverHandle = int.MaxValue;
				return false;
			}

			for (DriverHandle = 0; (DriverHandle < Cameras.Count) && (Cameras[DriverHandle] != null); DriverHandle++)
				;

			ASCOM.DriverAccess.Camera c;
			if (DriverHandle < Cameras.Count)
			{
				try { c = new ASCOM.DriverAccess.Camera(n); }
				catch { DriverHandle = int.MaxValue; return false; }
				Cameras[DriverHandle] = c;
			}
			else
			{
				try { c = new ASCOM.DriverAccess.Camera(n); }
				catch { DriverHandle = int.MaxValue; return false; }
				Cameras.Insert(DriverHandle, c);
			}
			try { c.Connected = true;}
			catch
			{
			}

			return (null != Cameras[DriverHandle]);
		}

		public static void DeleteCameraDriver(int DriverHandle)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				// The cooler is switched off before disconnecting. A camera without cooler control,
				// or one that can't disconnect, is still disposed, and any failure is swallowed so
				// the slot is still freed.
				try { c.CoolerOn = false; }
				catch { }
				try { if (c.Connected) c.Connected = false; }
				catch { }
				c.Dispose();
			}
			catch
			{
			}

			Cameras[DriverHandle] = null;
		}

		/// <summary>
		/// The camera is disconnected while its setup dialog is open, then reconnected; a failed
		/// reconnect still returns true.
		/// </summary>
		public static bool DoSetupDialog(int DriverHandle)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				if (c.Connected)
					c.Connected = false;

				c.SetupDialog();

				try { c.Connected = true; }
				catch  { }

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Positive durations pulse east or north, negative ones west or south with the sign
		/// dropped, and zero skips that axis: RA -300 sends a 300 ms west pulse.
		/// </summary>
		public static bool MoveTelescope(int DriverHandle, int RADurationMs, int DecDurationMs)
		{
			ASCOM.DriverAccess.Camera c = GetCameraFromHandle(DriverHandle);
			try
			{
				if (RADurationMs > 0)
					c.PulseGuide(GuideDirections.guideEast, RADurationMs);
				if (RADurationMs < 0)
					c.PulseGuide(GuideDirections.guideWest, -1 * RADurationMs);
				if (DecDurationMs > 0)
					c.PulseGuide(GuideDirections.guideNorth, DecDurationMs);
				if (DecDurationMs < 0)
					c.PulseGuide(GuideDirections.guideSouth, -1 * DecDurationMs);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
