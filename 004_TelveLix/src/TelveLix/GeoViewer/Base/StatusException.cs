/*
 * Carries a numeric status alongside an exception message so that native viewer failures can be
 * raised as .NET exceptions. When only a status is given, the message is built from the name of
 * the matching constant in LT_STATUS, found through reflection. Constructors without a status
 * argument leave it at 1. Two static factories build exceptions from Windows error state without
 * throwing them: one from the common dialog extended error, one from the last Win32 error as
 * formatted by the system.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Base
{
    /// <summary>
    /// Marked serializable to follow the standard exception pattern; the protected constructor that
    /// takes SerializationInfo is the one deserialization calls.
    /// </summary>
    [Serializable]
    public class StatusException : Exception, ISerializable
    {

        /// <summary>
        /// Starts at 1, and every constructor without a status argument leaves it there, so Status
        /// always has a value.
        /// </summary>
        private UInt32 _status = 1u;

        public StatusException(UInt32 sts, string message)
            : base(message)
        {
            // Stores the caller's status as given; it is not checked against LT_STATUS here.
            _status = sts;
        }

        /// <summary>
        /// The message names the status from the LT_STATUS table, e.g. "Cancelled (status 3)".
        /// </summary>
        public StatusException(UInt32 sts)
            : this(sts, StatusName(sts))
        {
        }

        /// <summary>
        /// Returns the first field that GetFields yields whose value equals sts, so a duplicated
        /// value resolves to that field. With no match, 4242 gives "Unknown status (status 4242)".
        /// </summary>
        private static string StatusName(UInt32 sts)
        {
            // GetValue(null) only works for static fields, and the (uint) cast unboxes. Every
            // public field of LT_STATUS must therefore be a static uint, or the lookup throws.
            var field = typeof(LT_STATUS).GetFields().FirstOrDefault(f => (uint)f.GetValue(null) == sts);
            return string.Format("{0} (status {1})", field != null ? field.Name : "Unknown status", sts);
        }

        /// <summary>
        /// Read-only; the value is fixed once the object is constructed.
        /// </summary>
        public UInt32 Status
        {
            get
            {
                return _status;
            }
        }


        public StatusException(string message, Exception inner)
            : base(message, inner)
        {

        }

        public StatusException(string message)
            : base(message)
        {
        }

        public StatusException()
        {
        }

        protected StatusException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// Windows only
        public static StatusException PrintDlgError()
        {
            // Every recognised failure code keeps this status; only CDERR_GENERALCODES and
            // unmatched codes reset it to 0.
            uint status = 1000001u;
            string message;

            // CommDlgExtendedError reports the outcome of the most recent common dialog call, so
            // this method has to run right after the failed PrintDlg.
            uint err = Module1.CommDlgExtendedError();
            // Print dialog codes (PDERR_*) and generic common dialog codes (CDERR_*) share one
            // switch; the compiler rejects duplicate constant case labels, so their values cannot
            // overlap.
            switch (err)
            {
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_DIALOGFAILURE: //= 0xFFFF,
                    message = "The dialog box could not be created. The common dialog box function's call to the DialogBox function failed. For example, this error occurs if the common dialog box call specifies an invalid window handle.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_GENERALCODES: //= 0x0000,
                    message = "Not actually an error";
                    // Status 0 marks the result as no failure, so a caller can test Status before
                    // deciding to throw.
                    status = 0u;
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_SETUPFAILURE: //                = 0x1001,
                    message = "The PrintDlg function failed to load the required resources.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_PARSEFAILURE: //               = 0x1002,
                    message = "The PrintDlg function failed to parse the strings in the [devices] section of the WIN.INI file.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_RETDEFFAILURE: //                  = 0x1003,
                    message = "The PD_RETURNDEFAULT flag was specified in the Flags member of the PRINTDLG structure, but the hDevMode or hDevNames member was not NULL.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_LOADDRVFAILURE: //               = 0x1004,
                    message = "The PrintDlg function failed to load the device driver for the specified printer.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_GETDEVMODEFAIL: //                = 0x1005,
                    message = "The printer driver failed to initialize a DEVMODE structure.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_INITFAILURE: //              = 0x1006,
                    message = "The PrintDlg function failed during initialization, and there is no more specific extended error code to describe the failure. This is the generic default error code for the function.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_NODEVICES: //                 = 0x1007,
                    message = "No printer drivers were found.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_NODEFAULTPRN: //              = 0x1008,
                    message = "A default printer does not exist.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_DNDMMISMATCH: //             = 0x1009,
                    message = "The data in the DEVMODE and DEVNAMES structures describes two different printers.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_CREATEICFAILURE: //               = 0x100A,
                    message = "The PrintDlg function failed when it attempted to create an information context.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_PRINTERNOTFOUND: //              = 0x100B,
                    message = "The [devices] section of the WIN.INI file did not contain an entry for the requested printer.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.PDERR_DEFAULTDIFFERENT: //         = 0x100C
                    message = "You called the PrintDlg function with the DN_DEFAULTPRN flag specified in the wDefault member of the DEVNAMES structure, but the printer described by the other structure members did not match the current default printer. This error occurs when you store the DEVNAMES structure, and the user changes the default printer by using the Control Panel.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_STRUCTSIZE: //                  = 0x0001,
                    message = "The lStructSize member of the initialization structure for the corresponding common dialog box is invalid.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_INITIALIZATION: //              = 0x0002,
                    message = "The common dialog box function failed during initialization. This error often occurs when sufficient memory is not available.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_NOTEMPLATE: //                  = 0x0003,
                    message = "The ENABLETEMPLATE flag was set in the Flags member of the initialization structure for the corresponding common dialog box, but you failed to provide a corresponding template.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_NOHINSTANCE: //                 = 0x0004
                    message = "The ENABLETEMPLATE flag was set in the Flags member of the initialization structure for the corresponding common dialog box, but you failed to provide a corresponding instance handle.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_LOADSTRFAILURE: //               = 0x0005,
                    message = "The common dialog box function failed to load a specified string.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_FINDRESFAILURE: //                = 0x0006,
                    message = "The common dialog box function failed to find a specified resource.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_LOADRESFAILURE: //                = 0x0007,
                    message = "The common dialog box function failed to load a specified resource.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_LOCKRESFAILURE: //                = 0x0008,
                    message = "The common dialog box function failed to lock a specified resource.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_MEMALLOCFAILURE: //              = 0x0009,
                    message = "The common dialog box function was unable to allocate memory for internal structures.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_MEMLOCKFAILURE: //                = 0x000A,
                    message = "The common dialog box function was unable to lock the memory associated with a handle.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_NOHOOK: //                   = 0x000B,
                    message = "The ENABLEHOOK flag was set in the Flags member of the initialization structure for the corresponding common dialog box, but you failed to provide a pointer to a corresponding hook procedure.";
                    break;
                case (uint)Module1.COMMON_DLG_ERRORS.CDERR_REGISTERMSGFAIL: //               = 0x000C
                    message = "The RegisterWindowMessage function returned an error code when it was called by the common dialog box function.";
                    break;
                default:
                    // Any code not listed here, including codes from other dialog families, is
                    // treated like CDERR_GENERALCODES: status 0 with the same message.
                    message = "Not actually an error";
                    status = 0u;
                    break;

            }
            // The exception is returned, not thrown, and the caller decides. For example, a code
            // equal to PDERR_NODEFAULTPRN yields status 1000001 with "A default printer does not
            // exist."
            return new StatusException(status, message);
        }


        public static unsafe StatusException GetLastErrorWin32()
        {
            const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
            const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
            // Read first, since any later native call, FormatMessageW included, may overwrite the
            // last-error value.
            UInt32 errorCode = Module1.GetLastError();
            char* messageBuffer = null;
            // With FORMAT_MESSAGE_ALLOCATE_BUFFER, FormatMessageW allocates the text itself and
            // writes its address into messageBuffer. That is why the pointer's own address is
            // passed, cast to char*, and why the size argument 0 acts as a minimum, not a limit.
            Module1.FormatMessageW(FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM, null, errorCode, 0x400, (char*)&messageBuffer, 0, null);
            // Copies characters up to the terminating null. If FormatMessageW failed,
            // messageBuffer is still null and the message comes out empty.
            string message = new string(messageBuffer);

            // The status is fixed here and does not depend on errorCode, so the error code reaches
            // the caller only through the message text.
            return new StatusException(1000002u, message);
        }



    }


}
