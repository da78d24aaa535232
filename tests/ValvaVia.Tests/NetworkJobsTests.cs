using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ClockStandIn;
using Comms;
using KAV;
using Xunit;

namespace ValvaVia.Tests
{
    /// <summary>
    /// The network jobs, through the program's own classes as the main window and the log-in
    /// dialog join them, against the stand-in clock on 127.0.0.1 (App.config sends broadcasts
    /// there).
    /// </summary>
    [Collection("StandIn")]
    public class NetworkJobsTests
    {
        /// <summary>
        /// Credentials of the clock's read-write account; the password-change test sets the clock
        /// back to these in its finally block.
        /// </summary>
        const string Admin = "admin", AdminPassword = "Password";
        // Every dispatcher stays referenced: under Mono, ~Dispatcher of a collected dispatcher closes
        // its connection, whose thread object has been finalized with it, and that aborts the runtime.
        static readonly List<Dispatcher> Opened = new List<Dispatcher>();
        /// <summary>
        /// The fixture's clock, used to read and change values on the clock's side, so a test can
        /// check what the clock holds rather than what the dispatcher reports.
        /// </summary>
        readonly StandInClock clock;

        public NetworkJobsTests(StandInFixture fixture)
        {
            clock = fixture.Clock;
        }

        /// <summary>
        /// Blocks on QueryClock with an unspecified protocol; timeout is passed straight through.
        /// When nothing answers, the result is null, which NoClockAtAnAddressIsNotFound asserts.
        /// </summary>
        static ClockConnectionInfo Query(string address, int timeout = 5000)
        {
            return new ClockDiscovery().QueryClock((byte)ClockDiscovery.ProtocolMask.Unspecified, address, timeout).Result;
        }

        /// <summary>Configure: ping, then the log-in dialog's request for comms, then the log-in.</summary>
        static Dispatcher LogIn(string user, string password, out Result result)
        {
            var disco = new ClockDiscovery();
            ClockConnectionInfo info = Query("127.0.0.1");
            // The info is updated from the ping's answer before the connection is built from it.
            info.update_login_info(disco.Ping(info, 5000).Result);
            ClockConnection conn = disco.GetClockConnection(info);
            // Metadata must refresh with OK before a Dispatcher is made, so a refresh failure
            // stops the test here rather than at log-in.
            Assert.Equal(Result.OK, conn.RefreshMetadata(CancellationToken.None).Result);
            var dispatcher = new Dispatcher(conn, new ObjectMetadata(), user);
            // Added before Login is tried, so the dispatcher stays referenced even when the log-in
            // is refused.
            Opened.Add(dispatcher);
            // The log-in result goes back to the caller unchecked, so tests can expect
            // AUTH_FAILURE; the same password fills both password arguments.
            result = dispatcher.Login(false, user, password, password).Result;
            return dispatcher;
        }

        static Dispatcher LogInAdmin()
        {
            Result result;
            Dispatcher dispatcher = LogIn(Admin, AdminPassword, out result);
            Assert.Equal(Result.OK, result);
            return dispatcher;
        }

        /// <summary>
        /// Reads every setting into a new KavSet and fails the test unless GetAll returns OK.
        /// </summary>
        static KavSet ReadAll(Dispatcher dispatcher)
        {
            var config = new KavSet();
            Assert.Equal(Result.OK, dispatcher.GetAll(config).Result);
            return config;
        }

        [Fact]
        public void DiscoverAndAddByAddressFindTheClock()
        {
            var found = new ConcurrentBag<ClockConnectionInfo>();
            // Collects each clock that FindClocks reports; the callback returns false every time.
            new ClockDiscovery().FindClocks(31, 250, 2, x => { found.Add(x); return false; }).Wait();
            // The clock is recognised by its engine id and by a model equal to its snmp.sysDescr.
            Assert.Contains(found, x => x.ClockId == StandInClock.EngineId && x.Model == clock.Value("snmp.sysDescr"));

            ClockConnectionInfo info = Query("127.0.0.1");
            Assert.Equal(StandInClock.EngineId, info.ClockId);
            Assert.Equal(clock.Value("system.unitname"), info.Name);
            Assert.Equal("127.0.0.1:9997", info.RemoteAddress);
        }

        [Fact]
        public void LogInReadsAllSettings()
        {
            Dispatcher dispatcher = LogInAdmin();
            try
            {
                // The banner is fetched on its own before the full read.
                KavSet banner = new KavSet("system.login_banner");
                Assert.Equal(Result.OK, dispatcher.Get(banner).Result);
                KavSet config = ReadAll(dispatcher);
                Assert.Equal(clock.Value("system.unitname"), config["system.unitname"].String);
                // 300 is the session timeout the clock reports for the signed-in user.
                Assert.Equal(300, config["user.own.session_timeout"].Int32);
                Assert.Equal(KavElement.AccessType.ReadWrite, config["system.unitname"].Access);
                Assert.Equal(Admin, config["user.own.name"].String);
            }
            finally
            {
                dispatcher.Disassociate(null);
            }
        }

