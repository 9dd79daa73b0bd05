using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Grunt
{
    // ---------------------------------------------------------------------------
    // POCO models
    // ---------------------------------------------------------------------------

    public class GruntRow
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("start")] public string? Start { get; set; }
        [JsonProperty("end")] public string? End { get; set; }
        [JsonProperty("minute")] public string? Minute { get; set; }
        [JsonProperty("hour")] public string? Hour { get; set; }
        [JsonProperty("daymonth")] public string? DayMonth { get; set; }
        [JsonProperty("month")] public string? Month { get; set; }
        [JsonProperty("dayweek")] public string? DayWeek { get; set; }
        [JsonProperty("idle")] public string? Idle { get; set; }
        [JsonProperty("limitrepeat")] public string? LimitRepeat { get; set; }
        [JsonProperty("target")] public string? Target { get; set; }
        [JsonProperty("OS")] public string? OS { get; set; }
        [JsonProperty("condition")] public string? Condition { get; set; }
        [JsonProperty("subtitle")] public string? Subtitle { get; set; }
        [JsonProperty("message")] public string? Message { get; set; }
        [JsonProperty("dialogopts")] public string? DialogOpts { get; set; }
        [JsonProperty("dialogtype")] public string? DialogType { get; set; }  // "big"/"small"
    }

    public class ParsedDialogOpts
    {
        public string ButtonText { get; set; } = "OK";
        public string? InfoUrl { get; set; }
        public bool OnTop { get; set; }
        public bool BlurScreen { get; set; }
    }

    // Persisted user settings
    public class UserSettings
    {
        [JsonProperty("debug")] public bool Debug { get; set; } = false;

        // Per-GruntId records: { "ID<id>": "displayed <datetime>" }
        // Keys are dynamic so they are kept in the extension-data dictionary
        [JsonExtensionData]
        public Dictionary<string, object?> Extra { get; set; } = new();

        // -----------------------------------------------------------------------
        // Helpers
        // -----------------------------------------------------------------------

        public bool HasDisplayed(int id)
            => Extra.ContainsKey($"ID{id}");

        public void RecordDisplayed(int id)
            => Extra[$"ID{id}"] = $"displayed {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

        public DateTime? GetIdleRec(int id)
        {
            if (Extra.TryGetValue($"IDLEREC{id}", out var val) &&
                val is string s &&
                DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var dt))
                return dt;

            return null;
        }

        public void RecordIdleRec(int id)
            => Extra[$"IDLEREC{id}"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // A1 tracking -- records when A1 was first observed
        private const string A1Key = "A1_FIRST_OBSERVED";

        public DateTime? GetA1FirstObserved()
        {
            if (Extra.TryGetValue(A1Key, out var val) && val is string s &&
                DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var dt))
                return dt;
            return null;
        }

        public void SetA1FirstObserved(DateTime dt)
            => Extra[A1Key] = dt.ToString("yyyy-MM-dd HH:mm:ss");

        public void ClearA1FirstObserved()
            => Extra.Remove(A1Key);
    }

    // appsettings.json deserialisation target
    public class AppSettings
    {
        [JsonProperty("server")] public string? Server { get; set; }
        [JsonProperty("TenantDisplayName")] public string? TenantDisplayName { get; set; }
        [JsonProperty("Tenant")] public string? Tenant { get; set; }
        [JsonProperty("Client")] public string? Client { get; set; }
    }
}
