/*
 * Declares the managed side of a bridge to the native library ascom_clr_cp.dll. Four registration
 * imports give that library sets of callback delegates for cameras with filter wheels, domes,
 * focusers and telescopes, and each delegate type fixes the Cdecl signature the native code uses
 * to call back into managed code. Camera and filter wheel callbacks name a device by the int
 * handle their create callback returns, while dome, focuser and telescope callbacks carry no
 * handle at all. Every delegate passed to a Register call must stay referenced from managed code
 * for as long as native code may call it, because the garbage collector does not track the
 * function pointers the marshaler hands out.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ASCOM;
using ASCOM.DriverAccess;
using ASCOM.DeviceInterface;

namespace ascom_clr_cs
{
    /// <summary>
    /// Holds only extern declarations and delegate types, so the class has no state; callback
    /// implementations and the objects that keep them alive live elsewhere.
    /// </summary>
    public class clr_cp
    {
        /// <summary>
        /// Arguments are positional, so their order must match the native declaration exactly.
        /// SetGain sits as c7_1 between GetBooleanParameter and SetBinning, and the filter wheel
        /// callbacks follow MoveTelescope in the same call. The library is loaded on the first
        /// call, which throws DllNotFoundException if it cannot be found.
        /// </summary>
        [DllImport("ascom_clr_cp.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCamera(ChooseCamera c1,
            CreateCameraDriver c2, DeleteCameraDriver c3
            , GetValue c4, GetStringParameter c5, GetIntegerParameter c6,
            GetBooleanParameter c7, SetGain c7_1
            , SetBinning c8
            , StartImageExposure c9, ImageReady c10
            , GetImage c11
            , AbortExposure c12, SetTemperature c13
            , EnumerateReadModes c14, SetReadMode c15
            , DoSetupDialog c16
            , MoveTelescope c17, ChooseFilterWheel w1
            , CreateFilterWheelDriver w2, DeleteFilterWheelDriver w3
            , SetFilterWheelPosition w4, GetSetFilterWheelPosition w5, GetFilterWheelCount w6
            , EnumFilterNames w7);

        /// <summary>
        /// Dome callbacks take no driver handle, so from the native caller's side each call can
        /// only reach a single current dome driver.
        /// </summary>
        [DllImport("ascom_clr_cp.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterDome(ChoseDome c1
            , CreateDomeDrive c2
            , DeleteDomeDriver c3
            , DomeGetValue c4, DomeGetStringParameter c5
            , DomeGetIntegerParameter c6, DomeGetBooleanParameter c7
            , DomeCommand c8);

        /// <summary>
        /// As with the dome, focuser callbacks carry no handle, and FocuserMove and FocuserStop
        /// return nothing, so they cannot report failure.
        /// </summary>
        [DllImport("ascom_clr_cp.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterFocuser(ChoseFocuser c1
            , CreateFocuserDrive c2
            , DeleteFocuserDriver c3
            , FocuserGetValue c4, FocuserGetStringParameter c5
            , FocuserGetIntegerParameter c6, FocuserGetBooleanParameter c7
            , FocuserMove c8, FocuserStop c9);

        /// <summary>
        /// Telescope callbacks mostly return ushort rather than bool, so the native side must read
        /// a 16-bit return value for those slots.
        /// </summary>
        [DllImport("ascom_clr_cp.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterTele(ChoseTele c1
            , CreateTeleDriver c2
            , DeleteTeleDriver c3
            , CommandCard c4, CommandReal c5, EnumerateSpeed c6
            , TeleGetValue c7, TeleGetStringParameter c8
            , TeleGetIntegerParameter c9, TeleGetBooleanParameter c10
            , TeleGetState c11);

        /// <summary>
        /// The only import here that is not a registration; it takes no arguments and returns
        /// nothing.
        /// </summary>
        [DllImport("ascom_clr_cp.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpdateTeleState();

        /// <summary>
        /// Cdecl means the caller cleans the stack, so the native declaration must use the same
        /// convention; on 32-bit x86 a mismatch corrupts the stack.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ChooseCamera(out StringBuilder DriverName);

        /// <summary>
        /// Returns the new handle through DriverHandle, which the other camera callbacks take as
        /// their first argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool CreateCameraDriver(StringBuilder DriverName, out int DriverHandle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleteCameraDriver(int DriverHandle);

        /// <summary>
        /// A bool return or parameter in a delegate is marshaled by default as a 4-byte Win32 BOOL,
        /// so the native side must treat these values as 32-bit integers, not 1-byte bools.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetValue(int CameraHandle, int Index, out double Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetStringParameter(int CameraHandle, int Index, out StringBuilder Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetIntegerParameter(int CameraHandle, int Index, out int Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetBooleanParameter(int CameraHandle, int Index, out bool Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetGain(int DriverHandle, int g);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetBinning(int DriverHandle, int x, int y);

        /// <summary>
        /// Exposure area arguments x, y, w and d are passed straight through as ints after the
        /// exposure time and shutter flag.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool StartImageExposure(int DriverHandle, double ExpTime, bool UseShutter, int x, int y, int w, int d);

        /// <summary>
        /// The true/false return reports whether the call worked, while Ready carries the exposure
        /// state, so callers must check both.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ImageReady(int DriverHandle, out bool Ready);

        /// <summary>
        /// The buffer is a raw native pointer that is passed without copying; the callee writes
        /// pixels directly into memory owned by the native caller and must stay within BufferLen.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate bool GetImage(int DriverHandle, int BufferLen, ushort* pBufferAdr);

        /// <summary>
        /// Download is a flag passed alongside the abort request; its effect is decided by the
        /// implementation.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool AbortExposure(int DriverHandle, bool Download);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetTemperature(int DriverHandle, double Temp);

        /// <summary>
        /// Called once per Index, returning the mode name through Name; the matching Index is what
        /// SetReadMode later takes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool EnumerateReadModes(int DriverHandle, int Index, out StringBuilder Name);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetReadMode(int DriverHandle, int Index);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool DoSetupDialog(int DriverHandle);

        /// <summary>
        /// Durations are integer milliseconds for each axis, with RA first and Dec second.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool MoveTelescope(int DriverHandle, int RADurationMs, int DecDurationMs);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ChooseFilterWheel(out StringBuilder DriverName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool CreateFilterWheelDriver(StringBuilder DriverName, out int DriverHandle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleteFilterWheelDriver(int DriverHandle);

        /// <summary>
        /// Returns void, so a failed move cannot be reported; GetSetFilterWheelPosition below is
        /// the call that returns a bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetFilterWheelPosition(int DriverHandle, int pos);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool GetSetFilterWheelPosition(int DriverHandle, out int pos);

        /// <summary>
        /// Also returns void, so count is the only result and there is no failure signal.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetFilterWheelCount(int DriverHandle, out int count);

        /// <summary>
        /// One call per Index yields the name, a uint colour and an int offset for that filter slot
        /// together.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool EnumFilterNames(int DriverHandle, int Index, out StringBuilder name,out uint color,out int offset);
        //Dome
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ChoseDome(out StringBuilder DriverName);

        /// <summary>
        /// Unlike the camera variant, no handle is returned; only success is reported.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool CreateDomeDrive(StringBuilder DriverName);

        /// <summary>
        /// Takes no handle, so it can only act on the single current dome driver.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleteDomeDriver();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool DomeGetValue(int Index, out double Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool DomeGetStringParameter(int Index, out StringBuilder Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool DomeGetIntegerParameter(int Index, out int Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool DomeGetBooleanParameter(int Index, out bool Value);

        /// <summary>
        /// A single command entry point, where Index selects the action and Value supplies its
        /// argument; it returns nothing.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DomeCommand(int Index, double Value);
        //focuser
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ChoseFocuser(out StringBuilder DriverName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool CreateFocuserDrive(StringBuilder DriverName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleteFocuserDriver();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool FocuserGetValue(int Index, out double Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool FocuserGetStringParameter(int Index, out StringBuilder Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool FocuserGetIntegerParameter(int Index, out int Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool FocuserGetBooleanParameter(int Index, out bool Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FocuserMove(int Index);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FocuserStop();
        //telescope
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ChoseTele(out StringBuilder DriverName);

        /// <summary>
        /// Returns a ushort status rather than a handle, consistent with telescope callbacks
        /// addressing one driver.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ushort CreateTeleDriver(StringBuilder DriverName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeleteTeleDriver();

        /// <summary>
        /// Command and Value are unsigned 32-bit, so the native side must pass them as unsigned
        /// ints.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ushort CommandCard(uint Command, uint Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ushort CommandReal(uint Command, double Value1, double Value2);

        /// <summary>
        /// Enumerates speeds by Index, returning the name through Name and a ushort status.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ushort EnumerateSpeed(int Index,out StringBuilder Name);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool TeleGetValue(int Index, out double Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool TeleGetStringParameter(int Index, out StringBuilder Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool TeleGetIntegerParameter(int Index, out int Value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool TeleGetBooleanParameter(int Index, out bool Value);

        /// <summary>
        /// Fills eleven values in one call. ST is a C# long and is therefore marshaled as a 64-bit
        /// integer, while the others are doubles, so the native declaration must match each width
        /// in this exact order.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ushort TeleGetState(out double Ra, out double Dec, out double Alt,
            out double Az, out double Lon,  out double Lat,  out long ST,  out double Speed,
            out double Tracking,  out double PierSide, out double Hemisphere);
    }
}
