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

		/// <summary>The simulator's setup: the kinds whose device is unplugged, so that connecting or
		/// disconnecting throws, as a driver does when it can't reach its device.</summary>
		public static readonly HashSet<string> Unplugged = new HashSet<string>();

		private readonly string kind;
		private bool connected;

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

		public bool Connected
		{
			get { return connected; }
			set { if (Unplugged.Contains(kind)) throw new InvalidOperationException(kind + " is unplugged"); connected = value; }
		}

		public string Name { get { return kind + " simulator"; } }

		public string Description { get { return "Simulated " + kind.ToLowerInvariant(); } }

		/// <summary>There is no dialog; like a real driver, the setup refuses a connected device.</summary>
		public void SetupDialog()
		{
			if (Connected)
				throw new InvalidOperationException("disconnect before the setup");
		}

		/// <summary>Releases the driver without a word to the device, so it works unplugged too.</summary>
		public void Dispose()
		{
			connected = false;
		}

		protected static void Check(bool valid, string what)
		{
			if (!valid)
				throw new ArgumentOutOfRangeException(what);
		}
	}
}
