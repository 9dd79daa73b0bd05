using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Grunt
{
    // ---------------------------------------------------------------------------
    // Config
    // Registry overrides appsettings.json.
    // ---------------------------------------------------------------------------
    internal static class Config
    {
        private const string RegPath = @"SOFTWARE\IxvoTor\Grunt";

        public static string Get(string key, AppSettings fallback)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var sub = baseKey.OpenSubKey(RegPath))
                {
                    var val = sub?.GetValue(key)?.ToString();
                    if (!string.IsNullOrWhiteSpace(val)) return val;
                }
            }
            catch { }

            return key switch
            {
                "server" => fallback.Server ?? string.Empty,
                "TenantDisplayName" => fallback.TenantDisplayName ?? string.Empty,
                "Tenant" => fallback.Tenant ?? string.Empty,
                "Client" => fallback.Client ?? string.Empty,
                _ => string.Empty
            };
        }
    }

    // ---------------------------------------------------------------------------
    // DateHelper
    // Parses a "yyyy-MM-dd HH:mm:ss" date and returns true if it, plus the
    // given offset, lies in the future.
    // ---------------------------------------------------------------------------
    internal static class DateHelper
    {
        public static bool IsInFuture(string mysqlDate, int offsetSeconds = 0)
        {
            if (!DateTime.TryParseExact(mysqlDate, "yyyy-MM-dd HH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                return false;

            return dt.AddSeconds(offsetSeconds) > DateTime.Now;
        }
    }

    // ---------------------------------------------------------------------------
    // CronHelper
    //   returns true  => skip (out of window)
    //   returns false => should display
    // ---------------------------------------------------------------------------
    internal static class CronHelper
    {
        public static bool ShouldSkip(string? cronValue, int nowValue)
        {
            if (string.IsNullOrWhiteSpace(cronValue)) return false;

            var s = cronValue!;

            if (s.Contains("-"))
            {
                var parts = s.Split('-');
                if (parts.Length == 2 && int.TryParse(parts[0], out int from) && int.TryParse(parts[1], out int to))
                    return nowValue < from || nowValue > to;
            }

            if (s.Contains(","))
            {
                foreach (var item in s.Split(','))
                    if (int.TryParse(item.Trim(), out int i) && i == nowValue) return false;
                return true;
            }

            return !int.TryParse(s, out int exact) || exact != nowValue;
        }
    }

    // ---------------------------------------------------------------------------
    // IdleTime
    // Wraps GetLastInputInfo. Returns idle seconds as integer.
    // ---------------------------------------------------------------------------
    internal static class IdleTime
    {
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("kernel32.dll")]
        private static extern uint GetTickCount();

        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        public static int GetIdleSeconds()
        {
            var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
            GetLastInputInfo(ref info);
            return (int)Math.Ceiling((GetTickCount() - info.dwTime) / 1000.0);
        }
    }

    // ---------------------------------------------------------------------------
    // Dialog options parser
    // Parses the dialog options string.
    // Supports: --button1text "Label", --infobuttonaction "https://...",
    // --ontop and --blurscreen
    // ---------------------------------------------------------------------------
    internal static class DialogOptsParser
    {
        public static ParsedDialogOpts Parse(string? raw)
        {
            var result = new ParsedDialogOpts();
            if (string.IsNullOrWhiteSpace(raw)) return result;

            var tokens = Tokenise(raw);
            for (int i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];

                if (token.Equals("--button1text", StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Count)
                    result.ButtonText = tokens[++i];
                else if (token.Equals("--infobuttonaction", StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Count)
                    result.InfoUrl = tokens[++i];
                else if (token.Equals("--ontop", StringComparison.OrdinalIgnoreCase))
                    result.OnTop = true;
                else if (token.Equals("--blurscreen", StringComparison.OrdinalIgnoreCase))
                    result.BlurScreen = true;
            }

            return result;
        }

        private static List<string> Tokenise(string input)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;

            foreach (var c in input)
            {
                if (c == '"') { inQuotes = !inQuotes; continue; }
                if (c == ' ' && !inQuotes) { if (current.Length > 0) { tokens.Add(current.ToString()); current.Clear(); } continue; }
                current.Append(c);
            }

            if (current.Length > 0) tokens.Add(current.ToString());
            return tokens;
        }
    }
}
