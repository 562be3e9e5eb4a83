// Stand-in for the ASCOM Platform: what every ASCOM.DriverAccess device shares. The only installed
// driver of each kind is the simulator "ASCOM.Simulator.<Kind>".
using System;
using System.Collections.Generic;

namespace ASCOM.DriverAccess
{
	public class Driver : IDisposable
	{
		/// <summary>Every device this stand-in has made, oldest first, for a test to read.</summary>
		public static readonly List<Driver> Made = new List<Driver>();

		private readonly string kind;

		protected Driver(string progId, string kind)
		{
			if (progId != Installed(kind))
				throw new ArgumentException("no " + kind + " driver is installed as '" + progId + "'");
			this.kind = kind;
			Made.Add(this);
		}

		/// <summary>The chooser has no dialog here: it picks the installed driver of its kind.</summary>
		protected static string Installed(string kind)
		{
			return "ASCOM.Simulator." + kind;
		}

		public bool Connected { get; set; }

		public string Name { get { return kind + " simulator"; } }

		public string Description { get { return "Simulated " + kind.ToLowerInvariant(); } }

		/// <summary>There is no dialog; like a real driver, the setup refuses a connected device.</summary>
		public void SetupDialog()
		{
			if (Connected)
				throw new InvalidOperationException("disconnect before the setup");
		}

		public void Dispose()
		{
			Connected = false;
		}

		protected static void Check(bool valid, string what)
		{
			if (!valid)
				throw new ArgumentOutOfRangeException(what);
		}
	}
}
