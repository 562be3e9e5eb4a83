/*
 * Tests the static Focuser wrapper, which keeps one simulated focuser and answers value reads from
 * a cache. Boolean parameter 100 refreshes that cache, so a read after a move shows the old
 * position until a refresh. The constructor deletes any focuser left from an earlier test.
 */
using System.Linq;
using System.Text;
using ascom_clr_cs;
using Xunit;
using Sim = ASCOM.DriverAccess;

public class FocuserTests
{
	public FocuserTests() { Focuser.DeleteFocuserDriver(); }

	static Sim.Focuser Open()
	{
		Assert.True(Focuser.CreateFocuserDriver(new StringBuilder("ASCOM.Simulator.Focuser")));
		return Sim.Driver.Made.OfType<Sim.Focuser>().Last();
	}

	static double Value(int index) { Assert.True(Focuser.FocuserGetValue(index, out double v)); return v; }

	static bool Command(int index) { Assert.True(Focuser.FocuserGetBooleanParameter(index, out bool v)); return v; }

	[Fact]
	public void ChooseOpenAndCloseOneFocuserAtATime()
	{
		Focuser.ChoseFocuser(out StringBuilder name);
		Assert.Equal("ASCOM.Simulator.Focuser", name.ToString());
		// With no focuser open, string index 0 gives fixed text and value reads fail.
		Assert.True(Focuser.FocuserGetStringParameter(0, out StringBuilder description));
		Assert.Equal("ASCOM focuser", description.ToString());
		Assert.False(Focuser.FocuserGetValue(1, out _));
		var first = Open();
		// A second create fails while a focuser is open.
		Assert.False(Focuser.CreateFocuserDriver(new StringBuilder("ASCOM.Simulator.Focuser")));
		Assert.True(Focuser.FocuserGetStringParameter(0, out description));
		Assert.Equal("Simulated focuser", description.ToString());
		Focuser.DeleteFocuserDriver();
		Assert.False(first.Connected);
		Assert.False(Focuser.CreateFocuserDriver(new StringBuilder("ASCOM.Other.Focuser")));
	}

	[Fact]
	public void ValuesComeFromTheCacheThatCommand100Refreshes()
	{
		Open();
		Assert.True(Command(100));
		Assert.Equal(new double[] { 2500, 12.5, 0, 1, 0 }, new[] { 1, 2, 3, 4, 5 }.Select(Value));
		// The cached position stays at 2500 after the move until command 100 refreshes it to 2600.
		Focuser.FocuserMove(100);
		Assert.Equal(2500, Value(1));
		Command(100);
		Assert.Equal(2600, Value(1));
		Assert.Equal(new[] { true, true, false, true }, new[] { 0, 1, 2, 3 }.Select(Command));
		Focuser.DeleteFocuserDriver();
	}

	[Fact]
	public void RefreshGoesOnWithoutATemperatureSensor()
	{
		var f = Open();
		Assert.True(Command(100));
		Assert.True(Command(102));
		// The refresh still succeeds without a temperature sensor, and index 3 reads 1 afterwards.
		f.HasTemperatureSensor = false;
		Assert.True(Command(100));
		Assert.Equal(1, Value(3));
		Focuser.DeleteFocuserDriver();
	}

	[Fact]
	public void AFocuserThatCannotConnectOrDisconnectIsReleased()
	{
		// A failed connect releases the focuser, and delete while unplugged still disconnects it;
		// a fresh open then succeeds.
		Unplug.While("Focuser", () => Assert.False(Focuser.CreateFocuserDriver(new StringBuilder("ASCOM.Simulator.Focuser"))));
		var f = Open();
		Unplug.While("Focuser", Focuser.DeleteFocuserDriver);
		Assert.False(f.Connected);
		Open();
		Focuser.DeleteFocuserDriver();
	}

	[Fact]
	public void IntegerParametersAndAStepSizeBelowOneUnit()
	{
		var f = Open();
		int Int(int index) { Assert.True(Focuser.FocuserGetIntegerParameter(index, out int v)); return v; }
		Assert.Equal(new[] { 2, 1000, 0, 5000 }, new[] { 4, 5, 6, 7 }.Select(Int));
		Assert.False(Focuser.FocuserGetIntegerParameter(0, out _));
		f.StepSize = 0.5;
		// A step size below one makes index 4 fail and return 0.
		Assert.False(Focuser.FocuserGetIntegerParameter(4, out int size));
		Assert.Equal(0, size);
		Focuser.DeleteFocuserDriver();
	}

	[Fact]
	public void MovesAreRelativeStepsOnEitherKindOfFocuser()
	{
		var f = Open();
		// Moves are relative on both kinds of focuser: -300 from 2500 gives 2200, then +150 on a
		// non-absolute focuser gives 2350.
		Focuser.FocuserMove(-300);
		Assert.Equal(2200, f.Position);
		f.Absolute = false;
		Focuser.FocuserMove(150);
		Assert.Equal(2350, f.Position);
		Focuser.FocuserStop();
		Focuser.DeleteFocuserDriver();
	}

	[Fact]
	public void TemperatureCompensationOffAndOn()
	{
		var f = Open();
		// Command 102 turns compensation on and 101 turns it off; once TempCompAvailable is false,
		// 102 fails.
		Assert.True(Command(102));
		Assert.True(f.TempComp);
		Assert.True(Command(2));
		Assert.True(Command(101));
		Assert.False(f.TempComp);
		f.TempCompAvailable = false;
		Assert.False(Focuser.FocuserGetBooleanParameter(102, out _));
		Focuser.DeleteFocuserDriver();
	}
}
