/*
 * Exercises the Camera entry points against simulated ASCOM devices. Each test opens a driver by
 * name, drives the wrapper through the integer handle it returns, and checks both the return
 * values and the state of the simulated camera. Handles are slots that DeleteCameraDriver frees
 * for reuse, so every test deletes what it opens. Sim.Driver.Made and Sim.Driver.Unplugged are
 * static and shared by all test classes, which is why the assembly attribute turns off parallel
 * test runs.
 */
using System.Collections;
using System.Linq;
using System.Text;
using ascom_clr_cs;
using ASCOM.DeviceInterface;
using Xunit;
using Sim = ASCOM.DriverAccess;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs an action while the simulated devices of one kind are unplugged.</summary>
static class Unplug
{
	/// <summary>
	/// In these tests, an unplugged kind is one whose devices fail to connect or disconnect. The
	/// finally block always removes the kind again, so a failing assertion inside the action cannot
	/// leave later tests with unplugged devices.
	/// </summary>
	public static void While(string kind, System.Action action)
	{
		Sim.Driver.Unplugged.Add(kind);
		try { action(); }
		finally { Sim.Driver.Unplugged.Remove(kind); }
	}
}

public class CameraTests
{
	/// <summary>
	/// Asserts that the create succeeds and returns the handle. It also returns the newest
	/// simulated camera in Sim.Driver.Made, which is the one this create just built.
	/// </summary>
	static int Open(out Sim.Camera device)
	{
		Assert.True(Camera.CreateCameraDriver(new StringBuilder("ASCOM.Simulator.Camera"), out int h));
		device = Sim.Driver.Made.OfType<Sim.Camera>().Last();
		return h;
	}

	static string Text(StringBuilder s) => s.ToString();

	[Fact]
	public void ChooseCameraGivesTheDriverName()
	{
		Camera.ChooseCamera(out StringBuilder name);
		Assert.Equal("ASCOM.Simulator.Camera", Text(name));
	}

	[Fact]
	public void CreateConnectsAndDeleteFreesTheSlotForReuse()
	{
		int a = Open(out Sim.Camera first), b = Open(out _);
		Assert.NotEqual(a, b);
		Assert.True(first.Connected);
		// Cooling is switched on here so the delete below can be seen to turn the cooler off as
		// well as disconnect.
		Assert.True(Camera.SetTemperature(a, -5));
		Camera.DeleteCameraDriver(a);
		Assert.False(first.Connected);
		Assert.False(first.CoolerOn);
		// The freed slot is handed out again: the next create returns the same handle, bound to a
		// new device object.
		Assert.Equal(a, Open(out Sim.Camera again));
		Assert.NotSame(first, again);
		Camera.DeleteCameraDriver(a);
		Camera.DeleteCameraDriver(b);
	}

	[Fact]
	public void DeleteReleasesACameraWithoutCoolerControlOrThatCannotDisconnect()
	{
		int h = Open(out Sim.Camera c);
		// With cooler control turned off, and again while cameras are unplugged, delete still
		// leaves the device disconnected.
		c.CanSetCCDTemperature = false;
		Camera.DeleteCameraDriver(h);
		Assert.False(c.Connected);
		h = Open(out c);
		Unplug.While("Camera", () => Camera.DeleteCameraDriver(h));
		Assert.False(c.Connected);
	}

	[Theory]
	[InlineData("")]
	[InlineData("ASCOM.Other.Camera")]
	public void CreateFailsForAnEmptyOrUnknownDriver(string name)
	{
		Assert.False(Camera.CreateCameraDriver(new StringBuilder(name), out int h));
		// A failed create reports int.MaxValue as its handle rather than a usable slot.
		Assert.Equal(int.MaxValue, h);
	}

	[Fact]
	public void FixedAnswersNeedNoCamera()
	{
		// Handle 999 was never opened, yet these indices answer without a driver: flag 5 is false,
		// flag 1 is true, and integer 0 echoes the handle back. GetValue has no such fallback.
		Assert.True(Camera.GetBooleanParameter(999, 5, out bool fan));
		Assert.False(fan);
		Assert.True(Camera.GetBooleanParameter(999, 1, out bool subFrame));
		Assert.True(subFrame);
		Assert.True(Camera.GetIntegerParameter(999, 0, out int id));
		Assert.Equal(999, id);
		Assert.False(Camera.GetValue(999, 2, out _));
	}

