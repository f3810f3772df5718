/*
 * Carries LabVIEW-style messages over a caller-supplied read/write delegate and handles the
 * device's lock. ReadWrite wraps each exchange in a state machine: on a locked reply it reads a
 * seed, writes a key derived from it and resends the original message. GetSupportedCommands builds
 * on ReadWrite to list commands by index, and UnBundleMessage decodes the eight-byte replies that
 * each exchange produces. GetReflashFailString is a separate lookup from a reflash return
 * character to readable text.
 */
using MIVOTO.Core.Data.Legacy.Enums;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MIVOTO.Core.Data.Legacy
{
    public class LvUtilities
    {
        /// <summary>
        /// Serializes the message, makes one delegate exchange and decodes the reply; a null reply
        /// buffer yields null, which ReadWrite treats as a transport failure.
        /// </summary>
        private static LabVIEWMessageType BundleReadWriteUnbundle(LabVIEWMessageType msgIn, ReadWriteLoopDelegate readWrite)
        {
            LabVIEWMessageType vmInbound = null;
            byte[] readBuf = null;

            byte[] msgArray = msgIn.ToByteArray();

            readBuf = readWrite(msgArray, true);

            if (readBuf != null)
            {
                vmInbound = UnBundleMessage(readBuf);
            }

            return vmInbound;
        }

        /// <summary>
        /// Returns the reply to the original message when it is not locked, the locked reply when
        /// unlocking is refused or the message is locked twice, and a new LV_RSP_FAILED message
        /// when any exchange returns nothing.
        /// </summary>
        public static LabVIEWMessageType ReadWrite(LabVIEWMessageType originalMessage, ReadWriteLoopDelegate readWriteDel)
        {
            lv_state state = lv_state.OriginalReadWrite;
            bool done = false;
            ushort lvVal = 0;
            ushort lvXorVal = 0;
            // The original message is sent at most twice: a first locked reply leads to one unlock
            // attempt, and a second ends the loop with the locked reply as the result.
            int retryReadWriteSeed = 2;

            LabVIEWMessageType vmOutbound = new LabVIEWMessageType();
            LabVIEWMessageType vmInbound = new LabVIEWMessageType();
            LabVIEWMessageType vmRetValue = new LabVIEWMessageType();

            while (!done)
            {

                switch (state)
                {
                    case lv_state.OriginalReadWrite:
                        vmRetValue = BundleReadWriteUnbundle(originalMessage, readWriteDel);
                        if (vmRetValue != null && vmRetValue.Action == lv_action_t.LV_RSP_LOCKED)
                        {
                            state = lv_state.ReadSeed;
                            retryReadWriteSeed--;

                            // If we fail to read 2 times, fail.
                            if (retryReadWriteSeed <= 0)
                            {
                                state = lv_state.Done;
                            }
                        }
                        else if (vmRetValue == null)
                        {
                            state = lv_state.Done;
                            vmRetValue = new LabVIEWMessageType()
                            {
                                Action = lv_action_t.LV_RSP_FAILED,
                            };
                        }
                        else
                        {
                            state = lv_state.Done;
                        }
                        break;
                    case lv_state.ReadSeed:
                        //Write a message to read the seed.
                        vmOutbound.Action = lv_action_t.LV_READ;
                        vmOutbound.Command = lv_cmd_t.LV_UNLOCK_ID;
                        vmOutbound.Source = originalMessage.Source;
                        vmOutbound.Data.u32 = 0;

                        vmInbound = BundleReadWriteUnbundle(vmOutbound, readWriteDel);

                        if (vmInbound != null && vmInbound.Action == lv_action_t.LV_RSP_SUCCESS)
                        {
                            state = lv_state.WriteKey;
                            // The seed is the reply's data narrowed to 16 bits; Convert.ToUInt16
                            // throws OverflowException when the value is above 65535.
                            lvVal = Convert.ToUInt16(vmInbound.Data.u32);
                        }
                        else if (vmInbound == null)
                        {
                            state = lv_state.Done;
                            vmRetValue = new LabVIEWMessageType()
                            {
                                Action = lv_action_t.LV_RSP_FAILED
                            };
                        }
                        else
                        {
                            // A seed reply other than success stops here, and vmRetValue still
                            // holds the locked reply from the first exchange.
                            state = lv_state.Done;
                        }
                        break;
                    case lv_state.WriteKey:
                        // Generate the security key.
                        vmOutbound.Action = lv_action_t.LV_WRITE;
                        vmOutbound.Command = lv_cmd_t.LV_UNLOCK_ID;
                        vmOutbound.Source = originalMessage.Source;

                        // Same arithmetic as SecurityUtility.GenerateSecurityKey: XOR with 0x9753,
                        // then swap the two bytes; seed 0x1234 gives 0x8567 after the XOR and
                        // 0x6785 after the swap.
                        lvXorVal = unchecked((ushort)(lvVal ^ 0x9753));
                        var t1 = unchecked((ushort)((lvXorVal & 0xFF) << 8));
                        var t2 = unchecked((ushort)((lvXorVal & 0xFF00) >> 8));
                        lvXorVal = unchecked((ushort)(t1 | t2));
                        vmOutbound.Data.u32 = Convert.ToUInt32(lvXorVal);

                        vmInbound = BundleReadWriteUnbundle(vmOutbound, readWriteDel);
                        if (vmInbound != null && vmInbound.Action == lv_action_t.LV_RSP_SUCCESS)
                        {
                            // An accepted key goes back to the first state, so the original
                            // message is resent and counts toward the two-send limit.
                            state = lv_state.OriginalReadWrite;
                        }
                        else if (vmInbound == null)
                        {
                            state = lv_state.Done;
                            vmRetValue = new LabVIEWMessageType()
                            {
                                Action = lv_action_t.LV_RSP_FAILED
                            };
                        }
                        else
                        {
                            state = lv_state.Done;
                        }
                        break;
                    case lv_state.Done:
                        done = true;
                        break;
                }

            }

            return vmRetValue;
        }

        // For getting LVView specific commands.
        public static List<lv_cmd_t> GetSupportedCommands(ReadWriteLoopDelegate readWriteDel)
        {
            List<lv_cmd_t> lvSupportedCmds = new List<lv_cmd_t>();
            LabVIEWMessageType vmOutbound = new LabVIEWMessageType();
            vmOutbound.Action = lv_action_t.LV_READ;
            vmOutbound.Command = lv_cmd_t.LV_SUPPORTED_CMDS;
            vmOutbound.Source = lv_source_t.LV_SRC_CSC;

            // The index starts at 0 and rises by one per request; the loop stops at the first
            // reply that is not LV_RSP_SUCCESS, so the list holds the commands up to that point,
            // in index order.
            uint rdSuppInxs = 0;
            LabVIEWMessageType vmInbound = new LabVIEWMessageType();
            vmInbound.Action = lv_action_t.LV_RSP_SUCCESS;
            while (vmInbound.Action == lv_action_t.LV_RSP_SUCCESS)
            {
                vmOutbound.Data.u32 = rdSuppInxs++;
                // Each request goes through ReadWrite, so a locked device is unlocked before the
                // index is read.
                vmInbound = LvUtilities.ReadWrite(vmOutbound, readWriteDel);

                if (vmInbound.Action == lv_action_t.LV_RSP_SUCCESS)
                {
                    // The reply's data is parsed as numeric text, so Enum.Parse yields that value
                    // as an lv_cmd_t even when the enum has no member for it.
                    lv_cmd_t cmd = (lv_cmd_t)Enum.Parse(typeof(lv_cmd_t), vmInbound.Data.u32.ToString());
                    lvSupportedCmds.Add(cmd);
                    Thread.Sleep(5);
                }
            }

            return lvSupportedCmds;
        }

        /// <summary>
        /// Converts a byte array from Labview into a labview message type.
        /// </summary>
        /// <param name="readBuf"></param>
        /// <returns></returns>
        public static LabVIEWMessageType UnBundleMessage(byte[] readBuf)
        {
            LabVIEWMessageType labviewMsg = new LabVIEWMessageType();

            // Only an eight-byte buffer is decoded; a buffer of any other length returns a message
            // left at its constructor defaults.
            if (readBuf.Length == 8)
            {
                labviewMsg.Source = (lv_source_t)readBuf[0];
                labviewMsg.Action = (lv_action_t)readBuf[1];
                // The command is big-endian in bytes 2 and 3.
                labviewMsg.Command = (lv_cmd_t)(readBuf[2] << 8 | readBuf[3]);
                // The data word is stored as two big-endian 16-bit halves with the low half first:
                // bytes 12 34 56 78 decode to 0x56781234.
                labviewMsg.Data.u32 = ((uint)readBuf[4] << 8) | readBuf[5] | ((uint)readBuf[6] << 24) | ((uint)readBuf[7] << 16);
            }

            return labviewMsg;
        }

        /// <summary>
        /// Maps one reflash return character to a description; any character not listed, including
        /// lowercase forms, gives "Unknown Failure".
        /// </summary>
        public static string GetReflashFailString(byte returnChar)
        {
            string value = string.Empty;

            switch (returnChar)
            {
                case (byte)'!':
                    value = "Bad Data";
                    break;

                case (byte)'X':
                    value = "Memory Failure";
                    break;

                case (byte)'B':
                    value = "Blank Check Failed";
                    break;

                case (byte)'0':
                    value = "Data Verify Failed";
                    break;

                case (byte)'1':
                    value = "Boot Verify Failed";
                    break;

                case (byte)'2':
                    value = "Program Verify Failed";
                    break;

                default:
                    value = "Unknown Failure";
                    break;
            }
            return value;
        }
    }
}
