/*
 * Builds the fixed-size configuration command buffer that the native scpCfgCmnd entry point
 * expects, fills it from managed command objects, and returns the native call's bool result. Every
 * path lays out the unmanaged buffer the same way: a 16-bit command code at offset 0, a 16-bit
 * zero at offset 2, and the payload at the offset of cfgCmndBuffer inside CFG_CMND. Commands whose
 * payload is a header plus one of several alternative bodies have their own overloads, which write
 * the header and then place the body chosen by a discriminator field. The IConfigCommand overload
 * routes those command codes to them and marshals any other object whole. Buffer size comes from
 * SizeofCfgCmnd, which asks the native library when it can.
 */
using System;
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Holds no instance state, so each call allocates, fills and releases its own unmanaged buffer
    /// and calls do not share memory.
    /// </summary>
    public class SCPConfig
    {
        /// <summary>
        /// These Win32 imports let SizeofCfgCmnd check whether scpd_net.dll exports GetCfgCmndSize
        /// before calling it through SCPDLL.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr FreeLibrary(IntPtr library);

        /// <summary>
        /// Returns IntPtr.Zero when the module does not export the named function, which
        /// SizeofCfgCmnd uses as a presence test.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string FunctionName);

        /// <summary>
        /// The command code alone selects the route, so the object's runtime type must match the
        /// cast for codes 118, 601, 2250, 903, 904 and 910, or the cast throws
        /// InvalidCastException; a null object with one of those codes reaches an overload that
        /// returns false.
        /// </summary>
        public bool scpCfgCmndEx(Int16 command, IConfigCommand _obj)
        {
            bool bResult = false;
            try
            {
                // Each routed code goes to the overload that understands its header-plus-variant
                // layout; marshalling such an object whole would not place the chosen variant
                // where the native side reads it.
                if (command == 118)
                    bResult = scpCfgCmndEx(command, (CC_ACTN)_obj);
                else if (command == 601)
                    bResult = scpCfgCmndEx(command, (CC_SIOCOMMAND)_obj);
                else if (command == 2250)
                    bResult = scpCfgCmndEx(command, (CC_SCP_LOGIN)_obj);
                else if (command == 903)
                    bResult = scpCfgCmndEx(command, (CC_WEB_CONFIG_HOST_COMM_PRIM)_obj);
                else if (command == 904)
                    bResult = scpCfgCmndEx(command, (CC_WEB_CONFIG_HOST_COMM_ALT)_obj);
                else if (command == 910)
                    bResult = scpCfgCmndEx(command, (CC_WEB_CONFIG_CENTRAL_STATION)_obj);
                else
                {
                    // For every other code the object is treated as a flat structure and copied as
                    // a single block into the payload area.
                    int size = SizeofCfgCmnd();
                    IntPtr ptr = Marshal.AllocHGlobal(size);
                    Marshal.WriteInt16(ptr, command);
                    // The second 16-bit field is always cleared to zero before the payload is
                    // written.
                    Marshal.WriteInt16(IntPtr.Add(ptr, 2), 0);
                    // The payload offset is taken from the CFG_CMND layout through
                    // Marshal.OffsetOf, so it follows that structure's definition rather than a
                    // fixed number.
                    IntPtr structOffset = IntPtr.Add(ptr, (int)Marshal.OffsetOf(typeof(CFG_CMND), "cfgCmndBuffer"));
                    if (command != 118)
                        Marshal.StructureToPtr(_obj, structOffset, true);
                    // The native function receives only the pointer; its bool result is what this
                    // method returns.
                    bResult = SCPDLL.scpCfgCmnd(ptr);
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (ArgumentNullException _exc)
            {
                // A null payload makes StructureToPtr throw ArgumentNullException, which surfaces
                // here as a new ArgumentNullException built from the original message.
                throw new ArgumentNullException(_exc.Message);
            }
            catch (OutOfMemoryException _exc)
            {
                throw _exc;
            }
            return bResult;
        }

        /// <summary>
        /// Returns false without touching native code when the struct is null or the command is not
        /// 118; otherwise it sends the action header followed by the one action body selected by
        /// the header's action type.
        /// </summary>
        public bool scpCfgCmndEx(Int16 command, CC_ACTN commandStruct)
        {
            bool bResult = false;

            if (commandStruct == null)
                return false;

            if (command == 118)
            {
                IntPtr ptr;
                int size = SizeofCfgCmnd();
                try
                {
                    // Allocation happens outside the second try block, so the finally below only
                    // runs once there is a buffer to free.
                    ptr = Marshal.AllocHGlobal(size);
                }
                catch (OutOfMemoryException _exc)
                {
                    throw _exc;
                }

                try
                {
                    Marshal.WriteInt16(ptr, command);
                    Marshal.WriteInt16(IntPtr.Add(ptr, 2), 0);

                    IntPtr structOffset = IntPtr.Add(ptr, (int)Marshal.OffsetOf(typeof(CFG_CMND), "cfgCmndBuffer"));
                    // The header goes first; the action body is then written over the header's arg
                    // region, so both must share the layout of the native union.
                    Marshal.StructureToPtr(commandStruct.hdr, structOffset, true);

                    // The body starts at the offset of the arg field within CC_ACTN_HDR, measured
                    // from the payload start.
                    IntPtr offset = IntPtr.Add(structOffset, (int)Marshal.OffsetOf(typeof(CC_ACTN_HDR), "arg"));
                    // Only the low byte of action_type picks the body, so for example 0x0203 masks
                    // to 3 and sends acr_mode, while the full value stays in the header already
                    // written.
                    switch (commandStruct.hdr.action_type & 0xFF)
                    {
                        case 1:
                            Marshal.StructureToPtr(commandStruct.mp_mask, offset, true);
                            break;
                        case 2:
                            Marshal.StructureToPtr(commandStruct.cp_ctl, offset, true);
                            break;
                        case 3:
                            Marshal.StructureToPtr(commandStruct.acr_mode, offset, true);
                            break;
                        case 4:
                            Marshal.StructureToPtr(commandStruct.fo_mask, offset, true);
                            break;
                        case 5:
                            Marshal.StructureToPtr(commandStruct.ho_mask, offset, true);
                            break;
                        case 6:
                            // Action types 6 and 22 both send the unlock body.
                            Marshal.StructureToPtr(commandStruct.unlock, offset, true);
                            break;
                        case 7:
                            Marshal.StructureToPtr(commandStruct.proc, offset, true);
                            break;
                        case 8:
                            Marshal.StructureToPtr(commandStruct.tv_ctl, offset, true);
                            break;
                        case 9:
                            Marshal.StructureToPtr(commandStruct.tz_ctl, offset, true);
                            break;
                        case 10:
                            Marshal.StructureToPtr(commandStruct.led_mode, offset, true);
                            break;
                        case 11:
                            Marshal.StructureToPtr(commandStruct.apb_free, offset, true);
                            break;
                        case 12:
                            Marshal.StructureToPtr(commandStruct.dial_str, offset, true);
                            break;
                        case 13:
                            Marshal.StructureToPtr(commandStruct.hexout, offset, true);
                            break;
                        case 14:
                            Marshal.StructureToPtr(commandStruct.mpg_set, offset, true);
                            break;
                        case 15:
                            Marshal.StructureToPtr(commandStruct.mpg_test_mask, offset, true);
                            break;
                        case 16:
                            Marshal.StructureToPtr(commandStruct.mpg_test_active, offset, true);
                            break;
                        case 17:
                            Marshal.StructureToPtr(commandStruct.area_set, offset, true);
                            break;
                        case 18:
                            Marshal.StructureToPtr(commandStruct.acr_abort, offset, true);
                            break;
                        case 19:
                            Marshal.StructureToPtr(commandStruct.rled_tmp, offset, true);
                            break;
                        case 20:
                            Marshal.StructureToPtr(commandStruct.lcd_text, offset, true);
                            break;
                        case 21:
                            Marshal.StructureToPtr(commandStruct.dial_str_alt, offset, true);
                            break;
                        case 22:
                            Marshal.StructureToPtr(commandStruct.unlock, offset, true);
                            break;
                        case 23:
                            Marshal.StructureToPtr(commandStruct.ips_set, offset, true);
                            break;
                        case 24:
                            Marshal.StructureToPtr(commandStruct.temp_acr_mode, offset, true);
                            break;
                        case 25:
                            Marshal.StructureToPtr(commandStruct.card_sim, offset, true);
                            break;
                        case 26:
                            Marshal.StructureToPtr(commandStruct.use_limit, offset, true);
                            break;
                        case 27:
                            Marshal.StructureToPtr(commandStruct.oper_mode, offset, true);
                            break;
                        case 28:
                            Marshal.StructureToPtr(commandStruct.key_sim, offset, true);
                            break;
                        // Action types 126 and 127 share the delay body.
                        case 126:
                        case 127:
                            Marshal.StructureToPtr(commandStruct.delay, offset, true);
                            break;
                        default:
                            // An unrecognised action type is logged at debug level 5, and the
                            // command is still sent with only the header filled in.
                            SCPDLL.scpDebug(5, "scpCfgCmndEx unknown action type\n");
                            break;
                    }
                    bResult = SCPDLL.scpCfgCmnd(ptr);
                }
                finally
                {
                    // Running in finally releases the buffer even when marshalling a body or the
                    // native call throws.
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns false for a null struct or any command other than 903; otherwise sends the
        /// primary host communication settings with the body chosen by cType.
        /// </summary>
        public bool scpCfgCmndEx(Int16 command, CC_WEB_CONFIG_HOST_COMM_PRIM commandStruct)
        {
            bool bResult = false;

            if (commandStruct == null)
                return false;

            if (command == 903)
            {
                IntPtr ptr;
                int size = SizeofCfgCmnd();
                try
                {
                    ptr = Marshal.AllocHGlobal(size);
                }
                catch (OutOfMemoryException _exc)
                {
                    throw _exc;
                }

                try
                {
                    Marshal.WriteInt16(ptr, command);
                    Marshal.WriteInt16(IntPtr.Add(ptr, 2), 0);

                    IntPtr structOffset = IntPtr.Add(ptr, (int)Marshal.OffsetOf(typeof(CFG_CMND), "cfgCmndBuffer"));
                    // The whole struct is marshalled first, so when cType matches no case the
                    // buffer keeps this full image.
                    Marshal.StructureToPtr(commandStruct, structOffset, true);

                    // The selected body is written directly after CC_WEB_CONFIG_HOST_COMM_HEADER,
                    // replacing the bytes the whole-struct copy put there.
                    IntPtr offset = IntPtr.Add(structOffset, Marshal.SizeOf(typeof(CC_WEB_CONFIG_HOST_COMM_HEADER)));
                    // cType 1 and 2 pick the IP server and IP client bodies, 3 picks rs232, 4
                    // modem, 5 rs485 and 6 adapter.
                    switch (commandStruct.cType)
                    {
                        case 1:
                            Marshal.StructureToPtr(commandStruct.ipserver, offset, true);
                            break;
                        case 2:
                            Marshal.StructureToPtr(commandStruct.ipclient, offset, true);
                            break;
                        case 3:
                            Marshal.StructureToPtr(commandStruct.rs232, offset, true);
                            break;
                        case 5:
                            Marshal.StructureToPtr(commandStruct.rs485, offset, true);
                            break;
                        case 4:
                            Marshal.StructureToPtr(commandStruct.modem, offset, true);
                            break;
                        case 6:
                            Marshal.StructureToPtr(commandStruct.adapter, offset, true);
                            break;
                    }
                    // The result of the native call is returned unchanged; false is also what
                    // callers see when the command code was rejected above.
                    bResult = SCPDLL.scpCfgCmnd(ptr);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Same layout and cType mapping as the 903 overload, for the alternate host connection and
        /// accepted only with command 904.
        /// </summary>
        public bool scpCfgCmndEx(Int16 command, CC_WEB_CONFIG_HOST_COMM_ALT commandStruct)
        {
            bool bResult = false;

            if (commandStruct == null)
                return false;

            if (command == 904)
            {
                IntPtr ptr;
                int size = SizeofCfgCmnd();
                try
                {
                    ptr = Marshal.AllocHGlobal(size);
                }
                catch (OutOfMemoryException _exc)
                {
                    throw _exc;
                }

                try
                {
                    Marshal.WriteInt16(ptr, command);
                    Marshal.WriteInt16(IntPtr.Add(ptr, 2), 0);

                    IntPtr structOffset = IntPtr.Add(ptr, (int)Marshal.OffsetOf(typeof(CFG_CMND), "cfgCmndBuffer"));
                    // The full struct image is written first and stays in place when cType has no
                    // matching case.
                    Marshal.StructureToPtr(commandStruct, structOffset, true);

                    // As with command 903, the body starts right after
                    // CC_WEB_CONFIG_HOST_COMM_HEADER.
                    IntPtr offset = IntPtr.Add(structOffset, Marshal.SizeOf(typeof(CC_WEB_CONFIG_HOST_COMM_HEADER)));
                    switch (commandStruct.cType)
                    {
                        case 1:
                            Marshal.StructureToPtr(commandStruct.ipserver, offset, true);
                            break;
                        case 2:
                            Marshal.StructureToPtr(commandStruct.ipclient, offset, true);
                            break;
                        case 3:
                            Marshal.StructureToPtr(commandStruct.rs232, offset, true);
                            break;
                        case 5:
                            Marshal.StructureToPtr(commandStruct.rs485, offset, true);
                            break;
                        case 4:
                            Marshal.StructureToPtr(commandStruct.modem, offset, true);
                            break;
                        case 6:
                            Marshal.StructureToPtr(commandStruct.adapter, offset, true);
                            break;
                    }
                    bResult = SCPDLL.scpCfgCmnd(ptr);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns false for a null struct or any command other than 910; otherwise sends the
        /// central station settings with an rs232 or modem body.
        /// </summary>
        public bool scpCfgCmndEx(Int16 command, CC_WEB_CONFIG_CENTRAL_STATION commandStruct)
        {
            bool bResult = false;

            if (commandStruct == null)
                return false;

            if (command == 910)
            {
                IntPtr ptr;
                int size = SizeofCfgCmnd();
                try
                {
                    ptr = Marshal.AllocHGlobal(size);
                }
                catch (OutOfMemoryException _exc)
                {
                    throw _exc;
                }

                try
                {
                    Marshal.WriteInt16(ptr, command);
                    Marshal.WriteInt16(IntPtr.Add(ptr, 2), 0);

                    IntPtr structOffset = IntPtr.Add(ptr, (int)Marshal.OffsetOf(typeof(CFG_CMND), "cfgCmndBuffer"));
                    // Writing the entire struct first means any cType other than 1 or 2 sends it
                    // as marshalled.
                    Marshal.StructureToPtr(commandStruct, structOffset, true);

                    // Here the body starts two bytes beyond the size of
                    // CC_WEB_CONFIG_CENTRAL_STATION_HEADER, unlike the host communication
                    // overloads, which use the header size alone.
                    IntPtr offset = IntPtr.Add(structOffset, Marshal.SizeOf(typeof(CC_WEB_CONFIG_CENTRAL_STATION_HEADER)) + 2);
                    // cType 1 selects the rs232 body and 2 the modem body.
                    switch (commandStruct.cType)
                    {
                        case 1:
                            Marshal.StructureToPtr(commandStruct.rs232, offset, true);
                            break;
                        case 2:
                            Marshal.StructureToPtr(commandStruct.modem, offset, true);
                            break;
                    }
                    bResult = SCPDLL.scpCfgCmnd(ptr);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns false for a null struct or any command other than 601; otherwise sends an SIO
        /// header followed by the body selected by nSioCommand.
        /// </summary>
        public bool scpCfgCmndEx(Int16 command, CC_SIOCOMMAND commandStruct)
        {
            bool bResult = false;


            try
            {
                if (commandStruct == null)
                    return false;

                if (command == 601)
                {
                    int size = SizeofCfgCmnd();
                    // The buffer is released after scpCfgCmnd returns on the normal path.
                    IntPtr ptr = Marshal.AllocHGlobal(size);
                    Marshal.WriteInt16(ptr, command);
                    Marshal.WriteInt16(IntPtr.Add(ptr, 2), 0);
                    IntPtr structOffset = IntPtr.Add(ptr, (int)Marshal.OffsetOf(typeof(CFG_CMND), "cfgCmndBuffer"));
                    // Only the header is marshalled before the variant, so for sub-commands
                    // without a body the payload past the header is not written by this method.
                    Marshal.StructureToPtr(commandStruct.hdr, structOffset, true);

                    // The body offset is the position of arg inside CC_SIOCOMMAND_HDR, relative to
                    // the payload start.
                    IntPtr offset = IntPtr.Add(structOffset, (int)Marshal.OffsetOf(typeof(CC_SIOCOMMAND_HDR), "arg"));
                    // Sub-commands 102 through 122, except 111 to 113, each map to one body; 119
                    // and 120 both send octl2.
                    switch (commandStruct.hdr.nSioCommand)
                    {
                        case 102:
                            Marshal.StructureToPtr(commandStruct.rtime, offset, true);
                            break;
                        case 103:
                            Marshal.StructureToPtr(commandStruct.icvt, offset, true);
                            break;
                        case 104:
                            Marshal.StructureToPtr(commandStruct.icfg, offset, true);
                            break;
                        case 105:
                            Marshal.StructureToPtr(commandStruct.ocfg, offset, true);
                            break;
                        case 106:
                            Marshal.StructureToPtr(commandStruct.rcfg, offset, true);
                            break;
                        case 107:
                            Marshal.StructureToPtr(commandStruct.cfmt, offset, true);
                            break;
                        case 108:
                            Marshal.StructureToPtr(commandStruct.olrcfg, offset, true);
                            break;
                        case 109:
                            Marshal.StructureToPtr(commandStruct.olrled, offset, true);
                            break;
                        case 110:
                            Marshal.StructureToPtr(commandStruct.hexload, offset, true);
                            break;
                        case 114:
                            Marshal.StructureToPtr(commandStruct.dircmnd, offset, true);
                            break;
                        case 115:
                            Marshal.StructureToPtr(commandStruct.octl, offset, true);
                            break;
                        case 116:
                            Marshal.StructureToPtr(commandStruct.rlctl, offset, true);
                            break;
                        case 117:
                            Marshal.StructureToPtr(commandStruct.rbctl, offset, true);
                            break;
                        case 118:
                            Marshal.StructureToPtr(commandStruct.rdtext, offset, true);
                            break;
                        case 119:
                            Marshal.StructureToPtr(commandStruct.octl2, offset, true);
                            break;
                        case 120:
                            Marshal.StructureToPtr(commandStruct.octl2, offset, true);
                            break;
                        case 121:
                            Marshal.StructureToPtr(commandStruct.schover, offset, true);
                            break;
                        case 122:
                            Marshal.StructureToPtr(commandStruct.loadkey, offset, true);
                            break;
                        // Sub-commands 101 and 123, and any value not listed, send the header
                        // alone.
                        case 101:
                            break;
                        case 123:
                            break;
                    }
                    bResult = SCPDLL.scpCfgCmnd(ptr);
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (OutOfMemoryException _exc)
            {
                throw _exc;
            }
            return bResult;
        }

        /// <summary>
        /// Returns false for a null struct or any command other than 2250; otherwise sends a login
        /// header followed by the credentials block for the login type.
        /// </summary>
        public bool scpCfgCmndEx(Int16 command, CC_SCP_LOGIN commandStruct)
        {
            bool bResult = false;

            if (commandStruct == null)
                return false;

            if (command == 2250)
            {
                IntPtr ptr;
                int size = SizeofCfgCmnd();
                try
                {
                    ptr = Marshal.AllocHGlobal(size);
                }
                catch (OutOfMemoryException _exc)
                {
                    throw _exc;
                }

                try
                {
                    Marshal.WriteInt16(ptr, command);
                    Marshal.WriteInt16(IntPtr.Add(ptr, 2), 0);

                    IntPtr structOffset = IntPtr.Add(ptr, (int)Marshal.OffsetOf(typeof(CFG_CMND), "cfgCmndBuffer"));
                    // The header is written first and the credentials block then overlays its
                    // login-info region.
                    Marshal.StructureToPtr(commandStruct.hdr, structOffset, true);

                    // The block lands two bytes past the uLoginInfo offset in CC_SCP_LOGIN_HDR, so
                    // if that offset were 8 the block would start 10 bytes into the payload.
                    IntPtr offset = IntPtr.Add(structOffset, (int)Marshal.OffsetOf(typeof(CC_SCP_LOGIN_HDR), "uLoginInfo") + 2);
                    // Login type 0 uses sWebConfig, 1 and 2 share sPSIA, 3 is sBACnet, 4 sSnmp and
                    // 5 sMQTT; other types send the header only.
                    switch (commandStruct.hdr.nLoginType)
                    {
                        case 0:
                            Marshal.StructureToPtr(commandStruct.sWebConfig, offset, true);
                            break;
                        case 1:
                        case 2:
                            Marshal.StructureToPtr(commandStruct.sPSIA, offset, true);
                            break;
                        case 3:
                            Marshal.StructureToPtr(commandStruct.sBACnet, offset, true);
                            break;
                        case 4:
                            Marshal.StructureToPtr(commandStruct.sSnmp, offset, true);
                            break;
                        case 5:
                            Marshal.StructureToPtr(commandStruct.sMQTT, offset, true);
                            break;
                    }
                    bResult = SCPDLL.scpCfgCmnd(ptr);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Sends a command that carries no payload: only the command code at offset 0 is written
        /// before the call, and neither the second field nor the payload area is set.
        /// </summary>
        public bool scpCfgCmndEx(Int16 command)
        {
            bool bResult = false;
            try
            {
                int size = SizeofCfgCmnd();
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.WriteInt16(ptr, command);
                bResult = SCPDLL.scpCfgCmnd(ptr);
                Marshal.FreeHGlobal(ptr);
            }
            catch (OutOfMemoryException _exc)
            {
                throw _exc;
            }
            return bResult;
        }

        /// <summary>
        /// Returns the marshalled size of the action body matching action_type, or -1 when no case
        /// matches.
        /// </summary>
        private int GetSizeOfActionStruct(CC_ACTN actnStruct)
        {
            try
            {
                // Unlike the send path, action_type is not masked here, so a value such as 0x0106
                // returns -1 instead of the size of unlock.
                switch (actnStruct.hdr.action_type)
                {
                    case 1:
                        return Marshal.SizeOf(actnStruct.mp_mask);
                    case 2:
                        return Marshal.SizeOf(actnStruct.cp_ctl);
                    case 3:
                        return Marshal.SizeOf(actnStruct.acr_mode);
                    case 4:
                        return Marshal.SizeOf(actnStruct.fo_mask);
                    case 5:
                        return Marshal.SizeOf(actnStruct.ho_mask);
                    case 6:
                        return Marshal.SizeOf(actnStruct.unlock);
                    case 7:
                        return Marshal.SizeOf(actnStruct.proc);
                    case 8:
                        return Marshal.SizeOf(actnStruct.tv_ctl);
                    case 9:
                        return Marshal.SizeOf(actnStruct.tz_ctl);
                    case 10:
                        return Marshal.SizeOf(actnStruct.led_mode);
                    case 11:
                        return Marshal.SizeOf(actnStruct.apb_free);
                    case 12:
                        return Marshal.SizeOf(actnStruct.dial_str);
                    case 13:
                        return Marshal.SizeOf(actnStruct.hexout);
                    case 14:
                        return Marshal.SizeOf(actnStruct.mpg_set);
                    case 15:
                        return Marshal.SizeOf(actnStruct.mpg_test_mask);
                    case 16:
                        return Marshal.SizeOf(actnStruct.mpg_test_active);
                    case 17:
                        return Marshal.SizeOf(actnStruct.area_set);
                    case 18:
                        return Marshal.SizeOf(actnStruct.acr_abort);
                    case 19:
                        return Marshal.SizeOf(actnStruct.rled_tmp);
                    case 20:
                        return Marshal.SizeOf(actnStruct.lcd_text);
                    case 21:
                        return Marshal.SizeOf(actnStruct.dial_str_alt);
                    // There is no case 22 here, so action type 22 returns -1 even though the send
                    // path marshals unlock for it.
                    case 23:
                        return Marshal.SizeOf(actnStruct.ips_set);
                    case 24:
                        return Marshal.SizeOf(actnStruct.temp_acr_mode);
                    case 25:
                        return Marshal.SizeOf(actnStruct.card_sim);
                    case 26:
                        return Marshal.SizeOf(actnStruct.use_limit);
                    case 27:
                        return Marshal.SizeOf(actnStruct.oper_mode);
                    case 28:
                        return Marshal.SizeOf(actnStruct.key_sim);
                    case 126:
                    case 127:
                        return Marshal.SizeOf(actnStruct.delay);
                }
            }
            catch (Exception _exc)
            {
                throw _exc;
            }
            return -1;
        }


        /// <summary>
        /// Asks the native library for the command buffer size so the allocation matches its
        /// CFG_CMND, and falls back to 1052 bytes when the export cannot be found.
        /// </summary>
        private int SizeofCfgCmnd()
        {
            int size = 1052;
            // The library is loaded on every call, which costs one LoadLibrary per configuration
            // command sent.
            IntPtr hlibrary = LoadLibrary("scpd_net.dll");
            IntPtr hprocedure = GetProcAddress(hlibrary, "GetCfgCmndSize");
            // The native size function is called only after GetProcAddress confirms the export
            // exists; otherwise the fixed default is kept.
            if (hprocedure != IntPtr.Zero)
            {
                size = SCPDLL.GetCfgCmndSize();
            }
            return size;
        }
    }

    /// <summary>
    /// Holds private constants for window message numbers and debug levels; the class declares
    /// nothing else.
    /// </summary>
    class scpDebugInternal
    {
        #region Windows Messages

        // Windows Message Numbers

        private const int WM_USER                       = 0x0400;
        /// <summary>
        /// Message numbers are consecutive offsets from WM_USER, so for example WM_SCP_SETDEBUG is
        /// 0x0400 + 101 = 0x0465 and WM_SCP_APP_CMND is 0x0400 + 108 = 0x046C.
        /// </summary>
        private const int WM_SCP_SETDEBUG               = (WM_USER + 101);
        private const int WM_SCP_POLL                   = (WM_USER + 102);
        private const int WM_SCP_COMMAND                = (WM_USER + 103);
        private const int WM_SCP_ACK                    = (WM_USER + 104);
        private const int WM_SCP_REPLY                  = (WM_USER + 105);
        private const int WM_SCP_REPLY_RETURN           = (WM_USER + 106);
        private const int WM_SCP_MESSAGE                = (WM_USER + 107);
        private const int WM_SCP_APP_CMND               = (WM_USER + 108);

        // Debug level values

        private const int DBG_ERROR                     = 0x0010;
        private const int DBG_WARN                      = 0x0020;
        private const int DBG_SCPCOM                    = 0x0030;
        private const int DBG_STATUS                    = 0x0040;
        private const int DBG_MESSAGE                   = 0x0050;
        #endregion
    }
}