	[Fact]
	public void FactsAndReadingsComeFromTheDriver()
	{
		int h = Open(out Sim.Camera c);
		int Int(int index) { Assert.True(Camera.GetIntegerParameter(h, index, out int v)); return v; }
		bool Bool(int index) { Assert.True(Camera.GetBooleanParameter(h, index, out bool v)); return v; }
		double Value(int index) { Assert.True(Camera.GetValue(h, index, out double v)); return v; }
		// Each integer index is paired with its expected value; for example, index 1 gives 8 and
		// index 2 gives 6 on the simulator.
		Assert.Equal(new[] { 8, 6, 5400, 5400, 2, 2, 1000, 2, 50 }, new[] { 1, 2, 3, 4, 5, 6, 9, 7, 16 }.Select(Int));
		Assert.Equal(new[] { true, true, true, true, false, true, true, true, false }, new[] { 0, 2, 3, 4, 10, 12, 13, 128, 132 }.Select(Bool));
		// Flag 131 follows the Bayer offset: it is true at the simulator default and false once
		// BayerOffsetX is 2.
		Assert.True(Bool(131));
		c.BayerOffsetX = 2;
		Assert.False(Bool(131));
		Assert.True(Camera.GetStringParameter(h, 0, out StringBuilder description));
		Assert.Equal("Simulated camera", Text(description));
		Assert.True(Camera.GetStringParameter(h, 3, out StringBuilder chip));
		Assert.Equal("Simulated 8x6, RGGB", Text(chip));
		// Disconnecting the device underneath the handle makes the description carry a
		// not-connected tag in front of the driver's own text.
		c.Connected = false;
		Assert.True(Camera.GetStringParameter(h, 0, out description));
		Assert.Equal("ASCOM [not connected] Simulated camera", Text(description));
		Assert.Equal(20, Value(0));
		// Setting a target turns the cooler on, while a target of -80 is refused.
		Assert.True(Camera.SetTemperature(h, -10));
		Assert.True(c.CoolerOn);
		Assert.Equal(new[] { -10, 20, 0.6 }, new[] { 0, 1, 11 }.Select(Value));
		Assert.False(Camera.SetTemperature(h, -80));
		Camera.DeleteCameraDriver(h);
	}

	[Fact]
	public void GainIsAnOffsetFromGainMinAndBinningFollowsAsymmetricSupport()
	{
		int h = Open(out Sim.Camera c);
		// The gain passed in is added to the device's minimum: 5 lands as 15 on the simulator, and
		// 51 is refused.
		Assert.True(Camera.SetGain(h, 5));
		Assert.Equal(15, c.Gain);
		Assert.False(Camera.SetGain(h, 51));
		// Without asymmetric support, a 2 by 1 request is applied as 2 by 2. Once support is on, 1
		// by 2 is kept as given, and 3 by 3 is still refused.
		Assert.True(Camera.SetBinning(h, 2, 1));
		Assert.Equal((2, 2), (c.BinX, c.BinY));
		c.CanAsymmetricBin = true;
		Assert.True(Camera.SetBinning(h, 1, 2));
		Assert.Equal((1, 2), (c.BinX, c.BinY));
		Assert.False(Camera.SetBinning(h, 3, 3));
		Camera.DeleteCameraDriver(h);
	}

	/// <summary>
	/// Reads the mode count from integer index 7 and names modes 0 through count - 1. It then
	/// checks that index count itself fails, so the count and the enumeration must stay in step.
	/// </summary>
	static string[] Modes(int h)
	{
		Assert.True(Camera.GetIntegerParameter(h, 7, out int count));
		var names = Enumerable.Range(0, count).Select(i => { Assert.True(Camera.EnumerateReadModes(h, i, out StringBuilder n)); return Text(n); }).ToArray();
		Assert.False(Camera.EnumerateReadModes(h, count, out _));
		return names;
	}

	[Fact]
	public void ReadModesAreNamedElseSlowAndFastInStepWithTheCount()
	{
		int h = Open(out Sim.Camera c);
		Assert.Equal(new[] { "Normal", "Low noise" }, Modes(h));
		Assert.True(Camera.SetReadMode(h, 1));
		Assert.Equal(1, c.ReadoutMode);
		Assert.False(Camera.SetReadMode(h, 2));
		// An empty list, and later a null one, falls back to Slow and Fast when fast readout is
		// possible. Mode 1 then sets FastReadout instead of ReadoutMode.
		c.ReadoutModes = new ArrayList();
		c.CanFastReadout = true;
		Assert.Equal(new[] { "Slow", "Fast" }, Modes(h));
		Assert.True(Camera.SetReadMode(h, 1));
		Assert.True(c.FastReadout);
		c.ReadoutModes = null;
		Assert.Equal(new[] { "Slow", "Fast" }, Modes(h));
		Assert.True(Camera.SetReadMode(h, 0));
		Assert.False(c.FastReadout);
		Camera.DeleteCameraDriver(h);
	}

