using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Grunt
{
    // ---------------------------------------------------------------------------
    // DialogWindow
    // WPF notification window.
    //
    // 'big'   — large window, always on top, activates when shown
    // 'small' — standard window, does not steal focus
    //
    // OnTop forces Topmost=true on any dialog type.
    // BlurScreen dims the whole screen behind the window using a transparent overlay.
    // ---------------------------------------------------------------------------
    internal static class DialogWindow
    {
        public static void ShowOnNewThread(
            string tenantDisplayName,
            string subtitle,
            string message,
            string dialogType,   // "big" | "small"
            ParsedDialogOpts opts,
            string logoPath,
            Action onClosed = null)
        {
            var thread = new Thread(() => Show(tenantDisplayName, subtitle, message, dialogType, opts, logoPath, onClosed));
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Show(
            string tenantDisplayName, string subtitle, string message,
            string dialogType, ParsedDialogOpts opts, string logoPath, Action onClosed)
        {
            bool isBig = dialogType.Equals("big", StringComparison.OrdinalIgnoreCase);
            bool isSmall = dialogType.Equals("small", StringComparison.OrdinalIgnoreCase);

            // ------------------------------------------------------------------
            // Blur / dim overlay
            // A fullscreen semi-transparent borderless window sits behind the
            // dialog so the user's screen appears dimmed.
            // ------------------------------------------------------------------
            Window overlay = null;
            if (opts.BlurScreen && (isBig || isSmall))
            {
                overlay = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = new SolidColorBrush(Color.FromArgb(180, 0, 0, 0)),
                    Left = 0,
                    Top = 0,
                    Width = SystemParameters.VirtualScreenWidth,
                    Height = SystemParameters.VirtualScreenHeight,
                    Topmost = true,
                    ShowInTaskbar = false,
                    IsHitTestVisible = false,
                    WindowStartupLocation = WindowStartupLocation.Manual
                };
                overlay.Show();
            }

            // ------------------------------------------------------------------
            // Main dialog window
            // ------------------------------------------------------------------
            // Big dialogs are centred manually on the primary screen.
            double bigLeft = isBig ? (SystemParameters.PrimaryScreenWidth  / 2) - 600 : 0;
            double bigTop  = isBig ? (SystemParameters.PrimaryScreenHeight / 2) - 300 : 0;

            var window = new Window
            {
                Title                 = $"Message from {tenantDisplayName}",
                Width                 = isBig ? 1200 : 400,
                Height                = isBig ? 600 : 220,
                WindowStartupLocation = WindowStartupLocation.Manual,
                ResizeMode            = ResizeMode.NoResize,
                // Topmost always true for big dialogs so they cover the overlay
                Topmost               = opts.OnTop || isBig,
                // Big activates on top; small does not steal focus
                ShowActivated         = isBig,
                Left                  = bigLeft,
                Top                   = bigTop
            };

            if (File.Exists(logoPath))
            {
                try
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri(logoPath, UriKind.Absolute);
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    window.Icon = bi;
                }
                catch { }
            }

            // Ensure the overlay closes when the dialog closes
            if (overlay != null)
                window.Closed += (_, __) => overlay.Close();

            // Notify the caller that this dialog has closed
            if (onClosed != null)
                window.Closed += (_, __) => onClosed();

            // Layout grid — logo left, text right
            var grid = new Grid { Margin = new Thickness(16) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var logo = new Image
            {
                Width = isBig ? 128 : 64,
                Height = isBig ? 128 : 64,
                Margin = new Thickness(0, 0, 16, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            if (File.Exists(logoPath))
            {
                var logoImage = new BitmapImage();
                logoImage.BeginInit();
                logoImage.UriSource = new Uri(logoPath, UriKind.Absolute);
                logoImage.CacheOption = BitmapCacheOption.OnLoad;
                logoImage.EndInit();
                logo.Source = logoImage;
            }
            Grid.SetColumn(logo, 0);
            grid.Children.Add(logo);

            var textPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(textPanel, 1);

            var titleBlock = new TextBlock
            {
                Text = subtitle,
                FontSize = isBig ? 36 : 18,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 10),
                TextWrapping = TextWrapping.Wrap
            };

            var msgBlock = new TextBlock
            {
                Text = message,
                FontSize = isBig ? 28 : 14,
                TextWrapping = TextWrapping.Wrap
            };

            // Buttons
            var btnPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 16, 0, 0) };

            var okBtn = new Button { Content = opts.ButtonText, Width = isBig ? 140 : 80, Margin = new Thickness(0, 0, 8, 0) };
            okBtn.Click += (_, __) => window.Close();
            btnPanel.Children.Add(okBtn);

            if (!string.IsNullOrWhiteSpace(opts.InfoUrl))
            {
                var infoBtn = new Button { Content = "More Info", Width = isBig ? 140 : 80 };
                infoBtn.Click += (_, __) =>
                {
                    try
                    {
                        if (Uri.TryCreate(opts.InfoUrl, UriKind.Absolute, out var u) &&
                            (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps))
                        {
                            System.Diagnostics.Process.Start(
                                new System.Diagnostics.ProcessStartInfo(opts.InfoUrl) { UseShellExecute = true });
                        }
                    }
                    catch { }
                };
                btnPanel.Children.Add(infoBtn);
            }

            textPanel.Children.Add(titleBlock);
            textPanel.Children.Add(msgBlock);
            textPanel.Children.Add(btnPanel);
            grid.Children.Add(textPanel);

            window.Content = grid;
            window.ShowDialog();
        }
    }
}
