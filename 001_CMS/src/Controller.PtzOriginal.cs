/*
 * Builds one PTZ control request for a camera and sends it to the device's
 * /cgi-bin/user/Serial.cgi. ExecPtzCommand_original takes a command name such as UP or ZOOM_IN,
 * plus speeds and model flags. It first fills a ten-field hex frame with defaults and per-command
 * edits. It then picks one model or topology branch, which either edits and joins that frame or
 * replaces it with fixed frame strings. A few branches also send an early request of their own,
 * and the last two dvr sub-branches read an address from the database through DA. The finished
 * query goes out through SendCGI with action "write", or through GetResultFromConfigCGI with
 * action "bypass" when a branch cleared the serial flag.
 */
using System;
using System.Data;
using System.Diagnostics;

namespace VMS
{
    public partial class Controller
    {
        /// <summary>
        /// The command name is matched case-insensitively and the model strings by substring, so
        /// branch order decides which model wins when several substrings fit. Port is a number held
        /// as a string and may be rewritten before sending. Panspeed and tiltspeed reach the frame
        /// only for the eight direction commands, and only in branches that keep the shared command
        /// array. A null cmd or model throws before anything is sent.
        /// </summary>
        public void ExecPtzCommand_original(string deviceID, string ip, string port, string ch,string uname, string pword, string cmd, string model, string parentmodel, int panspeed, int tiltspeed, bool dvr, bool osd)
        {
            // Trace output shows only model and dvr, two of the inputs that steer the branch
            // below, and not the command itself.
            Debug.WriteLine(String.Format("CMS Lite Model->{0}, DVR->{1}", model, dvr));
            // Stays true in every branch except AVZ215 and AVZ207, which switch the final send to
            // the bypass call.
            bool serial = true;
            // Starting query. The AVM571, AVM542B, AVZ592 and 931A branches and the final else
            // append to it, so they carry channel=1 and anything the first switch adds. The dvr
            // and redirect branches overwrite data and drop both.
            string data = "channel=1";
            // Default frame as ten hex-text fields, counted from 0 here. The switches below edit
            // fields 4 through 8 by index. String.Join(" ", command) later turns the array into
            // the space-separated form the query carries, e.g. "07 D0 01 55 4B FF FF ED 00 23"
            // when nothing was changed.
            string[] command = new string[10] { "07", "D0", "01", "55", "4B", "FF", "FF", "ED", "00", "23" };
            // Upper-casing here makes every later comparison case-insensitive, so the later
            // cmd.ToUpper() calls return the same text. It also throws on a null cmd.
            cmd = cmd.ToUpper();
            // Shared first pass. Directions, zoom and focus edit field 5; AUTO and AUTO_TRACK edit
            // fields 6 and 7; AUTOFOCUS edits fields 4, 5 and 8. Several model branches later
            // overwrite these fields or ignore the array altogether.
            switch (cmd)
            {
                // Each of the eight directions gets its own field 5 value; fields 6 and 7 are
                // filled in afterwards by the speed step.
                case "UP":
                    command[5] = "EF";
                    break;
                case "DOWN":
                    command[5] = "DF";
                    break;
                case "LEFT":
                    command[5] = "BF";
                    break;
                case "RIGHT":
                    command[5] = "7F";
                    break;
                case "LEFT_TOP":
                    command[5] = "AF";
                    break;
                case "RIGHT_TOP":
                    command[5] = "6F";
                    break;
                case "LEFT_BOTTOM":
                    command[5] = "9F";
                    break;
                case "RIGHT_BOTTOM":
                    command[5] = "5F";
                    break;
                // AUTO and AUTO_TRACK leave field 5 alone and set fields 6 and 7 instead. The
                // speed step skips them, so these values survive into branches that join the
                // array.
                case "AUTO":
                    command[6] = "EF";
                    command[7] = "5F";
                    break;
                case "AUTO_TRACK":
                    command[6] = "FD";
                    command[7] = "6D";
                    break;
                // Plain zooms set only field 5 and add no instruct parameter, unlike the MAX
                // variants below.
                case "ZOOM_IN":
                    command[5] = "FE";
                    break;
                case "ZOOM_OUT":
                    command[5] = "FD";
                    break;
                // The MAX variants share the field 5 value with ZOOM_IN/ZOOM_OUT and differ here
                // only by instruct=limit. Some branches also set field 8, and the final send gives
                // both MAX commands a 10000 ms timeout instead of 2000.
                case "ZOOM_IN_MAX":
                    data += "&instruct=limit";
                    command[5] = "FE";
                    break;
                case "ZOOM_OUT_MAX":
                    data += "&instruct=limit";
                    command[5] = "FD";
                    break;
                // Focus commands also change field 5 only, leaving fields 6 and 7 at FF and ED.
                case "FOCUS_IN":
                    command[5] = "F7";
                    break;
                case "FOCUS_OUT":
                    command[5] = "FB";
                    break;
                // AUTOFOCUS is the only first-pass case that touches field 4.
                case "AUTOFOCUS":
                    command[4] = "4E";
                    command[5] = "0E";
                    command[8] = "01";
                    break;
                // Every other name lands here, STOP and misspellings included: instruct=move is
                // appended and field 5 becomes 0F. In branches that keep the initial data, any
                // unrecognised command therefore goes out with the same frame as STOP.
                default:
                    data += "&instruct=move";
                    command[5] = "0F";
                    break;
            }

            // Only the eight direction names pass this test. For them, fields 6 and 7 become the
            // speeds as two upper-case hex digits, e.g. panspeed 32 and tiltspeed 16 give "20" and
            // "10". A speed above 255 yields three digits (256 gives "100"), which lengthens that
            // field in the joined string.
            if (cmd != "STOP" && !cmd.Contains("AUTO") && (cmd == "UP" || cmd == "DOWN" || cmd == "LEFT" || cmd == "RIGHT" || cmd == "LEFT_TOP" || cmd == "RIGHT_TOP" || cmd == "LEFT_BOTTOM" || cmd == "RIGHT_BOTTOM"))
            {
                command[6] = panspeed.ToString("X2");
                command[7] = tiltspeed.ToString("X2");
            }

            // Model branches are tried top to bottom with Contains, so a model string that matches
            // several names takes the first. dvr is consulted only after these four direct model
            // checks fail.
            if (model.Contains("AVM571"))
            {
                // AVM571 and AVM542B send the shared frame unchanged, apart from profile 1 or 2.
                // For them the first switch and the speed step fully define the frame.
                data += "&device=MASTER&profile=1";
                data = data + "&data=" + String.Join(" ", command);
            }
            else if (model.Contains("AVM542B"))
            {
                data += "&device=MASTER&profile=2";
                data = data + "&data=" + String.Join(" ", command);
            }
            else if (model.Contains("AVZ592"))
            {
                // AVZ592 uses profile 2 and sets field 4 to 4A for all eight directions. The four
                // diagonals also set field 8 to 01, while only the straight directions append
                // instruct=move.
                data += "&device=MASTER&profile=2";
                switch (cmd.ToUpper())
                {
                    case "UP":
                        data += "&instruct=move";
                        command[4] = "4A";
                        break;
                    case "DOWN":
                        data += "&instruct=move";
                        command[4] = "4A";
                        break;
                    case "LEFT":
                        data += "&instruct=move";
                        command[4] = "4A";
                        break;
                    case "RIGHT":
                        data += "&instruct=move";
                        command[4] = "4A";
                        break;
                    case "LEFT_TOP":
                        command[4] = "4A";
                        command[8] = "01";
                        break;
                    case "RIGHT_TOP":
                        command[4] = "4A";
                        command[8] = "01";
                        break;
                    case "LEFT_BOTTOM":
                        command[4] = "4A";
                        command[8] = "01";
                        break;
                    case "RIGHT_BOTTOM":
                        command[4] = "4A";
                        command[8] = "01";
                        break;
                    case "AUTO":
                        // AUTO on AVZ592 makes an extra blocking call to Cruise.cgi with
                        // mode=AutoPan before the serial request. The frame still carries the AUTO
                        // values from the first switch and is sent afterwards by the common tail.
                        GetResultFromConfigCGI(ip, port,uname,pword, "/cgi-bin/supervisor/Cruise.cgi", "", "mode=AutoPan", 2000);
                        break;


                }
                // Joined after the switch so the field 4 and field 8 changes made just above are
                // included.
                data = data + "&data=" + String.Join(" ", command);
            }
            else if (model.Contains("931A"))
            {
                // 931A ignores the command array and both speeds: every case appends a complete
                // literal frame, so changing the shared defaults above has no effect here.
                data += "&device=SLAVE";
                switch (cmd.ToUpper())
                {
                    // Straight directions send literal frames with no instruct parameter. The
                    // diagonals below add instruct=move.
                    case "UP":
                        data += "&data=07 FF 01 00 08 20 20 49 00 23";
                        break;
                    case "DOWN":
                        data += "&data=07 FF 01 00 10 20 20 51 00 23";
                        break;
                    case "LEFT":
                        data += "&data=07 FF 01 00 04 20 20 45 00 23";
                        break;
                    case "RIGHT":
                        data += "&data=07 FF 01 00 02 20 20 43 00 23";
                        break;
                    case "LEFT_TOP":
                        data += "&instruct=move&data=07 D0 01 55 4A AF 64 5A 01 23";
                        break;
                    case "RIGHT_TOP":
                        data += "&instruct=move&data=07 D0 01 55 4A 6F E1 A6 01 23";
                        break;
                    case "LEFT_BOTTOM":
                        data += "&instruct=move&data=07 D0 01 55 4A 9F BE C8 01 23";
                        break;
                    case "RIGHT_BOTTOM":
                        data += "&instruct=move&data=07 D0 01 55 4A 5F 96 E9 01 23";
                        break;
                    case "AUTO":
                        data += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                        break;
                    case "AUTO_TRACK":
                        data += "&data=07 FF 01 40 00 30 30 A1 00 23";
                        break;
                    case "ZOOM_IN":
                        // The zoom and focus cases pass a second frame as data2 in the same
                        // request. That second frame matches the one the default case sends.
                        data += "&data=07 FF 01 00 20 00 00 21 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "ZOOM_OUT":
                        data += "&data=07 FF 01 00 40 00 00 41 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    // The MAX zooms send one frame with instruct=limit and no data2; their field 8
                    // is 40 where plain zoom has 00.
                    case "ZOOM_IN_MAX":
                        data += "&instruct=limit&data=07 FF 01 00 20 00 00 21 40 23";
                        break;
                    case "ZOOM_OUT_MAX":
                        data += "&instruct=limit&data=07 FF 01 00 40 00 00 41 40 23";
                        break;
                    case "FOCUS_IN":
                        data += "&data=07 FF 01 01 00 00 00 02 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "FOCUS_OUT":
                        data += "&data=07 FF 01 00 80 00 00 81 00 23&data2=07 FF 01 00 00 00 00 01 00 23";
                        break;
                    case "AUTOFOCUS":
                        data += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                        break;
                    // Commands not listed, STOP included, get this fixed frame. For them the first
                    // switch's default has already appended instruct=move to data.
                    default:
                        data += "&data=07 FF 01 00 00 00 00 01 00 23";
                        break;

                }

            }
            else if (dvr)
            {
                // dvr replaces the query with a SLAVE request on channel ch, dropping channel=1
                // and any instruct the first switch added. Field 2 of the shared array becomes 00
                // for the sub-branches that still join it.
                data = "device=SLAVE&channel=" + ch;
                command[2] = "00";
                // With osd set, the shared array is reused. Straight directions add instruct=move,
                // AUTO rewrites fields 6 and 7, and both MAX zooms set field 8 to 40. Diagonals
                // keep their first-pass frame, with field 4 left at 4B.
                if (osd)
                {
                    switch (cmd)
                    {
                        case "UP":
                            data += "&instruct=move";
                            break;
                        case "DOWN":
                            data += "&instruct=move";
                            break;
                        case "LEFT":
                            data += "&instruct=move";
                            break;
                        case "RIGHT":
                            data += "&instruct=move";
                            break;
                        case "AUTO":
                            command[6] = "BF";
                            command[7] = "2E";
                            break;
                        // The instruct=limit from the first switch was discarded by the reset at
                        // the top of the dvr branch. In this path, MAX zooms therefore differ from
                        // plain zooms only by field 8 and, for AVT models, field 7.
                        case "ZOOM_IN_MAX":
                            command[8] = "40";
                            break;
                        case "ZOOM_OUT_MAX":
                            command[8] = "40";
                            break;
                    }
                    // AVT models also set field 4 to 4A for straight directions and give MAX zooms
                    // their own field 7, replacing the value the shared frame held there.
                    if (model.Contains("AVT"))
                    {
                        switch (cmd)
                        {
                            case "UP":
                                command[4] = "4A";
                                break;
                            case "DOWN":
                                command[4] = "4A";
                                break;
                            case "LEFT":
                                command[4] = "4A";
                                break;
                            case "RIGHT":
                                command[4] = "4A";
                                break;
                            case "ZOOM_IN_MAX":
                                command[7] = "6D";
                                break;
                            case "ZOOM_OUT_MAX":
                                command[7] = "6C";
                                break;
                        }
                    }
                    
                    // Only the osd path joins the array here; the non-osd sub-branches below build
                    // data from literals or from their own array.
                    data = data + "&data=" + String.Join(" ", command);
                }
                else if (model.Contains("KPD679H"))
                {
                    // KPD679H uses literal frames only; the shared array and the speeds play no
                    // part.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            // Only the four straight directions carry instruct=move in this
                            // sub-branch.
                            data += "&instruct=move&data=07 FF 06 00 08 20 20 4E 00 23";
                            break;
                        case "DOWN":
                            data += "&instruct=move&data=07 FF 06 00 10 20 20 56 00 23";
                            break;
                        case "LEFT":
                            data += "&instruct=move&data=07 FF 06 00 04 20 20 4A 00 23";
                            break;
                        case "RIGHT":
                            data += "&instruct=move&data=07 FF 06 00 02 20 20 48 00 23";
                            break;
                        case "AUTO":
                            data += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                            break;
                        case "AUTO_TRACK":
                            data += "&data=07 FF 06 40 00 30 30 A6 00 23";
                            break;
                        case "ZOOM_IN":
                            // ZOOM_IN and ZOOM_OUT send the start frame at once through
                            // GetResultFromConfigCGI with action write. The common tail then sends
                            // it again, followed by the data2 frame, so the device receives the
                            // start frame twice and the paired frame last.
                            GetResultFromConfigCGI(ip,port,uname, pword, "/cgi-bin/user/Serial.cgi", "write", data + "&data=07 FF 06 00 20 00 00 26 00 23", 2000);
                            data += "&data=07 FF 06 00 20 00 00 26 00 23"
                                + "&data2=07 FF 06 00 00 00 00 06 00 23";
                            break;
                        case "ZOOM_OUT":
                            GetResultFromConfigCGI(ip, port, uname, pword, "/cgi-bin/user/Serial.cgi", "write", data + "&data=07 FF 06 00 40 00 00 46 00 23", 2000);
                            data += "&data=07 FF 06 00 40 00 00 46 00 23"
                                + "&data2=07 FF 06 00 00 00 00 06 00 23";
                            break;
                        case "ZOOM_IN_MAX":
                            // The MAX variants send only the start frame, with no data2 and no
                            // instruct=limit, which the reset at the top of the dvr branch
                            // removed.
                            data += "&data=07 FF 06 00 20 00 00 26 00 23";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&data=07 FF 06 00 40 00 00 46 00 23";
                            break;
                        case "FOCUS_IN":
                            data += "&data=07 FF 06 01 00 00 00 07 00 23";
                            break;
                        case "FOCUS_OUT":
                            data += "&data=07 FF 06 00 80 00 00 86 00 23";
                            break;
                        case "AUTOFOCUS":
                            data += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                            break;
                        default:
                            data += "&data=07 FF 06 00 00 00 00 06 00 23";
                            break;

                    }
                }
                else if (model.Contains("AVZ215"))
                {
                    // Most AVZ215 frames have eleven fields instead of ten; AUTO and AUTOFOCUS
                    // reuse ten-field literals. This sub-branch clears serial, so the final send
                    // uses bypass.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            data += "&data=A0 01 00 00 08 00 20 00 00 AF D6";
                            break;
                        case "DOWN":
                            data += "&data=A0 01 00 00 10 00 20 00 00 AF CE";
                            break;
                        case "LEFT":
                            data += "&data=A0 01 00 00 04 20 00 00 00 AF DA";
                            break;
                        case "RIGHT":
                            data += "&data=A0 01 00 00 02 20 00 00 00 AF DC";
                            break;
                        case "AUTO":
                            data += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                            break;
                        case "AUTO_TRACK":
                            data += "&data=00 01 00 00 00 00 00 00 00 00 FE";
                            break;
                        case "ZOOM_IN":
                            // Continuous zoom sends the zoom frame immediately via bypass. The
                            // data kept for the final send holds the same frame as the default
                            // case, so the tail sends that second. The MAX variants carry the zoom
                            // frame itself as their only frame.
                            GetResultFromConfigCGI(ip, port, uname, pword, "/cgi-bin/user/Serial.cgi", "bypass", data + "&data=A0 01 00 00 20 00 00 04 00 AF DA", 2000);
                            data += "&data=A0 01 00 00 00 00 00 00 00 AF FE";
                            break;
                        case "ZOOM_OUT":
                            GetResultFromConfigCGI(ip, port, uname, pword, "/cgi-bin/user/Serial.cgi", "bypass", data + "&data=A0 01 00 00 40 00 00 04 00 AF BA", 2000);
                            data += "&data=A0 01 00 00 00 00 00 00 00 AF FE";
                            break;
                        case "ZOOM_IN_MAX":
                            data += "&data=A0 01 00 00 20 00 00 04 00 AF DA";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&data=A0 01 00 00 40 00 00 04 00 AF BA";
                            break;
                        case "FOCUS_IN":
                            data += "&data=A0 01 00 02 00 06 00 00 00 AF F6";
                            break;
                        case "FOCUS_OUT":
                            data += "&data=A0 01 00 01 00 06 00 00 00 AF F7";
                            break;
                        case "AUTOFOCUS":
                            data += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                            break;
                        default:
                            data += "&data=A0 01 00 00 00 00 00 00 00 AF FE";
                            break;

                    }
                    // Clearing serial routes the common tail to GetResultFromConfigCGI with action
                    // bypass and a fixed 2000 ms timeout. MAX zooms on this model therefore do not
                    // get the 10000 ms wait.
                    serial = false;
                }
                else if (model.Contains("AVZ207"))
                {
                    // AVZ207 uses literal frames with field 2 at 00. Only the straight directions
                    // carry instruct=move, and unlisted commands get the default literal.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            data += "&instruct=move&data=07 FF 00 00 08 20 20 48 00 23";
                            break;
                        case "DOWN":
                            data += "&instruct=move&data=07 FF 00 00 10 20 20 50 00 23";
                            break;
                        case "LEFT":
                            data += "&instruct=move&data=07 FF 00 00 04 20 20 44 00 23";
                            break;
                        case "RIGHT":
                            data += "&instruct=move&data=07 FF 00 00 02 20 20 42 00 23";
                            break;
                        case "AUTO":
                            data += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                            break;
                        case "AUTO_TRACK":
                            data += "&data=07 FF 00 40 00 30 30 A0 00 23";
                            break;
                        case "ZOOM_IN":
                            data += "&data=07 FF 00 00 20 00 00 20 00 23";
                            break;
                        case "ZOOM_OUT":
                            data += "&data=07 FF 00 00 40 00 00 40 00 23";
                            break;
                        case "ZOOM_IN_MAX":
                            data += "&data=07 FF 00 00 20 00 00 20 00 23";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&data=07 FF 00 00 40 00 00 40 00 23";
                            break;
                        case "FOCUS_IN":
                            data += "&data=07 FF 00 01 00 00 00 01 00 23";
                            break;
                        case "FOCUS_OUT":
                            data += "&data=07 FF 00 00 80 00 00 80 00 23";
                            break;
                        case "AUTOFOCUS":
                            data += "&data=07 D0 01 55 4E 0E 00 81 01 23";
                            break;
                        default:
                            data += "&data=07 FF 00 00 00 00 00 00 00 23";
                            break;

                    }
                    // Same effect as for AVZ215: a bypass send with a 2000 ms timeout.
                    serial = false;
                }
                else if (parentmodel.Contains("AVZ408"))
                {
                    // Matched on parentmodel, not model, and only when no earlier dvr sub-branch
                    // fits, so an osd flag or a matching model name takes precedence. The request
                    // is redirected as MASTER, with nvr_channel and channel both set to ch.
                    data = "device=MASTER&operate=redirect&nvr_channel=" + ch + "&channel=" + ch;
                    // A separate frame with field 2 at 00. Each case sets field 7 explicitly
                    // alongside field 5 or 6, so the shared array, the speeds and the first switch
                    // have no effect here.
                    string[] command2 = new string[10] { "07", "D0", "00", "55", "4B", "FF", "FF", "ED", "00", "23" };
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            data += "&instruct=move";
                            command2[5] = "EF";
                            command2[7] = "5E";
                            break;
                        case "DOWN":
                            data += "&instruct=move";
                            command2[5] = "DF";
                            command2[7] = "4E";
                            break;
                        case "LEFT":
                            data += "&instruct=move";
                            command2[5] = "BF";
                            command2[7] = "2E";
                            break;
                        case "RIGHT":
                            data += "&instruct=move";
                            command2[5] = "7F";
                            command2[7] = "EE";
                            break;
                        case "AUTO":
                            command2[6] = "EF";
                            command2[7] = "5E";
                            break;
                        case "AUTO_TRACK":
                            command2[6] = "FD";
                            command2[7] = "6C";
                            break;
                        case "ZOOM_IN":
                            command2[5] = "FE";
                            command2[7] = "6D";
                            break;
                        case "ZOOM_OUT":
                            command2[5] = "FD";
                            command2[7] = "6C";
                            break;
                        case "ZOOM_IN_MAX":
                            data += "&instruct=limit";
                            command2[5] = "FE";
                            command2[7] = "6D";
                            command2[8] = "40";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&instruct=limit";
                            command2[5] = "FD";
                            command2[7] = "6C";
                            command2[8] = "40";
                            break;
                        case "FOCUS_IN":
                            command2[5] = "F7";
                            command2[7] = "66";
                            break;
                        case "FOCUS_OUT":
                            command2[5] = "FB";
                            command2[7] = "6A";
                            break;
                        // Unknown commands, STOP included, get field 5 0F with their own field 7.
                        // Unlike in the first switch, no instruct is added.
                        default:
                            command2[5] = "0F";
                            command2[7] = "7E";
                            break;
                    }
                    data = data + "&data=" + String.Join(" ", command2);
                    serial = true;
                }
                else if (model.Contains("PTZ"))
                {
                    // Reads the device's PTZ address from privilege_device. If deviceID does not
                    // parse, deviceNo stays 0 and device 0 is queried. With no matching row,
                    // Rows[0] throws, and a non-numeric ptz_id makes int.Parse throw; in both
                    // cases nothing is sent.
                    long deviceNo;
                    long.TryParse(deviceID, out deviceNo);
                    string str = string.Format("SELECT ptz_id FROM privilege_device WHERE device_id = {0}", deviceNo);
                    DataTable dt = DA.GetInfoData(str).Tables[0];
                    string id = dt.Rows[0][0].ToString();
                    // The address is written as at least two decimal digits, e.g. 5 gives "05" and
                    // 12 gives "12". It is placed into field 2 of each literal frame below.
                    string s_id = int.Parse(id).ToString("D2");
                    // action=write travels in the query here, as well as being passed to SendCGI
                    // at the end.
                    data = "device=SLAVE&action=write&channel=" + ch;
                    
                    
                    // There are no cases for the diagonals. They and any unknown command leave
                    // data without a frame, which the check below fills from the shared array.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            data += string.Format("&instruct=move&data=07 D0 {0} 55 4A EF FF 5D 00 23", s_id);
                            break;
                        case "DOWN":
                            data += string.Format("&instruct=move&data=07 D0 {0} 55 4A DF FF 4D 00 23", s_id);
                            break;
                        case "LEFT":
                            data += string.Format("&instruct=move&data=07 D0 {0} 55 4A BF FF 2D 00 23", s_id);
                            break;
                        case "RIGHT":
                            data += string.Format("&instruct=move&data=07 D0 {0} 55 4A 7F FF ED 00 23", s_id);
                            break;
                        case "AUTO":
                            data += string.Format("&data=07 D0 {0} 55 4B FF EF 5E 00 23", s_id);
                            break;
                        case "AUTO_TRACK":
                            data += string.Format("&data=07 D0 {0} 55 4B FF FD 6C 00 23", s_id);
                            break;
                        case "ZOOM_IN":
                            data += string.Format("&data=07 D0 {0} 55 4B FE FF 6D 00 23", s_id);
                            break;
                        case "ZOOM_OUT":
                            data += string.Format("&data=07 D0 {0} 55 4B FD FF 6C 00 23", s_id);
                            break;
                        case "ZOOM_IN_MAX":
                            data += string.Format("&instruct=limit&data=07 D0 {0} 55 4B FE FF 6D 40 23", s_id);
                            break;
                        case "ZOOM_OUT_MAX":
                            data += string.Format("&instruct=limit&data=07 D0 {0} 55 4B FD FF 6C 40 23", s_id);
                            break;
                        case "FOCUS_IN":
                            data += string.Format("&data=07 D0 {0} 55 4B F7 FF 66 00 23", s_id);
                            break;
                        case "FOCUS_OUT":
                            data += string.Format("&data=07 D0 {0} 55 4B FB FF 6A 00 23", s_id);
                            break;
                        // STOP is named explicitly in this sub-branch because the switch has no
                        // default.
                        case "STOP":
                            data += string.Format("&instruct=move&data=07 D0 {0} 55 4B 0F FF 7E 00 23", s_id);
                            break;


                    }
                    // When a case has supplied a frame, its field 7 is adjusted by the address.
                    // Otherwise the shared array is joined as is, with field 2 at 00 and no
                    // adjustment.
                    if (!data.Contains("&data="))
                        data = data + "&data=" + String.Join(" ", command);
                    else
                    {
                        // the frames' checksums (byte 7) are written for address 00: the address adds to them
                        int at = data.IndexOf("&data=") + 27;
                        // Worked example: address 5 with UP reads "5D" and adds 0x05, giving 0x62,
                        // so "5D" becomes "62". Address 20 with RIGHT reads "ED" and adds 0x20,
                        // giving 0x10D, which the mask cuts to 0x0D.
                        int sum = (Convert.ToInt32(data.Substring(at, 2), 16) + Convert.ToInt32(s_id, 16)) & 0xFF;
                        // Rebuilt around the two replaced characters; the rest of the query,
                        // including any instruct, is kept.
                        data = data.Substring(0, at) + sum.ToString("X2") + data.Substring(at + 2);
                    }
                    serial = true;
                }
                else
                {
                    // Performs the same address lookup as the PTZ sub-branch, with the same
                    // failure cases, before building frames with field 2 fixed at 00.
                    long deviceNo;
                    long.TryParse(deviceID, out deviceNo);
                    string str = string.Format("SELECT ptz_id FROM privilege_device WHERE device_id = {0}", deviceNo);
                    DataTable dt = DA.GetInfoData(str).Tables[0];
                    string id = dt.Rows[0][0].ToString();
                    string s_id = int.Parse(id).ToString("D2");
                    data = "device=SLAVE&action=write&channel=" + ch;
                    // Same command set as the PTZ sub-branch, but with address 00 and no
                    // adjustment of field 7. Diagonals and unknown commands again fall to the
                    // shared array below.
                    switch (cmd.ToUpper())
                    {
                        case "UP":
                            data += "&instruct=move&data=07 D0 00 55 4A EF FF 5D 00 23";
                            break;
                        case "DOWN":
                            data += "&instruct=move&data=07 D0 00 55 4A DF FF 4D 00 23";
                            break;
                        case "LEFT":
                            data += "&instruct=move&data=07 D0 00 55 4A BF FF 2D 00 23";
                            break;
                        case "RIGHT":
                            data += "&instruct=move&data=07 D0 00 55 4A 7F FF ED 00 23";
                            break;
                        case "AUTO":
                            data += "&data=07 D0 00 55 4B FF EF 5E 00 23";
                            break;
                        case "AUTO_TRACK":
                            data += "&data=07 D0 00 55 4B FF FD 6C 00 23";
                            break;
                        case "ZOOM_IN":
                            data += "&data=07 D0 00 55 4B FE FF 6D 00 23";
                            break;
                        case "ZOOM_OUT":
                            data += "&data=07 D0 00 55 4B FD FF 6C 00 23";
                            break;
                        case "ZOOM_IN_MAX":
                            data += "&instruct=limit&data=07 D0 00 55 4B FE FF 6D 40 23";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&instruct=limit&data=07 D0 00 55 4B FD FF 6C 40 23";
                            break;
                        case "FOCUS_IN":
                            data += "&data=07 D0 00 55 4B F7 FF 66 00 23";
                            break;
                        case "FOCUS_OUT":
                            data += "&data=07 D0 00 55 4B FB FF 6A 00 23";
                            break;
                        case "STOP":
                            data += "&instruct=move&data=07 D0 00 55 4B 0F FF 7E 00 23";
                            break;

                    }
                    // The shared array here still holds field 2 = 00 from the top of the dvr
                    // branch and the first-pass edits, including the direction speeds for
                    // diagonals.
                    if (!data.Contains("&data="))
                        data = data + "&data=" + String.Join(" ", command);
                    serial = true;
                }
            }
            else if(model.Trim() == "" || ch != "0")
            {
                data = "device=MASTER&operate=redirect&nvr_channel=" + ch + "&channel=" + ch;
                // AVH516B keeps field 4 at 4B and writes fixed field 7 values for straight
                // directions, replacing the tilt speed set by the speed step. Diagonals keep both
                // speeds and set field 8 to 01.
                if (model.Contains("AVH516B"))
                {
                    switch (cmd)
                    {
                        case "UP":
                            data += "&instruct=move";
                            command[4] = "4B";
                            command[7] = "5F";
                            break;
                        case "DOWN":
                            data += "&instruct=move";
                            command[4] = "4B";
                            command[7] = "4F";
                            break;
                        case "LEFT":
                            data += "&instruct=move";
                            command[4] = "4B";
                            command[7] = "2F";
                            break;
                        case "RIGHT":
                            data += "&instruct=move";
                            command[4] = "4B";
                            command[7] = "EF";
                            break;
                        case "LEFT_TOP":
                            command[4] = "4B";
                            command[8] = "01";
                            break;
                        case "RIGHT_TOP":
                            command[4] = "4B";
                            command[8] = "01";
                            break;
                        case "LEFT_BOTTOM":
                            command[4] = "4B";
                            command[8] = "01";
                            break;
                        case "RIGHT_BOTTOM":
                            command[4] = "4B";
                            command[8] = "01";
                            break;
                        case "ZOOM_IN_MAX":
                            data += "&instruct=limit";
                            command[8] = "40";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&instruct=limit";
                            command[8] = "40";
                            break;
                    }
                }
                else
                {
                    // Other models handle directions like the AVZ592 branch. instruct=limit is
                    // added again for the MAX zooms because data was reset above.
                    switch (cmd)
                    {
                        case "UP":
                            data += "&instruct=move";
                            command[4] = "4A";
                            break;
                        case "DOWN":
                            data += "&instruct=move";
                            command[4] = "4A";
                            break;
                        case "LEFT":
                            data += "&instruct=move";
                            command[4] = "4A";
                            break;
                        case "RIGHT":
                            data += "&instruct=move";
                            command[4] = "4A";
                            break;
                        case "LEFT_TOP":
                            command[4] = "4A";
                            command[8] = "01";
                            break;
                        case "RIGHT_TOP":
                            command[4] = "4A";
                            command[8] = "01";
                            break;
                        case "LEFT_BOTTOM":
                            command[4] = "4A";
                            command[8] = "01";
                            break;
                        case "RIGHT_BOTTOM":
                            command[4] = "4A";
                            command[8] = "01";
                            break;
                        case "ZOOM_IN_MAX":
                            data += "&instruct=limit";
                            command[8] = "40";
                            break;
                        case "ZOOM_OUT_MAX":
                            data += "&instruct=limit";
                            command[8] = "40";
                            break;
                    }
                }
                // Joined here so both sub-branches share the same send.
                data = data + "&data=" + String.Join(" ", command);
                // Port becomes port minus ch, e.g. port "8085" with ch "5" gives "8080". A
                // non-numeric port or ch makes int.Parse throw before anything is sent.
                port = (int.Parse(port) - int.Parse(ch)).ToString();
            }
            else//主機
            {
                // Keeps channel=1 and the first-switch additions, then appends MASTER profile 2.
                // Direction handling matches the AVZ592 branch, without its AUTO call.
                data += "&device=MASTER&profile=2";
                switch (cmd.ToUpper())
                {
                    case "UP":
                        data += "&instruct=move";
                        command[4] = "4A";
                        break;
                    case "DOWN":
                        data += "&instruct=move";
                        command[4] = "4A";
                        break;
                    case "LEFT":
                        data += "&instruct=move";
                        command[4] = "4A";
                        break;
                    case "RIGHT":
                        data += "&instruct=move";
                        command[4] = "4A";
                        break;
                    case "LEFT_TOP":
                        command[4] = "4A";
                        command[8] = "01";
                        break;
                    case "RIGHT_TOP":
                        command[4] = "4A";
                        command[8] = "01";
                        break;
                    case "LEFT_BOTTOM":
                        command[4] = "4A";
                        command[8] = "01";
                        break;
                    case "RIGHT_BOTTOM":
                        command[4] = "4A";
                        command[8] = "01";
                        break;

                }
                data = data + "&data=" + String.Join(" ", command);
            }

            // Serial branches use SendCGI with action write; MAX zooms get 10000 ms and everything
            // else 2000 ms. AVZ215 and AVZ207 go through GetResultFromConfigCGI with bypass, whose
            // result is not read here.
            if (serial)
            {
                int t = 2000;
                if (cmd == "ZOOM_IN_MAX" || cmd == "ZOOM_OUT_MAX")
                    t = 10000;
                SendCGI(ip, port, uname, pword, "/cgi-bin/user/Serial.cgi", "write", data, t);
            }
            else
            {
                GetResultFromConfigCGI(ip, port, uname, pword, "/cgi-bin/user/Serial.cgi", "bypass", data, 2000);
            }

        }
    }
}
