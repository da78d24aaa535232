/*
 * Checks, without a network, the rules behind the clock window. SpecificProduct.GetProductInfo
 * picks a product class from system.product_code and snmp.sysDescr, and that product reports its
 * network ports and port tabs. UserManager's group and user rules are tested over a hand-built
 * table, and ConfigTranslator formats values from formatter text held in memory. Each test builds
 * its own KavSet, UserManager or ConfigTranslator, so the tests share no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Comms;
using KAV;
using Solrenor.Config;
using Solrenor.ProductCodes;
using Solrenor.UnitWindow;
using Xunit;

namespace ValvaVia.Tests
{
    /// <summary>
    /// The rules the clock window's tabs rest on: which product a clock is taken for, the ports
    /// and network ports it gets, the user and group rules of the User tab, and the formatters of
    /// the change window and the printout. The port tabs are WinForms controls: run under xvfb-run.
    /// </summary>
    public class ProductsAndRulesTests
    {
        /// <summary>
        /// An empty argument leaves its key out entirely, so "" tests a missing key, not an empty
        /// value.
        /// </summary>
        static KavSet ProductConfig(string productCode, string sysDescr)
        {
            KavSet config = new KavSet();
            if (productCode != "")
                Readable(config, "system.product_code", productCode);
            if (sysDescr != "")
                Readable(config, "snmp.sysDescr", sysDescr);
            return config;
        }

        /// <summary>
        /// As the clock gives it: a value the signed-in user may read.
        /// </summary>
        static void Readable(KavSet config, string key, object value)
        {
            config.Set(key, value);
            config.SetAccess(key, KavElement.AccessType.ReadOnly);
        }

        /// <summary>
        /// Each row gives the product code, sysDescr and expected class name. The same code can
        /// give different classes: E1-T3BGG alone gives NTS_100, but with sysDescr "NTS02E/P2
        /// [R1.0]" it gives NTS_100_Px.
        /// </summary>
        [Theory]
        [InlineData("E1-T3BGG", "", "NTS_100")]
        [InlineData("E1-T3BGG", "NTS02E/P2 [R1.0]", "NTS_100_Px")]
        [InlineData("F3-T3BGGGGG", "", "NTS_200")]
        [InlineData("F3-T3BGGGGG", "NTS03E/P1 [R1.0]", "NTS_200_Px")]
        [InlineData("F1E-LLPP", "", "TCG01G")]
        [InlineData("F2E-LLPP", "", "TCG02G")]
        [InlineData("H1", "", "TNC100")]
        [InlineData("K1E-LLPP", "", "TCG01G")]
        [InlineData("K2E-LLPP", "", "TCG02G")]
        [InlineData("K5-T3", "", "OSA_52")]
        [InlineData("Q1-LLPP", "", "TCG01G")]
        [InlineData("R1-LLPP", "", "TCG02G")]
        [InlineData("S1", "", "PTPTranslator")]
        [InlineData("T1", "TTM01E", "TTM01E")]
        [InlineData("N1", "", "TTM02E")]
        [InlineData("U1", "", "TTM02E")]
        // Without a code (or with a letter no family has) the model in sysDescr decides.
        [InlineData("", "NTS03E [R1.0]", "NTS_200")]
        [InlineData("Z9", "N1 Rackmount", "N1")]
        [InlineData("", "", "TNC100")]
        public void ProductIsChosenByFamilyLetterThenByModel(string productCode, string sysDescr, string expected)
        {
            SpecificProduct product = SpecificProduct.GetProductInfo(ProductConfig(productCode, sysDescr));

            // Only the type name of the chosen product is compared.
            Assert.Equal(expected, product.GetType().Name);
        }

        /// <summary>
        /// Slots are comma-separated indices. A trailing m gives the slot a MAC address instead of
        /// a serial number, and =n adds sub-device index n. For example, "0,1=3" gives slot 0
        /// serial SN0, and slot 1 serial SN1 with index 3, which is named ETH4.
        /// </summary>
        [Theory]
        [InlineData("0", "ADMIN/ETH1")]
        [InlineData("0,2", "ADMIN/ETH1,ETH3")]
        // A slot reporting its own sub-device index is named by that index.
        [InlineData("0,1=3", "ADMIN/ETH1,ETH4")]
        // A slot with a MAC address but no serial number is fitted too.
        [InlineData("0,1m", "ADMIN/ETH1,ETH2")]
        [InlineData("", "")]
        public void NetworkPortsAreTheFittedSubDevices(string slots, string expected)
        {
            KavSet config = ProductConfig("F3-T3BGGGGG", "");
            foreach (string slot in slots.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The m is trimmed before the split, so both "1m" and "1=3" give slot index 1.
                int i = int.Parse(slot.TrimEnd('m').Split('=')[0]);
                if (slot.EndsWith("m"))
                    Readable(config, new ObjectName("system.mac_address", i).Full, "00-11-22-33-44-55");
                else
                    Readable(config, new ObjectName("system.serial_number", i).Full, "SN" + i);
                if (slot.Contains("="))
                    Readable(config, new ObjectName("system.sub_device_index", i).Full, int.Parse(slot.Split('=')[1]));
            }

            SpecificProduct product = SpecificProduct.GetProductInfo(config);

            // The names from Get_Port, joined with commas; no fitted slot gives an empty string.
            Assert.Equal(expected, string.Join(",", product.Get_Port()));
        }

        [Theory]
        [InlineData("F3-T3BGGGGG", "P2 - INPUT IRIG-B|P3 - OUTPUT IRIG-B|P4/A - ALARM Antenna|P4/B - ALARM Sync|P5/A - ALARM Power A|P5/B - ALARM Power B")]
        [InlineData("F2-T3BGGGGG", "P2 & Fiber - INPUT IRIG-B|P3 - OUTPUT IRIG-B|P4/A - ALARM Antenna|P4/B - ALARM Sync|P5/A - ALARM Power A|P5/B - ALARM Power B")]
        [InlineData("E1-T3BGG", "P2 - INPUT IRIG-B|P3 - OUTPUT IRIG-B|P4/A - ALARM Antenna|P4/B - ALARM Sync")]
        [InlineData("K5-T3", "")]
        public void PortTabsFollowTheProduct(string productCode, string expected)
        {
            KavSet config = ProductConfig(productCode, "");
            SpecificProduct product = SpecificProduct.GetProductInfo(config);

            // The callback answers false for every call. The ports are WinForms controls, so each
            // one is disposed after the names are compared.
            var ports = product.Get_Ports((name, from, too) => false, config);

            // Each port's PanelName, joined with "|"; the K5-T3 product gives no ports, so the
            // string is empty.
            Assert.Equal(expected, string.Join("|", ports.Select(x => x.PanelName)));
            ports.ForEach(x => x.Dispose());
        }

        /// <summary>
        /// Groups admin (slot 1) and ops (slot 2), slot 3 free; users root (admin, signed in),
        /// alice and bob (ops), slot 4 free.
        /// </summary>
        static UserManager Users(KavElement.AccessType access = KavElement.AccessType.ReadWrite)
        {
            KavSet config = new KavSet();
            string[] groups = { "admin", "ops", "" };
            string[] users = { "root", "alice", "bob", "" };
            // user.group holds the group's position counted from 0: 0 is admin (group.name.1) and
            // 1 is ops. The free user slot also gets 0.
            int[] userGroups = { 0, 1, 1, 0 };
            for (int g = 0; g < groups.Length; g++)
            {
                config.Set($"group.name.{g + 1}", groups[g]);
                config.Set($"group.session_timeout.{g + 1}", 300);
                config.Set($"group.supervisor.{g + 1}", false);
            }
            for (int u = 0; u < users.Length; u++)
            {
                // Free user slots get row_status 2 and filled ones get 1.
                config.Set($"user.row_status.{u + 1}", users[u] == "" ? 2 : 1);
                config.Set($"user.name.{u + 1}", users[u]);
                config.Set($"user.group.{u + 1}", userGroups[u]);
                config.Set($"user.auth_protocol.{u + 1}", "");
                config.Set($"user.priv_protocol.{u + 1}", "");
                config.Set($"user.must_change_password.{u + 1}", false);
            }
            config.Set("user.own.name", "root");
            config.Set("user.own.group", 0);
            // Every key, user.own.* included, gets the same access, so ReadOnly makes the whole
            // table read-only.
            foreach (string key in config.Keys.ToList())
                config.SetAccess(key, access);

            UserManager manager = new UserManager();
            // fromConfig must accept the table, or every test using it fails here.
            Assert.True(manager.fromConfig(config, true, false));
            return manager;
        }

        /// <summary>
        /// "OPS" clashes with the existing "ops", so group names compare without regard to case; an
        /// empty name is refused as NO_ACCESS.
        /// </summary>
        [Theory]
        [InlineData("support", "OK")]
        [InlineData("OPS", "ALREADY_EXISTS")]
        [InlineData("", "NO_ACCESS")]
        public void AddGroupRules(string name, string expected)
        {
            UserManager manager = Users();

            Assert.Equal(expected, manager.addGroup(name).ToString());
        }

        [Fact]
        public void AddGroupWhenTheTableIsFullOrReadOnlyIsRefused()
        {
            UserManager full = Users();
            // With admin and ops present, support takes slot 3, the last free one. CanAddGroup is
            // then false, and a further add gives NO_SPACE.
            Assert.Equal(UserManager.Result.OK, full.addGroup("support"));
            Assert.False(full.CanAddGroup);
            Assert.Equal(UserManager.Result.NO_SPACE, full.addGroup("guests"));

            // A read-only table refuses the add even though a slot is free.
            Assert.Equal(UserManager.Result.NO_ACCESS, Users(KavElement.AccessType.ReadOnly).addGroup("support"));
        }

        /// <summary>
        /// Moving alice into ops, her own group, gives ALREADY_EXISTS; adding "Alice" clashes with
        /// alice regardless of case.
        /// </summary>
        [Theory]
        // The signed-in user can neither be removed nor moved.
        [InlineData("delete", "root", "", "NO_ACCESS")]
        [InlineData("move", "root", "ops", "NO_ACCESS")]
        [InlineData("delete", "alice", "", "OK")]
        [InlineData("delete", "carol", "", "NOT_FOUND")]
        [InlineData("move", "alice", "admin", "OK")]
        [InlineData("move", "alice", "ops", "ALREADY_EXISTS")]
        [InlineData("add", "Alice", "ops", "ALREADY_EXISTS")]
        [InlineData("add", "carol", "nobody", "NOT_FOUND")]
        [InlineData("add", "carol", "ops", "OK")]
        // A group that still has members stays.
        [InlineData("deletegroup", "", "ops", "NO_ACCESS")]
        public void UserRules(string action, string user, string group, string expected)
        {
            UserManager manager = Users();

            UserManager.Result result;
            switch (action)
            {
                case "delete": result = manager.deleteUser(user); break;
                case "move": result = manager.moveUser(user, group); break;
                // addUser takes the group first and the user second, the reverse of moveUser.
                case "add": result = manager.addUser(group, user); break;
                default: result = manager.deleteGroup(group); break;
            }

            Assert.Equal(expected, result.ToString());
        }

        [Fact]
        public void EmptiedGroupIsRemovedAndItsNameTakesAFreeSlotOnceItsOwnIsTaken()
        {
            // Ids here count from 0: admin 0, ops 1, and 2 free. Once alice and bob are gone, ops
            // can be deleted, freeing id 1, which support takes. Re-adding ops then gets the
            // remaining id 2.
            UserManager manager = Users();
            Assert.Equal(UserManager.Result.OK, manager.deleteUser("alice"));
            Assert.Equal(UserManager.Result.OK, manager.deleteUser("bob"));
            Assert.Equal(UserManager.Result.OK, manager.deleteGroup("ops"));
            Assert.Equal(UserManager.Result.OK, manager.addGroup("support"));

            Assert.Equal(UserManager.Result.OK, manager.addGroup("ops"));

            Assert.Equal(1, manager.group("support").id);
            Assert.Equal(2, manager.group("ops").id);
            // The names come back as admin, ops, support, which is not id order (0, 2, 1).
            Assert.Equal(new[] { "admin", "ops", "support" }, manager.getNames().Keys.ToArray());
        }

        [Theory]
        [InlineData("alice", "BOB", false)]
        [InlineData("alice", "ALICE", true)]
        [InlineData("alice", "carol", true)]
        public void RenameUserNeedsANameNoOtherUserHolds(string user, string newName, bool expected)
        {
            UserManager manager = Users();

            // BOB is another user's name, so the rename is refused; ALICE is alice's own name in
            // other case, so it is allowed.
            Assert.Equal(expected, manager.canRenameUser(manager.user(user), newName));
        }

        [Fact]
        public void RenameGroupNeedsANameNoOtherGroupHolds()
        {
            UserManager manager = Users();

            // "Admin" matches the existing admin group regardless of case.
            Assert.False(manager.canRenameGroup(manager.group("ops"), "Admin"));
            Assert.True(manager.canRenameGroup(manager.group("ops"), "Operators"));
        }

        /// <summary>
        /// Each block opens at column 0 with a kind and an object name; indented lines give its
        /// settings, and an options list may carry on to a further indented line.
        /// </summary>
        const string Formatters =
            "# formatter blocks as ConfigTranslator reads them\n" +
            "enum: ptp.port.delay_mechanism\n" +
            "  name_format: PTP Delay Mechanism {index}\n" +
            "  options: End-to-End(1),\n" +
            "     Peer-to-Peer(2)\n" +
            "simple: group.session_timeout\n" +
            "  name_format: Group {index} Session Timeout; Second to Minute\n" +
            "simple: ntp.peer.ipv4.address\n" +
            "  name_format: SNTP Server Address\n" +
            "  invalid: 0.0.0.0\n" +
            "  linked: ntp.peer.version, ntp.peer.key_id\n" +
            "license: system.licenses.ntp\n" +
            "  name_format: Licences\n" +
            "  combined_name: Licences\n";

        static ConfigTranslator Translator()
        {
            // The first argument is null; all formatters come from the stream.
            return new ConfigTranslator(null, new MemoryStream(Encoding.UTF8.GetBytes(Formatters)));
        }

        /// <summary>
        /// {index} takes the key's last part, here 1. The value 2 is the Peer-to-Peer option; 5
        /// matches no option and prints as "* bad value (5)". With the unit after ';', 300 seconds
        /// becomes 300 / 60 = 5, printed as "5 Minutes".
        /// </summary>
        [Theory]
        [InlineData("ptp.port.delay_mechanism.1", 2, "PTP Delay Mechanism 1", "Peer-to-Peer")]
        [InlineData("ptp.port.delay_mechanism.1", 5, "PTP Delay Mechanism 1", "* bad value (5)")]
        // A unit after ';' converts the value and is printed after it.
        [InlineData("group.session_timeout.2", 300, "Group 2 Session Timeout", "5 Minutes")]
        // An element present but not valid shows empty, with no unit.
        [InlineData("group.session_timeout.2", null, "Group 2 Session Timeout", "")]
        // An object without a formatter is shown under its own name, as it is.
        [InlineData("system.unitname", "clock-1", "system.unitname", "clock-1")]
        public void FormatterGivesNameAndText(string key, object value, string name, string text)
        {
            KavSet values = new KavSet();
            values.Set(key, value);

            string shownName;
            string[] used;
            bool valid;
            ConfigObjectFormatter formatter;
            string shown = Translator().print(values, key, out shownName, out used, out valid, out formatter);

            Assert.Equal(name, shownName);
            Assert.Equal(text, shown);
            // Every row counts as valid, including the bad enum value and the null one.
            Assert.True(valid);
        }

        [Fact]
        public void InvalidValueTakesItsLinkedObjectsWithIt()
        {
            KavSet values = new KavSet();
            values.Set("ntp.peer.ipv4.address", System.Net.IPAddress.Any);

            string name;
            string[] used;
            bool valid;
            ConfigObjectFormatter formatter;
            Translator().print(values, "ntp.peer.ipv4.address", out name, out used, out valid, out formatter);

            Assert.False(valid);
            Assert.Equal(new[] { "ntp.peer.ipv4.address", "ntp.peer.version", "ntp.peer.key_id" }, used);
        }

        [Fact]
        public void LicencesAreCombinedAndExpiredOnesLeftOut()
        {
            // Whole days since 1970-01-01 UTC; the cast drops the part of the current day already
            // passed.
            uint today = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalDays;
            KavSet values = new KavSet();
            // ntp holds a value far above today, ptp ended yesterday, and block_insecure ends in
            // 30 days.
            values.Set("system.licenses.ntp", 0x7fffffffu);
            values.Set("system.licenses.ptp", today - 1);
            values.Set("system.licenses.block_insecure", today + 30);

            string name;
            string[] used;
            bool valid;
            ConfigObjectFormatter formatter;
            // Printing only the ntp key still draws in the other licence values. ptp is left out
            // as expired, so only NTP and block INSECURE appear.
            string shown = Translator().print(values, "system.licenses.ntp", out name, out used, out valid, out formatter);

            Assert.Equal("Licences", name);
            Assert.Equal("NTP, block INSECURE", shown);
        }
    }
}
