/*
 * Connects up to two ANT channels on one shared USB receiver to heart-rate monitors and decodes
 * their broadcast pages into public per-channel arrays. connect(true, n) creates and resets the
 * device only when no channel is active, then sets the network key, configures channel n and
 * subscribes HandleHeartRateTest before opening it. The handler runs for each incoming message,
 * copies the latest beat time, beat count and heart rate, decodes extra pages when the page byte
 * changes, and derives R-R intervals. GetHeartRate hands out the latest rate a limited number of
 * times per new beat. All state is static and shared by every instance and channel.
 */
using System;
using System.Threading;

namespace inANTLibrary
{
    public class HRClass
    {
        /// <summary>
        /// Used only as a constant here; connect picks channels by its Nchannel argument instead.
        /// </summary>
        static readonly byte USER_ANT_CHANNEL = 0x00; 
	    static readonly ushort USER_DEVICENUM = 0; //Device Number
	    static readonly byte USER_DEVICETYPE = 120; //see ant_user_imr profile for type
	    static readonly byte USER_TRANSTYPE = 0;
	    static readonly byte USER_RADIOFREQ = 57; //RF Frequency + 2400 MHz
	    static readonly ushort USER_CHANNELPERIOD = 8070;
        // Network key
        static readonly byte[] USER_NETWORK_KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        static readonly byte USER_NETWORK_NUM = 0x00;
        /// <summary>
        /// Sizes every per-channel array below, although connect and the connect/disconnect checks
        /// look at entries 0 and 1 only.
        /// </summary>
        static readonly byte N_CH = 0x08;//Nº of channels

        /// <summary>
        /// Only device[0] is ever created; both channels share that one receiver.
        /// </summary>
        static ANT_Managed_Library.ANT_Device[] device = new ANT_Managed_Library.ANT_Device[N_CH];
        static ANT_Managed_Library.ANT_Channel[] channel = new ANT_Managed_Library.ANT_Channel[N_CH];
        static ANT_Managed_Library.ANT_ReferenceLibrary.ChannelType channelType = ANT_Managed_Library.ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00;

        /// <summary>
        /// Offset of the page byte in messageContents; data bytes of the page follow at offsets +1
        /// to +7.
        /// </summary>
        static readonly byte BUFFER_INDEX_MESG_DATA = 1;
        static readonly byte INIT_PAGE = 0;
        static readonly byte STD_PAGE = 1;
        static readonly byte EXT_PAGE = 99;
        /// <summary>
        /// High bit of the page byte, cleared before the page number is compared with page cases,
        /// so 0x84 and 0x04 both select page 4.
        /// </summary>
        static readonly byte TOGGLE_MASK = 0x80;

        /// <summary>
        /// Shared by all channels: set to STD_PAGE by the first data message on any channel and
        /// never set to EXT_PAGE in this code.
        /// </summary>
        static byte ucState = INIT_PAGE;

        /// <summary>
        /// Raw beat-event time from bytes 4 and 5 of each message, overwritten on every data
        /// message.
        /// </summary>
        public static UInt16[] usBeatTime=new UInt16[N_CH];
        public static byte[] ucBeatCount = new byte[N_CH];
        public static byte[] ucComputedHeartRate = new byte[N_CH];
        public static Int32[] ulOperatingTime = new Int32[N_CH];
        public static byte[] ucManId = new byte[N_CH];
        public static byte[] usDeviceNum = new byte[N_CH];
        public static Int16[] ulSerialNumber = new Int16[N_CH];
        public static byte[] ucHwVersion = new byte[N_CH];
        public static byte[] ucSwVersion = new byte[N_CH];
        public static byte[] ucModelNum = new byte[N_CH];

        /// <summary>
        /// Beat time and count of the earlier beat, used as the baseline for the next R-R interval.
        /// </summary>
        private static UInt16[] usPreviousBeatTime=new UInt16[N_CH];
        private static byte[] ucPreviousBeatCount = new byte[N_CH];

        private static UInt16[] usR_R_Interval = new UInt16[N_CH];
        public static float[] fR_R_Interval_ms = new float[N_CH];

        /// <summary>
        /// Set when a page 4 message has supplied a previous beat time, telling the handler to
        /// compute an R-R interval once.
        /// </summary>
        private static bool[] fPBT=new bool[N_CH];
        /// <summary>
        /// True while a channel is open; connect and disconnect use entries 0 and 1 to decide when
        /// to create or release the shared device.
        /// </summary>
        public static bool[] ChAssigned = new bool[N_CH];

