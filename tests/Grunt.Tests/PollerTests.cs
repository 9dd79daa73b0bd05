using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using static Grunt.Tests.Harness;

namespace Grunt.Tests
{
    // The rules each row passes, through Poller's poll cycle against stubs/grunt-server.py
    [Collection("tenant")]
    public class PollerTests
    {
        private readonly TenantServer _server;
        public PollerTests(TenantServer server) { _server = server; }

        [Fact]
        public void Cron_fields_match_exactly_by_range_and_by_list_and_repeating_rows_are_not_recorded()
        {
            int month = DateTime.Now.Month, other = month % 12 + 1, third = other % 12 + 1;
            _server.Serve(
                Row(1, new { month = $"{month}" }), Row(2, new { month = $"{other}" }),
                Row(3, new { month = $"{month}-12" }), Row(4, new { month = month == 1 ? "2-12" : $"1-{month - 1}" }),
                Row(5, new { month = $"{other},{month}" }), Row(6, new { month = $"{other},{third}" }));
            using var agent = new Agent(_server.Address);

            string shown = agent.Poll();
            Assert.Equal(new[] { 1, 3, 5 }, ShownRows(shown, 6));
            Assert.Null(agent.Settings["ID1"]);
            Assert.Contains(Shown(1), agent.Poll());
        }

        [Fact]
        public void A_row_shows_only_between_its_start_and_its_end()
        {
            var hour = TimeSpan.FromHours(1);
            _server.Serve(Row(1, new { start = Stamp(hour) }), Row(2, new { end = Stamp(-hour) }),
                          Row(3, new { start = Stamp(-hour), end = Stamp(hour) }));
            using var agent = new Agent(_server.Address);

            string shown = agent.Poll();
            Assert.Equal(new[] { 3 }, ShownRows(shown, 3));
        }

        [Fact]
        public void Action1_conditions_follow_the_newest_finished_action_else_the_first_observed_record()
        {
            _server.Serve(Row(1, new { condition = "first-a1" }), Row(2, new { condition = "second-a1" }),
                          Row(3, new { condition = "third-a1" }));
            string A1Line(int days, string text) => DateTime.Now.AddDays(days).ToString("yyMMdd HH:mm:ss") + " [1234] " + text;

            using (var agent = new Agent(_server.Address))
            {
                agent.Settings = new JObject { ["A1_FIRST_OBSERVED"] = Stamp(TimeSpan.FromDays(-20)) };
                string logs = Path.Combine(agent.RunDir, @"C:\Windows\Action1\Logs");
                Directory.CreateDirectory(logs);
                File.WriteAllLines(Path.Combine(logs, "action1_agent.log"), new[]
                    { A1Line(-20, "Finished action execution"), A1Line(-10, "Finished action execution"), A1Line(-1, "Started action execution") });

                string shown = agent.Poll();
                Assert.Equal(new[] { 1, 2 }, ShownRows(shown, 3));
                Assert.Null(agent.Settings["A1_FIRST_OBSERVED"]);
            }

            using (var agent = new Agent(_server.Address))
            {
                Assert.Equal("", agent.Poll());
                Assert.NotNull(agent.Settings["A1_FIRST_OBSERVED"]);

                agent.Settings = new JObject { ["A1_FIRST_OBSERVED"] = Stamp(TimeSpan.FromDays(-20)) };
                string shown = agent.Poll();
                Assert.Equal(new[] { 1, 3 }, ShownRows(shown, 3));
            }
        }

        [Fact]
        public void New_pc_shows_once_uptime_needs_30_days_an_unknown_condition_is_logged_and_limitrepeat_holds_a_condition_back()
        {
            _server.Serve(Row(1, new { condition = "new-pc" }), Row(2, new { condition = "full-moon" }),
                          Row(3, new { condition = "third-a1", limitrepeat = "24" }), Row(4, new { condition = "uptime", limitrepeat = "24" }));
            bool up30Days = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture) >= 30 * 86400;
            using var agent = new Agent(_server.Address);
            agent.Settings = new JObject { ["A1_FIRST_OBSERVED"] = Stamp(TimeSpan.FromDays(-20)) };
            string flag = Path.Combine(agent.RunDir, @"C:\Program Files\IxvoTor", "flags", "grunt-new-pc");
            Directory.CreateDirectory(Path.GetDirectoryName(flag));
            File.WriteAllText(flag, "");

            string shown = agent.Poll();
            Assert.Equal(up30Days ? new[] { 1, 3, 4 } : new[] { 1, 3 }, ShownRows(shown, 4));
            Assert.False(File.Exists(flag));
            Assert.Contains("Unknown condition: full-moon", agent.Log);
            Assert.NotNull(agent.Settings["IDLEREC3"]);
            Assert.Equal("", agent.Poll());
        }

        [Fact]
        public void An_idle_row_waits_for_the_desktop_to_be_idle_then_limitrepeat_holds_it_back()
        {
            _server.Serve(Row(1, new { idle = "5", limitrepeat = "1" }));
            using var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -noreset")
                { UseShellExecute = false, RedirectStandardOutput = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            try
            {
                using var agent = new Agent(_server.Address);
                Assert.Equal("", agent.Poll());
                string shown = "";
                Assert.True(WaitFor(() => (shown = agent.Poll()) != "", 20));
                Assert.Contains(Shown(1), shown);
                Assert.NotNull(agent.Settings["IDLEREC1"]);
                Assert.Equal("", agent.Poll());
            }
            finally { xvfb.Kill(); }
        }

        [Fact]
        public void Debug_in_the_user_settings_or_in_HKLM_adds_the_skip_lines()
        {
            _server.Serve(Row(1, new { subtitle = "" }));
            using var agent = new Agent(_server.Address);
            const string skip = "1: skip — missing subtitle or message";

            Assert.Equal("", agent.Poll());
            Assert.DoesNotContain(skip, agent.Log);

            agent.Settings = new JObject { ["debug"] = true };
            agent.Poll();
            Assert.Contains(skip, agent.Log);

            File.Delete(agent.ActivityLog);
            agent.Settings = new JObject { ["debug"] = false };
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IxvoTor\Grunt"))
                key.SetValue("debug", 1);
            try { agent.Poll(); }
            finally { Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\IxvoTor\Grunt", false); }
            Assert.Contains(skip, agent.Log);
        }

        [Fact]
        public void Repeated_empty_replies_log_once_then_one_repeats_line_updated_in_place()
        {
            _server.Serve();
            using var agent = new Agent(_server.Address);

            Assert.Equal("", agent.Poll());
            agent.Poll();
            var twice = File.ReadAllLines(agent.ActivityLog);
            agent.Poll();
            var thrice = File.ReadAllLines(agent.ActivityLog);

            Assert.EndsWith("Server returned no rows", twice[twice.Length - 2]);
            Assert.EndsWith("The previous entry repeats every minute since", twice.Last());
            Assert.Equal(twice.Length, thrice.Length);
            Assert.Single(thrice, line => line.EndsWith("Server returned no rows"));
        }

        [Fact]
        public void An_unreachable_server_and_a_reply_that_is_not_JSON_are_logged_and_show_nothing()
        {
            _server.Serve(Row(1));
            using (var agent = new Agent("localhost:1"))
            {
                Assert.Equal("", agent.Poll());
                Assert.Contains("Server fetch failed", agent.Log);
            }
            // a server that answers with an error page: the tenant server's 404 for another path
            using (var agent = new Agent(_server.Address + "/no-such-page?"))
            {
                Assert.Equal("", agent.Poll());
                Assert.Contains("JSON parse failed", agent.Log);
            }
        }
    }
}
