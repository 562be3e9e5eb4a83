// Stand-in for the ASCOM Platform: a simulated camera with a small sensor. An exposure ends at once;
// each pixel's value is computed from its binned chip position and, with the shutter open, the
// exposure time.
using System;
using System.Collections;
using System.Collections.Generic;
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
	public class Camera : Driver
	{
		private short gain = 10, binX = 1, binY = 1, readoutMode;
		private bool fastReadout, coolerOn;
		private double setpoint;
		private int[,] image;
		private ArrayList readoutModes = new ArrayList { "Normal", "Low noise" };

		public Camera(string progId) : base(progId, "Camera") { }

		public static string Choose(string id) { return Installed("Camera"); }

		// The simulator's setup.
		public int CameraXSize { get; set; } = 8;
		public int CameraYSize { get; set; } = 6;
		public double PixelSizeX { get; set; } = 5.4;
		public double PixelSizeY { get; set; } = 5.4;
		public short MaxBinX { get; set; } = 2;
		public short MaxBinY { get; set; } = 2;
		public double ExposureMin { get; set; } = 0.001;
		public SensorType SensorType { get; set; } = SensorType.RGGB;
		public short BayerOffsetX { get; set; } = 1;
		public short BayerOffsetY { get; set; } = 0;
		public short GainMin { get; set; } = 10;
		public short GainMax { get; set; } = 60;
		/// <summary>Null: the driver has no named read modes, and reading them throws.</summary>
		public ArrayList ReadoutModes
		{
			get { return readoutModes ?? throw new NotSupportedException("ReadoutModes"); }
			set { readoutModes = value; }
		}
		public bool CanFastReadout { get; set; }
		public bool CanAsymmetricBin { get; set; }
		public bool CanStopExposure { get; set; } = true;
		public bool CanAbortExposure { get; set; } = true;
		public bool CanPulseGuide { get; set; } = true;
		public bool CanSetCCDTemperature { get; set; } = true;
		public bool CanGetCoolerPower { get; set; } = true;
		public bool HasShutter { get; set; } = true;
		public double HeatSinkTemperature { get; set; } = 20;

		public string SensorName { get { return "Simulated " + CameraXSize + "x" + CameraYSize; } }

		public short Gain
		{
			get { return gain; }
			set { Check(value >= GainMin && value <= GainMax, "Gain"); gain = value; }
		}

		public short BinX
		{
			get { return binX; }
			set { Check(value >= 1 && value <= MaxBinX, "BinX"); binX = value; }
		}

		public short BinY
		{
			get { return binY; }
			set { Check(value >= 1 && value <= MaxBinY, "BinY"); binY = value; }
		}

		public short ReadoutMode
		{
			get { return readoutMode; }
			set { Check(value >= 0 && value < ReadoutModes.Count, "ReadoutMode"); readoutMode = value; }
		}

		public bool FastReadout
		{
			get { return fastReadout; }
			set { if (!CanFastReadout) throw new NotSupportedException("FastReadout"); fastReadout = value; }
		}

		/// <summary>A camera that can't set its temperature has no cooler to switch.</summary>
		public bool CoolerOn
		{
			get { return coolerOn; }
			set { if (!CanSetCCDTemperature) throw new NotSupportedException("CoolerOn"); coolerOn = value; }
		}

		public double SetCCDTemperature
		{
			get { return setpoint; }
			set { Check(value >= -50 && value <= 50, "SetCCDTemperature"); setpoint = value; }
		}

		/// <summary>The chip follows the setpoint while the cooler is on, else the heat sink.</summary>
		public double CCDTemperature { get { return CoolerOn ? setpoint : HeatSinkTemperature; } }

		/// <summary>Percent: two for each degree below the heat sink.</summary>
		public double CoolerPower { get { return CoolerOn ? Math.Clamp((HeatSinkTemperature - setpoint) * 2, 0, 100) : 0; } }

		public int StartX { get; set; }
		public int StartY { get; set; }
		public int NumX { get; set; }
		public int NumY { get; set; }

		public void StartExposure(double duration, bool light)
		{
			Check(duration >= ExposureMin, "Duration");
			Check(CanAsymmetricBin || binX == binY, "BinY");
			Check(StartX >= 0 && NumX >= 1 && StartX + NumX <= CameraXSize / binX, "NumX");
			Check(StartY >= 0 && NumY >= 1 && StartY + NumY <= CameraYSize / binY, "NumY");
			image = new int[NumX, NumY];
			for (int x = 0; x < NumX; x++)
				for (int y = 0; y < NumY; y++)
					image[x, y] = 100 * (StartY + y) + StartX + x + (light ? (int)(duration * 1000) : 0);
		}

		public bool ImageReady { get { return image != null; } }

		public object ImageArray
		{
			get { return image ?? throw new InvalidOperationException("no image"); }
		}

		/// <summary>Ends the exposure early and keeps the image.</summary>
		public void StopExposure()
		{
			if (!CanStopExposure) throw new NotSupportedException("StopExposure");
		}

		/// <summary>Ends the exposure and drops the image.</summary>
		public void AbortExposure()
		{
			if (!CanAbortExposure) throw new NotSupportedException("AbortExposure");
			image = null;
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
