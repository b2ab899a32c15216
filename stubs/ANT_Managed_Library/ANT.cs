// Stand-in for the ANT_Managed_Library of the ANT USB stick, with a heart-rate strap in range.
// No stick or strap is on this machine: the strap is simulated from the environment variable
// ANT_HR (beats per minute); ANT_HR_SERIAL sets its serial number. With ANT_HR unset no strap is
// in range: an opened channel searches, reports a search timeout and closes. Called members only.
using System;
using System.Threading;

namespace ANT_Managed_Library
{
    public delegate void dChannelResponseHandler(ANT_Response response);

    public static class ANT_ReferenceLibrary
    {
        public enum ChannelType : byte { BASE_Slave_Receive_0x00 = 0x00 }
        public enum ANTMessageID : byte { RESPONSE_EVENT_ID_0x40 = 0x40, BROADCAST_DATA_0x4E = 0x4E, ACKNOWLEDGED_DATA_0x4F = 0x4F, BURST_TRANSFER_DATA_0x50 = 0x50 }
        public enum ANTEventID : byte { NO_EVENT_0x00 = 0x00, EVENT_RX_SEARCH_TIMEOUT_0x01 = 0x01, EVENT_RX_FAIL_0x02 = 0x02, EVENT_CHANNEL_CLOSED_0x07 = 0x07 }
    }

    public class ANT_Response
    {
        public byte antChannel;
        public byte responseID;
        /// <summary>Byte 0 the channel, bytes 1-8 the payload (or the event code at 3).</summary>
        public byte[] messageContents;

        public ANT_Response(byte channel, byte id, byte[] contents) { antChannel = channel; responseID = id; messageContents = contents; }

        public ANT_ReferenceLibrary.ANTEventID getChannelEventCode()
        {
            if (responseID != (byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_ID_0x40)
                throw new InvalidOperationException("Not a channel event");
            return (ANT_ReferenceLibrary.ANTEventID)messageContents[3];
        }
    }

    public class ANT_Device
    {
        readonly ANT_Channel[] channels = new ANT_Channel[8];
        internal bool networkKeySet;

        /// <summary>
        /// The library's constructor opens the first ANT USB stick it finds and throws when there
        /// is none; this stub always succeeds and only creates eight channels.
        /// </summary>
        public ANT_Device()
        {
            for (byte i = 0; i < channels.Length; i++) channels[i] = new ANT_Channel(this, i);
        }

        public static void shutdownDeviceInstance(ref ANT_Device dev)
        {
            if (dev != null)
                foreach (ANT_Channel c in dev.channels) c.Stop();
            dev = null;
        }

        public void ResetSystem()
        {
            foreach (ANT_Channel c in channels) c.Stop();
            networkKeySet = false;
        }

        /// <summary>
        /// The library sends the key to the stick and returns whether the stick acknowledged it;
        /// here nothing is sent, any 8-byte key counts as set, and netNumber and responseWaitTime
        /// are ignored.
        /// </summary>
        public bool setNetworkKey(byte netNumber, byte[] networkKey, uint responseWaitTime)
        {
            networkKeySet = networkKey != null && networkKey.Length == 8;
            return networkKeySet;
        }

        public ANT_Channel getChannel(int num) { return num >= 0 && num < channels.Length ? channels[num] : null; }
    }

    public class ANT_Channel : IDisposable
    {
        readonly ANT_Device device;
        readonly byte number;
        bool assigned, open;
        ushort period = 8192;
        Timer timer;
        int searchTicks;
        byte page = 4, toggle, beatCount;
        ushort beatTime, lastBeatTime;
        double beatDue;
        int messages;

        public event dChannelResponseHandler channelResponse;

        internal ANT_Channel(ANT_Device dev, byte num) { device = dev; number = num; }

        public bool assignChannel(ANT_ReferenceLibrary.ChannelType type, byte netNumber, uint responseWaitTime)
        {
            if (!device.networkKeySet || assigned) return false;
            return assigned = true;
        }