	/// <summary>The host's buffer after GetImage, or null when GetImage fails.</summary>
	static unsafe ushort[] Download(int h, int pixels, int bufferLen)
	{
		var buffer = new ushort[pixels];
		// The array is pinned only for the call, so GetImage writes into it through a stable
		// pointer. bufferLen is passed separately, so a short length leaves the tail untouched.
		fixed (ushort* p = buffer)
			return Camera.GetImage(h, bufferLen, p) ? buffer : null;
	}

	[Fact]
	public void ExposureFlipsYAndTheImageComesBackInReversedRows()
	{
		int h = Open(out Sim.Camera c);
		Assert.True(Camera.SetBinning(h, 2, 2));
		Assert.True(Camera.StartImageExposure(h, 0.5, true, 1, 0, 2, 2));
		// Y is flipped against the binned height. At 2x2 the 6-row chip has 3 rows, so a 2-row
		// window at 0 starts at device row 3 - 0 - 2 = 1, while X passes through unchanged.
		Assert.Equal((1, 3 - 0 - 2), (c.StartX, c.StartY));
		Assert.True(Camera.ImageReady(h, out bool ready) && ready);
		// Rows come back bottom first (701, 702 before 601, 602). The length counts bytes: 8 fill
		// all four pixels, while 6 fill only three and leave the last at 0.
		Assert.Equal(new ushort[] { 701, 702, 601, 602 }, Download(h, 4, 8));
		Assert.Equal(new ushort[] { 701, 702, 601, 0 }, Download(h, 4, 6));
		// A window 5 wide at bin 2 is wider than the 4 binned columns and is refused.
		Assert.False(Camera.StartImageExposure(h, 0.5, true, 0, 0, 5, 1));
		Camera.DeleteCameraDriver(h);
	}

	[Fact]
	public void AbortWithDownloadKeepsTheImageWithoutDropsIt()
	{
		int h = Open(out Sim.Camera c);
		Assert.True(Camera.StartImageExposure(h, 1, false, 0, 0, 1, 1));
		// Aborting with download keeps the image for GetImage. Aborting without download drops it,
		// so ImageReady reports false and GetImage fails.
		Assert.True(Camera.AbortExposure(h, true));
		Assert.Equal(new ushort[] { 500 }, Download(h, 1, 2));
		Assert.True(Camera.AbortExposure(h, false));
		Assert.True(Camera.ImageReady(h, out bool ready) && !ready);
		Assert.Null(Download(h, 1, 2));
		// With neither stop nor abort supported, both kinds of abort fail.
		c.CanStopExposure = c.CanAbortExposure = false;
		Assert.False(Camera.AbortExposure(h, true));
		Assert.False(Camera.AbortExposure(h, false));
		Camera.DeleteCameraDriver(h);
	}

	[Fact]
	public void SetupDialogDisconnectsAndReconnects()
	{
		int h = Open(out Sim.Camera c);
		// The dialog leaves the device connected again afterwards.
		Assert.True(Camera.DoSetupDialog(h));
		Assert.True(c.Connected);
		Camera.DeleteCameraDriver(h);
	}

	[Fact]
	public void MoveTelescopeGuidesBySign()
	{
		int h = Open(out Sim.Camera c);
		// The sign picks the direction and the magnitude the duration: +x is East, -y South, -x
		// West and +y North. The zero call succeeds but records no pulse.
		Assert.True(Camera.MoveTelescope(h, 100, -50));
		Assert.True(Camera.MoveTelescope(h, -30, 40));
		Assert.True(Camera.MoveTelescope(h, 0, 0));
		Assert.Equal(new[] { (GuideDirections.guideEast, 100), (GuideDirections.guideSouth, 50), (GuideDirections.guideWest, 30), (GuideDirections.guideNorth, 40) }, c.Pulses);
		c.CanPulseGuide = false;
		Assert.False(Camera.MoveTelescope(h, 10, 0));
		Camera.DeleteCameraDriver(h);
	}
}
