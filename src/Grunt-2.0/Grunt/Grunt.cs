using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Grunt
{
    // ------------------------------------------------------------------ //
    //  Poller — main logic
    // ------------------------------------------------------------------ //

    class Poller
    {
        private const string OurHome = @"C:\Program Files\IxvoTor";
        private const string LogoFile = @"C:\Program Files\IxvoTor\Grunt.png";
        private const int PollSecs = 60;

        private readonly string _userSettingsDir;
        private readonly string _userSettingsPath;

        private readonly string _serverFqdn;
        private readonly string _tenantDisplayName;
        private readonly string _tenant;
        private readonly string _client;
        private readonly string _serialNumber;
        private readonly Logger _log;
        private bool _debugMode;
        private static readonly string Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";

        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly ConcurrentDictionary<int, bool> _activeDialogs = new();

        public Poller(string userSettingsDir,
                      string serverFqdn, string tenantDisplayName,
                      string tenant, string client, string serialNumber)
        {
            _userSettingsDir = userSettingsDir;
            _userSettingsPath = Path.Combine(userSettingsDir, "Grunt.json");
            _serverFqdn = serverFqdn;
            _tenantDisplayName = tenantDisplayName;
            _tenant = tenant;
            _client = client;
            _serialNumber = serialNumber;
            _log = new Logger(Path.Combine(userSettingsDir, "activity.txt"), Version);
        }

        public void Run()
        {
            _log.Log("Grunt started");
            try { ToastNotifier.EnsureRegistered(_tenantDisplayName); }
            catch (Exception ex) { _log.Log("AUMID registration warning: " + ex.Message); }

            while (true)
            {
                try { Poll(); }
                catch (Exception ex)
                {
                    _log.Log("Unhandled error in poll loop: " + ex.Message);
                    try { File.AppendAllText(Path.Combine(_userSettingsDir, "error.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {ex}\r\n"); }
                    catch { }
                }
                Thread.Sleep(TimeSpan.FromSeconds(PollSecs));
            }
        }

        // ------------------------------------------------------------------ //
        //  Poll cycle
        // ------------------------------------------------------------------ //

        private void Poll()
        {
            var us = LoadUserSettings();
            _debugMode = us.Debug;

            string json;
            try
            {
                // HKLM debug flag
                try
                {
                    using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    using var key = baseKey.OpenSubKey(@"SOFTWARE\IxvoTor\Grunt");
                    if (key != null && key.GetValue("debug") is object dv)
                        _debugMode = Convert.ToInt32(dv) != 0;
                }
                catch { }

                using var content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["tenant"] = _tenant,
                    ["client"] = _client,
                    ["serialnumber"] = _serialNumber,
                    ["os"] = "Win"
                });
                var response = _http.PostAsync($"https://{_serverFqdn}/cgi-bin/grunt.php", content).GetAwaiter().GetResult();
                json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (_debugMode)
                    _log.Log($"Server response: {json.Length} chars, HTTP {(int)response.StatusCode}");
            }
            catch (Exception ex)
            {
                _log.Log("Server fetch failed: " + ex.Message);
                return;
            }

            List<GruntRow>? rows;
            try { rows = JsonConvert.DeserializeObject<List<GruntRow>>(json); }
            catch (Exception ex)
            {
                _log.Log("JSON parse failed: " + ex.Message);
                _log.Log($"Raw response ({json.Length} chars): {json}");
                return;
            }
            if (rows == null || rows.Count == 0)
            {
                _log.Log("Server returned no rows");
                return;
            }

            Debug(us, $"Server returned {rows.Count} row(s)");
            var now = DateTime.Now;

            foreach (var row in rows)
                ProcessRow(row, now, us);

            SaveUserSettings(us);
        }

        private void ProcessRow(GruntRow row, DateTime now, UserSettings us)
        {
            int id = row.Id;
            bool isRepeating = false;
            bool isCondition = false;
            bool isIdle = false;

            if (string.IsNullOrWhiteSpace(row.Subtitle) || string.IsNullOrWhiteSpace(row.Message))
            { Debug(us, $"{id}: skip — missing subtitle or message"); return; }

            if (us.HasDisplayed(id))
            { Debug(us, $"{id}: skip — already recorded"); return; }

            // Cron gate
            if (!string.IsNullOrEmpty(row.Minute) || !string.IsNullOrEmpty(row.Hour)
                || !string.IsNullOrEmpty(row.DayMonth) || !string.IsNullOrEmpty(row.Month)
                || !string.IsNullOrEmpty(row.DayWeek))
            {
                isRepeating = true;
                if (CronHelper.ShouldSkip(row.Minute, now.Minute)) { Debug(us, $"{id}: skip — cron minute"); return; }
                if (CronHelper.ShouldSkip(row.Hour, now.Hour)) { Debug(us, $"{id}: skip — cron hour"); return; }
                if (CronHelper.ShouldSkip(row.DayMonth, now.Day)) { Debug(us, $"{id}: skip — cron daymonth"); return; }
                if (CronHelper.ShouldSkip(row.Month, now.Month)) { Debug(us, $"{id}: skip — cron month"); return; }
                if (CronHelper.ShouldSkip(row.DayWeek, (int)now.DayOfWeek)) { Debug(us, $"{id}: skip — cron dayweek"); return; }
            }

            // Start/end window
            if (!string.IsNullOrEmpty(row.Start) && DateHelper.IsInFuture(row.Start, 0)) { Debug(us, $"{id}: skip — before start"); return; }
            if (!string.IsNullOrEmpty(row.End) && !DateHelper.IsInFuture(row.End, 0)) { Debug(us, $"{id}: skip — after end"); return; }

            // Idle gate
            if (!string.IsNullOrEmpty(row.Idle) && int.TryParse(row.Idle, out int idleSecs))
            {
                int idle = IdleTime.GetIdleSeconds();
                if (idle < idleSecs) { Debug(us, $"{id}: skip — not idle ({idle}s < {idleSecs}s)"); return; }
                if (CheckLimitRepeat(row, id, us) == LimitRepeatResult.TooSoon) { Debug(us, $"{id}: skip — too soon for idle repeat"); return; }
                isIdle = true;
            }

            // Condition gate — evaluate first; limitrepeat is checked inside EvaluateCondition
            if (!string.IsNullOrEmpty(row.Condition))
            {
                isCondition = true;
                var cond = EvaluateCondition(row, id, us);
                if (cond == ConditionResult.Fail) { Debug(us, $"{id}: skip — condition failed ({row.Condition})"); return; }
                if (cond == ConditionResult.LimitRepeatFail) { Debug(us, $"{id}: skip — condition passed but too soon for repeat"); return; }
            }

            // Prevent multiple dialogs for the same id
            if (!_activeDialogs.TryAdd(id, true)) { Debug(us, $"{id}: skip — already on screen"); return; }

            var opts = DialogOptsParser.Parse(row.DialogOpts);
            string dialogType = string.IsNullOrWhiteSpace(row.DialogType) ? "notification" : row.DialogType.Trim().ToLower();
            _log.Log($"{id}: attempting display (type={dialogType}) \"{row.Subtitle}\"");

            if (dialogType == "notification")
            {
                _activeDialogs.TryRemove(id, out _);
                ToastNotifier.Show(_tenantDisplayName, row.Subtitle!, row.Message!, m => _log.Log(m));
                _log.Log($"{id}: notification displayed \"{row.Subtitle}\"");
            }
            else
            {
                DialogWindow.ShowOnNewThread(
                    _tenantDisplayName, row.Subtitle!, row.Message!,
                    dialogType, opts, LogoFile,
                    () => _activeDialogs.TryRemove(id, out _));
                _log.Log($"{id}: {dialogType} dialog displayed \"{row.Subtitle}\"");
            }

            if (!isRepeating && !isCondition && !isIdle) us.RecordDisplayed(id);
            if (isIdle) us.RecordIdleRec(id);
            // Track lastrun time so the next limitrepeat check has a timestamp to compare against.
            if (isCondition && !string.IsNullOrEmpty(row.LimitRepeat)) us.RecordIdleRec(id);
        }

        // ------------------------------------------------------------------ //
        //  Condition evaluation
        // ------------------------------------------------------------------ //

        private ConditionResult EvaluateCondition(GruntRow row, int id, UserSettings us)
        {
            switch (row.Condition?.ToLower())
            {
                case "uptime":
                    // 30+ days since last OS boot
                    TimeSpan uptime = DateTime.Now - GetLastBootTime();
                    if (uptime.TotalDays < 30) return ConditionResult.Fail;
                    break;

                case "first-a1":
                {
                    // Fail while the reference date plus 7 days is still in the future
                    var refDate = GetAction1ReferenceDate(us);
                    string refStr = refDate.ToString("yyyy-MM-dd HH:mm:ss");
                    if (DateHelper.IsInFuture(refStr, 604800)) return ConditionResult.Fail;
                    return ConditionResult.Pass;
                }

                case "second-a1":
                {
                    // Pass if reference date is > 7 days ago AND < 13 days ago
                    var refDate = GetAction1ReferenceDate(us);
                    string refStr = refDate.ToString("yyyy-MM-dd HH:mm:ss");
                    bool okAfterMin = !DateHelper.IsInFuture(refStr, 604800); // 7 days
                    bool okBeforeMax = DateHelper.IsInFuture(refStr, 1123200);  // 13 days
                    if (!okAfterMin || !okBeforeMax) return ConditionResult.Fail;
                    if (CheckLimitRepeat(row, id, us) == LimitRepeatResult.TooSoon) return ConditionResult.LimitRepeatFail;
                    return ConditionResult.Pass;
                }

                case "third-a1":
                {
                    // Pass once the reference date plus 13 days is no longer in the future
                    var refDate = GetAction1ReferenceDate(us);
                    string refStr = refDate.ToString("yyyy-MM-dd HH:mm:ss");
                    if (DateHelper.IsInFuture(refStr, 1123201)) return ConditionResult.Fail;
                    if (CheckLimitRepeat(row, id, us) == LimitRepeatResult.TooSoon) return ConditionResult.LimitRepeatFail;
                    return ConditionResult.Pass;
                }

                case "new-pc":
                {
                    // New PC build — flag file removed after display
                    string flagPath = Path.Combine(OurHome, "flags", "grunt-new-pc");
                    if (!File.Exists(flagPath)) return ConditionResult.Fail;
                    File.Delete(flagPath);
                    return ConditionResult.Pass;
                }

                default:
                    _log.Log($"Unknown condition: {row.Condition}");
                    return ConditionResult.Fail;
            }
            if (CheckLimitRepeat(row, id, us) == LimitRepeatResult.TooSoon) return ConditionResult.LimitRepeatFail;
            return ConditionResult.Pass;
        }

        private LimitRepeatResult CheckLimitRepeat(GruntRow row, int id, UserSettings us)
        {
            if (string.IsNullOrEmpty(row.LimitRepeat) || !int.TryParse(row.LimitRepeat, out int hours))
                return LimitRepeatResult.NoLimit;

            int secs = hours * 3600;
            DateTime lastRun = us.GetIdleRec(id) ?? new DateTime(2023, 2, 12, 20, 55, 0);
            if (!DateHelper.IsInFuture(lastRun.ToString("yyyy-MM-dd HH:mm:ss"), secs))
                return LimitRepeatResult.OK;
            return LimitRepeatResult.TooSoon;
        }

        private static DateTime GetLastBootTime()
        {
            using var searcher = new ManagementObjectSearcher("SELECT LastBootUpTime FROM Win32_OperatingSystem");
            foreach (ManagementObject os in searcher.Get())
                return ManagementDateTimeConverter.ToDateTime(os["LastBootUpTime"].ToString());
            return DateTime.Now;
        }

        // ------------------------------------------------------------------ //
        //  Action1 log reference date
        // ------------------------------------------------------------------ //

        private DateTime GetAction1ReferenceDate(UserSettings us)
        {
            var latestCompletion = GetLatestAction1CompletionDate();
            if (latestCompletion != null)
            {
                us.ClearA1FirstObserved();
                return latestCompletion.Value;
            }

            var firstObs = us.GetA1FirstObserved();
            if (firstObs == null)
            {
                var now = DateTime.Now;
                us.SetA1FirstObserved(now);
                Debug(us, $"a1: no completion in logs, recording first-observed {now:yyyy-MM-dd HH:mm:ss}");
                return now;
            }
            return firstObs.Value;
        }

        private static DateTime? GetLatestAction1CompletionDate()
        {
            string logDir = @"C:\Windows\Action1\Logs";
            if (!Directory.Exists(logDir)) return null;

            DateTime? latest = null;
            foreach (string file in Directory.GetFiles(logDir, "*.log"))
            {
                string[] lines;
                try { lines = File.ReadAllLines(file); } catch { continue; }
                foreach (string line in lines)
                {
                    if (!line.Contains("Finished action execution")) continue;
                    // Timestamp format: YYMMDD HH:MM:SS at start of line
                    var m = Regex.Match(line, @"^(\d{2})(\d{2})(\d{2})\s+(\d{2}):(\d{2}):(\d{2})");
                    if (!m.Success) continue;
                    int yy = int.Parse(m.Groups[1].Value); int mn = int.Parse(m.Groups[2].Value);
                    int dd = int.Parse(m.Groups[3].Value); int hh = int.Parse(m.Groups[4].Value);
                    int mi = int.Parse(m.Groups[5].Value); int ss = int.Parse(m.Groups[6].Value);
                    try
                    {
                        var dt = new DateTime(2000 + yy, mn, dd, hh, mi, ss);
                        if (latest == null || dt > latest) latest = dt;
                    }
                    catch { }
                }
            }
            return latest;
        }

        // ------------------------------------------------------------------ //
        //  User settings JSON
        // ------------------------------------------------------------------ //

        private UserSettings LoadUserSettings()
        {
            try
            {
                if (File.Exists(_userSettingsPath))
                {
                    var json = File.ReadAllText(_userSettingsPath);
                    return JsonConvert.DeserializeObject<UserSettings>(json) ?? new UserSettings();
                }
            }
            catch { }
            var us = new UserSettings();
            SaveUserSettings(us);
            return us;
        }

        private void SaveUserSettings(UserSettings us)
        {
            try
            {
                Directory.CreateDirectory(_userSettingsDir);
                File.WriteAllText(_userSettingsPath, JsonConvert.SerializeObject(us, Formatting.Indented));
            }
            catch (Exception ex) { _log.Log("Failed to save user settings: " + ex.Message); }
        }

        private void Debug(UserSettings us, string msg) { if (_debugMode) _log.Log(msg); }

        // ------------------------------------------------------------------ //
        //  Enums
        // ------------------------------------------------------------------ //

        enum ConditionResult { Pass, Fail, LimitRepeatFail }
        enum LimitRepeatResult { NoLimit, OK, TooSoon }
    }

    // ------------------------------------------------------------------ //
    //  Program
    // ------------------------------------------------------------------ //

    class Program
    {
        private static readonly string MutexName = @"Global\IxvoTor.Grunt." + Environment.UserName;
        private const string OurHome = @"C:\Program Files\IxvoTor";
        private const string AppSettingsPath = @"C:\Program Files\IxvoTor\Grunt.json";
        private const uint MB_ICONERROR = 0x00000010;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

        [STAThread]
        static void Main(string[] args)
        {
            using var mutex = new Mutex(true, MutexName, out bool isNew);
            if (!isNew) return;

            string userSettingsDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "IxvoTor");
            Directory.CreateDirectory(userSettingsDir);
            string version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";
            var log = new Logger(Path.Combine(userSettingsDir, "activity.txt"), version);

            AppSettings cfg;
            try
            {
                cfg = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(AppSettingsPath)) ?? new AppSettings();
            }
            catch (Exception ex)
            {
                string detail = $"Failed to read {AppSettingsPath}: {ex.Message}";
                log.Log(detail);
                MessageBox(IntPtr.Zero, detail, "Grunt — Startup Error", MB_ICONERROR);
                Environment.Exit(2);
                return;
            }
            string server = Config.Get("server", cfg);
            string tenantDisplayName = Config.Get("TenantDisplayName", cfg);
            string tenant = Config.Get("Tenant", cfg);
            string client = Config.Get("Client", cfg);
            string serial = GetSerialNumber();
            log.Log($"Config: server={server} tenant={tenant} client={client} serial={serial}");

            if (string.IsNullOrWhiteSpace(server) || string.IsNullOrWhiteSpace(tenantDisplayName) ||
                string.IsNullOrWhiteSpace(tenant) || string.IsNullOrWhiteSpace(client) || string.IsNullOrWhiteSpace(serial))
            {
                string[] missing = { string.IsNullOrWhiteSpace(server) ? "server" : null!,
                                     string.IsNullOrWhiteSpace(tenantDisplayName) ? "TenantDisplayName" : null!,
                                     string.IsNullOrWhiteSpace(tenant) ? "Tenant" : null!,
                                     string.IsNullOrWhiteSpace(client) ? "Client" : null!,
                                     string.IsNullOrWhiteSpace(serial) ? "SerialNumber" : null! };
                string detail = $"Grunt cannot start — missing required values: {string.Join(", ", Array.FindAll(missing, s => s != null))}\n\nCheck {AppSettingsPath} and HKLM\\Software\\IxvoTor\\Grunt";
                log.Log("Missing startup variables: " + string.Join(", ", Array.FindAll(missing, s => s != null)));
                MessageBox(IntPtr.Zero, detail, "Grunt — Startup Error", MB_ICONERROR);
                Environment.Exit(2);
                return;
            }

            try { ToastNotifier.EnsureRegistered(tenantDisplayName); }
            catch (Exception ex) { log.Log("AUMID registration warning: " + ex.Message); }

            var poller = new Poller(userSettingsDir, server, tenantDisplayName, tenant, client, serial);
            poller.Run();
        }

        private static string GetSerialNumber()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
                foreach (ManagementObject obj in searcher.Get())
                    return obj["SerialNumber"]?.ToString()?.Trim() ?? string.Empty;
            }
            catch { }
            return string.Empty;
        }
    }

    // ------------------------------------------------------------------ //
    //  ToastNotifier — Windows action-center integration
    //
    //  Uses a custom AUMID (per-user HKCU) so no Start Menu shortcut
    //  is required. Header appears at the top of the notification:
    //  "Message from TenantDisplayName". Tenant logo is shown as the
    //  large app logo override on the left.
    // ------------------------------------------------------------------ //

    static class ToastNotifier
    {
        private const string AppId = "IxvoTor.Grunt";
        private const string RegAppPath = @"SOFTWARE\Classes\AppUserModelId\IxvoTor.Grunt";
        private const string LogoPath = @"C:\Program Files\IxvoTor\Grunt.png";
        private const string IconPath = @"C:\Program Files\IxvoTor\Grunt.ico";
        private static readonly string IconPathFallback = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "IxvoTor", "Grunt.ico");

        /// <summary>
        /// Registers (or updates) the AUMID in HKCU — no admin rights needed.
        /// DisplayName shows in the Action Center grouping header.
        /// IconUri provides the 16×16 inline icon beside the display name.
        /// Also generates an ICO from the PNG when it is missing or older than the PNG.
        /// </summary>
        public static void EnsureRegistered(string tenantDisplayName)
        {
            string iconUri;
            if (File.Exists(IconPath))
                iconUri = IconPath;
            else if (File.Exists(LogoPath)) {
                if ((!File.Exists(IconPathFallback)) || File.GetLastWriteTime(LogoPath) > File.GetLastWriteTime(IconPathFallback))
                    GenerateIco(LogoPath, IconPathFallback);
                iconUri = File.Exists(IconPathFallback) ? IconPathFallback : LogoPath;
            }
            else
                iconUri = string.Empty;

            using var key = Registry.CurrentUser.CreateSubKey(RegAppPath, true)!;
            key.SetValue("DisplayName", $"Message from {tenantDisplayName}", RegistryValueKind.String);
            if (!string.IsNullOrEmpty(iconUri))
                key.SetValue("IconUri", iconUri, RegistryValueKind.String);
            key.SetValue("IconBackgroundColor", "FF0078D4", RegistryValueKind.String);
        }

        public static void Show(string tenantDisplayName, string subtitle, string message, Action<string> log)
        {
            try
            {
                var builder = new ToastContentBuilder()
                    .AddHeader("grunt-header", $"Message from {tenantDisplayName}", "")
                    .AddText(subtitle, hintStyle: AdaptiveTextStyle.SubheaderNumeral)
                    .AddText(message, hintStyle: AdaptiveTextStyle.Base)
                    .SetToastScenario(ToastScenario.Reminder);

                // Large left-side app logo override — only when logo file exists
                if (File.Exists(LogoPath))
                    builder.AddAppLogoOverride(
                        new Uri($"file:///{LogoPath.Replace('\\', '/')}"),
                        ToastGenericAppLogoCrop.Circle);

                builder.Show(toast =>
                {
                    toast.ExpirationTime = DateTimeOffset.Now.AddHours(8);
                });
            }
            catch (Exception ex)
            {
                log($"Toast failed: {ex.GetType().Name}: {ex.Message}");
            }
        }

        private static void GenerateIco(string pngPath, string icoPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(icoPath)!);
            int[] sizes = { 16, 32, 48, 256 };

            using var source = new System.Drawing.Bitmap(pngPath);
            using var fs = new FileStream(icoPath, FileMode.Create);
            using var bw = new BinaryWriter(fs);

            var imageData = new MemoryStream[sizes.Length];
            for (int i = 0; i < sizes.Length; i++)
            {
                imageData[i] = new MemoryStream();
                using var resized = ResizeBitmap(source, sizes[i], sizes[i]);
                resized.Save(imageData[i], System.Drawing.Imaging.ImageFormat.Png);
                imageData[i].Position = 0;
            }

            // ICO directory (6 bytes)
            bw.Write((short)0);
            bw.Write((short)1); // type = ICO
            bw.Write((short)sizes.Length);

            // Image entries (16 bytes each)
            int offset = 6 + (16 * sizes.Length);
            for (int i = 0; i < sizes.Length; i++)
            {
                int sz = sizes[i];
                bw.Write((byte)(sz >= 256 ? 0 : sz));   // width
                bw.Write((byte)(sz >= 256 ? 0 : sz));   // height
                bw.Write((byte)0);                        // color count (0 = >256)
                bw.Write((byte)0);                        // reserved
                bw.Write((short)1);                       // color planes
                bw.Write((short)32);                      // bits per pixel
                bw.Write((int)imageData[i].Length);       // image size
                bw.Write(offset);                         // image offset
                offset += (int)imageData[i].Length;
            }

            // Image data
            foreach (var img in imageData)
            {
                img.CopyTo(fs);
                img.Dispose();
            }
        }

        private static System.Drawing.Bitmap ResizeBitmap(System.Drawing.Bitmap source, int width, int height)
        {
            var dest = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using var g = System.Drawing.Graphics.FromImage(dest);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.DrawImage(source, 0, 0, width, height);
            return dest;
        }
    }
}
