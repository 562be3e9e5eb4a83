// Stand-in for the ASCOM Platform: a simulated focuser, absolute unless set up otherwise. A move
// ends at once.
using System;

namespace ASCOM.DriverAccess
{
	public class Focuser : Driver
	{
		private bool tempComp;

		public Focuser(string progId) : base(progId, "Focuser") { }

		public static string Choose(string id) { return Installed("Focuser"); }

		// The simulator's setup.
		public bool Absolute { get; set; } = true;
		public int MaxStep { get; set; } = 5000;
		public int MaxIncrement { get; set; } = 1000;
		public double StepSize { get; set; } = 2.5;
		public bool TempCompAvailable { get; set; } = true;
		public bool HasTemperatureSensor { get; set; } = true;

		/// <summary>Without a sensor, reading the temperature throws.</summary>
		public double Temperature
		{
			get { return HasTemperatureSensor ? 12.5 : throw new NotSupportedException("Temperature"); }
		}

		public int Position { get; private set; } = 2500;

		public bool IsMoving { get { return false; } }

		public bool TempComp
		{
			get { return tempComp; }
			set { if (!TempCompAvailable) throw new NotSupportedException("TempComp"); tempComp = value; }
		}

		/// <summary>To a position on an absolute focuser, by a number of steps on a relative one.</summary>
		public void Move(int value)
		{
			int target = Absolute ? value : Position + value;
			Check(target >= 0 && target <= MaxStep && Math.Abs(target - Position) <= MaxIncrement, "Position");
			Position = target;
		}

		/// <summary>Moves end at once, so there is nothing left to stop.</summary>
		public void Halt() { }
	}
}
