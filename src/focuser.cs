/*
 * Wraps one ASCOM focuser driver behind static methods that take an integer index and return a
 * success flag with an out value. ActFocuser holds the single driver between CreateFocuserDriver
 * and DeleteFocuserDriver, and every getter except the string one reports failure while it is
 * null. The integer and boolean getters read live driver properties. FocuserGetValue answers from
 * static fields that change only when FocuserGetBooleanParameter runs the InitGetState command
 * index, so callers must issue that command before reading status. Driver exceptions are caught
 * and become false or are dropped.
 */
using System;
using ASCOM.DeviceInterface;
using ASCOM.DriverAccess;

namespace ascom_clr_cs {
	public class Focuser {
    // Status variables
    /// <summary>
    /// Status codes read by FocuserGetValue; they return values cached by the InitGetState command,
    /// not live driver reads.
    /// </summary>
    private const int gStatus_Position = 1;
    private const int gStatus_Temperature = 2;
    private const int gStatus_TempCompensation = 3;
    private const int gStatus_Connected = 4;
    private const int gStatus_Moving = 5;
    // String parameters
    private const int gsFocuserDescription = 0;
    private const int gsManufacturer = 1;
    private const int gsSerialNumber = 2;
    // Integer parameters
    private const int giVersion1 = 0;
    private const int giVersion2 = 1;
    private const int giVersion3 = 2;
    private const int giVersion4 = 3;
    private const int giStepSize = 4;
    private const int giMaxIncrement = 5;
    private const int giMinPosition = 6;
    private const int giMaxPosition = 7;
    // Boolean parameters
    private const int gbConnected = 0;
    private const int gbAbsolute = 1;
    private const int gbTempComp = 2;
    private const int gbTempCompAvailable = 3;
    // Commands parameters
    private const int gbCommand_InitGetState = 100;
    private const int gbCommand_SetCompOff = 101;
    private const int gbCommand_SetCompOn = 102;

    
    /// <summary>
    /// Shared by every static method, so at most one focuser is open through this class at a time.
    /// </summary>
    private static ASCOM.DriverAccess.Focuser ActFocuser = null;
    /// <summary>
    /// The cache keeps its last values after the driver is deleted, but FocuserGetValue returns
    /// nothing from it without a driver.
    /// </summary>
    private static int Position = 0;
    private static double Temperature = 0;
    private static bool TempCompensation = false;
    private static bool Connected = false;
    private static bool Moving = false;
    

    /// <summary>
    /// Shows the ASCOM chooser with no preselected driver and returns the chosen ID; nothing is
    /// created until that ID is passed to CreateFocuserDriver.
    /// </summary>
    public static void ChoseFocuser(out System.Text.StringBuilder DriverName) {
      DriverName = new System.Text.StringBuilder(ASCOM.DriverAccess.Focuser.Choose(""));
    }

    public static bool CreateFocuserDriver(System.Text.StringBuilder DriverName) {
      string PDN = DriverName.ToString();
      // An existing driver is kept and the call returns false, so it must be deleted before
      // switching focusers.
      if(ActFocuser == null) {
        try {
          // Any failure in creating or connecting is reported as false, and a driver that never
          // connected is deleted again.
          ActFocuser = new ASCOM.DriverAccess.Focuser(PDN);
          ActFocuser.Connected = true;
          return true;
        }
        catch {
          DeleteFocuserDriver();
          return false;
        }
      }
      else {
        return false;
      }
    }

    public static void DeleteFocuserDriver() {
      if(ActFocuser != null) {
        // A focuser that can't disconnect, such as a lost device, is still disposed.
        try { ActFocuser.Connected = false; }
        catch {; }
        ActFocuser.Dispose();
        ActFocuser = null;
      }
    }

    public static bool FocuserGetValue(int Index, out double Value) {
      if(ActFocuser != null) {
        try {
          // Indexes outside 1 to 5 match no case and reach the final return false with 0.
          switch(Index) {
              case gStatus_Position: {
                Value = Position;
                return true;
              }
              case gStatus_Temperature: {
                Value = Temperature;
                return true;
              }
              case gStatus_TempCompensation: {
                // Booleans are encoded as 1.0 or 0.0 because the out value is a double.
                if(TempCompensation)
                  Value = 1;
                else
                  Value = 0;
                return true;
              }
              case gStatus_Connected: {
                if(Connected)
                  Value = 1;
                else
                  Value = 0;
                return true;
              }
              case gStatus_Moving: {
                if(Moving) {
                  Value = 1;
                } else {
                  Value = 0;
                }
                return true;
              }
          }
        }
        catch {
          Value = 0;
          return false;
        }
      }
      Value = 0;
      return false;
    }

