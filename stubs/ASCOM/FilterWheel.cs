// Stand-in for the ASCOM Platform: a simulated filter wheel with four named filters and their focus
// offsets. A move ends at once.
namespace ASCOM.DriverAccess
{
	public class FilterWheel : Driver
	{
		private short position;

		public FilterWheel(string progId) : base(progId, "FilterWheel") { }

		public static string Choose(string id) { return Installed("FilterWheel"); }

		public string[] Names { get; } = { "Red", "Green", "Blue", "Clear" };

		public int[] FocusOffsets { get; } = { 20, 15, 10, 0 };

		public short Position
		{
			get { return position; }
			set { Check(value >= 0 && value < Names.Length, "Position"); position = value; }
		}
	}
}
