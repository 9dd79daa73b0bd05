using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;
using Xunit;
using static Grunt.Tests.Harness;

namespace Grunt.Tests
{
    // Grunt.exe under mono, as its users start it
    [Collection("tenant")]
    public class ProgramTests
    {
        private readonly TenantServer _server;
        public ProgramTests(TenantServer server) { _server = server; }

        [Fact]
        public void A_start_shows_a_row_as_a_toast_once_and_not_again_after_a_restart()
        {
            using var agent = new Agent(_server.Address);
            _server.Serve(Row(1));
            var first = agent.Start("1: notification displayed");
            Assert.Contains("title=\"Message from IxvoTor IT\"", first.Output);
            Assert.Contains("<text>Row 1</text><text>Message 1</text>", first.Output);
            Assert.Contains("Config: server=" + _server.Address + " tenant=ixvotor client=TEST-PC serial=", agent.Log);
            Assert.NotNull(agent.Settings["ID1"]);

            _server.Serve(Row(1), Row(2));
            var second = agent.Start("2: notification displayed");
            Assert.Contains(Shown(2), second.Output);
            Assert.DoesNotContain(Shown(1), second.Output);
        }

        [Fact]
        public void Startup_errors_are_logged_shown_in_a_box_and_end_with_code_2()
        {
            using var agent = new Agent(_server.Address, tenant: "");
            var missing = agent.Start("never");
            Assert.Equal(2, missing.Code);
            Assert.Contains("Startup Error: Grunt cannot start — missing required values: Tenant", missing.Errors);
            Assert.Contains("Missing startup variables: Tenant", agent.Log);

            File.Delete(agent.InstallSettings);
            var unreadable = agent.Start("never");
            Assert.Equal(2, unreadable.Code);
            Assert.Contains("Startup Error: Failed to read C:\\Program Files\\IxvoTor\\Grunt.json", unreadable.Errors);
            Assert.Contains("Failed to read", agent.Log);
        }

        [Fact]
        public void An_HKLM_value_overrides_the_install_settings()
        {
            using var agent = new Agent(_server.Address);
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IxvoTor\Grunt"))
                key.SetValue("Client", "HKLM-PC");
            try
            {
                agent.Start("Grunt started");
                Assert.Contains("client=HKLM-PC", agent.Log);
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\IxvoTor\Grunt", false); }
        }

        [Fact]
        public void A_start_registers_the_AUMID_with_an_icon_made_from_the_logo_which_the_toast_shows()
        {
            const string aumid = @"SOFTWARE\Classes\AppUserModelId\IxvoTor.Grunt";
            Registry.CurrentUser.DeleteSubKeyTree(aumid, false);
            using var agent = new Agent(_server.Address);
            using (var logo = new Bitmap(64, 64))
                logo.Save(Path.Combine(agent.RunDir, @"C:\Program Files\IxvoTor\Grunt.png"), ImageFormat.Png);
            _server.Serve(Row(1));

            var run = agent.Start("1: notification displayed");
            Assert.Contains("placement=\"appLogoOverride\"", run.Output);
            string icon = Path.Combine(agent.SettingsDir, "Grunt.ico");
            Assert.True(File.Exists(icon));
            using var key = Registry.CurrentUser.OpenSubKey(aumid);
            Assert.Equal("Message from IxvoTor IT", key?.GetValue("DisplayName"));
            Assert.Equal(icon, key?.GetValue("IconUri"));
        }
    }
}