        /// <summary>
        /// Remaining number of times GetHeartRate may return the current rate before returning 0;
        /// refilled from readcountHR0 when the beat count changes.
        /// </summary>
        public static Int16[] countHR0 = new Int16[N_CH];
        /// <summary>
        /// Last refill value passed in by the caller of GetHeartRate.
        /// </summary>
        public static Int16[] readcountHR0 = new Int16[N_CH];
        /// <summary>
        /// Page byte of the last data message from any channel, so a page repeated on one channel
        /// can be skipped when another channel's page came in between or not.
        /// </summary>
        private static byte ucOldPage;

        /// <summary>
        /// Text status for a display: label_info accumulates connection steps separated by \r,
        /// label_msg holds the latest received bytes or event.
        /// </summary>
        public static String label_info, label_msg;

        /// <summary>
        /// Only clears the two flags connect checks; the static arrays keep their values across
        /// instances.
        /// </summary>
        public HRClass()
        {
            ChAssigned[0] = false;
            ChAssigned[1] = false;
        }

        /// <summary>
        /// Releases the shared device regardless of Nchannel, which only appears in the error text,
        /// and marks both channels unassigned.
        /// </summary>
        public static bool shutdownDevice(int Nchannel)
        {
            try
            {
                ANT_Managed_Library.ANT_Device.shutdownDeviceInstance(ref device[0]);
            }
            catch
            {
                throw new System.Exception("Error when shutdownDevice channel " + Nchannel);
            }

            ChAssigned[0] = false;
            ChAssigned[1] = false;
            return true;

        }
 
        /// <summary>
        /// mode true opens channel Nchannel, mode false closes it; any failed step throws with a
        /// message naming the step, leaving later steps undone.
        /// </summary>
        public static bool connect(bool mode, int Nchannel)
        {
            if (mode)//Connect
            {
                // Starts with no heart-rate readings to hand out until a new beat count arrives.
                countHR0[Nchannel] = 0;
                
                // The receiver is released only when no channel uses it: the other channel keeps it.
                if (!ChAssigned[0] && !ChAssigned[1]) ANT_Managed_Library.ANT_Device.shutdownDeviceInstance(ref device[0]);
                // Records whether this call created the device, so reset and network-key setup
                // happen once for the first channel and not again when the second joins.
                Boolean flagAllocateDevice=false;
                try
                {
                    if (!ChAssigned[0]&&!ChAssigned[1])
                    {
                        device[0] = new ANT_Managed_Library.ANT_Device();
                        flagAllocateDevice = true;
                    }
                }
                catch
                {
                    throw new System.Exception("Error when instance device ");
                }

                label_info = "Connecting to HRM...\r";
                label_msg = "";

                if (flagAllocateDevice)
                {
                    // The half-second pause gives the receiver time to finish the reset before it
                    // is configured.
                    device[0].ResetSystem();                        // Soft reset
                    Thread.Sleep(500);

                    //Configure Network Key
                    if (device[0].setNetworkKey(USER_NETWORK_NUM, USER_NETWORK_KEY, 500))
                    {
                        String NWK = "";

                        // Builds the key as colon-separated hex bytes without padding for the
                        // status text.
                        for (int i = 0; i < 8; i++)
                        {
                            NWK = NWK + USER_NETWORK_KEY[i].ToString("X");
                            if (i < 7)
                                NWK = NWK + ":";
                        }
                        label_info += "Network key set = " + USER_NETWORK_NUM + " / " + NWK + "\r";
                    }
                    else
                    {
                        throw new System.Exception("Error configuring network key");
                    }
                }

                //      Get Channel
                if ((channel[Nchannel] = device[0].getChannel(Nchannel)) != null)
                {
                    label_info += "Get Channel = (" + Nchannel + ") " + channel[Nchannel] + "\r";
                }
                else
                {
                    throw new System.Exception("Error get channel");
                }

                //      Assign Channel
                //Assign channel to Slave Receive and specify USER_NETWORK_NUM:
                if (channel[Nchannel].assignChannel(channelType, USER_NETWORK_NUM, 500))
                {
                    label_info += "Channel assigned = " + channelType + " / " + USER_NETWORK_NUM + "\r";
                }
                else
                {
                    throw new System.Exception("Error assigning channel");
                }

                //      Channel ID
                //Configure Channel ID with the unique device number USER_DEVICENUM for a device type USER_DEVICETYPE and
                //Configure Channel ID with transmission type USER_TRANSTYPE:
                if (channel[Nchannel].setChannelID(USER_DEVICENUM, false, USER_DEVICETYPE, USER_TRANSTYPE, 500))
                {
                    label_info += "Channel ID set = " + USER_DEVICENUM + " / No Pairing/" + USER_DEVICETYPE + " / " + USER_TRANSTYPE + "\r";
                }
                else
                {
                    throw new System.Exception("Error configuring Channel ID");
                }

                //      Radio Frequency
                //Configure Channel frequency to USER_RADIOFREQ, 57 RF Channel(2400MHz + 57 MHz = 2457MHz)
                if (channel[Nchannel].setChannelFreq(USER_RADIOFREQ, 500))
                {
                    label_info += "Radio Frequency set = " + USER_RADIOFREQ +"\r";
                }
                else
                {
                    throw new System.Exception("Error configuring Radio Frequency");
                }
                // Channel Period
                //Configure Channel period to USER_CHANNELPERIOD, 8070 counts
                if (channel[Nchannel].setChannelPeriod(USER_CHANNELPERIOD, 500))
                {
                    label_info += "Channel Period set = " + USER_CHANNELPERIOD + "\r";
                }
                else
                {
                    throw new System.Exception("Error configuring Channel Period");
                }

                //Set device to send responses to an event handler
                channel[Nchannel].channelResponse += new ANT_Managed_Library.dChannelResponseHandler(HandleHeartRateTest);
                //open channel
                if (channel[Nchannel].openChannel(500))
                {
                    label_info += "Channel opened...\r";
                    // Set only after a successful open, so a failed connect leaves the flag false.
                    ChAssigned[Nchannel] = true;
                }
                else
                {
                    throw new System.Exception("Error opening channel");
                }
            }
            else//Disconnect
            {
                // Cleared first so the both-free check below already counts this channel as
                // closed.
                ChAssigned[Nchannel] = false;

                // The catch turns any failure inside, including the closeChannel throw, into one
                // "Error closing channel" exception.
                try
                {
                    if (channel[Nchannel].closeChannel(500))
                    {
                        ChAssigned[Nchannel] = false;
                        channel[Nchannel].unassignChannel(500);
                        channel[Nchannel].Dispose();

                        // The device is shut down only after the last of channels 0 and 1 is
                        // closed.
                        if (!ChAssigned[0] && !ChAssigned[1])
                            ANT_Managed_Library.ANT_Device.shutdownDeviceInstance(ref device[0]);
                    }
                    else
                    {
                        throw new System.Exception("Error closing channel");
                    }
                }
                catch
                {
                    throw new System.Exception("Error closing channel");
                }
            }
            return true;
        }


