/*
 * Drives one clock over UDP. Get, Set and GetAll turn key/value sets into raw config and status
 * frames through RCMTranslator and back. Those requests go into a queue that CommunicationsThread
 * drains: it owns a socket of its own, keeps one Interaction in flight to port 9997, and matches
 * each reply by opcode and clock id. PutFile first stops that thread, then opens its own socket
 * under connLock, moves the clock into its loader, pushes the image with one of two TFTP variants,
 * and calls rediscover_clock. rediscover_clock finds the clock again and refreshes connectionInfo,
 * clockAddress and uniqueId. Set merges changes onto the cached rawConfig, so a config read has to
 * happen before a config write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Comms
{
    partial class ClockConnectionRCM : ClockConnection
    {
        /// <summary>
        /// Passed as the async state of a discovery receive, so that DiscoveryEndReceive can get
        /// back both the socket and the endpoint that EndReceive fills in. After a receive
        /// completes, e holds the sender's address, which rediscover_clock reads.
        /// </summary>
        private class RediscoverState
        {
            public UdpClient u;
            public IPEndPoint e;
        }

        /// <summary>
        /// Pairs an endpoint with raw bytes. For a request, talker is the destination the comms
        /// thread sends to. For a response, it is the sender reported by EndReceive.
        /// </summary>
        private class Message
        {
            public IPEndPoint talker;
            public byte[] payload;

            public Message (IPEndPoint ep, byte[] data)
            {
                talker = ep;
                payload = data;
            }
        }

        /// <summary>
        /// One request/response exchange handed from a calling thread to CommunicationsThread. The
        /// caller enqueues the Interaction and blocks on ev. The thread sends request, then either
        /// fills response and responseScrambled and sets ev, or drops the exchange after its
        /// retries.
        /// </summary>
        private class Interaction
        {
            public bool expectResponse;
            /// <summary>
            /// Milliseconds allowed per transmission. timer counts down from this value and is
            /// reloaded from it on every retransmit.
            /// </summary>
            public UInt32 timeout;
            public UInt32 timer;
            /// <summary>
            /// Number of resends after the first timeout. With 3 retries and 3000 ms each, an
            /// unanswered request stays in flight for four timer periods, about 12 s, before the
            /// thread drops it.
            /// </summary>
            public UInt32 retries;
            /// <summary>
            /// True when the reply only matched after descrambling. Callers use it to choose where
            /// the reply body starts: 33 bytes in when scrambled, otherwise 32.
            /// </summary>
            public bool responseScrambled;
            /// <summary>
            /// The opcode that byte 1 of a reply must echo for the reply to be taken as this
            /// exchange's answer.
            /// </summary>
            public byte op;

            public Message request;
            public Message response;
            public ManualResetEvent ev;

            public Interaction(IPEndPoint ep, byte _op, byte[] data, bool er)
            {
                // Both counters start at 3000 ms. CommunicationsThread lowers timer by the elapsed
                // tick count on each loop.
                timer = timeout = 3000;
                retries = 3;

                request = new Message(ep, data);
                response = null;
                responseScrambled = false;
                op = _op;

                // The assignment inside the condition stores er and branches on it.
                // Fire-and-forget requests get no event, so only exchanges built with er true may
                // be waited on.
                if (expectResponse = er)
                    ev = new ManualResetEvent(false);
                else
                    ev = null;
            }
        }

        /*
         * Rediscover types.
         */
        public const byte REDISCOVER_LOADER = 0x1;
        /// <summary>
        /// rediscover_clock tests kind bit by bit, so the two flags can be combined. REDISCOVER_ANY
        /// is the value 3 and accepts replies of either kind.
        /// </summary>
        public const byte REDISCOVER_MAINLINE = 0x2;

        public const byte REDISCOVER_ANY = REDISCOVER_LOADER | REDISCOVER_MAINLINE;


        /// <summary>
        /// BuildRequest places these opcodes in byte 1 of each request, and CommunicationsThread
        /// requires byte 1 of a reply to carry the same value.
        /// </summary>
        private const byte OPCODE_REQUEST_CONFIG = 1;
        private const byte OPCODE_WRITE_CONFIG = 2;
        private const byte OPCODE_REQUEST_STATUS = 3;
        private const byte OPCODE_SET_TIME = 4;
        private const byte OPCODE_UPDATE_LICENSE = 5;
        private const byte OPCODE_REQUEST_RESET = 7;
        private const byte OPCODE_REQUEST_GPS_RESET = 8;

        /*
         *  Class attributes
         */
        private UdpClient conn;
        /// <summary>
        /// Local address that every socket in this class binds to. Port 0 lets the operating system
        /// choose a free port.
        /// </summary>
        private IPEndPoint localEndPoint;
        /// <summary>
        /// Destination used for requests and TFTP. It may be the broadcast address, and Set and
        /// rediscover_clock change it when the clock moves.
        /// </summary>
        private IPAddress clockAddress;
        /// <summary>
        /// Null when the connection is broadcast only. Otherwise rediscover_clock alternates its
        /// probes between this address and broadcast.
        /// </summary>
        private IPAddress lastKnownClockAddress;
        /// <summary>
        /// Big-endian 32-bit value built from ClockId characters 1 onward. It is written into bytes
        /// 3 to 6 of every request and compared against the same bytes of every reply.
        /// </summary>
        private UInt32 uniqueId;
        /// <summary>
        /// One-shot flag. Set raises it after a loader-entry request, and the next Get returns
        /// PROTOCOL_ERROR and clears it.
        /// </summary>
        private bool forceOffline = false;
        /// <summary>
        /// put_file_tcg and PutFile treat values of 0xE0 and above as not ready for a TCG transfer.
        /// The value starts at 240 (0xF0), and rediscover_clock sets it back to 0xF0 on every
        /// accepted reply.
        /// </summary>
        private byte detectedGateType = 240;
        private string lastErrorText;
        /// <summary>
        /// Block number from the last TFTP acknowledgement. Both transfer loops advance only when
        /// it equals the block they have just sent.
        /// </summary>
        private UInt16 lastAcked;

        /// <summary>
        /// Filled only when ClockId has exactly five characters: character 0 becomes unitKind and
        /// characters 1 to 4 become clockId. unitKind must match byte 2 of every reply.
        /// </summary>
        private byte[] clockId;
        private byte unitKind;
        /// <summary>
        /// The latest raw frames read from the clock. rawConfig is the base that Set, send_defaults
        /// and UpdateSessionObjects parse or overlay, so these need at least one config read first.
        /// </summary>
        private byte[] rawConfig;
        private byte[] rawStatus;
        /// <summary>
        /// Held by the firmware-transfer tasks for the whole time they create, use and close the
        /// conn socket.
        /// </summary>
        private object connLock = new object();
        /// <summary>
        /// Defaults to 0xFF 0xFF. The constructor replaces it with the low two bytes of
        /// ModuleSerial when that value converts to a number.
        /// </summary>
        private byte[] macTail = new byte[] { 0xFF, 0xFF };

        /// <summary>
        /// Static, so it counts across all instances. The upgrade and rediscovery code increments
        /// it when it opens a socket and decrements it when it closes one.
        /// </summary>
        private static UInt32 openPorts;

        /// <summary>
        /// Set by op_tftp_old when the first reply is a bare 4-byte ack. From then on, replies are
        /// parsed without the 6-byte addressing prefix.
        /// </summary>
        private bool historicTFTP;

        /// <summary>
        /// Version fields parsed from the model string. The constructor reads hostVersion, and
        /// PutFile and put_file_tcg read netVersion and hostVerString. rediscover_clock rebuilds
        /// this whenever it adopts new connection info.
        /// </summary>
        private ClockConnectionInfo.NewVersionBreakdown versions;

        private RCMTranslator translator;
        private KAV.KavSet config;
        private KAV.KavSet status;
        /// <summary>
        /// Started by PutFile when an upload begins.
        /// </summary>
        private Stopwatch txTimer;

        /// <summary>
        /// Stays "unknown" until Set installs a license, then becomes "success" or "failure". Every
        /// config read and PassiveGet reports it under system.licenses.install.
        /// </summary>
        private string licenseResult = "unknown";

        /*
         * Class constructor
         */
        public ClockConnectionRCM(ClockConnectionInfo info)
        {
            // The constructor sends no traffic. It only derives addresses, identity and protocol
            // mode from info.
            connectionInfo = info;

            // In broadcast-only mode, every request goes to the broadcast address. Otherwise the
            // host part of RemoteAddress is used and its port is discarded, because the request
            // and TFTP code supply their own ports.
            if (info.BroadcastOnly)
                clockAddress = Helpers.BroadcastAddress;
            else
            {
                clockAddress = Helpers.StringToEP(info.RemoteAddress, 0).Address;
            }

            // A broadcast target gives rediscovery no last-known address to try, so only broadcast
            // probes are sent.
            if (clockAddress.Equals (Helpers.BroadcastAddress))
                lastKnownClockAddress = null;
            else
            {
                lastKnownClockAddress = clockAddress;
            }

            if (info.LocalAddress != null)
            {
                // LocalAddress may carry a ":port" suffix. Only the host part is kept, and the
                // port is set to 0 so that each socket binds to a free port.
                localEndPoint = Helpers.StringToEP(info.LocalAddress.Split(':')[0], 0);
            }
            else
            {
                localEndPoint = new IPEndPoint(IPAddress.Any, 0);
            }

            // For example, a five-character ClockId whose characters are K, 0x12, 0x34, 0x56, 0x78
            // gives unitKind K and clockId {0x12, 0x34, 0x56, 0x78}. Any other length leaves both
            // empty.
            if (info.ClockId.Length == 5)
            {
                unitKind = (byte)info.ClockId[0];
                clockId = new byte[4];
                for (int i = 1; i < info.ClockId.Length; i++)
                {
                    clockId[i - 1] = (byte)info.ClockId[i];
                }
            }
            else
            {
                unitKind = 0;
                clockId = null;
            }

            // Only protocol 0x08 uses scrambled requests, and the translator is built with the
            // inverse flag. BuildRequest callers pass scrambled through unchanged.
            scrambled = (connectionInfo.Protocol == 0x08);
            translator = new RCMTranslator(!scrambled);

            versions = new ClockConnectionInfo.NewVersionBreakdown(info.Model);

            // Each character shifts the value left by 8. For example, characters 0x12, 0x34, 0x56,
            // 0x78 after the first give 0x12345678. With a longer ClockId, only the last four
            // characters survive the shifts.
            if (!InLoader)
            {
                for (int i = 1; i < info.ClockId.Length; i++)
                {
                    uniqueId <<= 8;
                    uniqueId |= (byte)info.ClockId[i];
                }
            }

            // A host version whose top byte is 0x47 carries the gate type in its second byte. For
            // example, 0x47010000 sets detectedGateType to 1.
            if (versions.hostVerString != null && (versions.hostVersion >> 24) == 0x47)
                detectedGateType = (byte)((versions.hostVersion >> 16) & 0xFF);

            // ModuleSerial must be a decimal string. For example, "4660" is 0x1234 and gives
            // macTail {0x12, 0x34}. Only FormatException is caught, so the default stays in that
            // case.
            try
            {
                UInt32 moduleSerial;

                moduleSerial = System.Convert.ToUInt32(this.connectionInfo.ModuleSerial);

                this.macTail = new byte[] { (byte)((moduleSerial >> 8) & 0xFF), (byte)((moduleSerial >> 0) & 0xFF) };
            }
            catch (FormatException)
            {
            }

        }

        /// <summary>
        /// Runs Close during finalization, which cancels pending tasks and stops the communications
        /// thread.
        /// </summary>
        ~ClockConnectionRCM()
        {
            Close();
        }

        /*
         * Internal interfaces
         */
        private bool scrambled = true;
        /// <summary>
        /// Producer side of the comms thread. Callers enqueue an Interaction and then set
        /// outputReady, and the thread resets outputReady once the queue is empty.
        /// </summary>
        private ConcurrentQueue<Interaction> outputQueue = new ConcurrentQueue<Interaction>();
        private ManualResetEvent outputReady = new ManualResetEvent(false);

        /// <summary>
        /// Fallback token for calls that pass a token that cannot be cancelled. Cancel and Close
        /// cancel it, after which tasks started with this token begin already cancelled.
        /// </summary>
        private CancellationTokenSource tasks = new CancellationTokenSource();

        public KAV.KavSet Status
        {
            get
            {
                return this.status;
            }
        }

        private bool InLoader
        {
            get
            {
                // Any protocol other than 4 or 8 counts as loader mode. In loader mode, Get serves
                // only cached values, and Set and GetAll return UNIMPLEMENTED.
                return (connectionInfo.Protocol != 4) && (connectionInfo.Protocol != 8);
            }
        }

        /*
         * Class functions
         */
        public override void Cancel()
        {
            tasks.Cancel();
        }

        public override Task<Result> Login(string userName, string passwordAuth, string passwordPriv, CancellationToken ct = new CancellationToken())
        {
            // Completes with SUCCESS without contacting the clock. The credentials are not used.
            return Task<Result>.Factory.StartNew(a => { return Result.SUCCESS; }, ct);
        }

        public override Task<Result> ChangePassword(string newPasswordAuth, string newPasswordPriv, CancellationToken ct = new CancellationToken())
        {
            TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
            tcs.SetResult(Result.SUCCESS);
            return tcs.Task;
        }

        public override LoginStatus GetLoginStatus()
        {
            return LoginStatus.LOGIN_ONLINE;
        }

        public override Result Watch(double interval, params string[] keys)
        {
            return Result.UNIMPLEMENTED;
        }

        public override Result Unwatch(KAV.KavSet values)
        {
            return Result.UNIMPLEMENTED;
        }

        public override Task<Result> ReOpen(bool andLogin, CancellationToken ct)
        {
            TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
            tcs.SetResult(Result.SUCCESS);
            return tcs.Task;
        }

        public override bool IsOpen
        {
            get { return true; }
        }

        /*
         * This function doesn't require UDP communications
         */
        public bool PassiveGet(KAV.KavSet param)
        {
            // Creates an empty config set if none has been read, stamps the current license result
            // into it, and copies it into param. It makes no network request.
            if(config == null)
                config = new KAV.KavSet();

            config.Set("system.licenses.install", (licenseResult));
            param.assume(config);

            return true;
        }

        /*
         * Client-side side handling of the Get verb.
         */
        public override Task<Result> Get(KAV.KavSet values, CancellationToken ct = new CancellationToken())
        {
            // Switching to the shared token lets Cancel and Close stop work that a caller started
            // without a cancellable token.
            if (!ct.CanBeCanceled)
                ct = tasks.Token;

            // The flag raised by a loader-entry Set makes exactly one Get fail and then clears
            // itself.
            if (forceOffline)
            {
                TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();

                tcs.SetResult(Result.PROTOCOL_ERROR);
                forceOffline = false;
                return tcs.Task;
            }
            else
            {
                Result passiveResult;

                /* Some values can be obtaind in the bootloader */
                if (InLoader)
                {
                    // In loader mode, only the cached config and the license result are available.
                    passiveResult = PassiveGet(values) ? Result.SUCCESS : Result.PROTOCOL_ERROR;

                    TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
                    tcs.SetResult(passiveResult);
                    return tcs.Task;
                }
                else
                {
                    // The comms thread is started on demand, so that the queued requests below
                    // have a consumer.
                    start_thread();
                    return Task<Result>.Factory.StartNew(x =>
                    {
                        bool needsReadConfig = false;
                        bool needsReadStatus = false;
                        bool useCachedConfig = false;
                        // Each known key marks the data set it needs. Unknown keys are ignored.
                        // PASSIVE keys reuse the cached config, unless no config has been read
                        // yet.
                        foreach (string t in values.Keys)
                        {
                            if (translator.objects.ContainsKey(t))
                            {
                                RCMTranslator.RCMObject thing;

                                thing = translator.objects[t];
                                if (thing.dataSet == RCMTranslator.RCMObject.DataSet.CONFIG)
                                    needsReadConfig = true;
                                if (thing.dataSet == RCMTranslator.RCMObject.DataSet.LICENSE)
                                    needsReadConfig = true;
                                if (thing.dataSet == RCMTranslator.RCMObject.DataSet.RESET)
                                    needsReadConfig = true;
                                else if (thing.dataSet == RCMTranslator.RCMObject.DataSet.STATUS)
                                {
                                    needsReadStatus = true;
                                }
                                else if (thing.dataSet == RCMTranslator.RCMObject.DataSet.PASSIVE)
                                {
                                    useCachedConfig = true;
                                }
                            }
                        }

                        if (needsReadStatus)
                        {
                            // get_raw_status blocks for up to 3000 ms. A null status from the
                            // translator ends the call with TIMEOUT. A status read by an earlier
                            // call is kept in the field and merged later even when this call asked
                            // for none.
                            status = translator.binary_to_status(rawStatus = get_raw_status().Item2);

                            if (status == null)
                                return Result.TIMEOUT;
                        }

                        // A fresh read happens when config keys were requested, or when only
                        // cached keys were requested but nothing is cached yet. The license result
                        // is stamped in after each parse.
                        if (needsReadConfig || (useCachedConfig && rawConfig == null))
                        {
                            config = translator.binary_to_config(rawConfig = get_raw_config().Item2);
                            if (config == null)
                                return Result.TIMEOUT;

                            config.Set("system.licenses.install", licenseResult);
                        }
                        else if (useCachedConfig)
                        {
                            config = translator.binary_to_config(rawConfig);
                            config.Set("system.licenses.install", licenseResult);
                        }

                        values.assume(config);
                        if (status != null)
                            values.assume(status);

                        return Result.SUCCESS;
                    }, ct);
                }
            }
        }

        /*
         *  Client-side handler for Set verb.
         */
        public static byte[] string_to_byte_array(string input, int max)
        {
            // Produces exactly max bytes. Longer input is cut off and shorter input is
            // zero-padded, and each char keeps only its low 8 bits. For example, "AB" with max 4
            // gives 41 42 00 00.
            byte[] result = new byte[max];
            int n = 0;

            foreach (char c in input)
            {
                if (n >= max)
                    break;

                result[n++] = (byte)c;
            }

            for (; n < max; result[n++] = 0)
                ;

            return result;
        }

        public override Task<Result> Set(KAV.KavSet values, CancellationToken ct = new CancellationToken())
        {
            // The loader exposes no writable objects, so Set is refused before any thread or task
            // starts.
            if (InLoader)
            {
                TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
                tcs.SetResult(Result.UNIMPLEMENTED);
                return tcs.Task;
            }

            if (!ct.CanBeCanceled)
                ct = tasks.Token;

            start_thread();
            return Task<Result>.Factory.StartNew(x =>
            {
                List<string> unknownTokens = new List<string>();
                bool writeConfig = false;
                bool licenseInstall = false;
                bool modeSwitch = false;
                IPAddress switchingToAddress = null;

                // Makes a single pass that records the address change to follow and which write
                // actions are needed. Keys the translator does not know are collected apart and
                // trigger nothing.
                foreach (KeyValuePair<string, KAV.KavElement> t in values)
                {
                    RCMTranslator.RCMObject thing;

                    if (translator.objects.ContainsKey(t.Key))
                    {
                        if (t.Key == "ipv4.address")
                        {
                            // The clock is expected to answer at its new address once the write
                            // takes effect, so that address becomes the target for reading the
                            // config back.
                            switchingToAddress = new IPAddress(t.Value.IPv4.GetAddressBytes());

                            if(!connectionInfo.BroadcastOnly && connectionInfo.LocalNetwork)
                            {
                                /* It is possible that this clock is being remotely administered, while we know it only by the
                                 * configured address - So check if this new address is on the remote network */
                                if (ClockDiscovery.is_on_remote_network(new IPEndPoint(switchingToAddress, 0),
                                    localEndPoint.Address, ClockDiscovery.get_netmask(localEndPoint.Address)))
                                        switchingToAddress = Helpers.BroadcastAddress;
                            }
                            
                        }
                        else if (t.Key == "ipv4.dhcp.enable")
                        {
                            /* At present we don't know what address to expect next, so use only broadcast */
                            if (t.Value.Bool)
                                switchingToAddress = Helpers.BroadcastAddress;
                        }

                        // Read-only keys are accepted silently and trigger no write.
                        thing = translator.objects[t.Key];
                        if (thing.readOnly == false)
                        {
                            if (thing.dataSet == RCMTranslator.RCMObject.DataSet.CONFIG)
                                writeConfig = true;
                            else if (thing.dataSet == RCMTranslator.RCMObject.DataSet.LICENSE)
                                licenseInstall = true;
                            else if (thing.dataSet == RCMTranslator.RCMObject.DataSet.RESET)
                                modeSwitch = true;
                        }
                    }
                    else
                    {
                        unknownTokens.Add(t.Key);
                    }
                }

                bool successful = true;
                bool enterLoader = false;

                // Maps the requested restart value to an action. 0xFF sends reset argument 0xa5. 1
                // and 2 pass through. 3 sends 0. 0x88 and 0x99 enter the loader through a config
                // write and switch to broadcast. 85 sends a GPS reset. Any other value does
                // nothing.
                if (modeSwitch)
                {
                    UInt32 mode;

                    mode = values["system.restart"].UInt32;

                    switch (mode)
                    {
                        case 0xFF:
                            send_reset(0xa5);
                            break;

                        case 1:
                            send_reset(0x01);
                            break;

                        case 2:
                            send_reset(0x02);
                            break;

                        case 3:
                            send_reset(0);
                            break;

                        case 0x88:
                        case 0x99:
                            enterLoader = true;
                            switchingToAddress = Helpers.BroadcastAddress;
                            break;

                        case 85:
                            send_gps_reset();
                            break;
                    }
                }

                if (licenseInstall)
                {
                    // send_license_key waits up to 3 s for the clock's status byte. The outcome is
                    // stored so that later Gets report it.
                    string lk = values["system.licenses.install"].String;

                    if (send_license_key(lk))
                    {
                        licenseResult = "success";
                    }
                    else
                    {
                        licenseResult = "failure";
                    }
                }

                // Entering the loader also goes through a config write, but one built from
                // defaults rather than the current config.
                if (writeConfig || enterLoader)
                {
                    KAV.KavSet needValues = new KAV.KavSet();
                    byte[] configData;

                    if (writeConfig)
                    {
                        KAV.KavSet currentConfig;

                        // Parses the cached frame, so a config read must have happened earlier in
                        // this session.
                        currentConfig = translator.binary_to_config(rawConfig);

                        /* Merge new parameter values on top of current configuration */
                        needValues.Set(values, false);

                        /* Write out the base-clock side-band configuration */
                        for (int i = 1; i <= 7; i++)
                        {
                            string ipk = string.Format("subscription.ipv4_address.{0}", i),
                                    typ = string.Format("subscription.type.{0}", i);

                            if (!needValues.ContainsKey(ipk))
                                needValues.Set(ipk, currentConfig[ipk]);

                            if (!needValues.ContainsKey(typ))
                                needValues.Set(typ, currentConfig[typ]);
                        }

                        // The translator overlays needValues onto the cached frame, so fields not
                        // named in values keep their current bytes.
                        configData = translator.config_to_binary(rawConfig, needValues);
                    }
                    else
                    {
                        /* Minimally we need to carry over the password, if any. */
                        if (values.ContainsKey("rcm.security.password.current"))
                            needValues.Set("rcm.security.password.current", values["rcm.security.password.current"]);

                        /*
                         * Hack around firmwares that don't properly ignore protected parameters not explicitly
                         * sent, and are designed to 'light up' behaviors when other parameters are sent.
                         */
                        byte[] defaultConfig = translator.default_config(rawConfig);

                        configData = translator.config_to_binary(defaultConfig, needValues);
                    }

                    /* Regardless of errors or mode switches, we should recieve a config from the clock.
                     * Read it back up to three times before failing.
                     */
                    // The plain (legacy) layout has no security options byte, so no write-check bit:
                    // there any config read back counts.
                    bool hasWriteCheck = translator.binary_to_config(configData).ContainsKey("rcm.write_check");
                    // writeCheckFinal is the bit as written in the outgoing frame, and a read-back
                    // counts only when its bit differs. For example, if the frame carries true, a
                    // read-back of false succeeds and one of true is retried. Without the bit,
                    // writeCheckValue is set to the opposite value, so any read-back counts.
                    bool writeCheckFinal = hasWriteCheck && translator.binary_to_config(configData)["rcm.write_check"].Bool;
                    int retries = 3;
                    // An address change gets 10 s before the first read-back. Later waits are 1 s
                    // each, for three read-backs at most.
                    int timeout = (switchingToAddress != null) ? 10000 : 3000;
                    
                    // Queued without waiting for a response, so success is decided only by the
                    // read-back loop below.
                    set_raw_config(configData);
                    successful = false;
                    bool atBroadcast = false;

                    while (retries-- > 0 && !ct.IsCancellationRequested)
                    {
                        // Walks the target through two steps. For a new unicast address A, the
                        // first pass targets A, marks the connection broadcast only, and arms
                        // broadcast. The second pass targets broadcast and clears the switch, so
                        // any third pass stays on broadcast.
                        if (switchingToAddress != null)
                        {
                            atBroadcast = switchingToAddress.Equals(Helpers.BroadcastAddress);
                            clockAddress = switchingToAddress;
                            connectionInfo.RemoteAddress = string.Format("{0}:9997", clockAddress.ToString());

                            if (switchingToAddress.Equals(Helpers.BroadcastAddress))
                            {
                                switchingToAddress = null;
                            }
                            else
                            {
                                connectionInfo.BroadcastOnly = true;
                                switchingToAddress = Helpers.BroadcastAddress;
                            }
                        }

                        // WaitOne returns true on cancellation, which leaves the loop with
                        // successful false and so ends in TIMEOUT.
                        if (ct.WaitHandle.WaitOne(timeout))
                            break;

                        timeout = 1000;

                        Tuple<bool, byte[]> readBack = get_raw_config();

                        // A read-back that timed out uses up one retry.
                        if (readBack.Item2 == null)
                            continue;

                        KAV.KavSet recievedConfig = translator.binary_to_config(readBack.Item2);
                        bool writeCheckValue = hasWriteCheck ? recievedConfig["rcm.write_check"].Bool : !writeCheckFinal;

                        if (writeCheckFinal != writeCheckValue)
                        {
                            successful = true;

                            if (!atBroadcast)
                                break;
                            else
                            {
                                // After a broadcast read-back, the clock's reported current
                                // address and mask are compared with the local address. If both
                                // sit on the same subnet, the connection returns to unicast. If
                                // not, it stays broadcast only. Both values use the same byte
                                // order, so the masking compares matching octets.
                                UInt32 subnet, modeSubnet, netmask;

                                subnet = BitConverter.ToUInt32(this.localEndPoint.Address.GetAddressBytes(), 0);
                                modeSubnet = BitConverter.ToUInt32(recievedConfig["ipv4.current.address"].IPv4.GetAddressBytes(), 0);
                                netmask  = BitConverter.ToUInt32(recievedConfig["ipv4.current.mask"].IPv4.GetAddressBytes(),0);
                                    
                                if ((subnet & netmask) != (modeSubnet & netmask))
                                    break;

                                clockAddress = new IPAddress(modeSubnet);
                                connectionInfo.RemoteAddress = string.Format("{0}:9997", clockAddress.ToString());
                                connectionInfo.BroadcastOnly = false;
                                break;
                            }
                        }
                    }
                }

                // Raising the flag makes the next Get fail once, so that callers see the clock
                // drop into its loader.
                if (enterLoader)
                {
                    forceOffline = true;
                }

                if (!successful)
                    return Result.TIMEOUT;

                return Result.SUCCESS;
            }, ct);
        }

        public override Task<Result> Set(List<KeyValuePair<string, KAV.KavElement>> values, CancellationToken ct = new CancellationToken())
        {
            // Copies the pair list into a KavSet so that the main Set overload handles it.
            KAV.KavSet converted = new KAV.KavSet();

            foreach (KeyValuePair<string, KAV.KavElement> p in values)
            {
                converted.Add(p.Key, p.Value);
            }

            return Set(converted, ct);
        }


        public override Task<Result> GetAll(KAV.KavSet values, CancellationToken ct = new CancellationToken())
        {
            if (InLoader)
            {
                TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
                tcs.SetResult(Result.UNIMPLEMENTED);
                return tcs.Task;
            }

            if (!ct.CanBeCanceled)
                ct = tasks.Token;

            start_thread();
            return Task<Result>.Factory.StartNew(x =>
            {
                // Status is read first and then config. Each read blocks up to 3000 ms, and either
                // one returning null ends the call with TIMEOUT before values is touched.
                status = translator.binary_to_status(rawStatus = get_raw_status().Item2);

                if (status == null)
                    return Result.TIMEOUT;

                config = translator.binary_to_config(rawConfig = get_raw_config().Item2);

                if (config == null)
                    return Result.TIMEOUT;

                values.Set(config, false);
                values.Set(status, false);

                return Result.SUCCESS;
            }, ct);
        }

        public override Task<Result> RefreshMetadata (CancellationToken ct = new CancellationToken())
        {
            TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
            tcs.SetResult(Result.SUCCESS);
            return tcs.Task;
        }

        /// <summary>
        /// stopRequested is cleared before the new thread starts, so that a thread started after
        /// stop_thread does not exit at once.
        /// </summary>
        private void start_thread()
        {
            if(commsThread == null)
            {
                stopRequested = false;
                commsThread = new Thread(CommunicationsThread);
                commsThread.Name = "RCM Communications Thread";
                commsThread.Start();
            }
        }

        private void stop_thread()
        {
            if (commsThread != null)
            {
                // The stop flag tells the thread to close its socket and exit; the join
                // waits at most 2 s.
                stopRequested = true;
                // The thread checks the flag after every wake, including its 1000 ms timeout.
                // Setting outputReady wakes it at once when no request is in flight.
                outputReady.Set();
                commsThread.Join(2000);
                // Clearing the reference lets the next start_thread create a fresh thread.
                commsThread = null;
            }
        }

        /*
         *  Client-side handler for Close Verb
         */
        public override Task<Result> Close(CancellationToken ct = new CancellationToken())
        {
            tasks.Cancel();
            stop_thread();

            TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
            tcs.SetResult(Result.SUCCESS);
            return tcs.Task;
        }

        /*
         * Client-side routine that sends a TFTP request up to 3 times
         */
        private bool op_tftp_old(byte[] payload, int len, CancellationToken ct)
        {
            // Indexed by the TFTP error code in the reply. Codes beyond the table fall back to the
            // first entry.
            string[] tftpErrors = {
                "TFTPv0] Undefined error.",
                "TFTPv0] File not found.",
                "TFTPv0] Access Violation.",
                "TFTPv0] Disk Full.",
                "TFTPv0] Illegal TFTP Op.",
                "TFTPv0] Unknown Txfr ID.",
                "TFTPv0] File already exists.",
                "TFTPv0] No such user.",
            };

            IPEndPoint remote, tftpDest;
            Stopwatch timer = new Stopwatch();
            int retries = 3;

            remote = new IPEndPoint(IPAddress.Any, 0);
            // The older TFTP variant is addressed to port 9990 on the current clock address.
            tftpDest = new IPEndPoint(clockAddress, 9990);

            // Makes up to three sends. Each send is followed by a listening window of about 1 s.
            // conn.Receive can block for the 3000 ms ReceiveTimeout set by the put_file_* callers,
            // and its SocketException on timeout leads to the next resend.
            while (retries-- > 0)
            {
                if (ct.IsCancellationRequested)
                {
                    return false;
                }

                conn.Send(payload, len, tftpDest);
                try
                {
                    timer.Reset();
                    timer.Start();

                    do
                    {
                        byte[] response;
                        UInt16 opcode, errno;

                        response = conn.Receive(ref remote);

                        /* Detect protocol version */
                        if (response.Length == 4 && response[1] == 0x04)
                        {
                            opcode = response[0];
                            opcode = (UInt16)((opcode << 8) | response[1]);
                            if (opcode == 0x04)
                            {
                                historicTFTP = true;
                                lastAcked = 0;
                                return true;
                            }
                        }

                        // Unaddressed layout: opcode in bytes 0 and 1, error code or block number
                        // in bytes 2 and 3.
                        if (historicTFTP)
                        {
                            /* Historic - just send data.  Ack/Nak is sent without addressing */
                            if (response.Length < 2)
                                continue;

                            opcode = response[0];
                            opcode = (UInt16)((opcode << 8) | response[1]);

                            if (opcode == 0x05)
                            {
                                /* Error */
                                errno = 0;
                                if (response.Length > 3)
                                {
                                    errno = response[2];
                                    errno = (UInt16)((errno << 8) | response[3]);
                                }
                                if (errno < tftpErrors.Length)
                                    lastErrorText = tftpErrors[errno];
                                else
                                    lastErrorText = tftpErrors[0];
                                return false;
                            }
                            else if (opcode != 0x04)
                            {
                                lastErrorText = String.Format("TFTPv0] Unexpected response {0} {1}"
                                        , opcode, BitConverter.ToString(response));
                                return false;
                            }
                            else
                            {
                                if (response.Length > 3)
                                    lastAcked = (UInt16)((response[2] << 8) | response[3]);
                                else
                                    lastAcked = 0;
                                return true;
                            }
                        }
                        else if (response.Length > 7
                                && ExtensionMethods.ConfigExtensions.Compare(payload, response, 0, 6) == true)
                        {
                            opcode = response[6];
                            opcode = (UInt16)((opcode << 8) | response[7]);

                            if (opcode == 0x05)
                            {
                                /* Error */
                                errno = 0;
                                if (response.Length > 9)
                                {
                                    errno = response[8];
                                    errno = (UInt16)((errno << 8) | response[9]);
                                }
                                if (errno < tftpErrors.Length)
                                    lastErrorText = tftpErrors[errno];
                                else
                                    lastErrorText = tftpErrors[0];
                                return false;
                            }
                            else if (opcode != 0x04)
                            {
                                lastErrorText = String.Format("TFTPv0] Unexpected response {0} {1}"
                                        , opcode, BitConverter.ToString(response));
                                return false;
                            }
                            else
                            {
                                if (response.Length > 9)
                                    lastAcked = (UInt16)((response[8] << 8) | response[9]);
                                else
                                    lastAcked = 0;
                                return true;
                            }
                        }
                    } while (timer.ElapsedMilliseconds < 1000);
                }
                catch (SocketException)
                {
                   /* Just try again */
                }
            }
            // Reached after all three sends go unanswered within their windows.
            lastErrorText = "Timeout waiting for response";
            return false;
        }

        /*
         *  Client-side routine to get TFTP response between 0 and 3 times.
         */
        private bool op_tftp_new(byte[] payload, int len, CancellationToken ct)
        {
            // Same table and lookup as the older variant, with its own prefix in the messages.
            string[] tftpErrors = {
                "TFTPv1] Undefined error.",
                "TFTPv1] File not found.",
                "TFTPv1] Access Violation.",
                "TFTPv1] Disk Full.",
                "TFTPv1] Illegal TFTP Op.",
                "TFTPv1] Unknown Txfr ID.",
                "TFTPv1] File already exists.",
                "TFTPv1] No such user.",
            };

            IPEndPoint remote, tftpDest;
            Stopwatch timer = new Stopwatch();
            int retries = 3;

            remote = new IPEndPoint(IPAddress.Any, 0);
            // The newer TFTP variant is addressed to port 9992.
            tftpDest = new IPEndPoint(clockAddress, 9992);

            while (retries-- > 0)
            {
                if (ct.IsCancellationRequested)
                {
                    return false;
                }

                conn.Send(payload, len, tftpDest);
                try
                {
                    timer.Reset();
                    timer.Start();

                    do
                    {
                        byte[] response;
                        UInt16 opcode, errno;

                        response = conn.Receive(ref remote);

                        /* Detect protocol version */
                        if ((remote.Address.Equals(tftpDest.Address))
                                || (remote.Address.Equals(Helpers.StringToEP(connectionInfo.RemoteAddress, 9997).Address)))
                        {
                        // New protocol
                        // Every transaction is addressed, including TFTP Acks and error responses
                            if (response.Length < 2)
                                continue;

                            // Opcode in bytes 0 and 1, error code or block number in bytes 2 and
                            // 3, with no addressing prefix.
                            opcode = response[0];
                            opcode = (UInt16)((opcode << 8) | response[1]);

                            if (opcode == 0x05)
                            {
                                /* Error */
                                errno = 0;
                                if (response.Length > 3)
                                {
                                    errno = response[2];
                                    errno = (UInt16)((errno << 8) | response[3]);
                                }
                                if (errno < tftpErrors.Length)
                                    lastErrorText = tftpErrors[errno];
                                else
                                    lastErrorText = tftpErrors[0];

                                ObmeLix.Logger.debug.dprint("*ERROR* TFTP.N: From Server: {1}", lastErrorText);
                                return false;
                            }
                            else if (opcode != 0x04)
                            {
                                lastErrorText = String.Format("TFTPv1] Unexpected response {0} {1}"
                                        , opcode, BitConverter.ToString(response));

                                ObmeLix.Logger.debug.dprint("*ERROR* TFTP.N: Unexpected Response {1} {2}", opcode, BitConverter.ToString(response));
                                return false;
                            }
                            else
                            {
                                if (response.Length > 3)
                                    lastAcked = (UInt16)((response[2] << 8) | response[3]);
                                else
                                    lastAcked = 0;
                                return true;
                            }
                        }
                    } while (timer.ElapsedMilliseconds < 1000);
                }
                catch (SocketException se)
                {
                    // A receive timeout or socket error leads straight to the next resend.
                    ObmeLix.Logger.debug.dprint("TFTP.N: SocketException on recieve {1}, {2} retries remain", se.ToString(), retries + 1);
                   /* Just try again */
                }
                ObmeLix.Logger.debug.dprint("TFTP.N: Retry operation {1}", retries + 1);
            }

            ObmeLix.Logger.debug.dprint("TFTP.N: Timeout waiting for response");
            lastErrorText = "Timeout waiting for response";
            return false;
        }

        private Result tftp_new(string filename, UInt16 blockSize, byte[] data, CancellationToken ct
                , Func<string, int, int, bool> progress)
        {
            // Sized to hold either the write request or a 4-byte data header plus one full block.
            // For example, with "rcm.tfw" the request is 2+7+1+5+1 = 16 bytes.
            byte[] payload = new byte[blockSize + 11];
            ObmeLix.Logger.debug.dprint("TFTP.N: Begin Transfer");
            // The whole transfer, starting from a new write request, is tried at most twice.
            int firstAttempts = 2;
            int x = 0;

            while (firstAttempts-- > 0)
            {
                ObmeLix.Logger.debug.dprint("TFTP.N: Attempts remaining {1}", firstAttempts + 1);

                x = 0;
                // TFTP write request: opcode 00 02, filename, a zero byte, the mode "OCTET", a
                // zero byte.
                payload[x++] = 0;
                payload[x++] = 2;

                foreach (char c in filename)
                    payload[x++] = (byte)c;

                payload[x++] = 0;

                foreach (char c in "OCTET")
                    payload[x++] = (byte)c;

                payload[x++] = 0;

                if (this.op_tftp_new(payload, x, ct) == false)
                {
                    ObmeLix.Logger.debug.dprint("TFTP.N: *ERROR* WRQ operation failed");
                    return Result.BAD_OBJECT;
                }

                /* Block State machinery */
                if (data != null)
                {
                    // Only whole blocks are transferred, because the limit rounds the length down.
                    // For example, 1300 bytes at a block size of 512 give blockLim 1024, which is
                    // two blocks.
                    uint blockLim = (UInt32)((data.Length / blockSize) * blockSize);
                    uint blockPtr = 0;
                    uint blockLen;

                    // Byte 1 becomes the TFTP data opcode 3. Byte 0 is still zero from the
                    // request.
                    payload[1] = 3;

                    UInt32 blocks = (blockLim / blockSize) + 1;

                    ObmeLix.Logger.debug.dprint("TFTP.N: WRQ sending {1} bytes ({2} blocks).", data.Length, blocks);

                    while (blockPtr < blockLim)
                    {
                        blockLen = blockLim - blockPtr;
                        if (blockLen > blockSize)
                            blockLen = blockSize;

                        // Block numbers start at 1 and are written big-endian into bytes 2 and 3.
                        // The UInt16 cast keeps the low 16 bits.
                        UInt16 currentBlock = (UInt16)((blockPtr / blockSize) + 1);

                        payload[2] = (byte)(currentBlock >> 8);
                        payload[3] = (byte)(currentBlock & 0xFF);

                        Array.Copy(data, blockPtr, payload, 4, blockLen);

                        // A failed send ends this attempt with blockPtr short of blockLim, so the
                        // outer loop restarts with a new write request.
                        if (this.op_tftp_new(payload, (int)blockLen + 4, ct) == false)
                        {
                            ObmeLix.Logger.debug.dprint("TFTP.N: *ERROR* TFTP data op failed!");
                            break;
                        }
                        // If the ack names a different block, blockPtr stays put and the same
                        // block is sent again on the next pass.
                        if (lastAcked == currentBlock)
                        {
                            blockPtr += blockLen;
                        }

                        // Pauses 20 ms between blocks.
                        System.Threading.Thread.Sleep(20);

                        if (progress != null)
                        {
                            // Reports bytes acknowledged out of bytes to send. A false return from
                            // the callback stops with CANCELLED.
                            if (progress(null, (int)blockPtr, (int)blockLim) == false)
                                return Result.CANCELLED;
                        }

                        /* From RFC:  If the last data block was exactly 512 bytes, then another zero length can be sent */
                        if (blockPtr == blockLim && blockLen == blockSize)
                        {
                            currentBlock = (UInt16)((blockPtr / blockSize) + 1);

                            payload[2] = (byte)(currentBlock >> 8);
                            payload[3] = (byte)(currentBlock & 0xFF);
                            if ((op_tftp_new(payload, 4 + 2, ct)) == false)
                                break;

                        }
                    }

                    // Success needs every block acknowledged. Anything less falls through to the
                    // next attempt or to PROTOCOL_ERROR.
                    if (blockPtr == blockLim)
                        return Result.SUCCESS;
                }
                else
                {
                    // With no data, only the write request is sent. The attempt is repeated and
                    // ends in PROTOCOL_ERROR.
                    ObmeLix.Logger.debug.dprint("TFTP.N: *ERROR* No data to send!");
                }
            }

            return Result.PROTOCOL_ERROR;
        }

        private Result tftp_old(string filename, byte[] data, CancellationToken ct
                    , Func<string, int, int, bool> progress)
        {
            // The first 8 bytes of every packet are addressing and operation: six ClockId
            // characters, then bytes 6 and 7. The TFTP message starts at offset 8.
            int offset = 8;

            /*  Client-side InitTFTP write_file() */
            byte[] payload = new byte[523];
            int i;
            int retries = 2;

            // The six ClockId characters form the prefix that op_tftp_old compares replies
            // against.
            for (i = 0; i < 6; i++)
                payload[i] = (byte)connectionInfo.ClockId[i];

            payload[6] = 2; // Write operation
            payload[7] = 0;

            // Cleared so that op_tftp_old detects the reply layout afresh for this transfer.
            historicTFTP = false;
            while(retries-- > 0)
            {
                payload[8] = 2;
                payload[9] = 0x66;
                payload[10] = 0x77;
                payload[11] = 0;

                // Sends 12 bytes: the 8-byte prefix plus the 4-byte request body written just
                // above.
                if (this.op_tftp_old(payload, 12, ct) == false)
                {
                    return Result.BAD_OBJECT;
                }
            /* Block State machinery */
                if (data != null)
                {
                    // Clearing the low nine bits rounds down to a multiple of 512. For example,
                    // 1300 bytes give blockLim 1024, sent as two blocks.
                    uint blockLim = (UInt32)((data.Length & (0xFFFFFFFF - 511)));
                    uint blockPtr = 0;
                    uint blockLen;

                    // The data opcode goes at offset 8, the block number at 9 and 10, and the data
                    // from offset 11.
                    payload[offset] = 3;

                    while (blockPtr < blockLim)
                    {
                        blockLen = blockLim - blockPtr;
                        if (blockLen > 512)
                            blockLen = 512;

                        UInt16 currentBlock = (UInt16)((blockPtr / 512) + 1);

                        payload[offset + 1] = (byte)(currentBlock >> 8);
                        payload[offset + 2] = (byte)(currentBlock & 0xFF);

                        Array.Copy(data, blockPtr, payload, offset + 3, blockLen);

                        if ((op_tftp_old(payload, (int)blockLen + offset + 3, ct)) == false)
                            break;

                        if (lastAcked == currentBlock)
                        {
                            blockPtr += blockLen;
                        }

                        System.Threading.Thread.Sleep(20);

                        if (progress != null)
                        {
                            if (progress(null, (int)blockPtr, (int)blockLim) == false)
                                return Result.CANCELLED;
                        }

                        /* From RFC:  If the last data block was exactly 512 bytes, then another
                         * zero length can be sent */
                        if (blockPtr == blockLim && blockLen == 512)
                        {
                            currentBlock = (UInt16)((blockPtr / 512) + 1);

                            payload[9] = (byte)(currentBlock >> 8);
                            payload[10] = (byte)(currentBlock & 0xFF);

                            payload[11] = 0x40;
                            payload[12] = 0x40;

                            if ((op_tftp_old(payload, 1 + 12, ct)) == false)
                                break;
                        }
                    }

                    // A complete acknowledgement returns SUCCESS. Otherwise the remaining attempt
                    // starts again from the write request.
                    if (blockPtr == blockLim)
                        return Result.SUCCESS;
                }
            }
            return Result.PROTOCOL_ERROR;
        }

        /*
         *  Task context routines
         */
        private byte[] DiscoveryEndReceive(IAsyncResult a)
        {
            // Recovers the socket and endpoint from the async state. EndReceive writes the sender
            // into s.e.
            RediscoverState s = (RediscoverState)(a.AsyncState);
            UdpClient u = s.u;

            try
            {
                return u.EndReceive(a, ref s.e);
            }
            catch(Exception)
            {
            }

            // Any exception, including one from a socket closed while the receive was pending,
            // completes the receive task with null instead of faulting it.
            return null;
        }

        /*
         * Need about 15 seconds to do any kind of boot sequence for the TX6000.
         * Authenticated boot might take longer
         */
        public bool rediscover_clock(UInt32 timeout, byte kind, CancellationToken ct)
        {

            UdpClient dickVan;

            try
            {
                // A loader rediscovery binds local port 9999. If that port is taken, the
                // SocketException falls back to a free port.
                if (((kind & REDISCOVER_LOADER) == REDISCOVER_LOADER))
                    dickVan = new UdpClient(new IPEndPoint(localEndPoint.Address, 9999));
                else
                    dickVan = new UdpClient(new IPEndPoint(localEndPoint.Address, 0));
                openPorts++;
            }
            catch (SocketException)
            {
                dickVan = new UdpClient(new IPEndPoint(localEndPoint.Address, 0));
                openPorts++;
            }

            ObmeLix.Logger.debug.dprint("begin rediscover on {1}", localEndPoint.ToString());

            Stopwatch timer = new Stopwatch();
            
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            timer.Reset();
            timer.Start();

            int looper = 0;

            // The three probe packets are built once and resent on every loop.
            byte[] mainlineDiscovery = ClockDiscovery.BuildLegacyDiscovery(null, 1, false);
            byte[] mainlineDiscoveryLoader = ClockDiscovery.BuildLegacyDiscovery(null, 1, true);
            byte[] loaderDiscovery = ClockDiscovery.BuildTFTPDiscovery();
            IPAddress broadcast = null;
            Task<byte[]> recieved;

            RediscoverState state = new RediscoverState();

            state.u = dickVan;
            state.e = remote;

            // Wraps one BeginReceive/EndReceive pair in a task. A new one is made after each
            // completed or failed receive, so exactly one receive is pending at a time.
            recieved = Task<byte[]>.Factory.FromAsync(
                    new Func<AsyncCallback, object, IAsyncResult>(dickVan.BeginReceive),
                    new Func<IAsyncResult, byte[]>(DiscoveryEndReceive)
                    , state);

            do
            {
                if (ct.IsCancellationRequested)
                {
                    openPorts--;
                    dickVan.Close();
                    return false;
                }
                try
                {
                    // Waits up to 870 ms for a reply. The rest of each pass sends probes, so while
                    // the clock is silent, probes go out about every 870 ms until timeout elapses.
                    // Cancellation during the wait throws and leaves the loop.
                    if (recieved.Wait(870, ct))
                    {
                        byte[] response = recieved.Result;
                        IPEndPoint responseEndPoint = new IPEndPoint(state.e.Address, 0);

                        ObmeLix.Logger.debug.dprint("rediscover: response from {1}", state.e.ToString());

                        ClockConnectionInfo info = ClockDiscovery.ProcessDiscoveryResult(null
                                    , null, response, 0x08, responseEndPoint, null);


                        /* Set msgKind so that unexpected replies can be dropped */
                        if (info != null && (info.RemoteAddress == null || info.RemoteAddress.Length == 0))
                            info.RemoteAddress = state.e.ToString();

                        // Protocols 0x20 and 0x40 count as loader replies and every other protocol
                        // as mainline. Replies whose kind is not in kind are dropped.
                        byte msgKind = 0;

                        if (info != null)
                        {
                            msgKind = (info.Protocol == 0x20 || info.Protocol == 0x40) ? REDISCOVER_LOADER : REDISCOVER_MAINLINE;
                        }

                        // Accepts only a reply that compares equal to the current connection info
                        // and is of a requested kind.
                        if (info != null && info.CompareTo(connectionInfo) == 0 && (msgKind & kind) != 0)
                        {
                            detectedGateType = 0xF0;

                            // A report from protocol 0x40 with byte 6 equal to 6 carries the gate
                            // type in byte 7, which replaces the 0xF0 set just above.
                            if (info.Protocol == 0x40 && response[6] == 0x06)
                            {
                                /* mainline, gate.descript report from loader RE:RevB*/
                                detectedGateType = response[7];
                            }

                            IPAddress nextAddress;
                            UInt32 top = (UInt32)responseEndPoint.Address.GetAddressBytes()[0] << 24 |
                                        (UInt32)responseEndPoint.Address.GetAddressBytes()[1] << 16 |
                                        (UInt32)responseEndPoint.Address.GetAddressBytes()[2] << 8 |
                                        (UInt32)responseEndPoint.Address.GetAddressBytes()[3];
                            bool askedToConnectAnother = false;

                            if (responseEndPoint.Address.Equals (IPAddress.Broadcast) || ((top & 0xFFFF0000) == 0xA9FE0000))
                            {
                                /* reponse from broadcast or link local: don't change working address */
                                nextAddress = responseEndPoint.Address;
                            }
                            else
                            {
                                // A reply from a routable address is used as the new target only
                                // when it is on the local network. Otherwise the connection falls
                                // back to broadcast.
                                askedToConnectAnother = true;
                                if (ClockDiscovery.is_on_local_network(responseEndPoint.Address, localEndPoint.Address))
                                    nextAddress = responseEndPoint.Address;
                                else
                                    nextAddress = Helpers.BroadcastAddress;
                            }

                            ObmeLix.Logger.debug.dprint("rediscover: candidate {1} {2}", nextAddress.ToString(), info.Model);

                            /* Drop non-question mainline rediscoveries until too late to avoid loader confusion */
                            if ((msgKind != REDISCOVER_MAINLINE) || askedToConnectAnother || timer.ElapsedMilliseconds >= (long)(timeout - (timeout/4)))
                            {
                                // The matched reply replaces the connection info and the version
                                // breakdown. A broadcast target also marks the connection
                                // broadcast only.
                                connectionInfo = info;
                                versions = new ClockConnectionInfo.NewVersionBreakdown(info.Model);

                                if (nextAddress.Equals (Helpers.BroadcastAddress))
                                    connectionInfo.BroadcastOnly = true;

                                clockAddress = nextAddress;

                                if(msgKind == REDISCOVER_MAINLINE)
                                {
                                    // Rebuilds the identity from the new ClockId in the same way
                                    // as the constructor. If that throws, both values are zeroed.
                                    try
                                    {
                                        uniqueId = 0;
                                        unitKind = (byte)info.ClockId[0];

                                        for (int i = 1; i < info.ClockId.Length; i++)
                                        {
                                            uniqueId <<= 8;
                                            uniqueId |= (byte)info.ClockId[i];
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        uniqueId = 0;
                                        this.unitKind = 0;
                                    }
                                }

                                ObmeLix.Logger.debug.dprint("rediscover: success {1} {2}", nextAddress.ToString(), info.Model);

                                openPorts--;
                                dickVan.Close();
                                return true;
                            }
                        }

                        recieved = Task<byte[]>.Factory.FromAsync(
                        new Func<AsyncCallback, object, IAsyncResult>(dickVan.BeginReceive),
                        new Func<IAsyncResult, byte[]>(DiscoveryEndReceive)
                        , state);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (SocketException)
                {
                    recieved = Task<byte[]>.Factory.FromAsync(
                        new Func<AsyncCallback, object, IAsyncResult>(dickVan.BeginReceive),
                        new Func<IAsyncResult, byte[]>(DiscoveryEndReceive)
                        , state);
                }
           
                // Even passes probe the last known address and odd passes probe broadcast. For
                // example, pass 0 goes to the last known address, pass 1 to broadcast, pass 2 to
                // the last known address.
                if(lastKnownClockAddress != null && ((looper & 1) == 0))
                {
                    /* Try to locate the clock on it's last known address first */
                    broadcast = lastKnownClockAddress;
                }
                else {
                    broadcast = Helpers.BroadcastAddress;
                }
 
                if ((kind & REDISCOVER_MAINLINE) == REDISCOVER_MAINLINE)
                {
                    ObmeLix.Logger.debug.dprint("rediscover: send mainline probes to {1}:9997", broadcast.ToString());
 
                    // Two mainline probe variants go to port 9997, 10 ms apart.
                    dickVan.Send(mainlineDiscovery, mainlineDiscovery.Length, new IPEndPoint(broadcast, 9997));
                    System.Threading.Thread.Sleep(10);
                    dickVan.Send(mainlineDiscoveryLoader, mainlineDiscoveryLoader.Length, new IPEndPoint(broadcast, 9997));
                    System.Threading.Thread.Sleep(10);
                }
 
                if ((kind & REDISCOVER_LOADER) == REDISCOVER_LOADER)
                {
                    ObmeLix.Logger.debug.dprint("rediscover: send loader probe to {1}:9992", broadcast.ToString());
                    // The loader probe goes to port 9992.
                    dickVan.Send(loaderDiscovery, loaderDiscovery.Length, new IPEndPoint(broadcast, 9992));
                }
 
                looper++;
            } while (timer.ElapsedMilliseconds < timeout);
 
            // Closing the socket lets the pending receive complete through DiscoveryEndReceive
            // before the method returns false.
            dickVan.Close();
            recieved.Wait();
            openPorts--;

            return false;
        }

        /*
         *  Client-side module that writes an entire firmware file in RCM gate format
         */
        private Task<Result> put_file_rcm(byte[] data, byte waitFor, Func<string, int, int, bool> progress, CancellationToken ct)
        {
            if (!ct.CanBeCanceled)
                ct = tasks.Token;

            // The destination is fixed from clockAddress at call time, before rediscovery inside
            // the task can change it.
            IPEndPoint destEP = new IPEndPoint(clockAddress, 9997);

            return Task<Result>.Factory.StartNew(a =>
            {
                ObmeLix.Logger.debug.dprint("task:put_file_rcm");

                Result result = Result.NO_ACCESS;

                lock (connLock)
                {
                    // The comms thread has been stopped by PutFile, so this socket handles all
                    // traffic. The 3000 ms receive timeout bounds each TFTP receive.
                    conn = new UdpClient(localEndPoint);
                    openPorts++;
                    conn.Client.ReceiveTimeout = 3000;

                    if (!InLoader)
                    {
                        /* Send request to force entry to loader */
                        ObmeLix.Logger.debug.dprint("request bootloader entry");

                        Scrambler s;
                        byte[] payload;
                        int i;

                        s = new Scrambler();
                        // Built by hand with the same preamble as BuildRequest but without the
                        // 25-byte block. For protocol 0x08 it is scrambled with key 1 and byte 7
                        // is set to 1, as BuildRequest does.
                        payload = new byte[8];

                        for (i = 0; i < 8; i++)
                            payload[i] = 0;

                        payload[1] = OPCODE_REQUEST_RESET;
                        payload[3] = (byte)((uniqueId >> 24) & 0xFF);
                        payload[4] = (byte)((uniqueId >> 16) & 0xFF);
                        payload[5] = (byte)((uniqueId >> 8) & 0xFF);
                        payload[6] = (byte)((uniqueId >> 0) & 0xFF);


                        if (connectionInfo.Protocol == 0x08)
                        {
                            byte[] s8payload;

                            s8payload = s.Scramble(payload, 1);
                            s8payload[7] = 1;
                            payload = s8payload;
                        }

                        conn.Send(payload, 8, destEP);

                        if (progress != null)
                        {
                            progress("Attempting to enter loader.", 0, data.Length);
                        }

                        // Allows 60 s for the loader to answer. If it does not, the user is asked
                        // to reset the clock by hand, and another 60 s are allowed before giving
                        // up with NO_ACCESS.
                        if (!rediscover_clock(60000, REDISCOVER_LOADER, ct))
                        {
                            ObmeLix.Logger.debug.dprint("*WARNING* Unable to rediscover clock after automatic loader entry");
                            progress("Unable to automatically enter loader." + Environment.NewLine +
                                        "Please leave the upgrade running and" + Environment.NewLine +
                                    "power cycle the clock." + Environment.NewLine +
                                    "(Alternatively, use a pin to press the" + Environment.NewLine +
                                    "button next to the Ethernet LEDs)" + Environment.NewLine +
                                    Environment.NewLine +
                                    "Waiting for reset...", 0, data.Length);

                            if (!rediscover_clock(60000, REDISCOVER_LOADER, ct))
                            {
                                ObmeLix.Logger.debug.dprint("*ERROR* Unable to rediscover clock after manual loader entry");
                                progress("Unable to contact target loader." + Environment.NewLine +
                                  "Please check network and firewall settings," + Environment.NewLine +
                                  "and consult the Upgrade Procedure Document.", 0, data.Length);

                                conn.Close();
                                openPorts--;
                                conn = null;
                                return result;
                            }
                        }
                    }

                    // The protocol found by rediscovery picks the TFTP variant. Any other protocol
                    // leaves the result at NO_ACCESS.
                    if (connectionInfo.Protocol == 0x40)
                        result = tftp_new("rcm.tfw", 512, data, ct, progress);
                    else if (connectionInfo.Protocol == 0x20)
                        result = tftp_old("fw", data, ct, progress);


                    // The socket is released before waiting, because rediscover_clock opens its
                    // own.
                    openPorts--;
                    conn.Close();
                    conn = null;

                    /*
                     * Wait for reboot, Reload Firmware over RCM Gateway now
                     */
                    System.Threading.Thread.Sleep(2000);

                    // After a mainline upload, the code first allows 15 s for the mainline, then
                    // 45 s for either kind. Other targets get a single 60 s rediscovery. Both
                    // choices leave the result unchanged.
                    if (waitFor == REDISCOVER_MAINLINE)
                    {
                        if (!rediscover_clock(15000, waitFor, ct))
                        {
                            rediscover_clock(45000, REDISCOVER_ANY, ct);
                        }
                    }
                    else
                    {
                        rediscover_clock(60000, waitFor, ct);
                    }
                }

                return result;
            }, ct);
        }

        public static byte[] combine_tcg_firmware(byte[] x, byte[] nonX)
        {
            if (x == null)
                x = new byte[0];

            if (nonX == null)
                nonX = new byte[0];

            // The ASCII header records both section lengths. For example, 3 and 5 bytes give
            // "(SPLIT 3,5)", 11 characters long, for 19 bytes in all.
            string header = string.Format("(SPLIT {0},{1})", x.Length, nonX.Length);
            byte[] r = new byte[header.Length + x.Length + nonX.Length];
            int i;

            for (i = 0; i < header.Length; i++)
            {
                r[i] = (byte)header[i];
            }

            Array.Copy(x, 0, r, header.Length, x.Length);
            Array.Copy(nonX, 0, r, header.Length + x.Length, nonX.Length);

            return r;
        }

        public static byte[][] split_tcg_firmware (byte[] input)
        {
            List<byte[]> result = new List<byte[]>();

            /* Determine whether there is a split header in the firmware.
             * RF section can't be longer than 99 bytes, so there can't be more than
             * a 128 byte header */
            int blockEnd = Array.FindIndex(input, x => x == 0x29);
            
            if (blockEnd > 6 && blockEnd < 128)
            {
                char[] headerChars;

                blockEnd += 1;
                headerChars = new char[blockEnd];
                for(int headerB = 0; headerB < blockEnd; headerB++)
                {
                    headerChars[headerB] = (char)input[headerB];
                }
                
                string header = new string(headerChars);
                int blockOffset = blockEnd;

                // Parses the comma-separated lengths between the prefix and ')'. For the 19-byte
                // example, ')' sits at index 10, so the sections are bytes 11 to 13 and 14 to 18.
                // A section running past the input is skipped but still advances the offset, and
                // an unparseable length is skipped without advancing.
                if (header.Substring(0, 7) == "(SPLIT ")
                {
                    string[] rflen = header.Substring(7, header.Length - 8).Split(',');

                    foreach(string len in rflen)
                    {
                        int tmpLen;

                        if(int.TryParse(len, out tmpLen))
                        {
                            if (blockOffset + tmpLen <= input.Length)
                            {
                                byte[] split;

                                if (result == null)
                                    result = new List<byte[]>();

                                split = new byte[tmpLen];
                                Array.Copy(input, blockOffset, split, 0, tmpLen);
                                result.Add(split);
                            }
                            
                            blockOffset += tmpLen;
                        }
                    }
                }
            }

            // Input without a valid header, or with no section that fits, comes back as a single
            // image.
            if (result.Count == 0)
                result.Add(input);

            return result.ToArray();
        }

        /*
         *  Client-side module that writes an entire firmware file in TCG gate format
         */
        private Task<Result> put_file_tcg(byte[] data, Func<string, int, int, bool> progress, CancellationToken ct)
        {
            if (!ct.CanBeCanceled)
                ct = tasks.Token;

            return Task<Result>.Factory.StartNew(a =>
            {
                ObmeLix.Logger.debug.dprint("task:put_file_tcg");

                byte[][] images = split_tcg_firmware(data);
                Result result = Result.NO_ACCESS;

                lock (connLock)
                {
                    conn = new UdpClient(localEndPoint);
                    openPorts++;
                    conn.Client.ReceiveTimeout = 3000;

                    byte[] payload = new byte[40];
                    // Makes one pass. A break after a transfer leaves attempts at 0, while running
                    // off the end drives it to -1, which triggers the message below.
                    int attempts = 1;

                    while (attempts-- > 0)
                    {
                        // Any protocol other than 0x40 first gets a TCG write request on port
                        // 9992. Its result is only logged. The clock is then rediscovered as a
                        // loader up to three times while the gate type stays at 0xE0 or above, and
                        // any failed rediscovery returns NO_ACCESS.
                        if (connectionInfo.Protocol != 0x40)
                        {
                            /* Send request to force entry to loader (or just rediscover the clock)
                             * tcg.tfw (short name version) */
                            ObmeLix.Logger.debug.dprint("TCG: Request loader entry");

                            int retries;
                            int i;

                            retries = 3;

                            i = 0;
                            payload[i++] = 0;
                            payload[i++] = 2;

                            foreach (char c in "tcg.tfw")
                                payload[i++] = (byte)c;

                            payload[i++] = 0;

                            foreach (char c in "OCTET")
                                payload[i++] = (byte)c;

                            payload[i++] = 0;

                            if (op_tftp_new(payload, i, ct) == false)
                            {
                                ObmeLix.Logger.debug.dprint("TCG: WRQ Operation failed");
                            }

                            while (detectedGateType >= 0xE0 && retries-- > 0)
                            {
                                if (rediscover_clock(60000, REDISCOVER_LOADER, ct) == false)
                                {
                                    /* Failed to rediscover the clock */
                                    openPorts--;
                                    conn.Close();
                                    conn = null;
                                    return result;
                                }
                            }

                            ObmeLix.Logger.debug.dprint("TCG: Rediscovered after {1} tries gate type {2:X}", 3 - retries, detectedGateType);

                        }

                        if (detectedGateType < 0xE0)
                        {
                            /* Now do normal transfer (send out the firmware in chunks with post-ack) */
                            if (images.Length == 1 || detectedGateType == 1)
                            {
                                // A single image, or gate type 1, sends images[0], with 1027-byte
                                // blocks for gate type 1 and 515 otherwise. Otherwise images[1]
                                // goes at 515. For a file from combine_tcg_firmware, images[0] is
                                // x and images[1] is nonX.
                                result = tftp_new("tcg.tfw", (ushort)((detectedGateType == 1) ? 1027 : 515), images[0], ct, progress);
                                break;
                            }
                            else
                            {
                                result = tftp_new("tcg.tfw", 515, images[1], ct, progress);
                                break;
                            }

                        }
                        else
                        {
                            /* Join the mainline, throw a request for the TFTP base firmware, let the
                             * response on that drive whether or not the clock is ready */
                            result = Result.BAD_VALUE;
                            // Sends a 33-byte packet, opcode 8 followed by zeros, to port 9992.
                            // The clock must then reappear as protocol 0x08 within 20 s, or the
                            // call returns BAD_VALUE at once.
                            payload[0] = (byte)0;
                            payload[1] = 8;

                            for (uint i = 2; i < 2 + 31; i++)
                                payload[i] = 0;

                            conn.Send(payload, 33, new IPEndPoint(clockAddress, 9992));

                            if (rediscover_clock(20000, REDISCOVER_MAINLINE, ct) == false
                                || connectionInfo.Protocol != 0x08)
                            {
                                openPorts--;
                                conn.Close();
                                conn = null;
                                return result;
                            }
                        }
                    }

                    if(attempts < 0 && progress != null)
                    {
                        // The first character of the host version string selects which advice is
                        // shown.
                        if(this.versions.hostVerString[0] != 'F')
                        {
                            progress(String.Format("Unable to determine clock status.{0}" +
                                "Power cycle and try again.{0}" +
                                "Older firmware may require a serial upgrade.", Environment.NewLine), 0, 0);
                        }
                        else
                        {
                            progress(String.Format("Unable to determine clock status.{0}" +
                                        "Power cycle and try again.", Environment.NewLine), 0, 0);
                        }
                    }

                    openPorts--;
                    conn.Close();
                    conn = null;

                    /*
                     * Wait for reboot, Reload Firmware over RCM Gateway now
                     */
                    System.Threading.Thread.Sleep(2000);

                    // The clock gets 60 s to reappear in either mode. That outcome does not change
                    // result.
                    rediscover_clock(60000, REDISCOVER_ANY, ct);
                }

                return result;
            }, ct);
        }

        public override Task<Result> PutFile(string filename, byte[] data, Func<string, int, int, bool> progress, CancellationToken ct = new CancellationToken())
        {
            // Stops the comms thread so that the upload code owns the network. The next Get or Set
            // starts it again.
            stop_thread();

            txTimer = new Stopwatch();
            txTimer.Start();

            ObmeLix.Logger.debug.dprint("Begin Putfile Operation {1} {2} bytes", filename, data.Length);
            TaskCompletionSource<Result> failure = new TaskCompletionSource<Result>();

            // Routing matches substrings case-insensitively, in order: "tcg", then "rcm", then
            // "loader". For example, "RCM_Loader.bin" takes the rcm path.
            if (filename.ToLower().Contains("tcg"))
            {
                if (connectionInfo.BroadcastOnly && !BroadcastOK)
                {
                    progress(String.Format("Refusing to attempt base clock upgrade with broadcast messaging.{0}" +
                                   "Please check the network settings and try again.", System.Environment.NewLine), data.Length, data.Length);
                    failure.SetResult(Result.CANCELLED);
                    return failure.Task;
                }

                // TCG upgrades need a TCG model, plus either a network version above 0x2180000 or
                // a known gate type. Otherwise the call falls through to UNIMPLEMENTED.
                if (connectionInfo.Model.ToUpper().Contains("TCG") 
                    && (versions.netVersion > 0x2180000 || detectedGateType < 0xE0))
                {
                    return put_file_tcg(data, progress, ct);
                }
            }
            else if (filename.ToLower().Contains("rcm"))
            {
                if (!ct.CanBeCanceled)
                    ct = tasks.Token;

                return Task<Result>.Factory.StartNew(a =>
                {
                    int retries = 2;

                    // Makes up to two full uploads. An upload that returns SUCCESS but rediscovers
                    // the clock with a protocol other than 0x08 is reported as a decode error and
                    // retried.
                    while (retries-- > 0)
                    {
                        ObmeLix.Logger.debug.dprint("Full file attempts remaining {1}", retries + 1);
                        Result result = put_file_rcm(data, REDISCOVER_MAINLINE, progress, ct).Result;
                        if (result != Result.SUCCESS)
                            return result;

                        if (connectionInfo.Protocol == 0x08)
                            return result;

                        if (ct.IsCancellationRequested)
                            return Result.CANCELLED;

                        if(retries > 0)
                            progress("The target encountered an error decoding firmware." + Environment.NewLine +
                                 "trying again.", 0, data.Length);
                    }

                    progress("The target encountered an error decoding firmware." + Environment.NewLine +
                           "Please check the file and try again.", data.Length, data.Length);
                    return Result.BAD_OBJECT;
                }, ct);
            }
            else if (filename.ToLower().Contains("loader"))
            {
                return Task<Result>.Factory.StartNew(a =>
                {
                    int retries = 2;

                    while (retries-- > 0)
                    {
                        Result result = put_file_rcm(data, REDISCOVER_ANY, progress, ct).Result;
                        if (result != Result.SUCCESS)
                            return result;

                        // A loader upload counts as finished only once the clock comes back in
                        // protocol 0x40 or 0x20.
                        if (connectionInfo.Protocol == 0x40 || connectionInfo.Protocol == 0x20)
                            return result;

                        if (ct.IsCancellationRequested)
                            return Result.CANCELLED;

                        if(retries > 0)
                            progress("The target encountered an error decoding firmware." + Environment.NewLine +
                                 "trying again.", 0, data.Length);
                    }

                    progress("The target encountered an error decoding firmware." + Environment.NewLine +
                           "Please check the file and try again.", data.Length, data.Length);
                    return Result.BAD_OBJECT;
                }, ct);
            }

            failure.SetResult(Result.UNIMPLEMENTED);
            return failure.Task;
        }

        public override Task<Tuple<Result, byte[]>> GetFile(string filename, Func<string, int, int, bool> progress, CancellationToken ct = new CancellationToken())
        {
            TaskCompletionSource<Tuple<Result, byte[]>> tcs = new TaskCompletionSource<Tuple<Result, byte[]>>();
            tcs.SetResult(new Tuple<Result, byte[]>(Result.UNIMPLEMENTED, null));
            return tcs.Task;
        }

        public override Task<Result> Reboot(RebootLevel level, CancellationToken ct = new CancellationToken())
        {
            KAV.KavSet s = new KAV.KavSet();

            // Only COLD produces a request: system.restart 0xFF, which Set turns into
            // send_reset(0xa5). Every other level leaves the set empty and returns UNIMPLEMENTED.
            switch (level)
            {
                case RebootLevel.COLD:
                    s.Set("system.restart", 0xFF);
                    break;

                case RebootLevel.NO_RELOGIN:
                    break;

                case RebootLevel.WARM:
                    break;

                case RebootLevel.HOT:
                    break;
            }

            if (s.Count == 0)
            {
                TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
                tcs.SetResult(Result.UNIMPLEMENTED);
                return tcs.Task;
            }

            return Set(s, ct);
        }

        /*
         * RCM module does not cache any access rights.
         */
        public override bool HasAccess(string var, bool write)
        {
            return false;
        }

        public override void UpdateSessionObjects(KAV.KavSet values)
        {
            KAV.KavElement e;

            // Reparses the cached raw frame, so config reflects the last read or any later merge.
            // Only the security flag is copied into values.
            config = translator.binary_to_config(rawConfig);
            if (config.TryGetValue("rcm.security.enable", out e))
            {
                values.Set("rcm.security.enable", e);
            }
        }

        /*
         * Common method to build request
         */
        public static byte[] BuildRequest(bool encrypted, UInt32 uid, byte opcode, byte[] payload = null, int offset = 0)
        {
            Boolean needsResetVector;
            Scrambler scramble = new Scrambler();
            int payloadLen;
            // Layout: byte 0 is 0, byte 1 the opcode, byte 2 is 0, bytes 3 to 6 the uid
            // big-endian, and byte 7 exists only when encrypted. For example, uid 0x12345678 gives
            // 12 34 56 78.
            int preambleLen = encrypted ? 8 : 7;
            int i;

            // Every opcode except write-config, request-status and request-config gets 25 zero
            // bytes after the preamble. For example, a plain reset with a 1-byte argument is
            // 7+25+1 = 33 bytes, and 34 when encrypted.
            needsResetVector = opcode != OPCODE_WRITE_CONFIG && opcode != OPCODE_REQUEST_STATUS && opcode != OPCODE_REQUEST_CONFIG;

            payloadLen = preambleLen;

            if (needsResetVector)
                payloadLen += 25;

            if (payload != null)
                payloadLen += (payload.Length - offset);
            
            byte[] data = new byte[payloadLen];
            byte[] output = new byte[payloadLen];

            for (i = 0; i < preambleLen; i++)
                data[i] = 0;

            data[1] = opcode;
            data[3] = ((byte)((uid >> 24) & 0xFF));
            data[4] = ((byte)((uid >> 16) & 0xFF));
            data[5] = ((byte)((uid >> 8) & 0xFF));
            data[6] = ((byte)((uid >> 0) & 0xFF));

            if (needsResetVector)
            {
                for (i = 0; i < 25; i++)
                    data[preambleLen++] = 0;
            }

            if (payload != null)
                Array.Copy(payload, offset, data, preambleLen, payload.Length - offset);

            // The whole frame is scrambled with key 1, then byte 7 is set to 1. The comms thread
            // descrambles replies using the key found in their own byte 7.
            if (encrypted)
            {
                output = scramble.Scramble(data, 1);
                output[7] = 1;
            }
            else
            {
                output = data;
            }

            return output;
        }

        public void set_raw_config (byte[] data)
        {
            // Skips the first 8 bytes of the config frame. The write is queued with no response
            // awaited, so confirmation comes only from a later read-back.
            byte[] r = BuildRequest(scrambled, uniqueId, OPCODE_WRITE_CONFIG, data, 8);
            Interaction q = new Interaction(new IPEndPoint(clockAddress, 9997), OPCODE_WRITE_CONFIG, r, false);
            outputQueue.Enqueue(q);
            outputReady.Set();
        }

        public void send_gps_reset()
        {
            // The GPS reset, like send_reset, is fire-and-forget.
            byte[] payload = BuildRequest(scrambled, uniqueId, OPCODE_REQUEST_GPS_RESET);
            Interaction q = new Interaction(new IPEndPoint(clockAddress, 9997), OPCODE_REQUEST_GPS_RESET, payload, false);
            outputQueue.Enqueue(q);
            outputReady.Set();
        }

        public void send_reset(byte arg)
        {
            /* no echo content expected */
            byte[] arg_payload = new byte[] { arg };
            byte[] payload = BuildRequest(scrambled, uniqueId, OPCODE_REQUEST_RESET, arg_payload);
            Interaction q = new Interaction(new IPEndPoint(clockAddress, 9997), OPCODE_REQUEST_RESET, payload, false);
            outputQueue.Enqueue(q);
            outputReady.Set();
        }

        public void send_defaults()
        {
            // Requires a cached config, since the defaults are derived from rawConfig.
            byte[] r = translator.default_config(rawConfig);

            set_raw_config(r);
        }

        public bool send_set_time (DateTime value)
        {
            // The year goes in two big-endian bytes, followed by one byte each for month, day,
            // hour, minute and second.
            byte[] time_payload = new byte[7];

            time_payload[0] = ((byte)(value.Year >> 8));
            time_payload[1] = ((byte)(value.Year));
            time_payload[2] = ((byte)value.Month);
            time_payload[3] = ((byte)value.Day);
            time_payload[4] = ((byte)value.Hour);
            time_payload[5] = ((byte)value.Minute);
            time_payload[6] = ((byte)value.Second);

            byte[] payload = BuildRequest(scrambled, uniqueId, OPCODE_SET_TIME, time_payload);
            Interaction q = new Interaction(new IPEndPoint(clockAddress, 9997), OPCODE_SET_TIME, payload, true);
            outputQueue.Enqueue(q);
            outputReady.Set();

            // Waits up to 3 s. Success needs the reply body, after 32 bytes or 33 when scrambled,
            // to echo the seven time bytes exactly in length and content.
            if (q.ev.WaitOne(3000))
            {
                var response = q.response.payload;
                var offset = (q.responseScrambled) ? 33 : 32;

                if (response.Length - offset != time_payload.Length)
                    return false;

                for (int index = 0; index < time_payload.Length; index++)
                {
                    if (response[index + offset] != time_payload[index])
                        return false;
                }

                return true;
            }
            return false;
        }

        public bool send_license_key (string key)
        {
            List<byte> license_payload = new List<byte>();

            foreach (char c in key)
            {
                // Dashes are removed, and each remaining char keeps its low 8 bits.
                if (c != '-')
                    license_payload.Add ((byte)c);
            }

            byte[] payload = BuildRequest(scrambled, uniqueId, OPCODE_UPDATE_LICENSE, license_payload.ToArray());
            Interaction q = new Interaction(new IPEndPoint(clockAddress, 9997), OPCODE_UPDATE_LICENSE, payload, true);
            outputQueue.Enqueue(q);
            outputReady.Set();

            if (q.ev.WaitOne(3000))
            {
                var response = q.response.payload;
                var offset = (q.responseScrambled) ? 33 : 32;

                if (response.Length <= offset)
                    return false;

                // A zero status byte means failure. A reply too short to hold the status byte also
                // returns false.
                if (response[offset] == 0) // status (last byte of msg) is 0x00 on failure
                    return false;
                else
                    return true;
            }
            return false;
        }

        /*
         * Encapsulate this transaction
        */

        public Tuple<bool, byte[]> get_raw_config ()
        {
            // On timeout this returns (false, null). Otherwise Item1 is true when the reply
            // arrived in plain form, and Item2 is the full reply, descrambled if it needed to be.
            var result = new Tuple<bool, byte[]>(false, null);
            byte[] payload = BuildRequest(scrambled, uniqueId, OPCODE_REQUEST_CONFIG);
            Interaction q = new Interaction(new IPEndPoint(clockAddress, 9997), OPCODE_REQUEST_CONFIG, payload, true);
            outputQueue.Enqueue(q);
            outputReady.Set();

            if (q.ev.WaitOne(3000))
            {
                return new Tuple<bool, byte[]>(!q.responseScrambled, q.response.payload);
            }

            return result;
        }

        public Tuple<bool, byte[]> get_raw_status()
        {
            Tuple<bool, byte[]> result = new Tuple<bool, byte[]>(false, null);
            byte[] payload = BuildRequest(scrambled, uniqueId, OPCODE_REQUEST_STATUS);
            // Built with no endpoint, then given the clock address on port 9997 before it is
            // queued, so the comms thread always has a destination.
            Interaction q = new Interaction(null, OPCODE_REQUEST_STATUS, payload, true);

            q.request.talker = new IPEndPoint(clockAddress, 9997);

            outputQueue.Enqueue(q);
            outputReady.Set();

            if (q.ev.WaitOne(3000))
            {
                return new Tuple<bool, byte[]>(!q.responseScrambled, q.response.payload);
            }

            return result;
        }

        /*
         * UDP messages don't play nice synchronously.  So we need another thread
         * to handle the overlapped communications.
         */
        private Thread commsThread;
        private volatile bool stopRequested;
        /// <summary>
        /// Single owner of the UDP socket for request/response traffic: only one Interaction is in
        /// flight at a time, queued requests wait on outputReady, and stop_thread's stop flag closes
        /// the socket and ends the thread.
        /// </summary>
        private void CommunicationsThread()
        {
            // The thread's own socket, separate from the conn field used by firmware transfers,
            // and closed only when a stop is requested.
            UdpClient conn = new UdpClient(localEndPoint);

            UInt32 currentTickCount, lastTickCount;

            currentTickCount = (UInt32)Environment.TickCount;
            lastTickCount = currentTickCount;

            IAsyncResult incomingMessage = null;
            Interaction outgoingMessage = null;

            // One receive is always pending. It is re-armed right after each completion.
            incomingMessage = conn.BeginReceive(null, null);

            while (true)
            {
                List<WaitHandle> inputObjects = new List<WaitHandle>();
                UInt32 iterationTimeout;
                UInt32 tickCountDelta;

                /* Normally, wait forever (-ish) */
                iterationTimeout = 1000;

                /* Check status of outstanding messages. */
                currentTickCount = (UInt32)Environment.TickCount;
                // Unsigned subtraction stays correct when TickCount wraps. For example, a last
                // value of 0xFFFFFF00 and a current value of 0x00000010 give a delta of 0x110,
                // which is 272 ms.
                tickCountDelta = currentTickCount - lastTickCount;

                // The receive handle is always index 0. outputReady is added as index 1 only when
                // no request is in flight, which is what the switch below relies on.
                inputObjects.Add(incomingMessage.AsyncWaitHandle);

                if (outgoingMessage != null)
                {
                    // The in-flight timer counts down by the elapsed ticks, and the wait below is
                    // shortened so the thread wakes when it expires.
                    if (outgoingMessage.timer > tickCountDelta)
                    {
                        outgoingMessage.timer -= tickCountDelta;

                        if (outgoingMessage.timer < iterationTimeout)
                            iterationTimeout = outgoingMessage.timer;
                    }
                    else
                    {
                        // Once the retries are spent the interaction is dropped, so the thread
                        // takes new requests again; its requester has already stopped waiting.
                        if (outgoingMessage.timer > 0)
                        {
                            outgoingMessage.timer = 0;

                            // Each resend reloads the full timeout and uses up one retry.
                            if (outgoingMessage.retries > 0)
                            {
                                outgoingMessage.timer = outgoingMessage.timeout;
                                if (outgoingMessage.timer < iterationTimeout)
                                    iterationTimeout = outgoingMessage.timer;

                                outgoingMessage.retries--;
                                conn.Send(outgoingMessage.request.payload, outgoingMessage.request.payload.Length, outgoingMessage.request.talker);
                            }
                            else
                            {
                                outgoingMessage = null;
                                inputObjects.Add(outputReady);
                            }
                        }
                    }
                }
                else
                {
                    /* If there is no packet in flight, grace-fully wait for a new one. */
                    inputObjects.Add(outputReady);
                }

                lastTickCount = currentTickCount;

                // The wait is capped at 1000 ms, or at the in-flight timer if that is shorter.
                int handle = WaitHandle.WaitAny(inputObjects.ToArray(), (int)iterationTimeout);
                if (stopRequested)
                {
                    conn.Close();
                    return;
                }
                switch (handle)
                {
                    case WaitHandle.WaitTimeout:
                        break;

                    /* Gracefully handle incoming message */
                    case 0:
                        byte[] data = null;
                        IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);

                        // A socket error, such as an ICMP unreachable report, leaves data null.
                        // The receive is re-armed either way.
                        incomingMessage.AsyncWaitHandle.Close();
                        try
                        {
                            data = conn.EndReceive(incomingMessage, ref remote);
                        }
                        catch (SocketException)
                        {
                        }
                        incomingMessage = conn.BeginReceive(null, null);

                        // A reply that arrives while nothing is in flight is discarded.
                        if (outgoingMessage == null)
                            /* We were waiting on the open to close */
                            break;

                        if (data == null || data.Length < 32)
                        {
                            /* Too Short - Need preamble, mac, opcode and some space for a result (or error) */
                            break;
                        }

                        bool complete = false;
                        bool messageIsScrambled = false;

                        // Makes two passes. The first checks the bytes as received: byte 0 must be
                        // 0x01 and byte 1 the pending opcode. If that fails, the bytes are
                        // descrambled with the key in byte 7 and checked again.
                        for (int tries = 0; tries < 2; tries++)
                        {
                            if (data[0] == 0x01 && data[1] == outgoingMessage.op)
                            switch (tries)
                            {
                                /* Plain Text */
                                case 0:
                                    messageIsScrambled = false;
                                    complete = true;
                                    break;

                                /* Scrambled */
                                case 1:
                                    messageIsScrambled = true;
                                    complete = true;
                                    break;
                            }

                            if (complete)
                                break;

                            /* Operate on both variants of message headers (decrypted and undecrypted).  This should
                             * be sufficient to support backwards-compatibility with firmware that is "close" to but doesn't
                             * quite regularly adhere to the new MAC-OPCODE language...
                             */
                            Scrambler s = new Scrambler();
                            data = s.DeScramble(data, data[7]);
                        }

                        if (complete)
                        {
                            /* Check the clock mac */
                            UInt32 clockId = 0;

                            // Bytes 3 to 6 must equal uniqueId and byte 2 must equal unitKind.
                            // Otherwise the reply belongs to another clock and is dropped.
                            for (int i = 3; i < 7; i++)
                            {
                                clockId <<= 8;
                                clockId |= data[i];
                            }

                            if (clockId != uniqueId || unitKind != data[2])
                                complete = false;
                        }

                        if (complete == false)
                        {
                            /* Trash the message and wait again */
                            break;
                        }

                        // The decoded reply and its form are stored before ev is set, so the
                        // waiting caller sees them. Clearing outgoingMessage lets the next queued
                        // request go out.
                        outgoingMessage.response = new Message(remote, data);
                        outgoingMessage.responseScrambled = messageIsScrambled;

                        outgoingMessage.ev.Set();
                        outgoingMessage = null;

                        break;

                    /* Gracefully handle outgoing messages */
                    case 1:
                        // A request expecting a reply is sent twice, 10 ms apart, and stays in
                        // flight with its timer running. A fire-and-forget request is released at
                        // once.
                        if (outputQueue.TryDequeue(out outgoingMessage))
                        {
                            conn.Send(outgoingMessage.request.payload, outgoingMessage.request.payload.Length, outgoingMessage.request.talker);
                            if (outgoingMessage.expectResponse)
                            { 
                                /* Retransmit once every 10ms on poorly configured networks */
                                System.Threading.Thread.Sleep(10);
                                conn.Send(outgoingMessage.request.payload, outgoingMessage.request.payload.Length, outgoingMessage.request.talker);
                            }
                            else
                            {
                                /* Make sure we fall through to the handling at the bottom of the loop */
                                outgoingMessage = null;
                            }

                        }

                        /* Make sure that we wait for the next packet */
                        if (outputQueue.IsEmpty)
                        {
                            // Resetting when the queue is empty makes the thread block until the
                            // next enqueue sets the event again.
                            outputReady.Reset();
                        }

                        break;
                }
            }
        }

        public override void UpdateObjectMetadata(ObjectMetadata metadata)
        {
            // Adds each translator object not already present, with its read-only flag and type
            // hint. Existing entries are left alone, and the index is rebuilt afterwards.
            if (translator == null)
                return;

            foreach(KeyValuePair<string, RCMTranslator.RCMObject> e in this.translator.objects)
            {
                if (!metadata.ContainsKey(e.Key))
                {
                    ObjectInfo info = new ObjectInfo();

                    info.ReadOnly = e.Value.readOnly;
                    info.BaseType = e.Value.typeHint;

                    metadata.Add(e.Key, info);
                }
            }

            metadata.UpdateObjectIndex();
        }
    }
}