        [Fact]
        public void ACancelledBannerStoreOrReadKeepsTheSession()
        {
            Dispatcher dispatcher = LogInAdmin();
            // Gives the request 500 ms to be sent to the stopped clock, then cancels it. The
            // request must end as CANCELLED, and the dispatcher must still be online once
            // UpdateSessionObjects returns.
            void CancelKeepsTheSession(System.Threading.Tasks.Task<Result> request)
            {
                Thread.Sleep(500);
                dispatcher.Cancel();
                Assert.Equal(Result.CANCELLED, request.Result);
                dispatcher.UpdateSessionObjects(new KavSet()); // answered once the manager has dealt with the cancel
                Assert.True(dispatcher.Online);
            }
            // Stopping the clock leaves both requests unanswered, so they can be cancelled;
            // finally starts it again before disassociating.
            clock.Stop();
            try
            {
                var change = new KavSet();
                change.Set("system.login_banner", "Authorised users only");
                // A store and then a read are each cancelled in turn on the same dispatcher.
                CancelKeepsTheSession(dispatcher.Set(change));
                CancelKeepsTheSession(dispatcher.Get(new KavSet("system.login_banner")));
            }
            finally
            {
                clock.Start();
                dispatcher.Disassociate(null);
            }
        }

        [Fact]
        public void SetValueIsHeldAndReadBack()
        {
            Dispatcher dispatcher = LogInAdmin();
            // The old name is kept so finally can restore it for the other tests.
            string before = clock.Value("system.unitname");
            try
            {
                ReadAll(dispatcher);
                var change = new KavSet();
                change.Set("system.unitname", "Renamed clock");
                Assert.Equal(Result.OK, dispatcher.Set(change).Result);
                // Checked on the clock first, then read back through the dispatcher.
                Assert.Equal("Renamed clock", clock.Value("system.unitname"));

                var read = new KavSet("system.unitname");
                Assert.Equal(Result.OK, dispatcher.Get(read).Result);
                Assert.Equal("Renamed clock", read["system.unitname"].String);
            }
            finally
            {
                clock.SetValue("system.unitname", before);
                dispatcher.Disassociate(null);
            }
        }

        [Fact]
        public void LoginBannerIsWrittenAndRead()
        {
            Dispatcher dispatcher = LogInAdmin();
            try
            {
                var change = new KavSet();
                change.Set("system.login_banner", "Authorised users only");
                Assert.Equal(Result.OK, dispatcher.Set(change).Result);
                KavSet banner = new KavSet("system.login_banner");
                Assert.Equal(Result.OK, dispatcher.Get(banner).Result);
                Assert.Equal("Authorised users only", banner["system.login_banner"].String);
                // Clears the banner again once it has been read back.
                change.Set("system.login_banner", "");
                Assert.Equal(Result.OK, dispatcher.Set(change).Result);
            }
            finally
            {
                dispatcher.Disassociate(null);
            }
        }