        /// <summary>
        /// Called by the library for every response on an open channel; both channel cases run the
        /// same decoding on their own array slots.
        /// </summary>
        public static void HandleHeartRateTest(ANT_Managed_Library.ANT_Response response)
        {
            byte ucPage;
            String str;
            int i;

            switch (response.responseID)
            {
                case (byte)ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E:
                case (byte)ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.BURST_TRANSFER_DATA_0x50:
                case (byte)ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F:

                    // The page byte; its low seven bits pick the page type and its high bit is the
                    // toggle.
                    ucPage = response.messageContents[BUFFER_INDEX_MESG_DATA];

                    str = "";
                    // Shows the first nine bytes in hex, e.g. a byte 0x0A prints as [A].
                    for (i = 0; i < 9; i++)
                    {
                        str += "[";
                        str += response.messageContents[i].ToString("X");
                        str += "] ";
                    }
                    label_msg = "RX = " + str;

                    switch (response.antChannel)
                    {
                        case 0:// AntChannel 
                            // Interpret message according
                            if (ucState == INIT_PAGE)
                            {
                                ucState = STD_PAGE;
                            }
                            else
                            {
                                // Page data is decoded only when the page byte differs from the
                                // last message's, so repeats of the same page are skipped.
                                if ((ucPage != ucOldPage) || (ucState == EXT_PAGE))
                                {
                                    switch (ucPage & (~TOGGLE_MASK))
                                    {
                                        case 0x01:
                                            // Cumulative operating time
                                            ulOperatingTime[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 1]);
                                            ulOperatingTime[response.antChannel] |= (response.messageContents[BUFFER_INDEX_MESG_DATA + 2] << (8 * 1));
                                            ulOperatingTime[response.antChannel] |= (response.messageContents[BUFFER_INDEX_MESG_DATA + 3] << (8 * 2));
                                            ulOperatingTime[response.antChannel] = 2 * ulOperatingTime[response.antChannel];
                                            break;
                                        case 0x02:
                                            // Manufactoral Info
                                            ucManId[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 1]);
                                            // Starts from usDeviceNum, which nothing in this code
                                            // assigns, then ORs in the two page bytes as low and
                                            // high byte.
                                            ulSerialNumber[response.antChannel] = usDeviceNum[response.antChannel];
                                            ulSerialNumber[response.antChannel] |= (response.messageContents[BUFFER_INDEX_MESG_DATA + 2]); //Broadcast, size 1 Byte
                                            ulSerialNumber[response.antChannel] |= (Int16)(response.messageContents[BUFFER_INDEX_MESG_DATA + 3] << (8 * 1));
                                            break;

                                        case 0x03:
                                            // Product Info
                                            ucHwVersion[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 1]);
                                            ucSwVersion[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 2]);
                                            ucModelNum[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 3]);
                                            break;

                                        case 0x04: // The rising edge of the heart beat event
                                            // Previous beat time from page bytes 2 and 3,
                                            // little-endian, e.g. 0x00 and 0x04 give 1024.
                                            usPreviousBeatTime[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 2]);
                                            usPreviousBeatTime[response.antChannel] |= (UInt16)(response.messageContents[BUFFER_INDEX_MESG_DATA + 3] << (8 * 1));
                                            fPBT[response.antChannel] = true;
                                            break;
                                    };
                                }
                            }

                            // Bytes 4 to 7 are decoded on every data message, whatever the page.
                            DecodeDefaultHRM(response.messageContents[BUFFER_INDEX_MESG_DATA + 4],
                                response.messageContents[BUFFER_INDEX_MESG_DATA + 5],
                                response.messageContents[BUFFER_INDEX_MESG_DATA + 6],
                                response.messageContents[BUFFER_INDEX_MESG_DATA + 7],response.antChannel);

                            // ucPreviousBeatCount changes only in DecodeRRInterval, so this
                            // compares with the count stored at the last page 4 decode.
                            if (ucBeatCount[response.antChannel] != ucPreviousBeatCount[response.antChannel])
                            {
                                countHR0[response.antChannel] = readcountHR0[response.antChannel];
                            }

                            // The flag makes the R-R interval be computed once per page 4 message.
                            if (fPBT[response.antChannel])
                            {
                                fPBT[response.antChannel] = false;
                                DecodeRRInterval(usPreviousBeatTime[response.antChannel],response.antChannel);
                            }
                            // Stored after decoding so the next message, from either channel, is
                            // compared with this page byte.
                            ucOldPage = ucPage;
                            break;

                        // Same decoding as channel 0, writing channel 1's array slots.
                        case 0x01: //CH1
                            // Interpret message according
                            if (ucState == INIT_PAGE)
                            {
                                ucState = STD_PAGE;
                            }
                            else
                            {
                                if ((ucPage != ucOldPage) || (ucState == EXT_PAGE))
                                {
                                    switch (ucPage & (~TOGGLE_MASK))
                                    {
                                        case 0x01:
                                            // Cumulative operating time
                                            ulOperatingTime[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 1]);
                                            ulOperatingTime[response.antChannel] |= (response.messageContents[BUFFER_INDEX_MESG_DATA + 2] << (8 * 1));
                                            ulOperatingTime[response.antChannel] |= (response.messageContents[BUFFER_INDEX_MESG_DATA + 3] << (8 * 2));
                                            ulOperatingTime[response.antChannel] = 2 * ulOperatingTime[response.antChannel];
                                            break;
                                        case 0x02:
                                            // Manufactoral Info
                                            ucManId[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 1]);
                                            ulSerialNumber[response.antChannel] = usDeviceNum[response.antChannel];
                                            ulSerialNumber[response.antChannel] |= (response.messageContents[BUFFER_INDEX_MESG_DATA + 2]); //Broadcast, size 1 Byte
                                            ulSerialNumber[response.antChannel] |= (Int16)(response.messageContents[BUFFER_INDEX_MESG_DATA + 3] << (8 * 1));
                                            break;

                                        case 0x03:
                                            // Product Info
                                            ucHwVersion[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 1]);
                                            ucSwVersion[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 2]);
                                            ucModelNum[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 3]);
                                            break;

                                        case 0x04: // The rising edge of the heart beat event
                                            usPreviousBeatTime[response.antChannel] = (response.messageContents[BUFFER_INDEX_MESG_DATA + 2]);
                                            usPreviousBeatTime[response.antChannel] |= (UInt16)(response.messageContents[BUFFER_INDEX_MESG_DATA + 3] << (8 * 1));
                                            fPBT[response.antChannel] = true;
                                            break;
                                    };
                                }
                            }
                            DecodeDefaultHRM(response.messageContents[BUFFER_INDEX_MESG_DATA + 4],
                                response.messageContents[BUFFER_INDEX_MESG_DATA + 5],
                                response.messageContents[BUFFER_INDEX_MESG_DATA + 6],
                                response.messageContents[BUFFER_INDEX_MESG_DATA + 7],response.antChannel);

                            if (ucBeatCount[response.antChannel] != ucPreviousBeatCount[response.antChannel])
                            {
                                countHR0[response.antChannel] = readcountHR0[response.antChannel];
                            }

                            if (fPBT[response.antChannel])
                            {
                                fPBT[response.antChannel] = false;
                                DecodeRRInterval(usPreviousBeatTime[response.antChannel],response.antChannel);
                            }
                            ucOldPage = ucPage;
                            break;
                    }
                    break;
            }

            // Event Check
            try
            {
                // Event codes are checked for every response, data or not; the empty catch below
                // swallows any exception here, including the unassign failure.
                switch (response.getChannelEventCode())
                {
                    case ANT_Managed_Library.ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_0x02:
                        label_msg = "RX = Ch"+response.antChannel+" Failure";
                        break;

                    case ANT_Managed_Library.ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07:
                        // A closed channel is unassigned and its flag cleared so a later connect
                        // on it starts fresh.
                        if (channel[response.antChannel].unassignChannel(500))
                        {
                            label_info += "Channel closed...\r";
                            ChAssigned[response.antChannel] = false;
                        }
                        else
                        {
                            throw new System.Exception("Error closing channel " + response.antChannel);
                        }
                        break;

                    case ANT_Managed_Library.ANT_ReferenceLibrary.ANTEventID.EVENT_RX_SEARCH_TIMEOUT_0x01:
                        label_msg = "RX = Receiver Ch" + response.antChannel + " Search Timeout";
                        break;
                }
            }
            catch
            {
            }

        }//Event Handle

        /// <summary>
        /// Beat time is little-endian from b4 and b5; b6 is the rolling beat count and b7 the
        /// computed rate.
        /// </summary>
        private static void DecodeDefaultHRM(byte pucPayload_b4, byte pucPayload_b5,
            byte pucPayload_b6, byte pucPayload_b7,byte nCH)
        {
            //FirstLsb thumb
            usBeatTime[nCH] = pucPayload_b4;
            // b4 = 0x00 and b5 = 0x08 give a beat time of 2048.
            usBeatTime[nCH] |= (UInt16)(pucPayload_b5 << 8);

            ucBeatCount[nCH]= pucPayload_b6;  //BeatCount
            ucComputedHeartRate[nCH] = pucPayload_b7; //Heart Rate HR //Compute Heartbeat

        }

        /// <summary>
        /// Computes an R-R interval only when the beat count rose by exactly one since the stored
        /// previous count.
        /// </summary>
        private static void DecodeRRInterval(ushort usPreviousBeatTime, byte nCH)
        {
            int Delta;
            
            // Counts are bytes, so after 255 the next count 0 gives -255 rather than 1 and no
            // interval is computed for that beat.
            Delta = ucBeatCount[nCH]-ucPreviousBeatCount[nCH];
            
            if (Delta == 1)
            {
                Delta = usBeatTime[nCH];
                Delta -= usPreviousBeatTime;
                // A negative difference, as when the 16-bit beat time wraps past 65535, leaves the
                // last interval in place.
                if (Delta >= 0)
                {
                    usR_R_Interval[nCH] = (UInt16)(Delta);
                    fR_R_Interval_ms[nCH] = usR_R_Interval[nCH];
                    // Beat times are in 1/1024 s, so 2048 minus 1024 = 1024 ticks becomes 1000.0
                    // ms.
                    fR_R_Interval_ms[nCH] *= (1000.0f / 1024.0f);
                }
            }
            // Updated whether or not an interval was computed, so the next beat is compared with
            // this count.
            ucPreviousBeatCount[nCH] = ucBeatCount[nCH];
        }

        /// <summary>
        /// Stores rcountHR0 as the refill value, then returns the current rate while the countdown
        /// is above zero, else 0.
        /// </summary>
        public static byte GetHeartRate(int Nchannel, Int16 rcountHR0)
        {
            readcountHR0[Nchannel] = rcountHR0;
            // With rcountHR0 = 3, three calls after a new beat count return the rate and the
            // fourth returns 0 until the count changes again.
            if (countHR0[Nchannel]>0)
            {
                countHR0[Nchannel]--;
                return (ucComputedHeartRate[Nchannel]);
            }
            else
            {
                return 0;
            }
        }

    }
}
