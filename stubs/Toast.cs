// Stand-in for Windows' toast platform, compiled into Grunt.exe off Windows only (see README).
// The package's netstandard1.4 build makes the toast content but has no Show: this Show makes the
// toast from the builder's XML, lets the caller customise it, and "shows" it as one line on standard output.
using System;

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public ToastNotification(string content) { Content = content; }
        public string Content { get; }
        public DateTimeOffset? ExpirationTime { get; set; }
    }
}

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public delegate void CustomizeToast(Windows.UI.Notifications.ToastNotification toast);

    public static class ToastContentBuilderExtensions
    {
        public static void Show(this ToastContentBuilder builder, CustomizeToast customize)
        {
            var toast = new Windows.UI.Notifications.ToastNotification(builder.GetToastContent().GetContent());
            customize?.Invoke(toast);
            Console.WriteLine($"TOAST expires {toast.ExpirationTime:yyyy-MM-dd HH:mm:ss}: {toast.Content}");
        }
    }
}
