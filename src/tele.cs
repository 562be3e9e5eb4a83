/*
 * Wraps one ASCOM telescope driver behind static, index-based entry points that convert between
 * the caller's radians, Julian dates and small integer codes and the driver's hours, degrees and
 * DateTime values. CreateTeleDriver connects, turns the primary-axis rates into the Rates speed
 * list and fills the status_ cache through the init indexes of TeleGetIntegerParameter.
 * TeleGetValue and GetState answer from that cache, which changes only when those init indexes are
 * called again. CommandReal stages target coordinates in Ra and Dec for CommandCard's GoTo and
 * Synchronize, and a speed index stored by CommandCard is used by its later StartMove.
 */
using System;
using System.Collections;
using ASCOM.DeviceInterface;
using ASCOM.DriverAccess;

namespace ascom_clr_cs {
	/// <summary>
	/// Pairs a display name with an axis rate value, one entry per manual speed the caller can
	/// pick.
	/// </summary>
	public class Rate {
    public System.Text.StringBuilder Name;
    public double R;

	}

	public class Telescope {
    
  //GetBool
    private const int gbConnected = 0;
    private const int gbAtHome = 1;
    private const int gbAtPark = 2;
    private const int gbCanFindHome = 3;
    private const int gbCanPark = 4;
    private const int gbCanSetPark = 5;
    private const int gbCanUnPark = 6;
    private const int gbCanPulseGuide = 7;
    private const int gbCanSetTracking = 8;
    private const int gbCanSetHemisphere = 9;
    private const int gbCanSetPierSide = 10;
    private const int gbCanSlew = 11;
    private const int gbCanSync = 12;
    private const int gbSlewing = 13;
    private const int gbGuideSlewing = 14;
  //GetInt
    private const int giAlignment = 0;
    private const int giMaxPulseGuideTime = 1;
    /// <summary>
    /// Version indexes always return 0.
    /// </summary>
    private const int giVersion1 = 128;
    private const int giVersion2 = 129;
    private const int giVersion3 = 130;
    private const int giVersion4 = 131;
    
    /// <summary>
    /// The init indexes refresh parts of the status cache. Their returned Value is 0, except that
    /// tracking and pier side also return the code they stored.
    /// </summary>
    private const int getiInitGetRADec = 1001;
    private const int getiInitGetHemisphere = 1002;
    private const int getiInitGetPierSide = 1003;
    private const int getiInitGetLocation = 1004;
    private const int getiInitGetJD = 1005;
    private const int getiInitGetState = 1006;
    private const int getiInitGetTracking = 1100;
  //GetString
    private const int gsTelescopeDescription = 0;
    private const int gsManufacturer = 1;
    private const int gsSerialNumber = 2;
  //GetFloat
    private const int gfMaxPulseGuideTime = 0;
    private const int gfGetLocationLon = 1001;
    private const int gfGetLocationLat = 1002;
    private const int gfGetJD = 1003;
    private const int gfGetRA = 1004;
    private const int gfGetDec = 1005;
  //Command card
    private const int comcGetStatus = 1;
    private const int comcGetState = 2;
    private const int comcSetSpeed = 3;
    private const int comcStartMove = 4;
    private const int comcStopMove = 5;
    private const int comcGoTo = 6;
    private const int comcSynchronize = 7;
    private const int comcSetPark = 8;
    private const int comcPark = 9;
    private const int comcUnpark = 10;
    private const int comcHome = 11;
    //Move directions
    private const int mdNorth = 1;
    private const int mdSouth = 2;
    private const int mdEast = 3;
    private const int mdWest = 4;
    private const int mdGoto = 5;
  //Command real
    private const int comrSetEQ = 1;
    private const int comrSetJD = 2;
    private const int comrSetCoordinates = 3;
    private const int comrSetTracking = 4;
    private const int comrSetHemisphere = 5;
    private const int comrSetPierSide = 6;
    private const int comrPulseGuide = 7;

