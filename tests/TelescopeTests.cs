/*
 * Tests the bridge's static Telescope calls against the simulated mount, checking the replies both
 * through the bridge and on the simulator object. xUnit builds a new instance for each test, so
 * the constructor first deletes any open driver. Open then creates one, optionally under temporary
 * axis ranges, and returns the newest simulator. Angles pass through the bridge in radians, while
 * the simulator holds hours and degrees.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using ascom_clr_cs;
using ASCOM.DeviceInterface;
using Xunit;
using Sim = ASCOM.DriverAccess;

public class TelescopeTests
{
	public TelescopeTests() { Telescope.DeleteTeleDriver(); }

	static Sim.Telescope Open(params Sim.AxisRate[] ranges)
	{
		// Ranges is static, so the finally block puts back the old ranges. Speeds() run after Open
		// still shows the changed ranges, so the bridge takes its speed list while it creates the
		// driver.
		var saved = Sim.Telescope.Ranges;
		if (ranges.Length > 0)
			Sim.Telescope.Ranges = ranges;
		try { Assert.Equal(1, Telescope.CreateTeleDriver(new StringBuilder("ASCOM.Simulator.Telescope"))); }
		finally { Sim.Telescope.Ranges = saved; }
		return Sim.Driver.Made.OfType<Sim.Telescope>().Last();
	}

	static string[] Speeds()
	{
		// Tries indexes 0 to 12 and stops at the first one refused, so at most 13 names can be
		// seen.
		var names = Enumerable.Range(0, 13).Select(i => Telescope.EnumerateSpeed(i, out StringBuilder n) == 1 ? n.ToString() : null);
		return names.TakeWhile(n => n != null).ToArray();
	}

	static int Int(int index) { Assert.True(Telescope.TeleGetIntegerParameter(index, out int v)); return v; }

	static double Value(int index) { Assert.True(Telescope.TeleGetValue(index, out double v)); return v; }

	static bool Bool(int index) { Assert.True(Telescope.TeleGetBooleanParameter(index, out bool v)); return v; }

	static ushort Card(uint command, uint value = 0) => Telescope.CommandCard(command, value);

	[Fact]
	public void ChooseOpenReplaceAndClose()
	{
		Telescope.ChoseTele(out StringBuilder name);
		Assert.Equal("ASCOM.Simulator.Telescope", name.ToString());
		var first = Open();
		Assert.Equal(new[] { "Speed 1 (0.00)", "Speed 2 (1.00)", "Speed 3 (2.00)", "Speed 4 (3.00)", "Speed 5 (4.00)", "Speed 6 (5.00)" }, Speeds());
		Assert.Equal(0, Telescope.EnumerateSpeed(-1, out _));
		var second = Open();
		Assert.False(first.Connected);
		Assert.True(second.Connected);
		Telescope.DeleteTeleDriver();
		Assert.False(second.Connected);
		Assert.Equal(0, Telescope.CreateTeleDriver(new StringBuilder("ASCOM.Other.Telescope")));
	}

	[Fact]
	public void SpeedsFromTwoRangesOrMidpointsOfOtherRanges()
	{
		// Two ranges give 12 names. Index 5 ends the first range at 1.00, and indexes 6, 7 and 11
		// read 2.00, 3.00 and 7.00 from the second.
		Open(new Sim.AxisRate(0, 1), new Sim.AxisRate(2, 7));
		string[] speeds = Speeds();
		Assert.Equal(12, speeds.Length);
		Assert.Equal(new[] { "Speed 6 (1.00)", "Speed 7 (2.00)", "Speed 8 (3.00)", "Speed 12 (7.00)" }, speeds.Where((s, i) => i is 5 or 6 or 7 or 11));
		// With three ranges, each range gives its midpoint: (1+3)/2 = 2, (4+4)/2 = 4 and (5+8)/2 =
		// 6.5.
		Open(new Sim.AxisRate(1, 3), new Sim.AxisRate(4, 4), new Sim.AxisRate(5, 8));
		Assert.Equal(new[] { "Speed 1 (2.00)", "Speed 2 (4.00)", "Speed 3 (6.50)" }, Speeds());
		Open(new Sim.AxisRate(4, 4));
		Assert.Equal(new[] { "Speed 1 (4.00)" }, Speeds());
	}

	[Fact]
	public void StateAndCapabilities()
	{
		Open().AlignmentMode = AlignmentModes.algPolar;
		Assert.Equal(new[] { true, false, false, true, true, false, false }, new[] { 0, 1, 2, 3, 4, 9, 13 }.Select(Bool));
		Assert.Equal(new[] { 2, int.MaxValue, 0, 0, 1, 0 }, new[] { 0, 1, 128, 1001, 1100, 1003 }.Select(Int));
		Assert.True(Telescope.TeleGetStringParameter(0, out StringBuilder description));
		Assert.Equal("Telescope simulator", description.ToString());
		// With no driver open, the description falls back to fixed text, while the calls below
		// fail with false or 0.
		Telescope.DeleteTeleDriver();
		Assert.True(Telescope.TeleGetStringParameter(0, out description));
		Assert.Equal("ASCOM telescope", description.ToString());
		Assert.Equal(int.MaxValue, Int(1));
		Assert.False(Telescope.TeleGetIntegerParameter(0, out _));
		Assert.False(Telescope.TeleGetBooleanParameter(0, out _));
		Assert.Equal(0, Telescope.GetState(out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _));
		Assert.Equal(0, Card(1));
		Assert.Equal(0, Telescope.CommandReal(1, 0, 0));
		Assert.Equal(0, Telescope.EnumerateSpeed(0, out _));
	}

	[Fact]
	public void GoToAndSynchronizeInRadians()
	{
		var t = Open();
		Assert.Equal(1, Card(1));
		// π/2 and −π/6 radians are 6 hours and −30 degrees; the declination is rounded because the
		// conversion leaves a tiny error.
		Assert.Equal(1, Telescope.CommandReal(1, Math.PI / 2, -Math.PI / 6));
		Assert.Equal(1, Card(7));
		Assert.Equal((6, -30), (t.RightAscension, Math.Round(t.Declination, 9)));
		Assert.Equal(1, Telescope.CommandReal(1, Math.PI, Math.PI / 4));
		// The goto runs from 6 h, −30° to 12 h, 45°. The larger move is 6 h × 15 = 90°, so at 90°
		// a second the stub arrives after about one second, well inside the 5 s wait.
		Assert.Equal(1, Card(6));
		Assert.True(Bool(13));
		var clock = Stopwatch.StartNew();
		while (Bool(13) && clock.ElapsedMilliseconds < 5000) ;
		Assert.Equal(0, Int(1006));
		Assert.Equal((Math.PI, Math.PI / 4), (Value(1004), Value(1005)));
		Assert.Equal(1, Telescope.GetState(out double ra, out double dec, out _, out _, out _, out _, out long st, out _, out _, out _, out _));
		Assert.Equal((Math.PI, Math.PI / 4), (ra, dec));
		Assert.InRange(DateTime.FromFileTimeUtc(st), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
	}

	[Fact]
	public void MovesByHandAtTheChosenSpeedAndStops()
	{
		var t = Open();
		Assert.Equal(1, Card(3, 2));
		// Directions 1 and 2 move the secondary axis, and 3 and 4 the primary, with opposite
		// signs; the same direction code then stops that axis.
		foreach (var (direction, axis, rate) in new[] { (1u, 1, 2.0), (2u, 1, -2.0), (3u, 0, 2.0), (4u, 0, -2.0) })
		{
			Assert.Equal(1, Card(4, direction));
			Assert.Equal(rate, t.MoveRates[axis]);
			Assert.Equal(1, Card(5, direction));
			Assert.Equal(0, t.MoveRates[axis]);
		}
		Assert.Equal(1, Card(3, 6));
		Assert.Equal(0, Card(4, 1));
		// Sync to 0 h, then start a goto to 12 h. That is 180° at 90° a second, about two seconds,
		// so the goto is still under way when Card(5, 5) stops it, and the mount stays at 0.
		Telescope.CommandReal(1, 0, 0);
		Card(7);
		Telescope.CommandReal(1, Math.PI, 0);
		Card(6);
		Assert.Equal(1, Card(5, 5));
		Assert.False(Bool(13));
		Assert.Equal(0, t.RightAscension);
	}

	[Fact]
	public void PulseGuideBySignOnBothAxes()
	{
		var t = Open();
		// The sign of each value picks the direction on its axis: +100 east, −50.7 south for 50
		// with the fraction dropped, −30 west, and 0 still gives a south pulse of 0.
		Assert.Equal(1, Telescope.CommandReal(7, 100, -50.7));
		Assert.Equal(1, Telescope.CommandReal(7, -30, 0));
		Assert.Equal(new[] { (GuideDirections.guideEast, 100), (GuideDirections.guideSouth, 50), (GuideDirections.guideWest, 30), (GuideDirections.guideSouth, 0) }, t.Pulses);
	}

	[Fact]
	public void MountSettings()
	{
		var t = Open();
		double jd = 2461388.25;
		Assert.Equal(1, Telescope.CommandReal(2, jd, 0));
		Int(1005);
		Assert.Equal(jd, Value(1003), 4);
		Assert.Equal(1, Telescope.CommandReal(3, -Math.PI / 4, Math.PI / 3));
		Int(1004);
		Assert.Equal((-45, 60), (Math.Round(t.SiteLongitude, 9), Math.Round(t.SiteLatitude, 9)));
		Assert.Equal((-Math.PI / 4, Math.PI / 3), (Value(1001), Value(1002)));
		foreach (int code in new[] { 2, 3, 4, 5, 1 })
		{
			Assert.Equal(1, Telescope.CommandReal(4, code, 0));
			Assert.Equal(code, Int(1100));
		}
		Telescope.CommandReal(4, 3, 0);
		Assert.Equal(1, Telescope.CommandReal(4, 0, 0));
		Assert.False(t.Tracking);
		// Pier codes 2 and 3 read back as given, 1 and 0 both read 0, and code 4 is refused.
		foreach (var (code, side) in new[] { (2, 2), (3, 3), (1, 0), (0, 0) })
		{
			Assert.Equal(1, Telescope.CommandReal(6, code, 0));
			Assert.Equal(side, Int(1003));
		}
		Assert.Equal(0, Telescope.CommandReal(6, 4, 0));
		// The park position is set at 6 h; after a sync to 12 h, parking brings the mount back to
		// 6 h.
		Telescope.CommandReal(1, Math.PI / 2, 0);
		Card(7);
		Assert.Equal(1, Card(8));
		Telescope.CommandReal(1, Math.PI, 0);
		Card(7);
		Assert.Equal((1, true), (Card(9), Bool(2)));
		Assert.Equal(6, t.RightAscension);
		Assert.Equal(0, Card(11));
		Assert.Equal((1, false), (Card(10), Bool(2)));
		Assert.Equal((1, true), (Card(11), Bool(1)));
	}
}
