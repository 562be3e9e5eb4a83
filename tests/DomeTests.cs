/*
 * Tests the static Dome wrapper, which holds at most one simulated dome and takes no handle. xUnit
 * builds a new instance per test while the wrapper's state outlives it, so the constructor first
 * deletes any dome left open.
 */
using System.Linq;
using System.Text;
using ascom_clr_cs;
using Xunit;
using Sim = ASCOM.DriverAccess;

public class DomeTests
{
	public DomeTests() { Dome.DeleteDomeDriver(); }

	static Sim.Dome Open()
	{
		Assert.True(Dome.CreateDomeDriver(new StringBuilder("ASCOM.Simulator.Dome")));
		return Sim.Driver.Made.OfType<Sim.Dome>().Last();
	}

	static double Value(int index) { Assert.True(Dome.DomeGetValue(index, out double v)); return v; }

	static bool Bool(int index) { Assert.True(Dome.DomeGetBooleanParameter(index, out bool v)); return v; }

	[Fact]
	public void ChooseOpenAndCloseOneDomeAtATime()
	{
		Dome.ChoseDome(out StringBuilder name);
		Assert.Equal("ASCOM.Simulator.Dome", name.ToString());
		var first = Open();
		Assert.True(first.Connected);
		// A second create while a dome is open fails, and so does an unknown driver name.
		Assert.False(Dome.CreateDomeDriver(new StringBuilder("ASCOM.Simulator.Dome")));
		Dome.DeleteDomeDriver();
		Assert.False(first.Connected);
		Assert.False(Dome.CreateDomeDriver(new StringBuilder("ASCOM.Other.Dome")));
		Open();
		Dome.DeleteDomeDriver();
	}

	[Fact]
	public void ADomeThatCannotConnectIsReleased()
	{
		// A dome that fails to connect is not kept, so the normal open afterwards succeeds.
		Unplug.While("Dome", () => Assert.False(Dome.CreateDomeDriver(new StringBuilder("ASCOM.Simulator.Dome"))));
		Open();
		Dome.DeleteDomeDriver();
	}

	[Fact]
	public void ReadingsWithAndWithoutADome()
	{
		// With no dome, numeric and boolean reads fail, but string index 0 still answers with
		// fixed text.
		Assert.False(Dome.DomeGetValue(1, out _));
		Assert.False(Dome.DomeGetBooleanParameter(0, out _));
		Assert.True(Dome.DomeGetStringParameter(0, out StringBuilder description));
		Assert.Equal("ASCOM", description.ToString());
		Open();
		Assert.True(Dome.DomeGetStringParameter(0, out description));
		Assert.Equal("Simulated dome", description.ToString());
		Assert.False(Dome.DomeGetStringParameter(1, out _));
		Assert.Equal(new[] { 0.0, 0.0 }, new[] { 0, 1 }.Select(Value));
		Assert.False(Dome.DomeGetValue(2, out _));
		Assert.False(Dome.DomeGetValue(3, out _));
		Assert.False(Dome.DomeGetIntegerParameter(0, out _));
		Assert.Equal(new[] { true, true, true, false, false, false }, new[] { 0, 2, 4, 7, 9, 12 }.Select(Bool));
		Assert.False(Dome.DomeGetBooleanParameter(17, out _));
		Dome.DeleteDomeDriver();
	}

	[Fact]
	public void CommandsMoveTheDome()
	{
		Open();
		// Command 11 sets value 1; commands 5 then 3 take it to 0 with flag 1 set, and command 4
		// restores 120. Commands 6 and 7 toggle flag 14, and command 8 sets value 0.
		Dome.DomeCommand(11, 120);
		Assert.Equal(120, Value(1));
		Dome.DomeCommand(5, 0);
		Dome.DomeCommand(3, 0);
		Assert.Equal((0, true), (Value(1), Bool(1)));
		Dome.DomeCommand(4, 0);
		Assert.Equal((120, true, false), (Value(1), Bool(3), Bool(1)));
		Dome.DomeCommand(6, 0);
		Assert.True(Bool(14));
		Dome.DomeCommand(7, 0);
		Assert.False(Bool(14));
		Dome.DomeCommand(8, 45);
		Assert.Equal(45, Value(0));
		// After commands 12 with 200, 15, and 13, a command 11 with 400 leaves value 1 at 200.
		Dome.DomeCommand(12, 200);
		Dome.DomeCommand(15, 0);
		Dome.DomeCommand(13, 10);
		Dome.DomeCommand(11, 400);
		Assert.Equal(200, Value(1));
		Dome.DeleteDomeDriver();
	}
}