    private static ASCOM.DriverAccess.Telescope ActTele = null;
    /// <summary>
    /// Built at connection time; ActSpeed indexes into it without a check until StartMove uses it.
    /// </summary>
    private static ArrayList Rates = null;
    private static int ActSpeed = 0;
    /// <summary>
    /// Target of the next GoTo or Synchronize, kept in hours and degrees as the driver expects;
    /// both start at 0.
    /// </summary>
    private static double Ra = 0, Dec = 0;
    /// <summary>
    /// Status cache, with angles in radians and status_ST holding the driver's UTC date; the init
    /// indexes fill it and TeleGetValue and GetState read it. status_Alt, status_Az and
    /// status_Speed are only ever set to 0.
    /// </summary>
    private static double status_Ra = 0, status_Dec = 0, status_Alt = 0, status_Az = 0, status_Lon = 0, status_Lat = 0;
    private static System.DateTime status_ST = new System.DateTime(0);
    private static double status_Speed = 0,status_Tracking = 0,status_PierSide = 0,status_Hemisphere = 0;


    public static void ChoseTele(out System.Text.StringBuilder DriverName) {
      DriverName = new System.Text.StringBuilder(ASCOM.DriverAccess.Telescope.Choose(""));
    }

    public static UInt16 CreateTeleDriver(System.Text.StringBuilder DriverName) {
      string PDN = DriverName.ToString();
      // An existing driver is deleted first, so this call replaces it.
      if(ActTele != null) {
        DeleteTeleDriver();
      }
      if(ActTele == null) {
        try {
          ActTele = new ASCOM.DriverAccess.Telescope(PDN);
          ActTele.Connected = true;

          // Only the primary axis rates are read, and StartMove uses the resulting list for both
          // axes.
          IAxisRates Ax = ActTele.AxisRates(TelescopeAxes.axisPrimary);
          IEnumerator e = Ax.GetEnumerator();
          // The enumerator is placed on the first rate before the loop and advanced at the end of
          // each pass, so Current is the i-th rate.
          e.Reset();
          e.MoveNext();
          Rates = new ArrayList(Ax.Count);

          for (int i = 0; i < Ax.Count; i++) {
            IRate r = (IRate)e.Current;
            // With one or two rate ranges, each range that isn't constant is split into six evenly
            // spaced speeds from Minimum to Maximum. For example, 0 to 2 gives 0.00, 0.40, 0.80,
            // 1.20, 1.60 and 2.00, named Speed 1 to Speed 6, and a second range continues at Speed
            // 7. Otherwise each range contributes its midpoint, e.g. 1 to 3 gives one entry of
            // 2.00.
            if ((Ax.Count <= 2)&&(r.Minimum != r.Maximum)) {
              for (int j = 0; j < 6; j++) {
                Rate r2 = new Rate();
                r2.R = r.Minimum + j * (r.Maximum - r.Minimum) / 5.0;
                r2.Name = new System.Text.StringBuilder("Speed " + (i * 6 + j + 1).ToString() + " (" + r2.R.ToString("F2") + ")");
                Rates.Add(r2);
              }
            }
            else {
              Rate r2 = new Rate();
              r2.R = (r.Minimum + r.Maximum) / 2.0;
              r2.Name = new System.Text.StringBuilder("Speed " + (i + 1).ToString() + " (" + r2.R.ToString("F2") + ")");
              Rates.Add(r2);
            }
            e.MoveNext();
          }
          // Fills the status cache. The init calls catch their own driver errors and their results
          // are discarded, so a failing property leaves its field unchanged without failing the
          // create.
          TeleGetIntegerParameter(getiInitGetTracking, out _);
          TeleGetIntegerParameter(getiInitGetHemisphere, out _);
          TeleGetIntegerParameter(getiInitGetPierSide, out _);
          TeleGetIntegerParameter(getiInitGetLocation, out _);
          TeleGetIntegerParameter(getiInitGetJD, out _);
          TeleGetIntegerParameter(getiInitGetState, out _);
          return 1;
        }
        catch {
          // A driver that failed to connect or to give its rates is deleted again.
          DeleteTeleDriver();
          return 0;
        }
      }
      else {
        return 0;
      }
    }

