/*
 * Finds clocks reachable from this machine over UDP on every up IPv4 interface and over serial
 * ports listed by WMI, sending several request formats and turning each reply into a
 * ClockConnectionInfo. FindClocks opens one socket per interface, plus optional listen-only
 * sockets and serial probes, sends requests in repeat rounds, and waits on the receive tasks with
 * Task.WaitAny. Every reply goes through ProcessDiscoveryResult, which picks a parser by the first
 * byte and by which layout the reply fits. Entries still flagged RequireDetail get follow-up
 * requests until a reply clears the flag. Ping and QueryClock run the same exchange against a
 * single address or port, and calls given a token that cannot be canceled fall back to one
 * CancellationTokenSource per instance, which Close and the finalizer cancel.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Asn1Ber;


namespace Comms
{
    class ClockDiscovery
    {
        /// <summary>
        /// Each protocol constant is a distinct single bit, so masks combine them with | and test
        /// them with &amp;. A found clock's Protocol holds exactly one of them and is matched by
        /// value in switch statements such as GetClockConnection. Bit 0 is not used.
        /// </summary>
        private const byte PROTOCOL_TLV = 2;
        private const byte PROTOCOL_LEGACY = 4;
        private const byte PROTOCOL_LEGACY_ENC = 8;
        private const byte PROTOCOL_TNC = 16;
        private const byte PROTOCOL_LOADER = 32;
        private const byte PROTOCOL_TFTP = 64;
        private const byte PROTOCOL_BLE = 128;
        /// <summary>
        /// The two group masks split the bits by transport. RCM_PROTOCOLS is 4|8|16|32|64 = 124 and
        /// covers everything sent or heard over UDP; SERIAL_PROTOCOLS is 2|128 = 130 and covers the
        /// serial-port probes. FindClocks opens sockets only when the caller's mask overlaps the
        /// first, and it enumerates serial ports only when the mask overlaps the second.
        /// </summary>
        private const byte RCM_PROTOCOLS = PROTOCOL_LEGACY | PROTOCOL_LEGACY_ENC | PROTOCOL_TNC | PROTOCOL_LOADER | PROTOCOL_TFTP;
        private const byte SERIAL_PROTOCOLS = PROTOCOL_TLV | PROTOCOL_BLE;

        /// <summary>
        /// Protocol bits as callers outside pass and compare them. Unspecified asks for every
        /// protocol that QueryClock can probe at an address.
        /// </summary>
        public enum ProtocolMask : byte
            {
            /// <summary>
            /// Unspecified equals RCM_PROTOCOLS (124) and so holds no serial bit, while the other
            /// members are single bits. Callers cast a member to byte, because every discovery
            /// method here takes the mask as a plain byte.
            /// </summary>
            Unspecified = RCM_PROTOCOLS,
            EicsOnly = PROTOCOL_BLE,
            BroadcastOnly = PROTOCOL_LOADER,
            SccOnly = PROTOCOL_TLV,
            New = PROTOCOL_TNC
            }

        /// <summary>
        /// Discovery requests for TNC and both legacy forms go to RCM_PORT, and the TFTP request
        /// goes to TFTP_PORT. LOADER_PORT is never a destination here: FindClocks binds a local
        /// socket to it and only listens there.
        /// </summary>
        private const int RCM_PORT = 9997;
        private const int TFTP_PORT = 9992;
        private const int LOADER_PORT = 9999;

        /// <summary>
        /// Loader and TFTP replies carry a type byte at offset 3. Only this value produces a TCG
        /// label; any other value is labeled TTM and also copies the module serial into
        /// ClockSerial.
        /// </summary>
        private const byte LOADER_TYPE_TCG = 0;

        /// <summary>
        /// This field is static, so every instance shares it. FindClocks adds one for each UDP
        /// socket it manages to bind and subtracts one for each socket it closes at the end of the
        /// search, using plain ++ and --.
        /// </summary>
        private static UInt32 openPorts = 0;

        /// <summary>
        /// Fallback token source for Ping, FindClocks and QueryClock. A CancellationTokenSource
        /// cannot be reset, so once Close has run, later calls on this instance that pass no
        /// cancelable token start with an already canceled token. Busy is set when FindClocks is
        /// called and cleared when its worker finishes the search.
        /// </summary>
        CancellationTokenSource cancel = new CancellationTokenSource();
        public Boolean Busy;

        /* Default destructor for when garbage collection happens... */
        ~ClockDiscovery() { Close(); }

        /// <summary>
        /// Cancels only the shared fallback token, so work started with a caller-supplied
        /// cancelable token is not affected. No socket or port is closed directly here; each worker
        /// closes its own when its loop ends.
        /// </summary>
        public void Close()
            {
            cancel.Cancel();
            }


        /**
         * Find the netmask for a specific local network address.
         *
         * @param: localAddress<IPAddress> the address to search for.
         * @returns: the netmask of the interface that it belongs to, or null if it could not be found.
         */
        public static IPAddress get_netmask(IPAddress localAddress)
            {
            // Only interfaces that are Up are searched. The first address that equals localAddress
            // and has a non-null IPv4Mask decides the result, so an address on a down interface,
            // or one found only without a mask, yields null.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                    foreach (UnicastIPAddressInformation ipInfo in nic.GetIPProperties().UnicastAddresses)
                        {
                        if (ipInfo.Address.Equals(localAddress))
                            {
                            if (ipInfo.IPv4Mask != null)
                                return ipInfo.IPv4Mask;
                            }
                        }
                    }
                }
            return null;
            }

        public static Boolean is_on_remote_network(IPEndPoint ep, IPAddress local, IPAddress netMask)
            {
            if (ep.Address.Equals(IPAddress.Any) ||
                ep.Address.Equals(IPAddress.Broadcast) ||
                netMask == null)
                return true;

            UInt32 a = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ep.Address.GetAddressBytes(), 0));
            UInt32 lhost = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(local.GetAddressBytes(), 0));
            UInt32 mask = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(netMask.GetAddressBytes(), 0));
            // Senders in this range return false before the mask test, so they count as local even
            // when the mask says otherwise.
            if (a >= 0xA9FE0000 && // 169.254.0.0/16 = link-local
                a <= 0xA9FEFFFF)
                return false;
            else if (((a ^ lhost) & mask) != 0)
                return true;
            return false;
            }

        public static bool is_on_local_network(IPAddress destination, IPAddress localA = null)
            {
            UInt32 a = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(destination.GetAddressBytes(), 0));

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                    IPInterfaceProperties p = nic.GetIPProperties();
                    foreach (UnicastIPAddressInformation ipInfo in p.UnicastAddresses)
                        {
                        if (localA == null ||
                            localA.Equals(IPAddress.Any) ||
                            localA.Equals(ipInfo.Address))
                            {
                            UInt32 network = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ipInfo.Address.GetAddressBytes(), 0));
                            UInt32 mask = 0;

                            if (ipInfo.IPv4Mask != null)
                                mask = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ipInfo.IPv4Mask.GetAddressBytes(), 0));
                            if (mask != 0)
                                {
                                if (((network ^ a) & mask) == 0)
                                    return true;
                                }
                            }
                        }
                    }
                }
            return false;
            }


        /// <summary>
        /// Lists an (address, mask) pair for each IPv4 unicast address on an up interface that
        /// reports a mask; FindClocks binds its discovery sockets to these addresses. Any exception
        /// while enumerating is swallowed and the pairs gathered so far are returned, so the list
        /// can be empty.
        /// </summary>
        public static List<Tuple<IPAddress, IPAddress>> enum_ipv4_addresses()
            {
            var result = new List<Tuple<IPAddress, IPAddress>>();
            try
                {
                var nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var nic in nics)
                    {
                    if (nic.OperationalStatus == OperationalStatus.Up)
                        {
                        var p = nic.GetIPProperties();
                        foreach (var ipInfo in p.UnicastAddresses)
                            {
                            if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                if (ipInfo.IPv4Mask != null)
                                    {
                                    result.Add(new Tuple<IPAddress, IPAddress>(ipInfo.Address, ipInfo.IPv4Mask));
                                    }
                                }
                            }
                        }
                    }
                }
            catch { }
            return result;
            }

        /// <summary>
        /// Builds the BER request that TNC clocks and serial TLV ports answer. The outer element
        /// has tag 0xF0 and holds the integer 17, an empty octet string, five zero integers, three
        /// empty octet strings and a 0xA0 container naming variable ids 10 to 14, plus 22 and 24
        /// when advanced is true. ProcessTNCDiscoMessage maps the same ids back: 10 module serial,
        /// 11 unit name, 12 model, 13 status, 14 pass count, 22 insecure flag and 24 clock serial.
        /// It sends the non-advanced form back when a reply lacks a model.
        /// </summary>
        public static byte[] BuildV3Discovery(bool advanced)
            {
            /* build discovery request packet */
            var pkt = new BerElement(0xF0);
            pkt.AddChild().Set(17, 0x02);
            pkt.AddChild().Set("", 0x04);
            pkt.AddChild().Set(0, 0x02);
            pkt.AddChild().Set(0, 0x02);
            pkt.AddChild().Set(0, 0x02);
            pkt.AddChild().Set(0, 0x02);
            pkt.AddChild().Set(0, 0x02);
            pkt.AddChild().Set("", 0x04);
            pkt.AddChild().Set("", 0x04);
            pkt.AddChild().Set("", 0x04);
            var varBinds = pkt.AddChild(0xA0);
            varBinds.AddPair(10);
            varBinds.AddPair(11);
            varBinds.AddPair(12);
            varBinds.AddPair(13);
            varBinds.AddPair(14);
            if (advanced)
                {
                varBinds.AddPair(22);
                varBinds.AddPair(24);
                }
            // The encoder writes each element yielded by enumerating pkt into the stream in turn,
            // so the returned array is those encodings joined in order.
            MemoryStream s = new MemoryStream();
            BerEncoder enc = new BerEncoder();
            foreach (BerElement e in pkt)
                enc.Encode(s, e);
            return s.ToArray();
            }

        /// <summary>
        /// Builds the 8-byte legacy request. Byte 1 is the command: this class sends 1 for
        /// discovery and Ping, and 3 for detail requests. Bytes 3 to 6 carry characters 1 to 4 of
        /// uniqueId. A null id leaves those bytes zero, which is how FindClocks and QueryClock
        /// build requests that name no particular clock.
        /// </summary>
        public static byte[] BuildLegacyDiscovery(string uniqueId, Byte cmd, bool encrypted)
            {
            Scrambler scramble = new Scrambler();
            Byte[] MessageBuf = new Byte[8];

            for (int i = 0; i < 8; i++)
                MessageBuf[i] = 0;
            MessageBuf[1] = cmd;
            if (uniqueId != null)
                {
                int len = uniqueId.Length;
                byte[] uid = new byte[4];
                if (len > 5) len = 5;
                // Character 0 of the id is not sent. In replies, ProcessLegacyDiscoMessage reads
                // the first id character from byte 2 and the other four from bytes 3 to 6, the
                // same positions filled here. Example: "A1234" puts '1','2','3','4' into bytes 3
                // to 6, while "A12" fills bytes 3 and 4 and leaves 5 and 6 zero. Each char is cast
                // to byte, so only its low 8 bits are sent.
                for (int i = 1; i < 5 && i < uniqueId.Length; i++) uid[i - 1] = (byte)uniqueId[i];
                MessageBuf[3] = uid[0];
                MessageBuf[4] = uid[1];
                MessageBuf[5] = uid[2];
                MessageBuf[6] = uid[3];
                }

            Byte[] OnWireMsg;
            // The scrambled form is keyed with 1, and byte 7 is then set to that same key. This
            // matches ProcessLegacyDiscoMessage, which descrambles a reply with data[7] as the
            // key. Unscrambled requests are returned as the zero-filled buffer itself.
            if (encrypted)
                {
                OnWireMsg = scramble.Scramble(MessageBuf, 1);
                OnWireMsg[7] = 1;
                }
            else
                OnWireMsg = MessageBuf;

            return OnWireMsg;
            }

        /// <summary>
        /// The TFTP-port request is 32 bytes, all zero except byte 1, which is 9. Replies to it are
        /// parsed by ProcessTFTPDiscoMessage.
        /// </summary>
        public static byte[] BuildTFTPDiscovery()
            {
            byte[] pkt = new byte[32];
            for (int i = 0; i < pkt.Length; i++)
                pkt[i] = 0;
            pkt[1] = 9;
            return pkt;
            }

        /**
         * @returns: a list of all the discovered clocks.
         */
        public Task<ClockConnectionInfoList> FindClocks(byte protocolMask, UInt32 timeout, int repeats, Func<ClockConnectionInfo, Boolean> found, CancellationToken ct = default(CancellationToken))
            {
            // With a null target, every round broadcasts on each socket, and every clock serial
            // port that EnumSerialPorts reports is probed.
            return FindClocks(protocolMask, null, timeout, repeats, found, ct);
            }

        /// <summary>
        /// Returns the command-3 legacy request for the two legacy protocols and null for any other
        /// protocol. FindClocks reads null as "no detail can be requested" and clears RequireDetail
        /// on that entry.
        /// </summary>
        public byte[] GetDetailRequest(ClockConnectionInfo info)
            {
            byte[] req = null;
            switch (info.Protocol)
                {
                case PROTOCOL_LEGACY:
                    req = BuildLegacyDiscovery(info.ClockId, 3, false);
                    break;

                case PROTOCOL_LEGACY_ENC:
                    req = BuildLegacyDiscovery(info.ClockId, 3, true);
                    break;
                }
            return req;
            }

        /// <summary>
        /// Chooses the request the same way as GetDetailRequest, but also sends it twice, 100 ms
        /// apart, to contact, blocking the calling thread for that pause. For any other protocol it
        /// clears RequireDetail and returns false without sending; QueryClock uses that false to
        /// end its detail loop.
        /// </summary>
        public Boolean SendDetailRequest(ClockConnectionInfo info, UdpClient u, IPEndPoint contact)
            {
            byte[] req = null;
            switch (info.Protocol)
                {
                case PROTOCOL_LEGACY:
                    req = BuildLegacyDiscovery(info.ClockId, 3, false);
                    break;

                case PROTOCOL_LEGACY_ENC:
                    req = BuildLegacyDiscovery(info.ClockId, 3, true);
                    break;

                default:
                    info.RequireDetail = false;
                    return false;
                }

            u.Send(req, req.Length, contact);
            System.Threading.Thread.Sleep(100);
            u.Send(req, req.Length, contact);
            return true;
            }

        /// <summary>
        /// Travels as the AsyncState of each UDP receive task. EndReceive writes the sender into e
        /// through the ref, so after every completed receive e names the last sender. mask is the
        /// bound interface's netmask (null when unknown), and dest is the address FindClocks last
        /// sent to from that socket.
        /// </summary>
        private class DiscoveryState
            {
            public UdpClient u;
            public IPEndPoint e;
            public IPAddress mask, dest;
            }

        /// <summary>
        /// Completes a BeginReceive started with a DiscoveryState. Any exception, for example from
        /// a socket closed while a receive is pending, becomes null, which ProcessDiscoveryResult
        /// rejects as empty data. Closing a socket therefore ends its pending receive without an
        /// exception escaping the task.
        /// </summary>
        private byte[] DiscoveryEndReceive(IAsyncResult a)
            {
            UdpClient u = ((DiscoveryState)(a.AsyncState)).u;
            try
                {
                return u.EndReceive(a, ref ((DiscoveryState)(a.AsyncState)).e);
                }
            catch (Exception e) { return null; }
            }

        /// <summary>
        /// Re-contacts a clock found earlier and returns its fresh info, or null when no matching
        /// reply arrives or the call is canceled. A TLV entry is probed on the serial port named by
        /// RemoteAddress, and legacy and TNC entries are probed over UDP. Loader, TFTP, BLE and
        /// unknown protocols return the given info unchanged without any traffic.
        /// </summary>
        public Task<ClockConnectionInfo> Ping(ClockConnectionInfo info, UInt32 timeout, CancellationToken ct = default(CancellationToken))
            {
            if (!ct.CanBeCanceled)
                ct = cancel.Token;

            return Task.Factory.StartNew(() =>
            {
                ClockConnectionInfo result = null;
                UdpClient u = null;
                IPEndPoint rep = new IPEndPoint(IPAddress.Any, 0);
                Byte[] rhost = null;

                if (info.Protocol == PROTOCOL_TLV)
                    {
                    Byte[] req = BuildV3Discovery(true);
                    using (SerialProbe prb = new SerialProbe(info.RemoteAddress, info.Protocol))
                        {
                        if (prb.open_or_dispose())
                            {
                            // Blocks this worker until the probe's five one-second attempts end.
                            // Parsing with a null socket means a BER reply that lacks a model
                            // cannot trigger a re-request, so Ping returns null for it.
                            rhost = prb.SendAndWaitForResponse(req, 5, 1000, ct).Result;
                            }
                        }
                    if (ct.IsCancellationRequested)
                        return null;
                    else if (rhost != null && rhost.Length > 0)
                        {
                        return ProcessDiscoveryResult(null, u, rhost, info.Protocol, rep, info.RemoteAddress);
                        }
                    }
                else
                    {
                    byte[] req = null;
                    // i is how many copies of the request to send: two for the legacy forms, one
                    // for TNC. After the matching reply, a single copy ends the wait at once. Two
                    // copies keep the socket receiving for 100 ms more, with further replies
                    // ignored because found is set.
                    Int32 i = 1, count = 0;
                    Boolean found = false;
                    switch (info.Protocol)
                        {
                        case PROTOCOL_LEGACY:
                            req = BuildLegacyDiscovery(info.ClockId, 1, false);
                            i = 2;
                            break;

                        case PROTOCOL_LEGACY_ENC:
                            req = BuildLegacyDiscovery(info.ClockId, 1, true);
                            i = 2;
                            break;

                        case PROTOCOL_TNC:
                            req = BuildV3Discovery(true);
                            break;

                        default:
                            return info;
                        }

                    if (req != null)
                        {
                        IPEndPoint eh;
                        // LocalAddress holds "ip:port" as FindClocks stores it. The part before
                        // ':' binds the new socket to the same local interface on a free port;
                        // without it the socket binds Any. BroadcastOnly replaces only the
                        // destination address and keeps the port from StringToEP.
                        if (info.LocalAddress != null)
                            eh = Helpers.StringToEP(info.LocalAddress.Split(':')[0], 0);
                        else
                            eh = new IPEndPoint(IPAddress.Any, 0);
                        IPEndPoint ep = Helpers.StringToEP(info.RemoteAddress, RCM_PORT);
                        if (info.BroadcastOnly)
                            ep.Address = Helpers.BroadcastAddress;

                        u = new UdpClient(eh);
                        while (count < i)
                            {
                            u.Send(req, req.Length, ep);
                            if (++count < i)
                                System.Threading.Thread.Sleep(100);
                            }

                        // stt.e starts as the bound endpoint and is replaced by each sender, and
                        // that sender is what ProcessDiscoveryResult receives.
                        DiscoveryState stt = new DiscoveryState();
                        stt.u = u;
                        stt.e = eh;
                        stt.mask = null;
                        Stopwatch w = new Stopwatch();

                        w.Reset();
                        w.Start();
                        // Each pass starts one receive and waits for what is left of timeout. A
                        // reply whose ClockId differs from the pinged one is parsed and then
                        // discarded, so replies from other clocks do not end the wait.
                        while (w.ElapsedMilliseconds < timeout)
                            {
                            var t = Task<Byte[]>.Factory.FromAsync(
                                u.BeginReceive,
                                DiscoveryEndReceive,
                                stt);
                            if (t.Wait((Int32)(timeout - w.ElapsedMilliseconds)) && !found)
                                {
                                result = ProcessDiscoveryResult(null, u, t.Result, info.Protocol, stt.e, info.RemoteAddress);
                                if (result != null && result.ClockId == info.ClockId)
                                    {
                                    found = true;
                                    if (count <= 1)
                                        break;
                                    w.Restart();
                                    timeout = 100;
                                    }
                                else
                                    result = null;
                                }
                            }
                        w.Restart();
                        }

                    // The socket is closed whether or not a reply matched; result stays null when
                    // none did.
                    if (u != null)
                        u.Close();

                    return result;
                    }
                return null;
            }, ct);
            }
        public Task<ClockConnectionInfoList> FindClocks(byte protocolMask, string target, UInt32 timeout, int repeats, Func<ClockConnectionInfo, Boolean> found, CancellationToken ct = default(CancellationToken))
            {
            IPAddress targetIP = null;
            string targetPort = null;
            if (target != null)
                {
                if ((targetIP = Helpers.StringToIP(target, false)) == null)
                    {
                    targetPort = target;
                    }

                if (targetIP != null)
                    {
                    if (targetIP.Equals(IPAddress.Broadcast) ||
                        targetIP.Equals(IPAddress.Any))
                        targetIP = null;
                    }
                }


            // Busy is set on the caller's thread, before the worker starts.
            Busy = true;
            if (!ct.CanBeCanceled)
                ct = cancel.Token;

            return Task.Factory.StartNew(() =>
            {
                ClockConnectionInfoList ChosenClocks = new ClockConnectionInfoList();

                // Each request is built once per call and reused for every socket and round.
                Byte[] requestTNC = BuildV3Discovery(true);
                Byte[] requestClkEnc = BuildLegacyDiscovery(null, 1, true);
                Byte[] requestClk = BuildLegacyDiscovery(null, 1, false);
                Byte[] requestTFTP = BuildTFTPDiscovery();
                // The encoded ping packet is copied after 10 zero bytes, so the padded request is
                // its encoded length plus 10. Serial BLE ports receive this padded form.
                byte[] blePingRequest = new ClockConnectionIRIGB.Packet(ClockConnectionIRIGB.Packet.Type.DISCOVERY, 0x08000000, null).Encoded;
                // bt must have a fixed length payload
                byte[] blePingRequestPadded = new byte[blePingRequest.Length + 10];
                for (int i = 0; i < 10; i++)
                    blePingRequestPadded[i] = 0;
                Array.Copy(blePingRequest, 0, blePingRequestPadded, 10, blePingRequest.Length);


                var ifaces = enum_ipv4_addresses();
                var serialPorts = new List<SerialProbe>();
                var clientPorts = new List<SockInfo>();
                var jobs = new List<Task<Byte[]>>();

                // For each interface, one socket on a free port sends requests and hears replies.
                // With the LOADER bit set, a second socket bound to LOADER_PORT only listens. A
                // SockInfo built with true gets listen false, because its constructor stores the
                // negation. Either socket is left out when binding throws, for example when
                // LOADER_PORT is already taken on that address.
                if ((protocolMask & RCM_PROTOCOLS) != 0)
                    {
                    foreach (var iface in ifaces)
                        {
                        var ep = new IPEndPoint(iface.Item1, 0);
                        UdpClient client = null, client2 = null;

                        try
                            {
                            client = new UdpClient(ep);
                            openPorts++;
                            }
                        catch (SocketException e)
                            {
                            client = null;
                            }
                        try
                            {
                            if ((protocolMask & PROTOCOL_LOADER) != 0)
                                {
                                var ep2 = new IPEndPoint(iface.Item1, LOADER_PORT);
                                client2 = new UdpClient(ep2);
                                openPorts++;
                                }
                            }
                        catch (Exception e)
                            {
                            client2 = null;
                            }
                        if (client != null)
                            clientPorts.Add(new SockInfo(client, iface.Item2, true));
                        if (client2 != null)
                            clientPorts.Add(new SockInfo(client2, iface.Item2, false));
                        }
                    // Each socket gets one pending receive in jobs, with its DiscoveryState as
                    // AsyncState; that type later tells UDP results apart from serial ones. e
                    // starts as a copy of the bound endpoint and is overwritten by each sender.
                    foreach (var sock in clientPorts)
                        {
                        var stt = new DiscoveryState();
                        stt.u = sock.client;
                        stt.e = new IPEndPoint(((IPEndPoint)sock.client.Client.LocalEndPoint).Address, ((IPEndPoint)sock.client.Client.LocalEndPoint).Port);
                        stt.mask = sock.mask;
                        sock.state = stt;
                        jobs.Add(Task<Byte[]>.Factory.FromAsync(sock.client.BeginReceive, DiscoveryEndReceive, stt));
                        }
                    }
                // Only two kinds of port are opened: names marked '*' (a clock over USB serial,
                // probed as TLV with the BER request) and names marked '%' (a Bluetooth clock,
                // probed with the padded BLE ping). Entries marked '!' or '#' are never touched.
                // Every name from EnumSerialPorts carries a one-character marker, so portName[0]
                // exists. A probe that fails to open disposes itself and is dropped; each opened
                // one gets a job of five attempts, one second each.
                if ((protocolMask & SERIAL_PROTOCOLS) != 0)
                    {
                    foreach (string portName in EnumSerialPorts())
                        {
                        SerialProbe port = null;
                        if ((portName[0] == '*' && (targetPort == null || portName.Substring(1) == targetPort)))
                            {
                            if ((protocolMask & PROTOCOL_TLV) == 0)
                                continue;
                            port = new SerialProbe(portName.Substring(1), PROTOCOL_TLV);
                            if (port.open_or_dispose())
                                {
                                serialPorts.Add(port);
                                jobs.Add(port.SendAndWaitForResponse(requestTNC, 5, 1000, ct));
                                }
                            }
                        else if ((portName[0] == '%') && (targetPort == null || portName.Substring(1) == targetPort))
                            {
                            if ((protocolMask & PROTOCOL_BLE) == 0)
                                continue;
                            port = new SerialProbe(portName.Substring(1), PROTOCOL_BLE);
                            if (port.open_or_dispose())
                                {
                                serialPorts.Add(port);
                                jobs.Add(port.SendAndWaitForResponse(blePingRequestPadded, 5, 1000, ct));
                                }
                            }
                        }
                    }

                /* retry a total of 'retry' times */

                byte count = 0;
                // The rounds run in a do-while, so the body runs once even when repeats is zero or
                // less, and repeats times when it is positive. For example, repeats 3 gives rounds
                // with count 0, 1 and 2. Setting repeats to 0 inside the loop makes --repeats
                // negative, so no further round starts.
                do
                    {
                    /*
                     * First try direct broadcast if permitted
                     */
                    foreach (var sock in clientPorts)
                        {
                        // Listen-only sockets on LOADER_PORT never send.
                        if (sock.listen)
                            continue;

                        IPAddress dip;
                        // With a target, rounds with an even count send to it and odd rounds
                        // broadcast; without one, every round broadcasts. dest records the choice
                        // so replies can later be classed as targeted.
                        if (targetIP != null && (count & 1) == 0)
                            dip = new IPAddress(targetIP.GetAddressBytes());
                        else
                            dip = Helpers.BroadcastAddress;
                        sock.state.dest = dip;
                        // Requests go out in a fixed order per socket (TNC, scrambled legacy,
                        // plain legacy, then TFTP) with 10 ms gaps, each only when its bit is in
                        // the mask. The LOADER bit sends nothing and only keeps its listening
                        // socket; TLV and BLE requests were already sent by the serial jobs.
                        if ((protocolMask & PROTOCOL_TNC) != 0)
                            {
                            sock.client.Send(requestTNC, requestTNC.Length, dip.ToString(), RCM_PORT);
                            System.Threading.Thread.Sleep(10);
                            }
                        if ((protocolMask & PROTOCOL_LEGACY_ENC) != 0)
                            {
                            sock.client.Send(requestClkEnc, requestClkEnc.Length, dip.ToString(), RCM_PORT);
                            System.Threading.Thread.Sleep(10);
                            }
                        if ((protocolMask & PROTOCOL_LEGACY) != 0)
                            {
                            sock.client.Send(requestClk, requestClk.Length, dip.ToString(), RCM_PORT);
                            System.Threading.Thread.Sleep(10);
                            }
                        if ((protocolMask & PROTOCOL_TFTP) != 0)
                            {
                            sock.client.Send(requestTFTP, requestTFTP.Length, dip.ToString(), TFTP_PORT);
                            }
                        }

                    // needDetail and the stopwatch are fresh each round, so detail requests still
                    // pending when a round ends are not resent in the next one.
                    Stopwatch stw = new Stopwatch();
                    var needDetail = new List<DetailInfo>();

                    stw.Reset();
                    stw.Start();
                    UInt32 AddedTimeout = 0;
                    // A timeout of 0 removes the time limit, so the round then ends only when no
                    // job is left, on cancellation, or when found returns true. AddedTimeout
                    // stretches the round: it becomes timeout once a detail request is queued, and
                    // twice timeout once a UDP detail request is resent by broadcast. The round
                    // can therefore last up to three timeouts.
                    while (jobs.Count > 0 && (timeout == 0 || stw.ElapsedMilliseconds < (timeout + AddedTimeout)))
                        {
                        // An entry with lastRequest -1 is sent on the next pass; afterwards it is
                        // resent whenever more than timeout ms have passed since its last send.
                        // Example with timeout 2000: a request first sent at 300 ms with no detail
                        // by 2301 ms is resent by broadcast, and the round limit grows to 6000 ms.
                        // With timeout 0, any elapsed millisecond qualifies, so requests are
                        // resent on almost every pass.
                        foreach (var dinfo in needDetail)
                            {
                            if (dinfo.lastRequest < 0 || (stw.ElapsedMilliseconds - dinfo.lastRequest) > timeout)
                                {
                                UdpClient cli = dinfo.client as UdpClient;
                                if (cli != null)
                                    {
                                    if (dinfo.lastRequest != -1)
                                        {
                                        /* last request timed out, so try broadcast instead */
                                        dinfo.info.BroadcastOnly = true;
                                        AddedTimeout = timeout * 2;
                                        }
                                    // UDP detail goes to RemoteAddress at RCM_PORT, or to the
                                    // broadcast address once BroadcastOnly is set. Serial detail
                                    // goes through SerialProbe.Send, which also clears that
                                    // probe's receive buffer and framing state.
                                    IPEndPoint ep = Helpers.StringToEP(dinfo.info.RemoteAddress, RCM_PORT);
                                    if (dinfo.info.BroadcastOnly)
                                        ep.Address = Helpers.BroadcastAddress;
                                    cli.Send(dinfo.request, dinfo.request.Length, ep);
                                    }
                                else
                                    {
                                    SerialProbe prb = dinfo.client as SerialProbe;
                                    if (prb != null)
                                        {
                                        prb.Send(dinfo.request);
                                        }
                                    }
                                dinfo.lastRequest = stw.ElapsedMilliseconds;
                                }
                            }
                        // Each wait is capped at 250 ms, so pending detail requests get resent and
                        // cancellation is checked between waits. With a time limit, the wait is
                        // the time left, for example 120 ms when 120 remain. A negative remainder,
                        // which is possible just after the limit passes, also becomes 250.
                        Int32 result;
                        try
                            {
                            if (timeout == 0)
                                result = Task.WaitAny(jobs.ToArray(), 250, ct);
                            else
                                {
                                var t = (Int32)(timeout + AddedTimeout) - (Int32)stw.ElapsedMilliseconds;
                                if (t > 250 || t < 0)
                                    t = 250;
                                result = Task.WaitAny(jobs.ToArray(), t, ct);
                                }
                            }
                        catch (OperationCanceledException e)
                            {
                            break;
                            }

                        if (ct.IsCancellationRequested)
                            {
                            break;
                            }


                        // The completed job's state type decides the protocol hint: UDP replies
                        // are parsed as TNC and serial replies as TLV. Parsers that recognise
                        // another layout (legacy, TFTP, loader or BLE) set their own protocol, so
                        // BLE serial replies still end up as BLE.
                        if (result != -1)
                            {
                            /* assumes a job was completed, and we got the result */
                            Byte protocol = 0xFF;
                            DiscoveryState st = null;
                            SerialProbe sp = null;
                            if (jobs[result].AsyncState is DiscoveryState)
                                {
                                protocol = PROTOCOL_TNC;
                                st = ((DiscoveryState)(jobs[result].AsyncState));
                                }
                            else if (jobs[result].AsyncState is SerialProbe)
                                {
                                protocol = PROTOCOL_TLV;
                                sp = ((SerialProbe)(jobs[result].AsyncState));
                                }

                            ClockConnectionInfo info = null;
                            // A null Result, from a failed receive or a probe that ran out of
                            // attempts, skips parsing; the job is still removed and re-armed
                            // below.
                            if (jobs[result].Result != null)
                                {
                                IPEndPoint ep = st == null ? null : st.e;
                                UdpClient client = st == null ? null : st.u;

                                // epc is a copy because st.e is replaced by the next receive on
                                // the same state. ProcessLegacyDiscoMessage writes the address
                                // carried in the reply into epc, so for legacy replies
                                // RemoteAddress ends up as that address with the sender's port.
                                IPEndPoint epc = ep == null ? null : new IPEndPoint(ep.Address, ep.Port);
                                // targeting is true when this socket's last send in the round went
                                // to the explicit target rather than to broadcast.
                                bool targeting = false;
                                if (st != null)
                                    targeting = (st.dest != null && !st.dest.Equals(Helpers.BroadcastAddress));

                                info = ProcessDiscoveryResult(ChosenClocks, client, jobs[result].Result, protocol, epc, sp == null ? null : sp.PortName);
                                if (info != null)
                                    {
                                    if (st != null)
                                        {
                                        // A sender outside the subnet of the receiving socket is
                                        // handled by how it was reached. If it answered a
                                        // broadcast, LocalNetwork stays true and BroadcastOnly is
                                        // set, so Ping and detail requests later reach it by
                                        // broadcast. If it answered a direct send, LocalNetwork
                                        // becomes false instead.
                                        var onRemoteNetwork = is_on_remote_network(epc, ((IPEndPoint)client.Client.LocalEndPoint).Address, st.mask);
                                        info.LocalNetwork = true;
                                        if (onRemoteNetwork)
                                            {
                                            if (targeting)
                                                info.LocalNetwork = false;
                                            else
                                                info.BroadcastOnly = true;
                                            }
                                        // Both addresses are stored as "ip:port" strings; Ping
                                        // later splits LocalAddress at ':' to bind to the same
                                        // interface.
                                        info.RemoteAddress = epc.ToString();
                                        info.LocalAddress = client.Client.LocalEndPoint.ToString();
                                        }
                                    else if (sp != null)
                                        {
                                        // Serial entries use the port name as RemoteAddress and
                                        // never broadcast.
                                        info.RemoteAddress = sp.PortName;
                                        info.LocalAddress = null;
                                        info.BroadcastOnly = false;
                                        }

                                    // From here on the code works with the entry that AddUnique
                                    // returns, so the detail flags and the found callback see that
                                    // list entry.
                                    info = ChosenClocks.AddUnique(info);
                                    if (info.RequireDetail)
                                        {
                                        Byte[] req = null;
                                        // UDP entries ask for detail with the legacy command-3
                                        // request over the socket that heard them; BLE entries ask
                                        // with a READID packet over their serial probe. Each
                                        // queued request starts with lastRequest -1, so it is sent
                                        // at the top of the next pass, and the round gains timeout
                                        // ms.
                                        if ((info.Protocol & RCM_PROTOCOLS) != 0)
                                            {
                                            req = GetDetailRequest(info);
                                            if (req == null)
                                                { // if detail request could not be produced, do not seek detail
                                                info.RequireDetail = false;
                                                }
                                            else
                                                {
                                                needDetail.Add(new DetailInfo(req, client, info));
                                                AddedTimeout = timeout;
                                                }
                                            }
                                        else if (info.Protocol == PROTOCOL_BLE)
                                            {
                                            req = new ClockConnectionIRIGB.Packet(ClockConnectionIRIGB.Packet.Type.READID, 0x08000000, null).Encoded;
                                            needDetail.Add(new DetailInfo(req, sp, info));
                                            AddedTimeout = timeout;
                                            }
                                        }
                                    // Once an entry no longer needs detail, any queued requests
                                    // for it are dropped. If found accepts it, the job is removed
                                    // without being re-armed, repeats is zeroed so the do-while
                                    // stops, and break leaves the wait loop at once.
                                    if (!info.RequireDetail)
                                        {
                                        needDetail.RemoveAll(x => x.info.Equals(info));
                                        if (found != null && found(info))
                                            {
                                            jobs.RemoveAt(result);
                                            repeats = 0; // divert retry
                                            break;
                                            }
                                        }
                                    }
                                }
                            // The finished job is replaced with a new receive on the same socket
                            // or port, so each source keeps listening for the rest of the search.
                            // A serial probe is re-armed without sending: one attempt of up to 5
                            // s.
                            jobs.RemoveAt(result);
                            if (st != null)
                                jobs.Add(Task<Byte[]>.Factory.FromAsync(st.u.BeginReceive, DiscoveryEndReceive, st));
                            else if (sp != null)
                                jobs.Add(sp.SendAndWaitForResponse(null, 1, 5000, ct));
                            }
                        /* else timed out */
                        }
                    // The round count kept here drives the even/odd choice between target and
                    // broadcast.
                    count++;
                    } while (--repeats > 0 && !ct.IsCancellationRequested);

                // Disposing a probe sets its giveup event, so its pending wait returns null.
                // Closing a socket ends its pending receive through DiscoveryEndReceive. openPorts
                // drops by one for each socket that was bound.
                Console.WriteLine("Finished looking");
                foreach (var p in serialPorts)
                    p.Dispose();
                foreach (var c in clientPorts)
                    {
                    c.client.Close();
                    openPorts--;
                    }
                Busy = false;
                return ChosenClocks;
            }, ct);
            }

        /// <summary>
        /// Maps a found clock's single protocol bit to the connection class that talks to it: TLV
        /// and TNC share one class, the legacy, loader and TFTP protocols share another, and BLE
        /// uses a third. Anything else, including a combined mask, gives null.
        /// </summary>
        public ClockConnection GetClockConnection(ClockConnectionInfo info)
            {
            switch (info.Protocol)
                {
                case PROTOCOL_TLV:
                case PROTOCOL_TNC:
                    return new ClockConnectionTNC(info);
                case PROTOCOL_LEGACY:
                case PROTOCOL_LEGACY_ENC:
                case PROTOCOL_LOADER:
                case PROTOCOL_TFTP:
                    return new ClockConnectionRCM(info);
                case PROTOCOL_BLE:
                    return new ClockConnectionIRIGB(info);
                default:
                    return null;
                }
            }

        public Task<ClockConnectionInfo> QueryClock(byte protocolMask, string address, CancellationToken ct = default(CancellationToken))
            {
            // Uses a 30000 ms timeout.
            return QueryClock(protocolMask, address, 30000, ct);
            }

        /// <summary>
        /// Probes one address for one clock. With the TLV bit, address is used as a serial port
        /// name, and a reply there returns at once. Otherwise, or with no serial reply, any RCM bit
        /// makes address an IP endpoint, which gets TNC once, scrambled and plain legacy twice
        /// each, and TFTP once, whichever RCM bits are set. The first parsed UDP reply becomes the
        /// result, and if it needs detail, detail is requested until a reply clears the flag. A
        /// result still needing detail at the end becomes null, as does any result after
        /// cancellation.
        /// </summary>
        public Task<ClockConnectionInfo> QueryClock(byte protocolMask, string address, int timeout, CancellationToken ct = default(CancellationToken))
            {
            if (!ct.CanBeCanceled)
                ct = cancel.Token;

            return Task.Factory.StartNew(() =>
            {
                Byte[] requestTNC = BuildV3Discovery(true);
                Byte[] requestClkEnc = BuildLegacyDiscovery(null, 1, true);
                Byte[] requestClk = BuildLegacyDiscovery(null, 1, false);
                Byte[] requestTFTP = BuildTFTPDiscovery();

                ClockConnectionInfo result = null;
                UdpClient client = null;
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);

                if ((protocolMask & PROTOCOL_TLV) != 0)
                    {
                    Byte[] req = BuildV3Discovery(true);
                    Byte[] rhost = null;
                    using (SerialProbe prb = new SerialProbe(address, PROTOCOL_TLV))
                        {
                        if (prb.open_or_dispose())
                            {
                            rhost = prb.SendAndWaitForResponse(req, 5, 1000, ct).Result;
                            }
                        }
                    if (ct.IsCancellationRequested)
                        return null;
                    else if (rhost != null && rhost.Length > 0)
                        {
                        // Any non-empty serial reply ends the query here, even one that cannot be
                        // parsed and leaves result null, so the UDP probe is then skipped.
                        result = ProcessDiscoveryResult(null, client, rhost, PROTOCOL_TLV, remoteEP, address);
                        return result;
                        }
                    }
                if ((protocolMask & RCM_PROTOCOLS) != 0)
                    {
                    // repeats serves as the counter for the two rounds of legacy sends.
                    Int32 repeats = 1;
                    // stun binds Any on a free port and also seeds stt.e, which each receive
                    // replaces with the sender.
                    IPEndPoint stun = new IPEndPoint(IPAddress.Any, 0);
                    IPEndPoint rep = Helpers.StringToEP(address, RCM_PORT);
                    client = new UdpClient(stun);

                    client.Send(requestTNC, requestTNC.Length, rep.Address.ToString(), RCM_PORT);
                    System.Threading.Thread.Sleep(10);

                    repeats = 0;
                    while (repeats < 2)
                        {
                        client.Send(requestClkEnc, requestClkEnc.Length, rep.Address.ToString(), RCM_PORT);
                        System.Threading.Thread.Sleep(10);
                        client.Send(requestClk, requestClk.Length, rep.Address.ToString(), RCM_PORT);
                        System.Threading.Thread.Sleep(10);
                        repeats++;
                        }

                    client.Send(requestTFTP, requestTFTP.Length, rep.Address.ToString(), TFTP_PORT);
                    System.Threading.Thread.Sleep(10);

                    DiscoveryState stt = new DiscoveryState();
                    stt.u = client;
                    stt.e = stun;
                    stt.mask = null;
                    Stopwatch w = new Stopwatch();

                    w.Reset();
                    w.Start();

                    ClockConnectionInfoList detailed = null;
                    // saveTimeout keeps the caller's limit, because the receive loop shortens
                    // timeout after the first reply. The detail phase restores it but keeps the
                    // same stopwatch, so both phases share one budget counted from when the
                    // stopwatch started.
                    Int32 saveTimeout = timeout;

                    Task<byte[]> t = null;
                    // The first reply that parses becomes result and moves the deadline to 100 ms
                    // after it, so later replies in that window are received but not used.
                    // Example: with timeout 30000 and a reply at 400 ms, this loop ends at about
                    // 500 ms.
                    while (w.ElapsedMilliseconds < timeout && !ct.IsCancellationRequested)
                        {
                        t = Task<Byte[]>.Factory.FromAsync(
                            client.BeginReceive,
                            DiscoveryEndReceive,
                            stt);
                        try
                            {
                            if (t.Wait((Int32)(timeout - w.ElapsedMilliseconds), ct))
                                {
                                if (result == null)
                                    {
                                    // Parsing with no list means a legacy status reply (command 3)
                                    // yields null here, so only a full reply can become the
                                    // result.
                                    result = ProcessDiscoveryResult(null, client, t.Result, PROTOCOL_TNC, stt.e, null);
                                    if (result != null)
                                        {
                                        result.RemoteAddress = stt.e.ToString();
                                        result.LocalNetwork = is_on_local_network(stt.e.Address);
                                        timeout = (Int32)w.ElapsedMilliseconds + 100;
                                        }
                                    }
                                }
                            }
                        catch (OperationCanceledException e)
                            {
                            break;
                            }
                        }
                    if (ct.IsCancellationRequested)
                        result = null;

                    if (result != null)
                        {   // request further detail
                        if (result.RequireDetail)
                            {
                            if (SendDetailRequest(result, client, rep))
                                {
                                // The list holds only result, so ProcessLegacyDiscoMessage finds
                                // it through CompareTo and updates it in place. That is why the
                                // parse below ignores its return value and reads
                                // result.RequireDetail instead.
                                detailed = new ClockConnectionInfoList();
                                detailed.Add(result);
                                timeout = saveTimeout;
                                while (w.ElapsedMilliseconds < timeout && !ct.IsCancellationRequested)
                                    {
                                    // A receive still pending from an earlier wait, including the
                                    // last one of the first loop, is reused; a new one starts only
                                    // after the previous one has completed.
                                    if (t.IsCompleted)
                                        {
                                        t = Task<Byte[]>.Factory.FromAsync(
                                        client.BeginReceive,
                                        DiscoveryEndReceive,
                                        stt);
                                        }
                                    try
                                        {
                                        if (t.Wait((Int32)(timeout - w.ElapsedMilliseconds), ct))
                                            {
                                            ProcessDiscoveryResult(detailed, client, t.Result, result.Protocol, stt.e, null);
                                            // While detail is still missing, every reply triggers
                                            // another pair of detail requests. Once the flag
                                            // clears, or the protocol has no detail request, the
                                            // deadline moves to 100 ms after now.
                                            if (!result.RequireDetail || !SendDetailRequest(result, client, rep))
                                                {
                                                timeout = (Int32)w.ElapsedMilliseconds + 100;
                                                }
                                            }
                                        }
                                    catch (OperationCanceledException e)
                                        {
                                        break;
                                        }
                                    }
                                }
                            }
                        }
                    }


                // Closing the socket ends any receive still pending, through DiscoveryEndReceive
                // returning null.
                if (client != null)
                    {
                    client.Close();
                    }

                if (ct.IsCancellationRequested)
                    return null;

                if (result != null)
                    if (result.RequireDetail)
                        result = null;

                return result;
            }, ct);
            }

        /// <summary>
        /// Per-socket bookkeeping for FindClocks. listen stores the negation of the constructor
        /// argument, so passing true makes a sending socket. state is filled in before the first
        /// round, because the send loop writes sock.state.dest.
        /// </summary>
        private class SockInfo
            {
            public UdpClient client;
            public IPAddress mask;
            public DiscoveryState state;
            public Boolean listen;
            public SockInfo(UdpClient c, IPAddress m, Boolean l)
                {
                client = c;
                mask = m;
                listen = !l;
                state = null;
                }
            }
        /// <summary>
        /// A detail request in FindClocks that is waiting for its answer. client holds either a
        /// UdpClient or a SerialProbe, which FindClocks tells apart with as. lastRequest is the
        /// stopwatch time of the last send, and -1 until the first one.
        /// </summary>
        private class DetailInfo
            {
            public Byte[] request;
            public Object client;
            public ClockConnectionInfo info;
            public long lastRequest;
            public DetailInfo(byte[] request, UdpClient client, ClockConnectionInfo info)
                {
                lastRequest = -1;
                this.request = request;
                this.client = client;
                this.info = info;
                }
            public DetailInfo(byte[] request, SerialProbe client, ClockConnectionInfo info)
                {
                lastRequest = -1;
                this.request = request;
                this.client = client;
                this.info = info;
                }
            }

        /// <summary>
        /// Owns one serial port at 115200 baud, 8 data bits, no parity and one stop bit, and turns
        /// its bytes into whole messages. The DataReceived handler is chosen at construction: BLE
        /// ports use the packet parser, and all others use the BER framer. Both handlers append to
        /// rs and set evt when a message is complete. SendAndWaitForResponse waits on evt and
        /// returns rs, and Dispose sets giveup so a waiter stops early.
        /// </summary>
        private class SerialProbe : IDisposable
            {
            private SerialPort port;
            private Boolean disposed;
            /// <summary>
            /// Framer state: 0 waits for the 0xF0 tag, 1 reads the first length byte, 2 reads the
            /// remaining long-form length bytes, 3 counts body bytes down in length, and 4 marks a
            /// complete message. lengthLength counts the long-form length bytes still to read.
            /// </summary>
            private byte state;
            private int length;
            private int lengthLength;
            private MemoryStream rs = new MemoryStream();
            private ClockConnectionIRIGB.Packet parser = new ClockConnectionIRIGB.Packet();
            private ManualResetEvent evt = new ManualResetEvent(false);
            private ManualResetEvent giveup = new ManualResetEvent(false);

            public SerialProbe(string portName, uint protocol)
                {
                port = new SerialPort();
                port.BaudRate = 115200;
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Parity = Parity.None;
                port.PortName = portName;
                if (protocol == PROTOCOL_BLE)
                    port.DataReceived += data_serial_bt;
                else
                    port.DataReceived += data_serial_v3;
                }

            public void Dispose()
                {
                Dispose(true);
                GC.SuppressFinalize(this);
                }

            /// <summary>
            /// giveup is set before the port closes, so a pending SendAndWaitForResponse wakes
            /// first; if Close throws, the port is disposed instead. The disposed flag makes repeat
            /// calls return at once. This matters because open_or_dispose may already have disposed
            /// a probe that a using block then disposes again.
            /// </summary>
            protected virtual void Dispose(bool disposing)
                {
                if (disposed)
                    return;
                if (disposing)
                    {
                    giveup.Set();
                    try
                        {
                        port.Close();
                        }
                    catch (Exception)
                        {
                        port.Dispose();
                        }
                    evt.Dispose();
                    }
                disposed = true;
                }

            /// <summary>
            /// When the port will not open, the probe disposes itself and returns false, so callers
            /// must drop it: FindClocks skips it, and Ping and QueryClock get no reply.
            /// </summary>
            public Boolean open_or_dispose()
                {
                try
                    {
                    port.Open();
                    }
                catch (Exception)
                    {
                    Dispose();
                    return false;
                    }
                return true;
                }

            /* collects one BER framed message (tag 0xF0) from the port */
            private void data_serial_v3(object sender, SerialDataReceivedEventArgs e)
                {
                // Frames BER messages. Example: for bytes F0 03 02 01 05, the F0 moves state 0 to
                // 1, the 03 sets a short length of 3, and the body bytes count length down 2, 1,
                // 0; all five bytes are stored and evt is set. A long-form length such as 82 01 2C
                // reads two more bytes, giving 0x012C = 300 body bytes. Bytes before F0 are
                // dropped, because nothing is stored in state 0. Only Send empties rs, so a later
                // message is appended after earlier ones.
                SerialPort sp = (SerialPort)sender;
                int available = sp.BytesToRead;
                if (available <= 0)
                    return;

                byte[] buf = new byte[available];
                sp.Read(buf, 0, available);
                foreach (byte b in buf)
                    {
                    switch (state)
                        {
                        case 0:     // waiting for the start tag
                            if (b == 0xF0)
                                state = 1;
                            break;
                        case 1:     // length, short or long form
                            if ((b & 0x7F) == 0)
                                {
                                length = 0;
                                state = 3;
                                }
                            else if ((b & 0x80) != 0)
                                {
                                lengthLength = b & 0x7F;
                                length = 0;
                                state = 2;
                                }
                            else
                                {
                                length = b & 0x7F;
                                state = 3;
                                }
                            break;
                        case 2:     // long form length bytes
                            length = (length << 8) | b;
                            if (--lengthLength == 0)
                                state = 3;
                            break;
                        case 3:     // message body
                            if (--length == 0)
                                state = 4;
                            break;
                        }
                    if (state > 0)
                        rs.WriteByte(b);
                    if (state == 4)
                        {
                        evt.Set();
                        state = 0;
                        }
                    }
                }

            /// <summary>
            /// Frames BLE packets through parser.ParseChar, which returns -1 to throw away what was
            /// gathered, 0 to keep the byte, and 1 to keep it and mark a complete packet. Both
            /// Console lines write to standard output on each call.
            /// </summary>
            private void data_serial_bt(object sender, SerialDataReceivedEventArgs e)
                {
                SerialPort sp = (SerialPort)sender;
                int available = sp.BytesToRead;
                Console.WriteLine("Discovery data rxd {0}", available);
                if (available <= 0)
                    return;

                byte[] buf = new byte[available];
                sp.Read(buf, 0, available);
                foreach (byte b in buf)
                    {
                    switch (parser.ParseChar(b))
                        {
                        case -1:
                            rs.SetLength(0);
                            break;
                        case 0:
                            rs.WriteByte(b);
                            break;
                        case 1:
                            rs.WriteByte(b);
                            Console.WriteLine("Have Message!");
                            evt.Set();
                            break;
                        }
                    }
                }

            /// <summary>
            /// Resets both framers and empties rs before writing, so the bytes gathered afterwards
            /// belong to the reply to this request. A failed write returns false.
            /// </summary>
            public Boolean Send(byte[] request)
                {
                state = 0;
                length = 0;
                lengthLength = 0;
                rs = new MemoryStream();
                parser.reset();
                try
                    {
                    port.Write(request, 0, request.Length);
                    }
                catch (Exception)
                    {
                    return false;
                    }
                return true;
                }

            public string PortName
                {
                get { return port.PortName; }
                }

            /// <summary>
            /// evt is reset on the calling thread, before the task starts, and not between
            /// attempts. Each attempt resends request unless it is null, then waits up to timeout
            /// for evt, the token or giveup. Only evt (index 0) counts as a reply, and it returns a
            /// copy of rs. With retries 5 and timeout 1000, the task runs for about five seconds at
            /// most. Once giveup is set it stays set, so the remaining attempts end at once and
            /// null is returned. The task's state is this probe, which FindClocks reads back
            /// through AsyncState.
            /// </summary>
            public Task<byte[]> SendAndWaitForResponse(byte[] request, int retries, int timeout, CancellationToken ct)
                {
                evt.Reset();
                var job = new Task<byte[]>(x =>
                {
                    WaitHandle[] handles = new WaitHandle[] { evt, ct.WaitHandle, giveup };
                    for (int attempt = 0; attempt < retries; attempt++)
                        {
                        if (request != null)
                            Send(request);

                        Boolean received;
                        try
                            {
                            received = WaitHandle.WaitAny(handles, timeout) == 0;
                            }
                        catch (Exception)
                            {
                            break;
                            }
                        if (ct.IsCancellationRequested)
                            break;
                        if (received)
                            return rs.ToArray();
                        }
                    return null;
                }, this, ct);
                job.Start();
                return job;
                }
            }


        /// <summary>
        /// Polls EnumSerialPorts every 500 ms. It returns true once port appears with the '*' or
        /// '%' clock marker, and false on cancellation or after timeout ms; a timeout of 0 waits
        /// until cancellation.
        /// </summary>
        public static Task<Boolean> AwaitSerialPort(string port, int timeout, CancellationToken ct)
            {
            return
            Task<Boolean>.Factory.StartNew(x =>
            {
                Stopwatch s = new Stopwatch();
                s.Reset(); s.Start();
                while (!ct.IsCancellationRequested && (timeout == 0 || s.ElapsedMilliseconds < timeout))
                    {
                    var s1 = EnumSerialPorts();
                    if (s1.Contains("*" + port) || s1.Contains('%' + port))
                        return true;
                    System.Threading.Thread.Sleep(500);
                    }
                return false;
            }, ct);
            }

        /**
         * Returns a list of COM ports available on the current machine.
         *
         * @returns: all available COM port names, each prefixed with a type marker.
         */
        public static List<string> EnumSerialPorts()
            {
            // Lists the devices of one WMI PnP class, prefixing each name with a marker: '%' for a
            // clock on Bluetooth, '*' for a clock on USB, and the markers described below for the
            // rest. The port name is the text after the last '(' in the device Name, so "Serial
            // Device (COM7)" yields "COM7". An entity with no such Name still gets its marker,
            // followed by nothing.
            var s = new List<string>();

            try { // Mono has no WMI (the searcher throws NotImplementedException): no ports are listed there
            using (ManagementObjectSearcher moSearch = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\""))
                {
                EnumerationOptions options = new EnumerationOptions();
                options.ReturnImmediately = false;
                options.EnumerateDeep = false;
                moSearch.Options = options;
                ManagementObjectCollection moCollection = moSearch.Get();
                foreach (ManagementBaseObject mo in moCollection)
                    {
                    bool isClock = false;
                    // Non-clock USB ports get the '!' marker and everything else '#'.
                    bool isUsb = false;
                    bool isBluetooth = false;
                    string portNm = null;
                    foreach (PropertyData pr in mo.Properties)
                        {
                        if (pr.Value != null)
                            {
                            if (pr.Name == "PNPDeviceID")
                                {
                                // Only the first 22 characters of the device ID are compared with
                                // the USB clock prefixes. An ID shorter than that throws in
                                // Substring, the empty catch absorbs the exception, and the later
                                // USB check for that ID is skipped. Bluetooth clocks match on a
                                // BTHENUM prefix plus a fixed substring.
                                try
                                    {
                                    if (pr.Value.ToString().StartsWith("BTHENUM\\") && pr.Value.ToString().Contains("VID&00010047_PID&F000"))
                                        {
                                        isClock = true;
                                        isBluetooth = true;
                                        }
                                    else if (pr.Value.ToString().Substring(0, 22) == @"USB\VID_0483&PID_5740\")
                                        isClock = true;
                                    else if (pr.Value.ToString().Substring(0, 22) == @"USB\VID_28D7&PID_0001\")
                                        isClock = true;
                                    if (pr.Value.ToString().Substring(0, 4) == @"USB\")
                                        isUsb = true;
                                    }
                                catch (Exception e) { }
                                }
                            else if (pr.Name == "Name" & pr.Value.ToString().Contains('('))
                                {
                                var portarr = pr.Value.ToString().Split('(');
                                portNm = portarr.Last().Trim('(', ')');
                                }
                            }
                        }
                    if (isClock && portNm != null)
                        {
                        if (isBluetooth)
                            s.Add('%' + portNm);
                        else
                            s.Add('*' + portNm);
                        }
                    else if (isUsb)
                        s.Add('!' + portNm);
                    else
                        s.Add('#' + portNm);
                    }
                }
            } catch (NotImplementedException) { }

            return s;
            }

        /**
         * Process the response from a device, and turns it into a ClockConnectionInfo class containing
         * identifiers for that device.
         *
         * @param client: the network socket (or null)
         * @param data: the discovery response data
         * @param ep: the endpoint of the device
         * @param portName: the name of the serial port (or null)
         * @returns: a new'ed [and populated] class instance or null, if parsing the command failed.
         */
        public static ClockConnectionInfo ProcessDiscoveryResult(ClockConnectionInfoList res, UdpClient client, byte[] data, byte protocol, IPEndPoint ip, String portName)
            {
            // Picks a parser by the first byte and by which parser accepts the data. A first byte
            // of 0xA5 with no socket goes to the BLE parser. A first byte of 0xF0 goes to the BER
            // parser, and a true answer from it ends the search even with null info. Otherwise the
            // legacy, TFTP and loader parsers are tried in that order. TFTP needs at least 8 bytes
            // and loader exactly 7, so a 7-byte reply with the shared prefix reaches the loader
            // parser.
            ClockConnectionInfo info = null;

            if (data == null || data.Length == 0)
                return null;

            /* check: BLE DISCO */
            if (client == null && data[0] == 0xA5)
                {
                if ((info = ProcessBTDiscoMessage(res, portName, data)) != null)
                    return info;
                }

            if (data[0] == 0xF0) // TLV v2 or v3
                {
                if (ProcessTNCDiscoMessage(client, ip, data, protocol, out info))
                    {
                    // True with null info means the reply was read but lacked a model; the parser
                    // may already have sent a shorter request back, and no other layout is tried.
                    if (info == null)
                        return null;
                    else
                        return info;
                    }
                }
            if ((info = ProcessLegacyDiscoMessage(res, data, ip)) != null)
                return info;

            if ((info = ProcessTFTPDiscoMessage(data)) != null)
                return info;

            if ((info = ProcessLoaderDiscoMessage(data)) != null)
                return info;

            return info;
            }

        /// <summary>
        /// Accepts exactly 7 bytes starting 00 1D 7F. The first six bytes become both ClockId (as
        /// chars) and Name (as colon-separated hex, e.g. 00:1D:7F:01:12:34). Bytes 4 and 5 form the
        /// serial big-endian, so 0x12, 0x34 gives "4660". The label's bracket always shows 0 here.
        /// </summary>
        public static ClockConnectionInfo ProcessLoaderDiscoMessage(Byte[] data)
            {
            if (data.Length == 7 &&
                data[0] == 0 &&
                data[1] == 0x1D &&
                data[2] == 0x7F)
                {
                byte[] a = new byte[6];
                char[] b = new char[6];
                System.Array.Copy(data, a, 6);
                System.Array.Copy(data, b, 6);
                UInt32 serial = (UInt32)data[4] << 8 | (UInt32)data[5];
                ClockConnectionInfo z = new ClockConnectionInfo(PROTOCOL_LOADER, new String(b));
                z.Name = BitConverter.ToString(a).Replace('-', ':');
                z.ModuleSerial = String.Format("{0}", serial);
                if (data[3] == LOADER_TYPE_TCG)
                    {
                    z.Model = String.Format("TCG-Recovery [{0}]", 0);
                    }
                else
                    {
                    z.Model = String.Format("TTM-Recovery [{0}]", 0);
                    z.ClockSerial = z.ModuleSerial;
                    }
                z.Insecure = true;
                return z;
                }
            return null;
            }

        /// <summary>
        /// Accepts at least 8 bytes starting 00 1D 7F and builds the label "TCG-Recovery [...]" or
        /// "TTM-Recovery [...]". Example: data[3]=0, data[6]=6, data[7]=5, bytes 8..9 = 01 02 and
        /// bytes 10..12 = 'E', F1, 02 give "TCG-Recovery [5,258,F1.02]". Without bytes 8 and 9 the
        /// boot serial is 1. An addr of 224 or above, including the default 0xF0 used when byte 6
        /// is not 6, leaves the address out.
        /// </summary>
        public static ClockConnectionInfo ProcessTFTPDiscoMessage(Byte[] data)
            {
            ClockConnectionInfo z = null;
            if (data.Length >= 8 &&
                data[0] == 0 &&
                data[1] == 0x1D &&
                data[2] == 0x7F)
                {
                string fpga = null;
                byte[] a = new byte[6];
                char[] b = new char[6];
                System.Array.Copy(data, a, 6);
                System.Array.Copy(data, b, 6);
                UInt32 serial = ((UInt32)data[4] << 8 | (UInt32)data[5]);
                z = new ClockConnectionInfo(PROTOCOL_TFTP, new String(b));
                z.Name = BitConverter.ToString(a).Replace('-', ':');

                ushort BootSerial = 1;
                if (data.Length > 9)
                    BootSerial = (ushort)((UInt32)data[8] << 8 | (UInt32)data[9]);
                if (data.Length > 12)
                    {
                    var type = data[10];
                    var v_major = data[11];
                    var v_minor = data[12];
                    // A major byte whose high nibble is F, other than FF itself, prints as a hex
                    // major and a two-digit decimal minor. Otherwise, type 'E' or 'D' gives a
                    // placeholder, and any other type leaves fpga out.
                    if (v_major != 0xFF && (v_major & 0xF0) == 0xF0)
                        fpga = String.Format("{0:X2}.{1:D2}", v_major, v_minor);
                    else if (type == (byte)'E')
                        fpga = "E.unknown";
                    else if (type == (byte)'D')
                        fpga = "D.unknown";
                    }
                var mdl = data[3] == LOADER_TYPE_TCG ? "TCG" : "TTM";
                byte addr = 0xF0;
                if (data[6] == 0x06)
                    {
                    addr = data[7];
                    }
                var sb = new StringBuilder();
                sb.AppendFormat("{0}-Recovery [", mdl); // recovery mode flag
                if (addr < 224)
                    sb.AppendFormat("{0},{1}", addr, BootSerial);
                else
                    sb.AppendFormat("{0}", BootSerial);
                if (fpga != null)
                    {
                    sb.AppendFormat(",{0}", fpga);
                    }
                sb.AppendFormat("]");
                z.Model = sb.ToString();

                z.ModuleSerial = String.Format("{0}", serial);
                if (data[3] != LOADER_TYPE_TCG)
                    {
                    z.ClockSerial = z.ModuleSerial;
                    }
                z.Insecure = true;
                }
            return z;
            }

        /// <summary>
        /// Parses a legacy reply, plain or scrambled. The clock id is byte 2 followed by bytes 3 to
        /// 6, the same positions BuildLegacyDiscovery fills from characters 1 to 4. Command-3
        /// replies carry status and only update an entry already in res. Command-1 replies carry
        /// configuration and update or create an entry. The address found in the reply is written
        /// into ep, so the caller's endpoint changes.
        /// </summary>
        public static ClockConnectionInfo ProcessLegacyDiscoMessage(ClockConnectionInfoList res, byte[] data, IPEndPoint ep)
            {
            byte protocol = 0xFF;
            UInt32 idOffset = 0;


            if (data.Length < 8)
                return null;

            // The first pass tests the plain layout. If that fails, the buffer is descrambled with
            // data[7] as key and tested again. So idOffset ends up 7 for plain and 8 for scrambled, and
            // stays 0 if neither matches.
            for (int c = 0; c < 2; c++)
                {
                if (data[0] == 1 && (data[1] == 1 || data[1] == 3))
                    {
                    switch (c)
                        {
                        case 0:
                            protocol = PROTOCOL_LEGACY;
                            idOffset = 7;
                            break;
                        case 1:
                            protocol = PROTOCOL_LEGACY_ENC;
                            idOffset = 8;
                            break;
                        }
                    break;
                    }
                Scrambler scramble = new Scrambler();
                data = scramble.DeScramble(data, data[7]);
                }

            if (idOffset == 0)
                return null;
            UInt32 uniqueId = 0;
            // The four unique-id bytes sit at idOffset+13. For plain that is offsets 20..23 and for
            // scrambled 21..24, so the buffer must be longer than idOffset+17 to hold them.
            if (data.Length <= idOffset + 17)
                return null;
            idOffset += 13;
            // The bytes at the offset go in from the low end, so the first of them becomes the
            // first octet: 192, 168, 1, 20 build 0x1401A8C0, which IPAddress reads as
            // 192.168.1.20.
            for (Int32 j = 0; j < 4; j++)
                uniqueId = (uniqueId >> 8) | ((UInt32)data[j + (Int32)idOffset] << 24);
            char[] c2 = new char[5];
            Array.Copy(data, 3, c2, 1, 4);
            c2[0] = (char)data[2];
            String s = new String(c2);
            ClockConnectionInfo cmp = new ClockConnectionInfo(protocol, s);
            cmp.RemoteAddress = new IPAddress(uniqueId).ToString();

            ClockConnectionInfo p = null;
            if (res != null)
                p = res.Find(x => x.CompareTo(cmp) == 0);

            ep.Address = new IPAddress(uniqueId);

            // decode it!
            var trans = new RCMTranslator(protocol == PROTOCOL_LEGACY);
            // Status replies with no list, or with no matching entry, fall through to the final
            // null.
            if (data[1] == 3)
                {
                var sys = trans.binary_to_status(data);
                if (res != null && sys != null && p != null)
                    {
                    p.Status = sys["system.status"].String;
                    p.RequireDetail = false;
                    return p;
                    }
                }
            else
                {
                var cfg = trans.binary_to_config(data);
                if (cfg == null)
                    {
                    return null;
                    }
                // With no existing entry, a new one is made and named by the unique_id bytes read
                // as characters. ClockSerial comes from the system serial when is_ttm is set, and
                // from the host serial otherwise.
                var raw = cfg["rcm.system.unique_id"].ByteArray;
                var l = new List<Char>();
                for (int j = 0; j < raw.Length; j++)
                    l.Add((Char)raw[j]);
                if (p == null)
                    p = new ClockConnectionInfo(protocol, new String(l.ToArray()));
                p.Model = cfg["snmp.sysDescr"].String;
                p.Name = cfg["system.unitname"].String;
                p.ModuleSerial = cfg["system.serial_number"].String;
                if (cfg["system.is_ttm"].Bool)
                    p.ClockSerial = cfg["system.serial_number"].String;
                else
                    p.ClockSerial = cfg["host.serial_number"].String;
                p.Insecure = true;
                return p;
                }

            return null;
            }

        /// <summary>
        /// Handles packets from the BLE serial port. A DISCOVERY payload holds a NUL-terminated
        /// string, then the hardware and firmware versions as two big-endian bytes each; firmware
        /// bytes 01 02 show as "1.2". It marks the entry RequireDetail, so FindClocks sends READID.
        /// A READID reply of at least 16 bytes fills both serials from its first four bytes, read
        /// big-endian, and clears the flag. A READID for an unknown port, any other packet type, or
        /// a null payload gives null.
        /// </summary>
        public static ClockConnectionInfo ProcessBTDiscoMessage(ClockConnectionInfoList res, String portName, byte[] data)
            {
            var pkt = new ClockConnectionIRIGB.Packet(data);
            ClockConnectionInfo cmp = new ClockConnectionInfo(PROTOCOL_BLE, portName);

            ClockConnectionInfo p = null;
            if (res != null)
                p = res.Find(x => x.CompareTo(cmp) == 0);

            if (pkt.payload == null)
                return null;

            switch (pkt.type)
                {
                case ClockConnectionIRIGB.Packet.Type.DISCOVERY:
                    {
                    var offset = 0;
                    var dev = "";
                    for (offset = 0; offset < pkt.payload.Length && pkt.payload[offset] != 0; offset++) ;
                    dev = new String(Encoding.UTF8.GetChars(pkt.payload, 0, offset));
                    offset++;
                    // The string's terminator is skipped, and four version bytes must follow it.
                    if (pkt.payload.Length < offset + 4)
                        return null;
                    UInt16 HW = pkt.payload[offset++]; HW = (UInt16)((HW << 8) | pkt.payload[offset++]);
                    UInt16 FW = pkt.payload[offset++]; FW = (UInt16)((FW << 8) | pkt.payload[offset++]);
                    if (p == null)
                        p = new ClockConnectionInfo(PROTOCOL_BLE, portName);
                    p.Model = String.Format("IRIG-B Tester [{0}.{1}, {2}.{3}]", FW >> 8, FW & 0xFF, HW >> 8, HW & 0xFF);
                    p.Name = null;
                    p.RequireDetail = true;
                    p.Insecure = true;
                    break;
                    }
                case ClockConnectionIRIGB.Packet.Type.READID:
                    if (p != null && pkt.payload.Length >= 16)
                        {
                        UInt32 serial = 0;
                        var id = new byte[12];
                        Array.Copy(pkt.payload, 4, id, 0, 12);
                        for (int i = 0; i < 4; i++)
                            serial = (serial << 8) | pkt.payload[i];

                        p.ClockSerial = String.Format("{0}", serial);
                        p.ModuleSerial = String.Format("{0}", serial);
                        p.RequireDetail = false;
                        }
                    break;
                default:
                    return null;
                }

            return p;
            }

        /// <summary>
        /// Walks the BER reply element by element and returns false at the first element that does
        /// not fit, letting ProcessDiscoveryResult try other layouts. After the version and engine
        /// id, an octet string means an auth id followed by an integer, while a bare integer means
        /// there is no auth id. A true return needs both the boots and time integers. info is set
        /// only when the bindings held a model; otherwise info stays null, and a socket, when
        /// given, sends the short request back to ep.
        /// </summary>
        public static bool ProcessTNCDiscoMessage(UdpClient client, IPEndPoint ep, byte[] data, byte protocol, out ClockConnectionInfo info)
            {
            BerElement r;
            BerDecoder decode = new BerDecoder();

            info = null;
            MemoryStream s1 = new MemoryStream(data);

            Int32 pduVer = 0;
            String engineId = "", authId = "";
            Int32 SnmpEngineBoots = -1;
            Int32 SnmpEngineTime = -1;

            if ((r = decode.Decode(s1, 0xF0)) == null)
                return false;
            if ((r = decode.Decode(s1, 0x02)) == null || !r.Get(out pduVer))
                return false;
            if ((r = decode.Decode(s1, 0x04)) == null || !r.Get(out engineId))
                return false;
            if ((r = decode.Decode(s1, 0)) == null)
                return false;
            if (r.Tag == 0x04)
                {
                if (!r.Get(out authId))
                    return false;
                if ((r = decode.Decode(s1, 0x02)) == null)
                    return false;
                }
            else if (r.Tag != 0x02)
                return false;
            if ((r = decode.Decode(s1, 0x02)) == null || !r.Get(out SnmpEngineBoots))
                return false;
            if ((r = decode.Decode(s1, 0x02)) == null || !r.Get(out SnmpEngineTime))
                return false;
            if ((r = decode.Decode(s1, 0x02)) == null)
                return false;
            if ((r = decode.Decode(s1, 0x02)) == null)
                return false;
            if ((r = decode.Decode(s1, 0x04)) == null)
                return false;
            if ((r = decode.Decode(s1, 0x04)) == null)
                return false;
            if ((r = decode.Decode(s1, 0x04)) == null)
                return false;
            if ((r = decode.Decode(s1, 0)) == null)
                return false;

            String moduleSerial = null, clockSerial = null, unitName = null, model = null, status = null;
            UInt32 passCount = 2;
            UInt32 insecure = 0;

            // Bindings are read only when this element has tag 0xA9; the elements then alternate
            // id and value until decoding returns null. A value with an unexpected tag is skipped,
            // so the defaults stay: pass count 2 and insecure 0.
            if (r.Tag == 0xA9)
                {
                /* the variable bindings come as alternating id / value elements */
                UInt32 varId = 0;
                Int32 n = 0;
                while ((r = decode.Decode(s1, 0)) != null)
                    {
                    if ((n & 1) == 0)
                        r.Get(out varId);
                    else
                        {
                        switch (varId)
                            {
                            case 10:
                                if (r.Tag == 0x04)
                                    r.Get(out moduleSerial);
                                break;
                            case 11:
                                if (r.Tag == 0x04)
                                    r.Get(out unitName);
                                break;
                            case 12:
                                if (r.Tag == 0x04)
                                    r.Get(out model);
                                break;
                            case 13:
                                if (r.Tag == 0x04)
                                    r.Get(out status);
                                break;
                            case 14:
                                if (r.Tag == 0x02)
                                    r.Get(out passCount);
                                break;
                            case 22:
                                if (r.Tag == 0x02)
                                    r.Get(out insecure);
                                break;
                            case 24:
                                if (r.Tag == 0x04)
                                    r.Get(out clockSerial);
                                break;
                            }
                        }
                    n++;
                    }
                }

            if (SnmpEngineBoots != -1 && SnmpEngineTime != -1)
                {
                if (model != null)
                    {
                    var z = new ClockConnectionInfo(protocol, engineId);
                    // AuthID falls back to the engine id when the reply had no auth id, and
                    // Insecure is true only for the value 1.
                    if (authId.Length > 0)
                        z.AuthID = authId;
                    else
                        z.AuthID = engineId;
                    z.EngineBoots = (UInt32)SnmpEngineBoots;
                    z.EngineTime = SnmpEngineTime;
                    z.ModuleSerial = moduleSerial;
                    z.ClockSerial = clockSerial;
                    z.Name = unitName;
                    z.Model = model;
                    z.PassCount = passCount;
                    z.Status = status;
                    z.Insecure = insecure == 1;
                    z.RequireDetail = false;
                    info = z;
                    }
                else if (client != null)
                    {
                    byte[] req = BuildV3Discovery(false);
                    client.Send(req, req.Length, ep);
                    }
                return true;
                }
            return false;
            }
        }

    }