    public static bool FocuserGetStringParameter(int Index, out System.Text.StringBuilder Value) {
      switch(Index) {
        case gsFocuserDescription: {
          if(ActFocuser != null) {
            try {
              Value = new System.Text.StringBuilder(ActFocuser.Description);
              return true;
            }
            catch {
              // A driver that throws on Description still yields the generic name, but with false
              // so the caller can tell.
              Value = new System.Text.StringBuilder("ASCOM focuser");
              return false;
            }
          }
          else {
            // Without a driver the generic name counts as a valid answer and returns true.
            Value = new System.Text.StringBuilder("ASCOM focuser");
            return true;
          }
        }
        default: {
          Value = new System.Text.StringBuilder("");
          return true;
        }
      }
    }

    public static bool FocuserGetIntegerParameter(int Index, out int Value) {
      if(ActFocuser != null) {
        try {
          switch(Index) {
              case giStepSize: {
                // StepSize is truncated toward zero, e.g. 4.7 becomes 4 and 0.5 becomes 0, and a
                // result below 1 returns false.
                Value = (int)ActFocuser.StepSize;
                return Value > 0;
              }
              case giMaxIncrement: {
                Value = ActFocuser.MaxIncrement;
                return true;
              }
              case giMinPosition: {
                // The minimum position is fixed at 0 and is not read from the driver.
                Value = 0;
                return true;
              }
              case giMaxPosition: {
                Value = ActFocuser.MaxStep;
                return true;
              }
          }
        }
        catch {
          Value = 0;
          return false;
        }
      }
      Value = 0;
      return false;
    }

    public static bool FocuserGetBooleanParameter(int Index, out bool Value) {
      if(ActFocuser != null) {
        try {
          switch(Index) {
              case gbConnected: {
                Value = ActFocuser.Connected;
                return true;
              }
              case gbAbsolute: {
                Value = ActFocuser.Absolute;
                return true;
              }
              case gbTempComp: {
                Value = ActFocuser.TempComp;
                return true;
              }
              case gbTempCompAvailable: {
                Value = ActFocuser.TempCompAvailable;
                return true;
              }
              case gbCommand_InitGetState: {
                Value = true;
                // Refreshes the whole cache used by FocuserGetValue in a single call; a failure on
                // any property leaves the fields before it updated. A focuser without a temperature
                // sensor reads 0 degrees and the refresh goes on.
                Position = ActFocuser.Position;
                try { Temperature = ActFocuser.Temperature; }
                catch { Temperature = 0; }
                TempCompensation = ActFocuser.TempComp;
                Connected = ActFocuser.Connected;
                Moving = ActFocuser.IsMoving;
                return true;
              }
              // These write the driver directly; the cached TempCompensation changes only at the
              // next InitGetState.
              case gbCommand_SetCompOff: {
                ActFocuser.TempComp = false;
                Value = true;
                return true;
              }
              case gbCommand_SetCompOn: {
                ActFocuser.TempComp = true;
                Value = true;
                return true;
              }
          }
        }
        catch {
          Value = false;
          return false;
        }
      }
      Value = false;
      return false;
    }

    public static void FocuserMove(int steps) {
      if(ActFocuser != null) {
        try {
          // An absolute focuser turns the relative step count into a target from the live
          // position, e.g. position 1000 with steps -50 moves to 950. A relative focuser gets the
          // step count as is. Values are passed on without clamping, and any driver error is
          // dropped.
          if (ActFocuser.Absolute)
            ActFocuser.Move(ActFocuser.Position + steps);
          else
            ActFocuser.Move(steps);
        }
        catch {; }
      }
    }

    public static void FocuserStop() {
      if(ActFocuser != null) {
        // Halt errors are swallowed, so the caller gets no sign of failure.
        try {ActFocuser.Halt();}
        catch {; }
      }
    }
  }
}