    /// <summary>
    /// Errors are ignored; a telescope that can't disconnect is still disposed, and ActTele is
    /// cleared either way.
    /// </summary>
    public static void DeleteTeleDriver() {
      try {
        if(ActTele != null) {
          try { ActTele.Connected = false; }
          catch {; }
          ActTele.Dispose();
        }
      } catch {; } 
      ActTele = null;
    }

    public static bool TeleGetBooleanParameter(int Index, out bool Value) {
      if(ActTele != null) {
        try {
          switch(Index) {
            case gbConnected: {
              Value = ActTele.Connected;
              return true;
            }
            case gbAtHome: {
              Value = ActTele.AtHome;
              return true;
            }
            case gbAtPark: {
              Value = ActTele.AtPark;
              return true;
            }
            case gbCanFindHome: {
              Value = ActTele.CanFindHome;
              return true;
            }
            case gbCanPark: {
              Value = ActTele.CanPark;
              return true;
            }
            case gbCanSetPark: {
              Value = ActTele.CanSetPark;
              return true;
            }
            case gbCanUnPark: {
              Value = ActTele.CanUnpark;
              return true;
            }
            case gbCanPulseGuide: {
              Value = ActTele.CanPulseGuide;
              return true;
            }
            case gbCanSetTracking: {
              Value = ActTele.CanSetTracking;
              return true;
            }
            // Always false, matching comrSetHemisphere in CommandReal, which does nothing.
            case gbCanSetHemisphere: {
              Value = false;
              return true;
            }
            case gbCanSetPierSide: {
              Value = ActTele.CanSetPierSide;
              return true;
            }
            case gbCanSlew: {
              Value = ActTele.CanSlew;
              return true;
            }
            case gbCanSync: {
              Value = ActTele.CanSync;
              return true;
            }
            case gbSlewing: {
              Value = ActTele.Slewing;
              return true;
            }
            case gbGuideSlewing: {
              Value = ActTele.IsPulseGuiding;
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
    
    public static bool TeleGetIntegerParameter(int Index, out int Value) {
      // The pulse guide limit and the version indexes are answered before the driver check, so
      // they succeed even with no telescope.
      switch(Index) {
        case giMaxPulseGuideTime: {
          Value = int.MaxValue;
          return true;
        }
        case giVersion1:
        case giVersion2:
        case giVersion3:
        case giVersion4: {
          Value = 0;
          return true;
        }
      }
      if(ActTele != null) {
        try {
          switch(Index) {
              case giAlignment: {
                Value = 0;
                // Alignment codes are 1 for alt-az, 2 for polar and 3 for German polar; any other
                // mode leaves 0.
                switch(ActTele.AlignmentMode) {
                    case AlignmentModes.algAltAz: {
                      Value = 1;
                      break;
                    }
                    case AlignmentModes.algPolar: {
                      Value = 2;
                      break;
                    }
                    case AlignmentModes.algGermanPolar: {
                      Value = 3;
                      break;
                    }
                }
                return true;
              }
              case getiInitGetRADec: {
                // RA hours and Dec degrees become radians, e.g. 6 h gives π/2 and 45° gives π/4.
                status_Ra = ActTele.RightAscension * 2 * Math.PI / 24;
                status_Dec = ActTele.Declination * 2 * Math.PI / 360;
                Value = 0;
                return true;
              }
            case getiInitGetTracking: {
              // Uses the same codes as comrSetTracking: 1 off, 2 sidereal, 3 lunar, 4 solar, 5
              // King. A rate outside these keeps the previous code.
              if(ActTele.Tracking) {
                switch(ActTele.TrackingRate) {
                  case DriveRates.driveSidereal: {
                    status_Tracking = 2;
                    break;
                  }
                  case DriveRates.driveLunar: {
                    status_Tracking = 3;
                    break;
                  }
                  case DriveRates.driveSolar: {
                    status_Tracking = 4;
                    break;
                  }
                  case DriveRates.driveKing: {
                    status_Tracking = 5;
                    break;
                  }
                }
              }
              else {
                status_Tracking = 1;
              }
              Value = (int)status_Tracking;
              return true;
            }
            case getiInitGetHemisphere: {
              // Hemisphere is never read from the driver and is always cached as 0.
              status_Hemisphere = 0;
              Value = 0;
              return true;
            }
            case getiInitGetPierSide: {
              // Pier codes are 0 unknown, 2 east and 3 west; comrSetPierSide also takes 1 as
              // unknown. Any other driver value keeps the last code.
              switch(ActTele.SideOfPier) {
                  case PierSide.pierUnknown: {
                    status_PierSide = 0;
                    break;
                  }
                  case PierSide.pierEast: {
                    status_PierSide = 2;
                    break;
                  }
                  case PierSide.pierWest: {
                    status_PierSide = 3;
                    break;
                  }
              }
              Value = (int)status_PierSide;
              return true;
            }
            case getiInitGetLocation: {
              status_Lon = ActTele.SiteLongitude * 2 * Math.PI / 360;
              status_Lat = ActTele.SiteLatitude * 2 * Math.PI / 360;
              Value = 0;
              return true;
            }
            case getiInitGetJD: {
              // Kept as a DateTime and converted only when read: TeleGetValue returns it as a
              // Julian date and GetState as a file time.
              status_ST = ActTele.UTCDate;
              Value = 0;
              return true;
            }
            case getiInitGetState: {
              // Runs a full refresh. RA and Dec are read here, alt, az and speed are zeroed, and
              // the other parts reuse their own init indexes. Those nested calls catch their own
              // errors, so one failing property doesn't stop the rest, and Value is reset to 0
              // after they overwrite it.
              status_Ra = ActTele.RightAscension * 2 * Math.PI / 24;
              status_Dec = ActTele.Declination * 2 * Math.PI / 360;
              
              status_Alt = 0;
              status_Az = 0;

              status_Speed = 0;
              TeleGetIntegerParameter(getiInitGetJD, out Value);
              TeleGetIntegerParameter(getiInitGetLocation, out Value);
              TeleGetIntegerParameter(getiInitGetPierSide, out Value);
              TeleGetIntegerParameter(getiInitGetTracking, out Value);
              Value = 0;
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

    public static bool TeleGetStringParameter(int Index, out System.Text.StringBuilder Value) {
      if(ActTele != null) {
        try {
          switch(Index) {
              case gsTelescopeDescription: {
                // The driver Name serves as the description, while the manufacturer and serial
                // number are always empty.
                Value = new System.Text.StringBuilder(ActTele.Name);
                return true;
              }
              case gsManufacturer: {
                Value = new System.Text.StringBuilder("");
                return true;
              }
              case gsSerialNumber: {
                Value = new System.Text.StringBuilder("");
                return true;
              }
          }
        }
        catch {
          Value = new System.Text.StringBuilder("ASCOM telescope");
          return false;
        }
      }
      // Reached with no driver or with an unknown index. Both return true, with the generic name
      // given only for the description index.
      if(Index == gsTelescopeDescription) {
        Value = new System.Text.StringBuilder("ASCOM telescope");
      }
      else {
        Value = new System.Text.StringBuilder("");
      }
      return true;
    }

    /// <summary>
    /// Answers from cached fields without checking ActTele, so after deletion it still returns the
    /// last cached values with true.
    /// </summary>
    public static bool TeleGetValue(int Index, out double Value) {
      if(Index == gfMaxPulseGuideTime) {
        // The maximum pulse guide time is always reported as int.MaxValue.
        Value = int.MaxValue;
        return true;
      }
      if(Index == gfGetLocationLon) {
        Value = status_Lon;
        return true;
      }
      if(Index == gfGetLocationLat) {
        Value = status_Lat;
        return true;
      }
      if(Index == gfGetJD) {
        // OADate 0 lies at Julian date 2415018.5, so adding that offset converts, e.g. OADate 1.5
        // gives JD 2415020.0. comrSetJD applies the reverse.
        Value = status_ST.ToOADate()+2415018.5;
        return true;
      }
      if(Index == gfGetRA) {
        Value = status_Ra;
        return true;
      }
      if(Index == gfGetDec) {
        Value = status_Dec;
        return true;
      }
      Value = 0;
      return false;
    }

    public static UInt16 CommandCard(UInt32 Command, UInt32 Value) {
      if(ActTele != null) {
        try {
          switch(Command) {
              case comcGetStatus: {
                if(ActTele.Connected)
                    return 1;
                else
                    return 0;
              }
              case comcSetSpeed: {
                // The speed index is stored without a check. An index outside Rates makes the
                // later StartMove throw, which returns 0.
                ActSpeed = (int)Value;
                return 1;
              }
              case comcStartMove: {
                // East and West move the primary axis, North and South the secondary, and South
                // and West negate the rate. For example, with a stored rate of 0.8, West gives
                // MoveAxis(primary, -0.8) and North gives MoveAxis(secondary, 0.8).
                double speed = ((Rate)Rates[ActSpeed]).R;
                TelescopeAxes axes;
                if((Value == mdEast)||(Value == mdWest))
                  axes = TelescopeAxes.axisPrimary;
                else
                  axes = TelescopeAxes.axisSecondary;
                if((Value == mdSouth)||(Value == mdWest))
                  speed = -1 * speed;
                ActTele.MoveAxis(axes, speed);
                return 1;
              }
              case comcStopMove: {
                TelescopeAxes axes;
                // mdGoto aborts a slew. Any other direction stops the matching axis with a zero
                // rate, so North and South both stop the secondary axis.
                if(Value == mdGoto)
                  ActTele.AbortSlew();
                else {
                  if((Value == mdEast)||(Value == mdWest))
                    axes = TelescopeAxes.axisPrimary;
                  else
                    axes = TelescopeAxes.axisSecondary;
                  ActTele.MoveAxis(axes, 0);
                }
                return 1;
              }
              case comcGoTo: {
                // Uses the Ra and Dec last staged by comrSetEQ. The slew is asynchronous, so 1
                // means only that it started; progress is read through gbSlewing.
                ActTele.SlewToCoordinatesAsync(Ra, Dec);
                return 1;
              }
              case comcSynchronize: {
                ActTele.SyncToCoordinates(Ra, Dec);
                return 1;
              }
              case comcSetPark: {
                ActTele.SetPark();
                return 1;
              }
              case comcPark: {
                ActTele.Park();
                return 1;
              }
              case comcUnpark: {
                ActTele.Unpark();
                return 1;
              }
              case comcHome: {
                ActTele.FindHome();
                return 1;
              }
          }
        }
        catch {
          return 0;
        }
      }
      return 0;

    }

    public static UInt16 CommandReal(UInt32 Command, double Value1, double Value2) {
      if(ActTele != null) {
        try {
          switch(Command) {
              case comrSetEQ: {
                // Radians from the caller become hours and degrees, e.g. π/2 and π/4 give 6 h and
                // 45°.
                Ra = Value1 * 24 / (2 * Math.PI);
                Dec = Value2 * 180 / Math.PI;
                return 1;
              }
              case comrSetJD: {
                // Reverses TeleGetValue's Julian date, e.g. JD 2415020.0 becomes OADate 1.5, which
                // is marked as UTC before being sent.
                System.DateTime t = System.DateTime.SpecifyKind(System.DateTime.FromOADate(Value1 - 2415018.5), System.DateTimeKind.Utc);
                ActTele.UTCDate = t;
                return 1;
              }
              case comrSetCoordinates: {
                // Longitude and latitude arrive in radians and are sent in degrees.
                ActTele.SiteLongitude = Value1 * 360 / (2 * Math.PI);
                ActTele.SiteLatitude = Value2 * 360 / (2 * Math.PI);
                return 1;
              }
              case comrSetTracking: {
                // Uses codes 1 to 5 as in getiInitGetTracking. Zero or a negative value turns
                // tracking off, fractions are truncated (2.7 means sidereal), and a code above 5
                // changes nothing yet still returns 1.
                if(Value1 > 0) {
                  switch((int)Value1) {
                    case 1: {
                      ActTele.Tracking = false;
                      return 1;
                    }
                    case 2: {
                      ActTele.Tracking = true;
                      ActTele.TrackingRate = DriveRates.driveSidereal;
                      return 1;
                    }
                    case 3: {
                      ActTele.Tracking = true;
                      ActTele.TrackingRate = DriveRates.driveLunar;
                      return 1;
                    }
                    case 4: {
                      ActTele.Tracking = true;
                      ActTele.TrackingRate = DriveRates.driveSolar;
                      return 1;
                    }
                    case 5: {
                      ActTele.Tracking = true;
                      ActTele.TrackingRate = DriveRates.driveKing;
                      return 1;
                    }
                  }
                }
                else {
                  ActTele.Tracking = false;
                }
                return 1;
              }
              case comrSetHemisphere: {
                // Accepted and ignored, since the hemisphere isn't sent to the driver.
                return 1;
              }
              case comrSetPierSide: {
                // Codes 0 and 1 both mean unknown. Any code outside 0 to 3 returns 0 without
                // touching the driver.
                switch((int)Value1) {
                    case 0:
                    case 1: {
                      ActTele.SideOfPier = PierSide.pierUnknown;
                      return 1;
                    }
                    case 2: {
                      ActTele.SideOfPier = PierSide.pierEast;
                      return 1;
                    }
                    case 3: {
                      ActTele.SideOfPier = PierSide.pierWest;
                      return 1;
                    }
                }
                return 0;
              }
              case comrPulseGuide: {
                // Value1 and Value2 are signed durations in milliseconds for RA and Dec, e.g. -200
                // and 500 pulse west for 200 and then north for 500. A zero value sends a
                // zero-length west or south pulse. The two pulses are issued one after the other,
                // and if the first throws the second isn't sent.
                if(Value1 > 0) {
                    ActTele.PulseGuide(GuideDirections.guideEast, (int)Value1);
                }
                else {
                    ActTele.PulseGuide(GuideDirections.guideWest, (int)(-1 * Value1));
                }
                if(Value2 > 0) {
                    ActTele.PulseGuide(GuideDirections.guideNorth, (int)Value2);
                }
                else {
                    ActTele.PulseGuide(GuideDirections.guideSouth, (int)(-1 * Value2));
                }
                return 1;
              }
          }
        }
        catch {
          return 0;
        }
      }
      return 0;
    }

    public static UInt16 EnumerateSpeed(int Index, out System.Text.StringBuilder Name) {
      if(ActTele != null) {
        try {
          // Callers enumerate from 0 until this returns 0, and a negative index throws inside the
          // try and also returns 0. The name is copied, so the caller can't change the list.
          if(Index < Rates.Count) {
            if(Rates[Index]!=null) {
              Rate r = (Rate)Rates[Index];
              Name = new System.Text.StringBuilder(r.Name.ToString());
              return 1;
            }
          }
        }
        catch {
          Name = new System.Text.StringBuilder("");
          return 0;
        }
      }
      Name = new System.Text.StringBuilder("");
      return 0;
    }

    /// <summary>
    /// Copies the whole cache in one call and reads no driver property, so the values are only as
    /// fresh as the last init refresh. ST is a UTC file time. If status_ST still holds DateTime(0),
    /// which lies before the file-time range, ToFileTimeUtc throws and every output comes back 0.
    /// </summary>
    public static UInt16 GetState(out double Ra, out double Dec, out double Alt, out double Az, out double Lon, out double Lat, out long ST, out double Speed, out double Tracking, out double PierSide, out double Hemisphere) {
      if(ActTele != null) {
        try {
          Ra = status_Ra;
          Dec = status_Dec;
          Alt = status_Alt;
          Az = status_Az;
          Lon = status_Lon;
          Lat = status_Lat;
          ST = status_ST.ToFileTimeUtc();
          Speed = status_Speed;
          Tracking = status_Tracking;
          PierSide = status_PierSide;
          Hemisphere = status_Hemisphere;
          return 1;
        }
        catch {
          Ra = Dec = Alt = Az = Lon = Lat = Speed = Tracking = PierSide = Hemisphere = 0;
          ST = 0;
          return 0;
        }
      }
      Ra = Dec = Alt = Az = Lon = Lat = Speed = Tracking = PierSide = Hemisphere = 0;
      ST = 0;
      return 0;
    }
  }
}
