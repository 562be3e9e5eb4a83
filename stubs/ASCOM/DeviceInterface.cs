// Stand-in for the ASCOM Platform: the enums and interfaces of ASCOM.DeviceInterface that the bridge names.
using System.Collections;

namespace ASCOM.DeviceInterface
{
	public enum SensorType { Monochrome, RGGB }

	public enum GuideDirections { guideNorth, guideSouth, guideEast, guideWest }

	public enum ShutterState { shutterOpen, shutterClosed }

	public enum TelescopeAxes { axisPrimary, axisSecondary }

	public enum AlignmentModes { algAltAz, algPolar, algGermanPolar }

	public enum DriveRates { driveSidereal, driveLunar, driveSolar, driveKing }

	public enum PierSide { pierUnknown, pierEast, pierWest }

	/// <summary>One range of rates, in degrees per second, that an axis can move at.</summary>
	public interface IRate
	{
		double Minimum { get; }
		double Maximum { get; }
	}

	/// <summary>The ranges of rates of one axis.</summary>
	public interface IAxisRates : IEnumerable
	{
		int Count { get; }
	}
}
