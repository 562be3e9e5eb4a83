/*
 * Wraps ASCOM filter wheels behind integer handles that index the Wheels list, where a null entry
 * marks a freed slot for reuse. CreateFilterWheelDriver connects the wheel and keeps it only if
 * connecting succeeds; position, count and filter names are then read through the handle, with
 * exceptions turned into false or zero results.
 */
using System;
using System.Collections;
using System.Text;
using ASCOM;
using ASCOM.DriverAccess;

namespace ascom_clr_cs
{
	public class FilterWheel
	{
		private static ArrayList Wheels = new ArrayList(8);

		private static ASCOM.DriverAccess.FilterWheel GetWheelFromHandle(int WheelHandle)
		{
			return (ASCOM.DriverAccess.FilterWheel)Wheels[WheelHandle];
		}

		public static void ChooseFilterWheel(out StringBuilder DriverName)
		{
			DriverName = new StringBuilder(ASCOM.DriverAccess.FilterWheel.Choose(""));
		}
	
		public static bool CreateFilterWheelDriver(StringBuilder DriverName, out int DriverHandle)
		{
			String n = DriverName.ToString();
	
			for(DriverHandle = 0; (DriverHandle < Wheels.Count) && (Wheels[DriverHandle] != null) ; DriverHandle++);

			ASCOM.DriverAccess.FilterWheel w;
			if(DriverHandle < Wheels.Count)
			{
				w = new ASCOM.DriverAccess.FilterWheel(n);
				Wheels[DriverHandle] = w; 
				try { w.Connected = true; }
				catch { }
			}
			else
			{
				w = new ASCOM.DriverAccess.FilterWheel(n);
				Wheels.Insert(DriverHandle, w);
			}
			// A wheel that can't connect is disposed and its slot freed, so false is returned.
			try { w.Connected = true; }
			catch { w.Dispose(); Wheels[DriverHandle] = null; }

			return (null != Wheels[DriverHandle]);
		}
	
		public static void DeleteFilterWheelDriver(int DriverHandle)
		{
			ASCOM.DriverAccess.FilterWheel w = GetWheelFromHandle(DriverHandle);
			try {
				// A wheel that can't disconnect is still disposed.
				try { if (w.Connected) w.Connected = false; }
				catch {}
				w.Dispose(); 
			}
			catch {}
	
			Wheels[DriverHandle] = null;
		}
	
		public static void SetFilterWheelPosition(int DriverHandle, int pos)
		{
			ASCOM.DriverAccess.FilterWheel w = GetWheelFromHandle(DriverHandle);
			try {w.Position = (short)pos; }
			catch {}
		}
	
		/// <summary>
		/// Returns false with pos 0 when the read throws; under the ASCOM standard, Position reads
		/// -1 while the wheel is moving.
		/// </summary>
		public static bool GetSetFilterWheelPosition(int DriverHandle, out int pos)
		{
			pos = 0;
			ASCOM.DriverAccess.FilterWheel w = GetWheelFromHandle(DriverHandle);
			try {pos = w.Position; return true;}
			catch {}

			return false;
		}
	
		/// <summary>
		/// The count is the length of the Names array, or 0 when it cannot be read.
		/// </summary>
		public static void GetFilterWheelCount(int DriverHandle, out int count)
		{
			count = 0;
			ASCOM.DriverAccess.FilterWheel w = GetWheelFromHandle(DriverHandle);
			try {count = w.Names.GetLength(0); }
			catch {}
		}
	
		/// <summary>
		/// Color is always 0 and the offset comes from FocusOffsets at the same index; an index
		/// outside Names, or a throw, returns false with empty values.
		/// </summary>
		public static bool EnumFilterNames(int DriverHandle, int Index, out StringBuilder name, out UInt32 color, out int offset)
		{
			ASCOM.DriverAccess.FilterWheel w = GetWheelFromHandle(DriverHandle);
			try {
				if (Index < w.Names.GetLength(0)) {
					name = new StringBuilder(w.Names[Index]);
					color = 0;
					offset = w.FocusOffsets[Index];
					return true;
				}
			}
			catch {}
			name = new StringBuilder("");
			color = 0;
			offset = 0;
			return false;
		}
	}
}