        [Fact]
        public void PollSeesTheClockTimeMove()
        {
            Dispatcher dispatcher = LogInAdmin();
            // The owner object ties the subscription to the poll group it later enables.
            var owner = new object();
            var seen = new ConcurrentQueue<DateTime>();
            try
            {
                ReadAll(dispatcher);
                // Subscribes six UTC time fields at FAST rate under the group "Clock"; each update
                // becomes one DateTime. The DateTime has no kind, and subtraction ignores kind, so
                // it compares directly with UtcNow below.
                dispatcher.AddSubscription(owner, "Clock", Subscription.Rate.FAST, (s, e) =>
                    seen.Enqueue(new DateTime(e.values["time.utc.year"].Int32, e.values["time.utc.month"].Int32, e.values["time.utc.day"].Int32,
                        e.values["time.utc.hour"].Int32, e.values["time.utc.minute"].Int32, e.values["time.utc.second"].Int32)),
                    "time.utc.year", "time.utc.month", "time.utc.day", "time.utc.hour", "time.utc.minute", "time.utc.second");
                // Enabled with the same owner and group name that AddSubscription was given.
                dispatcher.EnablePollGroup(owner, "Clock");
                // Waits up to 50 × 100 ms = 5 s for two different times, that is, for the polled
                // second to change at least once.
                for (int i = 0; i < 50 && seen.Distinct().Count() < 2; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(seen.Distinct().Count() >= 2, "the polled time did not move");
                // The latest polled time must be within 5 seconds of the local UTC time.
                Assert.True(Math.Abs((seen.Last() - DateTime.UtcNow).TotalSeconds) < 5);
            }
            finally
            {
                dispatcher.Disassociate(null);
            }
        }

        [Fact]
        public void RebootRaisesTheBootCount()
        {
            var disco = new ClockDiscovery();
            // The boot count comes from a fresh query and ping before logging in.
            uint before = disco.Ping(Query("127.0.0.1"), 5000).Result.EngineBoots;
            Dispatcher dispatcher = LogInAdmin();
            try
            {
                ReadAll(dispatcher);
                var transact = new KavSet();
                transact.Set("system.restart", (byte)255);
                // The restart value is stored through a single Set.
                Assert.Equal(Result.OK, dispatcher.Set(transact).Result);
            }
            finally
            {
                dispatcher.Disassociate(null);
            }
            // After disassociating, a new query and ping must report exactly one more boot.
            Assert.Equal(before + 1, disco.Ping(Query("127.0.0.1"), 5000).Result.EngineBoots);
        }

        [Fact]
        public void PasswordChangeLetsTheNewPasswordInAndRefusesTheOld()
        {
            Dispatcher dispatcher = LogInAdmin();
            try
            {
                KavSet config = ReadAll(dispatcher);
                // As the clock window's password button computes the change.
                var method = (AuthenticationMethod)config["user.own.new_auth_method"].Int32;
                byte[] engineId = config["system.engine_id.auth"].ByteArray;
                // The current password, localised with the clock's method and engine id, must
                // equal the auth_secret the clock reports. This confirms both inputs before the
                // change is built from them.
                byte[] current = ClockConnectionTNC.LocalisePassword(method, AdminPassword, engineId);
                Assert.True(current.SequenceEqual(config["user.own.auth_secret"].ByteArray));
                byte[] next = ClockConnectionTNC.LocalisePassword(method, "NewPassword1", engineId);
                var changes = new KavSet();
                // The key-change value is built from the old and new localised keys.
                changes.Set("user.own.auth_key_change", ClockConnectionTNC.GeneratePasswordChange(false, method, current, next));
                Assert.Equal(Result.OK, dispatcher.Set(changes).Result);
                Assert.True(dispatcher.CheckPassword(false, "NewPassword1"));

                Result result;
                // Two fresh log-ins, each disassociated at once: the new password must succeed and
                // the old one must fail.
                LogIn(Admin, "NewPassword1", out result).Disassociate(null);
                Assert.Equal(Result.OK, result);
                LogIn(Admin, AdminPassword, out result).Disassociate(null);
                Assert.Equal(Result.AUTH_FAILURE, result);
            }
            finally
            {
                dispatcher.Disassociate(null);
                // Sets the admin password back on the clock so the later tests can log in with
                // AdminPassword.
                clock.SetPassword(Admin, AdminPassword);
            }
        }

        [Theory]
        [InlineData(Admin, "wrong password")]
        [InlineData("nobody", AdminPassword)]
        public void WrongLogInIsRefused(string user, string password)
        {
            Result result;
            // LogIn returns the dispatcher even after a refusal, so it is still disassociated.
            LogIn(user, password, out result).Disassociate(null);
            Assert.Equal(Result.AUTH_FAILURE, result);
        }

        [Fact]
        public void ReadOnlyUserCannotChangeAValue()
        {
            Result result;
            // Logs in as an account whose settings come back ReadOnly.
            Dispatcher dispatcher = LogIn("operator", "Operator1", out result);
            try
            {
                Assert.Equal(Result.OK, result);
                KavSet config = ReadAll(dispatcher);
                Assert.Equal(KavElement.AccessType.ReadOnly, config["system.unitname"].Access);
                var change = new KavSet();
                change.Set("system.unitname", "Not allowed");
                // The Set result is not checked; the test only checks that the clock's value is
                // unchanged.
                dispatcher.Set(change).Wait();
                Assert.NotEqual("Not allowed", clock.Value("system.unitname"));
            }
            finally
            {
                dispatcher.Disassociate(null);
            }
        }

        [Fact]
        public void NoClockAtAnAddressIsNotFound()
        {
            Assert.Null(Query("127.0.0.2", 500));
            ClockConnectionInfo info = Query("127.0.0.1");
            // A valid info pointed at the empty address must also give a null ping.
            info.RemoteAddress = "127.0.0.2:9997";
            Assert.Null(new ClockDiscovery().Ping(info, 500).Result);
        }
    }
}
