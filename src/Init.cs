/*
 * Hands the camera, filter wheel, dome, focuser and telescope handlers to clr_cp through four
 * registration calls, creating one delegate per static handler method. Each delegate is also
 * stored in a private static field of Init, so the same instances stay referenced after InitModule
 * returns. Filter wheel handlers go through the camera registration rather than a call of their
 * own. InitModule must run before clr_cp can reach any of these handlers through this path.
 */
namespace ascom_clr_cs {
    /// <summary>
    /// Every member is static, and InitModule is the single entry point.
    /// </summary>
    public class Init {
        /// <summary>
        /// Each field holds the exact delegate instance passed to clr_cp, so it stays reachable for
        /// the life of the application domain. A delegate created only as a call argument could be
        /// garbage-collected once the call returns. That matters if the receiver keeps just a raw
        /// function pointer to it.
        /// </summary>
        private static clr_cp.ChooseCamera localChooseCamera;
        private static clr_cp.CreateCameraDriver localCreateCameraDriver;
        private static clr_cp.DeleteCameraDriver localDeleteCameraDriver;
        private static clr_cp.GetValue localGetValue;
        private static clr_cp.GetStringParameter localGetStringParameter;
        private static clr_cp.GetIntegerParameter localGetIntegerParameter;
        private static clr_cp.GetBooleanParameter localGetBooleanParameter;
        private static clr_cp.SetGain localSetGain;
        private static clr_cp.SetBinning localSetBinning;
        private static clr_cp.StartImageExposure localStartImageExposure;
        private static clr_cp.ImageReady localImageReady;
        private static clr_cp.GetImage localGetImage;
        private static clr_cp.AbortExposure localAbortExposure;
        private static clr_cp.SetTemperature localSetTemperature;
        private static clr_cp.EnumerateReadModes localEnumerateReadModes;
        private static clr_cp.SetReadMode localSetReadMode;
        private static clr_cp.DoSetupDialog localDoSetupDialog;
        private static clr_cp.MoveTelescope localMoveTelescope;

        /// <summary>
        /// These filter wheel delegates, and the two declared further down, are all passed to
        /// RegisterCamera, since there is no separate filter wheel registration.
        /// </summary>
        private static clr_cp.ChooseFilterWheel localChooseFilterWheel;
        private static clr_cp.CreateFilterWheelDriver localCreateFilterWheelDriver;
        private static clr_cp.DeleteFilterWheelDriver localDeleteFilterWheelDriver;
        private static clr_cp.SetFilterWheelPosition localSetFilterWheelPosition;
        private static clr_cp.GetSetFilterWheelPosition localGetSetFilterWheelPosition;

        /// <summary>
        /// localCreateDomeDrive is bound to Dome.CreateDomeDriver, so the field name and the method
        /// name differ.
        /// </summary>
        private static clr_cp.ChoseDome localChoseDome;
        private static clr_cp.CreateDomeDrive localCreateDomeDrive;
        private static clr_cp.DeleteDomeDriver localDeleteDomeDriver;
        private static clr_cp.DomeGetValue localDomeGetValue;
        private static clr_cp.DomeGetStringParameter localDomeGetStringParameter;
        private static clr_cp.DomeGetIntegerParameter localDomeGetIntegerParameter;
        private static clr_cp.DomeGetBooleanParameter localDomeGetBooleanParameter;
        private static clr_cp.DomeCommand localDomeCommand;

        /// <summary>
        /// These are declared apart from the other filter wheel fields, yet they are passed to
        /// RegisterCamera as its last two arguments, right after the other filter wheel handlers.
        /// </summary>
        private static clr_cp.GetFilterWheelCount localGetFilterWheelCount;
        private static clr_cp.EnumFilterNames localEnumFilterNames;

        private static clr_cp.ChoseFocuser localChoseFocuser;
        private static clr_cp.CreateFocuserDrive localCreateFocuserDrive;
        private static clr_cp.DeleteFocuserDriver localDeleteFocuserDriver;
        private static clr_cp.FocuserGetValue localFocuserGetValue;
        private static clr_cp.FocuserGetStringParameter localFocuserGetStringParameter;
        private static clr_cp.FocuserGetIntegerParameter localFocuserGetIntegerParameter;
        private static clr_cp.FocuserGetBooleanParameter localFocuserGetBooleanParameter;
        private static clr_cp.FocuserMove localFocuserMove;
        private static clr_cp.FocuserStop localFocuserStop;

