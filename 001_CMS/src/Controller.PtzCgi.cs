/*
 * Builds PTZ, preset, alarm-output and LED requests for cameras and recorders as CGI query strings
 * and sends them through the GetResultFromConfigCGI helpers. It also keeps a ptz_occupied table
 * that records which machine, keyed by GetProcessorId, holds PTZ control of a device.
 * ExecPtzCommand_DEPRECATED picks one model branch, appends a fixed data string for the requested
 * command, and ends with a single Serial.cgi request; a few cases send an extra request first.
 * SetPtzOccupied clears this machine's own rows before inserting a new one. GetPtzOccupied reports
 * only rows owned by other processors, so a machine never sees its own claim as a conflict.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Data;
using System.Xml;


namespace VMS
{
    public partial class Controller
    {
        /// <summary>
        /// Chooses a branch by testing, in this order: AVM571 by exact match, then 931A and AVZ592
        /// by substring, then dvr == "1", then a blank model, and otherwise the generic IP-camera
        /// table. The order decides the outcome, so a DVR whose model contains "931A" takes the
        /// 931A branch, not the DVR branch. A null model passes the first equality test and then
        /// throws at model.Contains. A null cmd throws at ToUpper. Any command not listed falls to
        /// the default case of its branch.
        /// </summary>
        public void ExecPtzCommand_DEPRECATED(string ip, string port, string channel, string username, string password, string cmd, string model, string dvr, bool osd)
        {
            // Every branch leaves this true except the AVZ215 DVR branch. That branch clears it,
            // so its final request is sent with "bypass" instead of "write".
            bool isSerialBypass = true;
            // The AVM571, 931A, AVZ592 and IP-camera branches append to this fixed channel=1
            // prefix. The DVR and NVR branches overwrite it with the caller's channel. For
            // example, AVM571 with "up" produces "channel=1&device=MASTER&profile=1&data=07 D0 01
            // 55 4B EF FF 5F 00 23".
            string strSerialArgs = "channel=1";

            // (0) AVM571
            if (model == "AVM571")
            {
                // Device and profile are added once here, before the switch, so each AVM571 case
                // only appends its data and, where needed, an instruct value.
                strSerialArgs += "&device=MASTER" + "&profile=1";
                // Comparison is on the upper-cased command, so "zoom_in" and "ZOOM_IN" pick the
                // same case. The *_MAX cases reuse the ZOOM_IN/ZOOM_OUT data strings and add
                // instruct=limit.
                switch (cmd.ToUpper())
                {
                    case "UP":
                        strSerialArgs += "&data=07 D0 01 55 4B EF FF 5F 00 23";
                        break;
                    case "DOWN":
                        strSerialArgs += "&data=07 D0 01 55 4B DF FF 4F 00 23";
                        break;
                    case "LEFT":
                        strSerialArgs += "&data=07 D0 01 55 4B BF FF 2F 00 23";
                        break;
                    case "RIGHT":
                        strSerialArgs += "&data=07 D0 01 55 4B 7F FF EF 00 23";
                        break;
                    case "LEFT_TOP":
                        strSerialArgs += "&data=07 D0 01 55 4B AF FF 1F 00 23";
                        break;
                    case "RIGHT_TOP":
                        strSerialArgs += "&data=07 D0 01 55 4B 6F FF DF 00 23";
                        break;
                    case "LEFT_BOTTOM":
                        strSerialArgs += "&data=07 D0 01 55 4B 9F FF 0F 00 23";
                        break;
                    case "RIGHT_BOTTOM":
                        strSerialArgs += "&data=07 D0 01 55 4B 5F FF CF 00 23";
                        break;
                    case "AUTO":
                        strSerialArgs += "&data=07 D0 01 55 4B FF EF 5F 00 23";
                        break;
                    case "AUTO_TRACK":
                        strSerialArgs += "&data=07 D0 01 55 4B FF FD 6D 00 23";
                        break;
                    case "ZOOM_IN":
                        strSerialArgs += "&data=07 D0 01 55 4B FE FF 6E 00 23";
                        break;
                    case "ZOOM_OUT":
                        strSerialArgs += "&data=07 D0 01 55 4B FD FF 6D 00 23";
                        break;
                    case "ZOOM_IN_MAX":
                        strSerialArgs += "&instruct=limit&data=07 D0 01 55 4B FE FF 6E 00 23";
                        break;
                    case "ZOOM_OUT_MAX":
                        strSerialArgs += "&instruct=limit&data=07 D0 01 55 4B FD FF 6D 00 23";
                        break;
                    case "FOCUS_IN":
                        strSerialArgs += "&data=07 D0 01 55 4B F7 FF 67 00 23";
                        break;
                    case "FOCUS_OUT":
                        strSerialArgs += "&data=07 D0 01 55 4B FB FF 6B 00 23";
                        break;
                    case "AUTOFOCUS":
                        strSerialArgs += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                        break;
                    default:
                        strSerialArgs += "&instruct=move&data=07 D0 01 55 4B 0F FF 7F 00 23";
                        break;
                }
            }

            // (1) 931A
            else if (model.Contains("931A"))
            {
                // 931A requests go to device=SLAVE and add no profile, unlike the AVM571 and
                // AVZ592 branches.
                strSerialArgs += "&device=SLAVE";
                switch (cmd.ToUpper())
                {
                    case "UP":
                        strSerialArgs += "&data=07 FF 01 00 08 20 20 49 00 23";
                        break;
                    case "DOWN":
                        strSerialArgs += "&data=07 FF 01 00 10 20 20 51 00 23";
                        break;
                    case "LEFT":
                        strSerialArgs += "&data=07 FF 01 00 04 20 20 45 00 23";
                        break;
                    case "RIGHT":
                        strSerialArgs += "&data=07 FF 01 00 02 20 20 43 00 23";
                        break;
                    case "LEFT_TOP":
                        // The four diagonal cases in this branch reuse the same move data strings
                        // as the DVR branches below, rather than the 931A-style strings used for
                        // UP/DOWN/LEFT/RIGHT.
                        strSerialArgs += "&instruct=move&data=07 D0 01 55 4A AF 64 5A 01 23";
                        break;
                    case "RIGHT_TOP":
                        strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 6F E1 A6 01 23";
                        break;
                    case "LEFT_BOTTOM":
                        strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 9F BE C8 01 23";
                        break;
                    case "RIGHT_BOTTOM":
                        strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 5F 96 E9 01 23";
                        break;
                    case "AUTO":
                        strSerialArgs += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                        break;
                    case "AUTO_TRACK":
                        strSerialArgs += "&data=07 FF 01 40 00 30 30 A1 00 23";
                        break;
                    case "ZOOM_IN":
                        // Both data and data2 travel in one query string, and both reach the
                        // device in the single request sent at the end. Each data2 here is the
                        // same string that this branch's default case sends on its own.
                        strSerialArgs += "&data=07 FF 01 00 20 00 00 21 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "ZOOM_OUT":
                        strSerialArgs += "&data=07 FF 01 00 40 00 00 41 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "ZOOM_IN_MAX":
                        strSerialArgs += "&instruct=limit&data=07 FF 01 00 20 00 00 21 40 23";
                        break;
                    case "ZOOM_OUT_MAX":
                        strSerialArgs += "&instruct=limit&data=07 FF 01 00 40 00 00 41 40 23";
                        break;
                    case "FOCUS_IN":
                        strSerialArgs += "&data=07 FF 01 01 00 00 00 02 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "FOCUS_OUT":
                        strSerialArgs += "&data=07 FF 01 00 80 00 00 81 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "AUTOFOCUS":
                        strSerialArgs += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                        break;
                    default:
                        strSerialArgs += "&data=07 FF 01 00 00 00 00 01 00 23";
                        break;
                }
            }

            else if (model.Contains("AVZ592"))
            {
                // AVZ592 adds profile=2 here. Each case then carries its own device=MASTER.
                strSerialArgs += "&profile=2";
                switch (cmd.ToUpper())
                {
                    case "UP":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B EF FF 5F 00 23";
                        break;
                    case "DOWN":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4A DF C8 C8 00 23";
                        break;
                    case "LEFT":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B BF FF 2F 00 23";
                        break;
                    case "RIGHT":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B 7F FF EF 00 23";
                        break;
                    case "LEFT_TOP":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A AF D2 D2 01 23 ";
                        break;
                    case "RIGHT_TOP":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 6F D2 D2 01 23";
                        break;
                    case "LEFT_BOTTOM":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 9F D2 D2 01 23";
                        break;
                    case "RIGHT_BOTTOM":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 5F C8 C8 00 23";
                        break;
                    case "AUTO":
                        // AUTO first sends a separate Cruise.cgi request with mode=AutoPan. The
                        // serial request built on the next line goes out afterwards at the end of
                        // the method, so the device receives two requests in that order. The final
                        // string then contains profile=2 twice.
                        GetResultFromConfigCGI(ip, port, username, password, "/cgi-bin/supervisor/Cruise.cgi", "", "mode=AutoPan", 2000);
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FF EF 5F 00 23&profile=2";
                        break;
                    case "AUTO_TRACK":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FF FD 6D 00 23";
                        break;
                    case "ZOOM_IN":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FE FF 6E 00 23";
                        break;
                    case "ZOOM_OUT":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FD FF 6D 00 23";
                        break;
                    case "ZOOM_IN_MAX":
                        strSerialArgs += "&device=MASTER&instruct=limit&data=07 D0 01 55 4B FE FF 6E 00 23";
                        break;
                    case "ZOOM_OUT_MAX":
                        strSerialArgs += "&device=MASTER&instruct=limit&data=07 D0 01 55 4B FD FF 6D 00 23";
                        break;
                    case "FOCUS_IN":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B F7 FF 67 00 23";
                        break;
                    case "FOCUS_OUT":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FB FF 6B 00 23";
                        break;
                    case "AUTOFOCUS":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4e 0e 00 81 01 23";
                        break;
                    default:
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B 0F FF 7F 00 23";
                        break;
                }
            }
            // (2) DVRs
            else if (dvr == "1")
            {
                // Plain assignment, not +=: the channel=1 prefix is discarded and the string
                // starts with "&". For example, channel "3" gives "&device=SLAVE&channel=3", and
                // every DVR sub-branch appends to that.
                strSerialArgs = "&device=SLAVE&channel=" + channel;
                // The osd flag is checked before any model test, so a KPD679H or AVZ215 DVR with
                // osd set uses this table instead of its own.
                if (osd)
                {
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            strSerialArgs += "&instruct=move&data=07 D0 00 55 4B EF FF 5E 00 23";
                            break;
                        case "DOWN":
                            strSerialArgs += "&instruct=move&data=07 D0 00 55 4B DF FF 4E 00 23";
                            break;
                        case "LEFT":
                            strSerialArgs += "&instruct=move&data=07 D0 00 55 4B BF FF 2E 00 23";
                            break;
                        case "RIGHT":
                            strSerialArgs += "&instruct=move&data=07 D0 00 55 4B 7F FF EE 00 23";
                            break;
                        case "LEFT_TOP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A AF 64 5A 01 23";
                            break;
                        case "RIGHT_TOP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 6F E1 A6 01 23";
                            break;
                        case "LEFT_BOTTOM":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 9F BE C8 01 23";
                            break;
                        case "RIGHT_BOTTOM":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 5F 96 E9 01 23";
                            break;
                        case "AUTO":
                            strSerialArgs += "&data=07 D0 00 55 4B FF BF 2E 00 23";
                            break;
                        case "AUTO_TRACK":
                            strSerialArgs += "&data=07 D0 00 55 4B FF FD 6C 00 23";
                            break;
                        case "ZOOM_IN":
                            strSerialArgs += "&data=07 D0 00 55 4B FE FF 6D 00 23";
                            break;
                        case "ZOOM_OUT":
                            strSerialArgs += "&data=07 D0 00 55 4B FD FF 6C 00 23";
                            break;
                        case "ZOOM_IN_MAX":
                            strSerialArgs += "&instruct=limit&data=07 D0 00 55 4B FE FF 6D 40 23";
                            break;
                        case "ZOOM_OUT_MAX":
                            strSerialArgs += "&instruct=limit&data=07 D0 00 55 4B FD FF 6C 40 23";
                            break;
                        case "FOCUS_IN":
                            strSerialArgs += "&data=07 D0 00 55 4B F7 FF 66 00 23";
                            break;
                        case "FOCUS_OUT":
                            strSerialArgs += "&data=07 D0 00 55 4B FB FF 6A 00 23";
                            break;
                        case "AUTOFOCUS":
                            strSerialArgs += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                            break;
                        default:
                            strSerialArgs += "&data=07 D0 01 55 4B 0F FF 7F 00 23";
                            break;
                    }
                }
                else if (model.Contains("KPD679H"))
                {
                    // KPD679H commands use their own data strings for the basic moves, auto-track,
                    // zoom and focus, and reuse the shared strings for the diagonals, AUTO and
                    // AUTOFOCUS.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            strSerialArgs += "&instruct=move&data=07 FF 06 00 08 20 20 4E 00 23";
                            break;
                        case "DOWN":
                            strSerialArgs += "&instruct=move&data=07 FF 06 00 10 20 20 56 00 23";
                            break;
                        case "LEFT":
                            strSerialArgs += "&instruct=move&data=07 FF 06 00 04 20 20 4A 00 23";
                            break;
                        case "RIGHT":
                            strSerialArgs += "&instruct=move&data=07 FF 06 00 02 20 20 48 00 23";
                            break;
                        case "LEFT_TOP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A AF 64 5A 01 23";
                            break;
                        case "RIGHT_TOP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 6F E1 A6 01 23";
                            break;
                        case "LEFT_BOTTOM":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 9F BE C8 01 23";
                            break;
                        case "RIGHT_BOTTOM":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 5F 96 E9 01 23";
                            break;
                        case "AUTO":
                            strSerialArgs += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                            break;
                        case "AUTO_TRACK":
                            strSerialArgs += "&data=07 FF 06 40 00 30 30 A6 00 23";
                            break;
                        case "ZOOM_IN":
                            // The expression strSerialArgs + "..." is evaluated before the += on
                            // the next line, so this first "write" request carries only the zoom
                            // data. The request sent at the end repeats that data and adds data2,
                            // so ZOOM_IN and ZOOM_OUT send two Serial.cgi writes.
                            GetResultFromConfigCGI(ip, port, username, password, "/cgi-bin/user/Serial.cgi", "write", strSerialArgs + "&data=07 FF 06 00 20 00 00 26 00 23", 2000);
                            strSerialArgs += "&data=07 FF 06 00 20 00 00 26 00 23&data2=07 FF 06 00 00 00 00 06 00 23";
                            break;
                        case "ZOOM_OUT":
                            GetResultFromConfigCGI(ip, port, username, password, "/cgi-bin/user/Serial.cgi", "write", strSerialArgs + "&data=07 FF 06 00 40 00 00 46 00 23", 2000);
                            strSerialArgs += "&data=07 FF 06 00 40 00 00 46 00 23&data2=07 FF 06 00 00 00 00 06 00 23";
                            break;
                        case "ZOOM_IN_MAX":
                            // In this branch the *_MAX cases send the plain zoom data with no
                            // instruct=limit and no data2. This differs from the limit form used
                            // by the other branches.
                            strSerialArgs += "&data=07 FF 06 00 20 00 00 26 00 23";
                            break;
                        case "ZOOM_OUT_MAX":
                            strSerialArgs += "&data=07 FF 06 00 40 00 00 46 00 23";
                            break;
                        case "FOCUS_IN":
                            strSerialArgs += "&data=07 FF 06 01 00 00 00 07 00 23";
                            break;
                        case "FOCUS_OUT":
                            strSerialArgs += "&data=07 FF 06 00 80 00 00 86 00 23";
                            break;
                        case "AUTOFOCUS":
                            strSerialArgs += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                            break;
                        default:
                            strSerialArgs += "&data=07 FF 06 00 00 00 00 06 00 23";
                            break;
                    }
                }
                else if (model.Contains("AVZ215"))
                {
                    // AVZ215 uses its own data strings for the basic moves, zoom, focus,
                    // auto-track and the default. It reuses the shared strings for the diagonals,
                    // AUTO and AUTOFOCUS.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            strSerialArgs += "&data=A0 01 00 00 08 00 20 00 00 AF D6";
                            break;
                        case "DOWN":
                            strSerialArgs += "&data=A0 01 00 00 10 00 20 00 00 AF CE";
                            break;
                        case "LEFT":
                            strSerialArgs += "&data=A0 01 00 00 04 20 00 00 00 AF DA";
                            break;
                        case "RIGHT":
                            strSerialArgs += "&data=A0 01 00 00 02 20 00 00 00 AF DC";
                            break;
                        case "LEFT_TOP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A AF 64 5A 01 23";
                            break;
                        case "RIGHT_TOP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 6F E1 A6 01 23";
                            break;
                        case "LEFT_BOTTOM":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 9F BE C8 01 23";
                            break;
                        case "RIGHT_BOTTOM":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 5F 96 E9 01 23";
                            break;
                        case "AUTO":
                            strSerialArgs += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                            break;
                        case "AUTO_TRACK":
                            strSerialArgs += "&data=00 01 00 00 00 00 00 00 00 00 FE";
                            break;
                        case "ZOOM_IN":
                            // The zoom data goes out immediately as a "bypass" request. The line
                            // after it appends the data that the final request sends, so the two
                            // requests follow each other with only this call's duration between
                            // them.
                            GetResultFromConfigCGI(ip, port, username, password, "/cgi-bin/user/Serial.cgi", "bypass", strSerialArgs + "&data=A0 01 00 00 20 00 00 04 00 AF DA", 2000); //Zoom In
                            strSerialArgs += "&data=A0 01 00 00 00 00 00 00 00 AF FE"; //Zoom Stop
                            break;
                        case "ZOOM_OUT":
                            GetResultFromConfigCGI(ip, port, username, password, "/cgi-bin/user/Serial.cgi", "bypass", strSerialArgs + "&data=A0 01 00 00 40 00 00 04 00 AF BA", 2000); //Zoom Out
                            strSerialArgs += "&data=A0 01 00 00 00 00 00 00 00 AF FE"; //Zoom Stop
                            break;
                        case "ZOOM_IN_MAX":
                            strSerialArgs += "&data=A0 01 00 00 20 00 00 04 00 AF DA"; //Zoom In
                            break;
                        case "ZOOM_OUT_MAX":
                            strSerialArgs += "&data=A0 01 00 00 40 00 00 04 00 AF BA"; //Zoom Out
                            break;
                        case "FOCUS_IN":
                            strSerialArgs += "&data=A0 01 00 02 00 06 00 00 00 AF F6";
                            break;
                        case "FOCUS_OUT":
                            strSerialArgs += "&data=A0 01 00 01 00 06 00 00 00 AF F7";
                            break;
                        case "AUTOFOCUS":
                            strSerialArgs += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                            break;
                        default:
                            strSerialArgs += "&data=A0 01 00 00 00 00 00 00 00 AF FE"; //Zoom Stop
                            break;
                    }
                    // This is cleared after the switch, so every AVZ215 command, including the
                    // two-request zoom cases, ends with a "bypass" request rather than "write".
                    isSerialBypass = false;
                }
                else
                {
                    // Any DVR that is neither in OSD mode nor KPD679H or AVZ215 uses this table.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A EF FF D4 01 23";
                            break;
                        case "DOWN":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A DF FF 19 01 23";
                            break;
                        case "LEFT":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A BF BE FF 01 23";
                            break;
                        case "RIGHT":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 7F AF FF 01 23";
                            break;
                        case "LEFT_TOP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A AF 64 5A 01 23";
                            break;
                        case "RIGHT_TOP":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 6F E1 A6 01 23";
                            break;
                        case "LEFT_BOTTOM":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 9F BE C8 01 23";
                            break;
                        case "RIGHT_BOTTOM":
                            strSerialArgs += "&instruct=move&data=07 D0 01 55 4A 5F 96 E9 01 23";
                            break;
                        case "AUTO":
                            strSerialArgs += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                            break;
                        case "AUTO_TRACK":
                            strSerialArgs += "&data=07 D0 00 55 4B FF FD 6C 00 23";
                            break;
                        case "ZOOM_IN":
                            strSerialArgs += "&data=07 D0 00 55 4B FE FF 6D 00 23";
                            break;
                        case "ZOOM_OUT":
                            strSerialArgs += "&data=07 D0 00 55 4B FD FF 6C 00 23";
                            break;
                        case "ZOOM_IN_MAX":
                            strSerialArgs += "&instruct=limit&data=07 D0 00 55 4B FE FF 6D 40 23";
                            break;
                        case "ZOOM_OUT_MAX":
                            strSerialArgs += "&instruct=limit&data=07 D0 00 55 4B FD FF 6C 40 23";
                            break;
                        case "FOCUS_IN":
                            strSerialArgs += "&data=07 D0 00 55 4B F7 FF 66 00 23";
                            break;
                        case "FOCUS_OUT":
                            strSerialArgs += "&data=07 D0 00 55 4B FB FF 6A 00 23";
                            break;
                        case "AUTOFOCUS":
                            strSerialArgs += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                            break;
                        default:
                            strSerialArgs += "&data=07 D0 01 55 4B 0F FF 7F 00 23";
                            break;
                    }
                }
            }

            // (3) NVRs
            else if (model.Trim() == "")
            {
                // Reached only when the model is empty or whitespace, because Trim makes "  "
                // count as blank. The caller's channel is written into both nvr_channel and
                // channel. For example, channel "2" gives
                // "&operate=redirect&profile=1&nvr_channel=2&channel=2".
                strSerialArgs =
                    "&operate=redirect" +
                    "&profile=1"+
                    "&nvr_channel=" + channel + "&channel=" + channel;

                // The command cases match the IP-camera table below. The default case additionally
                // carries action=write.
                switch (cmd.ToUpper())
                {
                    case "UP":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B EF FF 5F 00 23";
                        break;
                    case "DOWN":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B DF FF 4F 00 23";
                        break;
                    case "LEFT":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B BF FF 2F 00 23";
                        break;
                    case "RIGHT":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B 7F FF EF 00 23";
                        break;
                    case "LEFT_TOP":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A AF D2 D2 01 23 ";
                        break;
                    case "RIGHT_TOP":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 6F D2 D2 01 23";
                        break;
                    case "LEFT_BOTTOM":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 9F D2 D2 01 23";
                        break;
                    case "RIGHT_BOTTOM":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 5F C8 C8 00 23";
                        break;
                    case "AUTO":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FF EF 5F 00 23";
                        break;
                    case "AUTO_TRACK":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FF FD 6D 00 23";
                        break;
                    case "ZOOM_IN":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FE FF 6E 00 23";
                        break;
                    case "ZOOM_OUT":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FD FF 6D 00 23";
                        break;
                    case "ZOOM_IN_MAX":
                        strSerialArgs += "&device=MASTER&instruct=limit&data=07 D0 01 55 4B FE FF 6E 00 23";
                        break;
                    case "ZOOM_OUT_MAX":
                        strSerialArgs += "&device=MASTER&instruct=limit&data=07 D0 01 55 4B FD FF 6D 00 23";
                        break;
                    case "FOCUS_IN":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B F7 FF 67 00 23";
                        break;
                    case "FOCUS_OUT":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FB FF 6B 00 23";
                        break;
                    case "AUTOFOCUS":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4e 0e 00 81 01 23";
                        break;
                    default:
                        strSerialArgs += "&device=MASTER&action=write&instruct=move&data=07 D0 01 55 4B 0F FF 7F 00 23";
                        break;
                }
                // Only this branch changes the port: the channel number is subtracted from it
                // before the final request. For example, port "8082" with channel "2" becomes
                // "8080". int.Parse throws FormatException if either string is not an integer, and
                // then no request is sent.
                port = (int.Parse(port) - int.Parse(channel)).ToString();
            }

            // (4) IP cams
            else
            {
                // Generic IP cameras keep the channel=1 prefix and add profile=1. Each case adds
                // device=MASTER.
                strSerialArgs += "&profile=1";
                switch (cmd.ToUpper())
                {
                    case "UP":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B EF FF 5F 00 23";
                        break;
                    case "DOWN":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B DF FF 4F 00 23";
                        break;
                    case "LEFT":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B BF FF 2F 00 23";
                        break;
                    case "RIGHT":
                        strSerialArgs += "&device=MASTER&instruct=move&data=07 D0 01 55 4B 7F FF EF 00 23";
                        break;
                    case "LEFT_TOP":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A AF D2 D2 01 23 ";
                        break;
                    case "RIGHT_TOP":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 6F D2 D2 01 23";
                        break;
                    case "LEFT_BOTTOM":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 9F D2 D2 01 23";
                        break;
                    case "RIGHT_BOTTOM":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4A 5F C8 C8 00 23";
                        break;
                    case "AUTO":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FF EF 5F 00 23";
                        break;
                    case "AUTO_TRACK":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FF FD 6D 00 23";
                        break;
                    case "ZOOM_IN":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FE FF 6E 00 23";
                        break;
                    case "ZOOM_OUT":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FD FF 6D 00 23";
                        break;
                    case "ZOOM_IN_MAX":
                        strSerialArgs += "&device=MASTER&instruct=limit&data=07 D0 01 55 4B FE FF 6E 00 23";
                        break;
                    case "ZOOM_OUT_MAX":
                        strSerialArgs += "&device=MASTER&instruct=limit&data=07 D0 01 55 4B FD FF 6D 00 23";
                        break;
                    case "FOCUS_IN":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B F7 FF 67 00 23";
                        break;
                    case "FOCUS_OUT":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4B FB FF 6B 00 23";
                        break;
                    case "AUTOFOCUS":
                        strSerialArgs += "&device=MASTER&data=07 D0 01 55 4e 0e 00 81 01 23";
                        break;
                    default:
                        strSerialArgs += "&device=MASTER&action=write&instruct=move&data=07 D0 01 55 4B 0F FF 7F 00 23";
                        break;
                }
            }

            // This is the single request every branch ends with. Any earlier extra requests
            // (Cruise.cgi, or the KPD679H and AVZ215 zooms) have already been sent.
            if (isSerialBypass)
            {
                GetResultFromConfigCGI(ip, port, username, password, "/cgi-bin/user/Serial.cgi", "write", strSerialArgs, 2000);
                // Only the "write" path echoes the final argument string to the debug output.
                System.Diagnostics.Debug.WriteLine(strSerialArgs);
            }
            else
            {
                GetResultFromConfigCGI(ip, port, username, password, "/cgi-bin/user/Serial.cgi", "bypass", strSerialArgs, 2000);
            }

        }

        /// <summary>
        /// Goes to a preset by name through PTZ.cgi "goto", with the name appended unencoded after
        /// preset_name=. The model argument plays no part in the request.
        /// </summary>
        public void ExecPtzPreset(string ip, string port, string username, string password, string preset, string model)
        {
            GetResultFromConfigCGI(ip, port, username, password, "cgi-bin/user/PTZ.cgi", "goto", "preset_name=" + preset, 2000);
        }

        /// <summary>
        /// DVRs, and devices whose Version is exactly "8516", go to a numbered preset through
        /// PTZ.cgi. Everything else sends a Serial.cgi write whose data string is chosen by
        /// presetNum.
        /// </summary>
        public void ExecPtzPreset(string ip, string port, string username, string password, int presetNum, string channel, string IsNVR, string IsDVR, string Version)
        {
            string data = "";
            // (0) DVR and 8516 : PTZ.cgi

            if (IsDVR == "1" || Version == "8516")
            {
                // presetNum 3 on channel "2" gives "num=3&channel=2".
                string args = string.Format("num={0}&channel={1}", presetNum, channel);
                // The reply is split on '\n' and its second line is logged. A reply with no
                // newline has only one element, so r[1] throws IndexOutOfRangeException.
                string[] r = GetResultFromConfigCGILongTimeoutWithoutPort(ip, port, username, password, "cgi-bin/user/PTZ.cgi", "goto_preset", args).Split(new char[] { '\n' });
                Debug.WriteLine("[GOTO_NUM_PRESET]: " + r[1]);
            }
            // (1) others : Serial.cgi
            else
            {
                // Each preset number from 0 to 15 maps to a fixed data string. For any other
                // number no case matches, and data keeps its initial value.
                switch (presetNum)
                {
                    case 1: data = "07 D0 01 55 50 00 00 76 00 23"; break;
                    case 0: data = "07 D0 01 55 50 01 00 77 00 23"; break;
                    case 2: data = "07 D0 01 55 50 02 00 78 00 23"; break;
                    case 3: data = "07 D0 01 55 50 03 00 79 00 23"; break;
                    case 4: data = "07 D0 01 55 50 04 00 7A 00 23"; break;
                    case 5: data = "07 D0 01 55 50 05 00 7B 00 23"; break;
                    case 6: data = "07 D0 01 55 50 06 00 7C 00 23"; break;
                    case 7: data = "07 D0 01 55 50 07 00 7D 00 23"; break;
                    case 8: data = "07 D0 01 55 50 08 00 7E 00 23"; break;
                    case 9: data = "07 D0 01 55 50 09 00 7F 00 23"; break;
                    case 10: data = "07 D0 01 55 50 0A 00 80 00 23"; break;
                    case 11: data = "07 D0 01 55 50 0B 00 81 00 23"; break;
                    case 12: data = "07 D0 01 55 50 0C 00 82 00 23"; break;
                    case 13: data = "07 D0 01 55 50 0D 00 83 00 23"; break;
                    case 14: data = "07 D0 01 55 50 0E 00 84 00 23"; break;
                    case 15: data = "07 D0 01 55 50 0F 00 85 00 23"; break;
                }
                string args;

                // Placeholder {0} appears twice, so nvr_channel and channel always match. Channel
                // "4" gives
                // "operate=redirect&nvr_channel=4&device=MASTER&channel=4&data=...&profile=2".
                args = args = string.Format("operate=redirect&nvr_channel={0}&device=MASTER&channel={0}&data={1}&profile=2", channel, data);

                // Only IsNVR exactly "1" selects the WithoutPort helper. Any other value,
                // including null, uses the other long-timeout helper.
                if (IsNVR == "1")
                    GetResultFromConfigCGILongTimeoutWithoutPort(ip, port, username, password, "cgi-bin/user/Serial.cgi", "write", args);
                else
                    GetResultFromConfigCGILongTimeout(ip, port, username, password, "cgi-bin/user/Serial.cgi", "write", args);
            }
        }

        /// <summary>
        /// Sends the preset number string unchanged as num, together with the device's channel,
        /// then logs the second line of the reply. As in ExecPtzPreset, a single-line reply makes
        /// r[1] throw.
        /// </summary>
        public void ExecNumPreset(Device device, string presetNum)
        {
            string args = string.Format("num={0}&channel={1}", presetNum, device.DeviceChannel);
            string[] r = GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "cgi-bin/user/PTZ.cgi", "goto_preset", args, 2000).Split(new char[] { '\n' });
            Debug.WriteLine("[GOTO_NUM_PRESET]: " + r[1]);
        }

        /// <summary>
        /// Always drives output number 1. The integer is appended as-is, so the device decides what
        /// values other than 0 and 1 mean.
        /// </summary>
        public void SetAlarmOut(Device device, int onoff)
        {
            string args = "command=output&number=1&value=" + onoff;
            GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "cgi-bin/user/IO.cgi", "set", args, 2000);
        }

        /// <summary>
        /// Reads the IO status and acts only when the first reply line is exactly "0". For every
        /// line starting with "Output" it writes the opposite value to output 1. A line containing
        /// any '1' sets 0, otherwise it sets 1, so "Output=1" leads to 0 and "Output=0" leads to 1.
        /// </summary>
        public void ToggleAlarm(Device device)
        {
            string args = "command=status";
            string[] result = GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "cgi-bin/user/IO.cgi", "query", args, 2000).Split(new char[] { '\n' });
            if (result[0] == "0")
            {
                foreach (string line in result)
                {
                    if (line.StartsWith("Output"))
                    {
                        // The test is line.Contains("1") on the whole line, not on a parsed value.
                        // If several lines start with "Output", output 1 is set once per line.
                        int mux = line.Contains("1") ? 0 : 1;
                        args = "command=output&number=1&value=" + mux;
                        GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "cgi-bin/user/IO.cgi", "set", args, 2000);
                    }
                }
            }
        }

        /// <summary>
        /// The hex string goes to the MASTER device unchanged and unencoded as the data value of a
        /// Serial.cgi write.
        /// </summary>
        public void SetLedLight(Device device, string hex)
        {
            string args = "device=MASTER&data=" + hex;
            GetResultFromConfigCGI(device.DeviceIp, device.DevicePort, device.DeviceUsername, device.DevicePassword, "cgi-bin/user/Serial.cgi", "write", args, 2000);
        }

        // Sends an HTTP GET command to an IP Camera or an NVR.
        // strCGICategory: "cgi-bin/~.cgi", strCGIAction: "view, add, update, delete, remove", strCGIArgs: "uid=1&gid=2&group_name=Admin"
        public void SendCGICommand(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs)
        {
            // Any exception while building the URI or the request is swallowed. The caller learns
            // nothing about whether the command was sent or succeeded.
            try
            {
                // When strCGIAction is empty, strCGIArgs is dropped as well and the URL ends with
                // a bare "?". With "view" and "uid=1" the query becomes "action=view&uid=1".
                string strActionPart = "";
                if(strCGIAction != "")
                    strActionPart = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);

                HttpWebRequest hwrCGICmd = (HttpWebRequest)WebRequest.Create(
                    string.Format("http://{0}:{1}@{2}:{3}/{4}?{5}", 
                        strUserId, strUserPw, strIp, strPort, strCGICategory, strActionPart));

                // This is the 2000 ms limit on GetResponse in the background callback. A device
                // that does not answer in time raises WebException there, and the catch inside the
                // callback swallows it.
                hwrCGICmd.Timeout = 2000;
                // Setting Proxy to null skips the system proxy, so the request goes straight to
                // the device.
                hwrCGICmd.Proxy = null;
                hwrCGICmd.Method = "GET";
                // The request is sent on a thread-pool thread. The response is disposed unread and
                // any error is discarded, so this method returns before the device has replied.
                hwrCGICmd.Credentials = new NetworkCredential(strUserId, strUserPw);

                /* Asynchronous - 응답을 기다리지 않으므로 성릉. */
                ThreadPool.QueueUserWorkItem(new WaitCallback(o => { try { using (WebResponse r = hwrCGICmd.GetResponse()) { } } catch (Exception) { } }));
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns &lt;user&gt;&lt;/user&gt; when no other machine has claimed the device.
        /// Otherwise it returns userId, userName and info from the first matching row only, even if
        /// several rows match.
        /// </summary>
        public XmlDocument GetPtzOccupied(Device device)
        {
            // The result is built as a string and parsed at the end, so each value is passed
            // through SecurityElement.Escape to keep characters such as "<" and "&" from breaking
            // LoadXml.
            string xml = "<user>";

            // The processor id is the key that separates this machine's claims from everyone
            // else's. SetPtzOccupied and DeletePtzOccupiedByMachineId use the same value.
            string processorId = GetProcessorId();

            // ~ 사용자가 있다면 불가능 ~ //
            string query = string.Format(
                "SELECT A.*, B.user_nickname FROM ptz_occupied AS A LEFT JOIN privilege_controller_user AS B ON A.user_id = B.user_controller_id " +
                "WHERE device_id={0} AND processor_id!='{1}'",
                device.DeviceId, (processorId ?? "").Replace("'", "''"));

            // The join is a LEFT JOIN, so a claim whose user has no matching controller row still
            // returns, with a DBNull user_nickname. Convert.ToString turns that into an empty
            // string.
            DataTable dt = DA.GetInfoData(query).Tables[0];

            // Rows with this machine's own processor id are filtered out by the query, so a
            // machine that already holds control sees an empty element for that device.
            if (dt.Rows.Count > 0)                
            {
                DataRow dr = dt.Rows[0];

                xml +=
                    "<userId>" + System.Security.SecurityElement.Escape(Convert.ToString(dr["user_id"])) + "</userId>" +
                    "<userName>" + System.Security.SecurityElement.Escape(Convert.ToString(dr["user_nickname"])) + "</userName>" +
                    "<info>" + System.Security.SecurityElement.Escape(Convert.ToString(dr["info"])) + "</info>";
            }

            xml += "</user>";

            XmlDocument resultDoc = new XmlDocument();
            // LoadXml throws XmlException if the assembled string is not well-formed. The escaping
            // above is what keeps database text from causing that.
            resultDoc.LoadXml(xml);

            return resultDoc;
        }

        /// <summary>
        /// Deletes every row owned by this processor id before inserting. A machine switching to
        /// another device therefore leaves no claim on the previous one, and GetPtzOccupied on
        /// other machines sees only the new row.
        /// </summary>
        public void SetPtzOccupied(Device device, string userId)
        {
            this.DeletePtzOccupiedByMachineId();

            string processorId = GetProcessorId();
            // The machine name is stored as info, and GetPtzOccupied shows it to other machines
            // inside <info>.
            string info = System.Environment.MachineName;

            // Single quotes in the user id, processor id and machine name are doubled so each
            // value stays inside its SQL string literal. A null value is stored as an empty
            // string.
            string query = string.Format(
                "INSERT INTO ptz_occupied (device_id, user_id, processor_id, info) " +
                "VALUES ('{0}', '{1}', '{2}', '{3}');",
                device.DeviceId, (userId ?? "").Replace("'", "''"), (processorId ?? "").Replace("'", "''"), (info ?? "").Replace("'", "''"));

            DA.AddInfoData(query);
        }

        /// <summary>
        /// Removes every claim on the device regardless of which machine made it, unlike
        /// DeletePtzOccupiedByMachineId, which removes only this machine's rows across all devices.
        /// </summary>
        public void DeletePtzOccupiedByDeviceId(Device device)
        {
            string query = string.Format("DELETE FROM ptz_occupied WHERE device_id={0}", device.DeviceId);
            DA.UpdateInfoData(query);
        }

        /// <summary>
        /// Releases this machine's claims on all devices in one statement. SetPtzOccupied calls it
        /// first so a machine does not accumulate rows.
        /// </summary>
        public void DeletePtzOccupiedByMachineId()
        {
            string processorId = GetProcessorId();

            string query = string.Format(
                "DELETE FROM ptz_occupied " +
                "WHERE processor_id='{0}'", 
                (processorId ?? "").Replace("'", "''"));

            DA.UpdateInfoData(query);
        }
    }
}
