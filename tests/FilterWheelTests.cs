/*
 * Tests the handle-based FilterWheel wrapper against the simulator; as with the camera, a deleted
 * handle's slot is reused by the next create.
 */
using System;
using System.Linq;
using System.Text;
using ascom_clr_cs;
using Xunit;
using Sim = ASCOM.DriverAccess;

public class FilterWheelTests
{
	static int Open()
	{
		Assert.True(FilterWheel.CreateFilterWheelDriver(new StringBuilder("ASCOM.Simulator.FilterWheel"), out int h));
		return h;
	}

	[Fact]
	public void ChooseOpenAndCloseReusingTheSlot()
	{
		FilterWheel.ChooseFilterWheel(out StringBuilder name);
		Assert.Equal("ASCOM.Simulator.FilterWheel", name.ToString());
		int a = Open();
		var first = Sim.Driver.Made.OfType<Sim.FilterWheel>().Last();
		Assert.True(first.Connected);
		int b = Open();
		FilterWheel.DeleteFilterWheelDriver(a);
		Assert.False(first.Connected);
		Assert.Equal(a, Open());
		// Unlike the camera wrapper, an empty driver name throws ArgumentException instead of
		// returning false.
		Assert.Throws<ArgumentException>(() => FilterWheel.CreateFilterWheelDriver(new StringBuilder(""), out _));
		FilterWheel.DeleteFilterWheelDriver(a);
		FilterWheel.DeleteFilterWheelDriver(b);
	}

	[Fact]
	public void AWheelThatCannotConnectOrDisconnectIsReleased()
	{
		int h = Open();
		var wheel = Sim.Driver.Made.OfType<Sim.FilterWheel>().Last();
		int failed = -1;
		// While unplugged, delete still disconnects the wheel and create fails. The handle
		// reported by the failed create is the one the next open gets, so the failed attempt holds
		// no slot.
		Unplug.While("FilterWheel", () =>
		{
			FilterWheel.DeleteFilterWheelDriver(h);
			Assert.False(FilterWheel.CreateFilterWheelDriver(new StringBuilder("ASCOM.Simulator.FilterWheel"), out failed));
		});
		Assert.False(wheel.Connected);
		Assert.Equal(failed, Open());
		FilterWheel.DeleteFilterWheelDriver(failed);
	}

	[Fact]
	public void ListsTheFiltersWithTheirOffsets()
	{
		int h = Open();
		FilterWheel.GetFilterWheelCount(h, out int count);
		Assert.Equal(4, count);
		// Index 1 gives Green with colour 0 and offset 15. Index 4, equal to the count, fails and
		// leaves the name empty.
		Assert.True(FilterWheel.EnumFilterNames(h, 1, out StringBuilder name, out uint color, out int offset));
		Assert.Equal(("Green", 0u, 15), (name.ToString(), color, offset));
		Assert.False(FilterWheel.EnumFilterNames(h, 4, out name, out _, out _));
		Assert.Equal("", name.ToString());
		FilterWheel.DeleteFilterWheelDriver(h);
	}

	[Fact]
	public void ChangesFilter()
	{
		int h = Open();
		FilterWheel.SetFilterWheelPosition(h, 2);
		Assert.True(FilterWheel.GetSetFilterWheelPosition(h, out int pos));
		Assert.Equal(2, pos);
		// Position 9 lies past the four filters and is ignored, so the wheel stays at 2.
		FilterWheel.SetFilterWheelPosition(h, 9);
		Assert.True(FilterWheel.GetSetFilterWheelPosition(h, out pos));
		Assert.Equal(2, pos);
		FilterWheel.DeleteFilterWheelDriver(h);
	}
}