        /// <summary>
        /// localTeleGetState is bound to Telescope.GetState rather than a method named
        /// TeleGetState.
        /// </summary>
        private static clr_cp.ChoseTele localChoseTele;
        private static clr_cp.CreateTeleDriver localCreateTeleDriver;
        private static clr_cp.DeleteTeleDriver localDeleteTeleDriver;
        private static clr_cp.CommandCard localCommandCard;
        private static clr_cp.CommandReal localCommandReal;
        private static clr_cp.EnumerateSpeed localEnumerateSpeed;
        private static clr_cp.TeleGetValue localTeleGetValue;
        private static clr_cp.TeleGetStringParameter localTeleGetStringParameter;
        private static clr_cp.TeleGetIntegerParameter localTeleGetIntegerParameter;
        private static clr_cp.TeleGetBooleanParameter localTeleGetBooleanParameter;
        private static clr_cp.TeleGetState localTeleGetState;

        /// <summary>
        /// Each assignment inside the argument lists stores the new delegate in its field and also
        /// yields it as the argument, so the field and the registered delegate are the same object.
        /// Calling InitModule again creates fresh delegates, overwrites the fields and registers
        /// them again.
        /// </summary>
        public static unsafe void InitModule() {
            // The arguments are eighteen camera handlers followed by seven filter wheel handlers.
            // Assigning each method to its typed field checks it against that delegate type.
            // However, two handlers with identical signatures could still be swapped without a
            // compile error, so keep this order matched to RegisterCamera's parameters.
            clr_cp.RegisterCamera(localChooseCamera = Camera.ChooseCamera, localCreateCameraDriver = Camera.CreateCameraDriver, localDeleteCameraDriver = Camera.DeleteCameraDriver, localGetValue = Camera.GetValue, localGetStringParameter = Camera.GetStringParameter, localGetIntegerParameter = Camera.GetIntegerParameter, localGetBooleanParameter = Camera.GetBooleanParameter, localSetGain = Camera.SetGain, localSetBinning = Camera.SetBinning, localStartImageExposure = Camera.StartImageExposure, localImageReady = Camera.ImageReady, localGetImage = Camera.GetImage, localAbortExposure = Camera.AbortExposure, localSetTemperature = Camera.SetTemperature, localEnumerateReadModes = Camera.EnumerateReadModes, localSetReadMode = Camera.SetReadMode, localDoSetupDialog = Camera.DoSetupDialog, localMoveTelescope = Camera.MoveTelescope, localChooseFilterWheel = FilterWheel.ChooseFilterWheel, localCreateFilterWheelDriver = FilterWheel.CreateFilterWheelDriver, localDeleteFilterWheelDriver = FilterWheel.DeleteFilterWheelDriver, localSetFilterWheelPosition = FilterWheel.SetFilterWheelPosition, localGetSetFilterWheelPosition = FilterWheel.GetSetFilterWheelPosition, localGetFilterWheelCount = FilterWheel.GetFilterWheelCount, localEnumFilterNames = FilterWheel.EnumFilterNames);
            // Passes eight dome handlers, ending with the generic DomeCommand delegate.
            clr_cp.RegisterDome(localChoseDome = Dome.ChoseDome, localCreateDomeDrive = Dome.CreateDomeDriver, localDeleteDomeDriver = Dome.DeleteDomeDriver, localDomeGetValue = Dome.DomeGetValue, localDomeGetStringParameter = Dome.DomeGetStringParameter, localDomeGetIntegerParameter = Dome.DomeGetIntegerParameter, localDomeGetBooleanParameter = Dome.DomeGetBooleanParameter, localDomeCommand = Dome.DomeCommand);
            // Passes nine focuser handlers, with FocuserMove and FocuserStop last.
            clr_cp.RegisterFocuser(localChoseFocuser = Focuser.ChoseFocuser, localCreateFocuserDrive = Focuser.CreateFocuserDriver, localDeleteFocuserDriver = Focuser.DeleteFocuserDriver, localFocuserGetValue = Focuser.FocuserGetValue, localFocuserGetStringParameter = Focuser.FocuserGetStringParameter, localFocuserGetIntegerParameter = Focuser.FocuserGetIntegerParameter, localFocuserGetBooleanParameter = Focuser.FocuserGetBooleanParameter, localFocuserMove = Focuser.FocuserMove, localFocuserStop = Focuser.FocuserStop);
            // Passes eleven telescope handlers, with the state query last.
            clr_cp.RegisterTele(localChoseTele = Telescope.ChoseTele, localCreateTeleDriver = Telescope.CreateTeleDriver, localDeleteTeleDriver = Telescope.DeleteTeleDriver, localCommandCard = Telescope.CommandCard, localCommandReal = Telescope.CommandReal, localEnumerateSpeed = Telescope.EnumerateSpeed, localTeleGetValue = Telescope.TeleGetValue, localTeleGetStringParameter = Telescope.TeleGetStringParameter, localTeleGetIntegerParameter = Telescope.TeleGetIntegerParameter, localTeleGetBooleanParameter = Telescope.TeleGetBooleanParameter, localTeleGetState = Telescope.GetState);

        }
    }
}