        /// <summary>
        /// The library sends each of these settings to the stick and reports the stick's response;
        /// these ignore their arguments except the period, which is kept only to pace the simulated
        /// messages, and just return whether the channel is assigned.
        /// </summary>
        public bool setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceType, byte transmissionType, uint responseWaitTime) { return assigned; }
        public bool setChannelFreq(byte rfFreqOffset, uint responseWaitTime) { return assigned; }
        public bool setChannelPeriod(ushort messagePeriod, uint responseWaitTime) { period = messagePeriod; return assigned; }

        public bool openChannel(uint responseWaitTime)
        {
            if (!assigned || open) return false;
            open = true;
            searchTicks = 0;
            int ms = Math.Max(1, period * 1000 / 32768);
            timer = new Timer(Tick, null, ms, ms);
            return true;
        }

        public bool closeChannel(uint responseWaitTime)
        {
            if (!open) return false;
            Stop();
            Raise((byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_ID_0x40, Event(ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07));
            return true;
        }

        public bool unassignChannel(uint responseWaitTime)
        {
            if (open || !assigned) return false;
            assigned = false;
            return true;
        }

        public void Dispose() { Stop(); channelResponse = null; }

        internal void Stop()
        {
            open = false;
            if (timer != null) { timer.Dispose(); timer = null; }
        }

        byte[] Event(ANT_ReferenceLibrary.ANTEventID id)
        {
            return new byte[] { number, 0x01, 0x01, (byte)id, 0, 0, 0, 0, 0 };
        }

        void Raise(byte id, byte[] contents)
        {
            dChannelResponseHandler h = channelResponse;
            if (h != null) h(new ANT_Response(number, id, contents));
        }

        void Tick(object state)
        {
            if (!open) return;
            int hr;
            if (!int.TryParse(Environment.GetEnvironmentVariable("ANT_HR"), out hr) || hr <= 0)
            {
                // No strap in range: the search times out after about 10 s and the channel closes.
                if (++searchTicks * period / 32768 >= 10)
                {
                    Raise((byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_ID_0x40, Event(ANT_ReferenceLibrary.ANTEventID.EVENT_RX_SEARCH_TIMEOUT_0x01));
                    Stop();
                    Raise((byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_ID_0x40, Event(ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07));
                }
                return;
            }
            // Beat time runs in 1/1024 s; a beat falls every 60/hr seconds.
            double elapsed = period / 32.0;
            beatDue += elapsed;
            double interval = 61440.0 / hr;
            while (beatDue >= interval)
            {
                beatDue -= interval;
                lastBeatTime = beatTime;
                beatTime = (ushort)(beatTime + interval);
                beatCount++;
            }
            // Every fourth message the page toggles; every 65th a background page (1, 2 or 3).
            messages++;
            if (messages % 4 == 0) toggle ^= 0x80;
            int bg = (messages / 65) % 3 + 1;
            byte p = messages % 65 < 4 ? (byte)bg : page;
            int serial;
            if (!int.TryParse(Environment.GetEnvironmentVariable("ANT_HR_SERIAL"), out serial)) serial = 0x1234;
            byte[] c = new byte[9];
            c[0] = number;
            c[1] = (byte)(p | toggle);
            switch (p)
            {
                case 1: c[2] = (byte)(messages / 2); c[3] = (byte)(messages / 512); c[4] = 0; break;
                case 2: c[2] = 1; c[3] = (byte)serial; c[4] = (byte)(serial >> 8); break;
                case 3: c[2] = 1; c[3] = 1; c[4] = 1; break;
                default: c[2] = 0xFF; c[3] = (byte)lastBeatTime; c[4] = (byte)(lastBeatTime >> 8); break;
            }
            c[5] = (byte)beatTime; c[6] = (byte)(beatTime >> 8); c[7] = beatCount; c[8] = (byte)hr;
            Raise((byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E, c);
        }
    }
}
