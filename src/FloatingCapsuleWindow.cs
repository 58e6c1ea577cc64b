/*
 * Shows a frameless, transparent, always-on-top capsule whose text is refreshed every second:
 * either accumulated moyu time with its money value, or today's pay so far. Settings are loaded
 * from an XML file beside the executable, changed by dragging or by context menu items, and
 * written back after each change. Money uses a per-second rate derived from a monthly salary and
 * the configured work hours. A preview instance neither reads nor writes the file, attaches no
 * handlers or timer, and is used by RenderPreviewSet to export one PNG per skin.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace MoyuDesktopWidget {
    /// <summary>
    /// The always-on-top capsule showing today's moyu time and money, or today's work pay.
    /// </summary>
    public class FloatingCapsuleWindow : Window {
        /// <summary>
        /// config.Skin indexes this array, so it must be 0 or 1.
        /// </summary>
        private static readonly Brush[] Skins = { Brushes.DimGray, Brushes.Teal };
        private static readonly string ConfigPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "widget-config.xml");
        private static readonly XmlSerializer Serializer =
            new XmlSerializer(typeof(WidgetConfig));

        private readonly bool preview;
        /// <summary>
        /// The defaults stay in use for a preview or when no settings file exists; otherwise the
        /// constructor replaces them with the deserialized settings.
        /// </summary>
        private readonly WidgetConfig config = new WidgetConfig();
        private readonly Border capsule = new Border { CornerRadius = new CornerRadius(18) };
        private readonly TextBlock text =
            new TextBlock { Foreground = Brushes.White, FontSize = 16 };

        public FloatingCapsuleWindow(bool preview) {
            this.preview = preview;
            // A preview shows the defaults and leaves the settings file alone.
            if (!preview && File.Exists(ConfigPath)) {
                using (var stream = File.OpenRead(ConfigPath)) {
                    config = (WidgetConfig)Serializer.Deserialize(stream);
                }
            }
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            Topmost = true;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Opacity = config.Opacity;
            capsule.LayoutTransform = new ScaleTransform(config.Scale, config.Scale);
            capsule.Padding = new Thickness(16, 6, 16, 6);
            capsule.Background = Skins[config.Skin];
            capsule.Child = text;
            Content = capsule;
            Left = config.Left;
            Top = config.Top;
            // Both coordinates at -1 mean no saved position, so the window opens centered instead
            // of at those coordinates.
            if (config.Left == -1d && config.Top == -1d) {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // This runs before the preview return so that a preview window already has text to
            // render.
            Refresh();
            if (preview) {
                return;
            }

            MouseLeftButtonDown += (s, e) => {
                // DragMove returns only after the mouse is released, so the Left and Top read next
                // are the final position that gets saved.
                DragMove();
                config.Left = Left;
                config.Top = Top;
                Save();
            };
            ContextMenu = new ContextMenu();
            AddMenuItem("开始/停止摸鱼", ToggleMoyu);
            AddMenuItem("切换模式", () => config.Mode = config.Mode == "moyu" ? "work" : "moyu");
            AddMenuItem("退出", Application.Current.Shutdown);
            // This constructor starts the timer at once; it calls Refresh every second on this
            // window's dispatcher.
            new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal,
                (s, e) => Refresh(), Dispatcher);
        }

        public void RenderPreviewSet(string outputDir) {
            for (int i = 0; i < Skins.Length; i++) {
                capsule.Background = Skins[i];
                // Forces a layout pass so ActualWidth and ActualHeight match the current skin;
                // Math.Ceiling rounds a width of 123.4 up to 124 so no edge is clipped.
                UpdateLayout();
                var bitmap = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth),
                    (int)Math.Ceiling(ActualHeight), 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(this);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = File.Create(Path.Combine(outputDir, "skin" + i + ".png"))) {
                    encoder.Save(stream);
                }
            }
        }

        private void Save() {
            if (!preview) {
                using (var stream = File.Create(ConfigPath)) {
                    Serializer.Serialize(stream, config);
                }
            }
        }

        private void AddMenuItem(string header, Action change) {
            var item = new MenuItem { Header = header };
            // Each menu action is saved and redrawn straight away rather than waiting for the next
            // timer tick.
            item.Click += (s, e) => {
                change();
                Save();
                Refresh();
            };
            ContextMenu.Items.Add(item);
        }

        /// <summary>
        /// Returns the seconds from StartTime to now, minus any overlap with the break. With a
        /// 09:00 start and a 12:00–13:00 break, 14:00 gives 5h − 1h = 14400 s. At 11:00, the rest
        /// is −1h and is clamped to 0. Any time before the start gives 0.
        /// </summary>
        private double WorkedSeconds(TimeSpan now) {
            TimeSpan end = TimeSpan.Parse(config.EndTime);
            TimeSpan breakEnd = TimeSpan.Parse(config.BreakEnd);
            if (!config.OvertimeLive && now > end) {
                now = end;
            }
            TimeSpan rest = (now < breakEnd ? now : breakEnd) - TimeSpan.Parse(config.BreakStart);
            TimeSpan worked = now - TimeSpan.Parse(config.StartTime);
            return Math.Max(0d, worked.TotalSeconds - Math.Max(0d, rest.TotalSeconds));
        }

        // 21.75 is the average count of paid days in a month.
        private double RatePerSecond() {
            // With a salary of 21750, the daily pay is 1000. A 09:00–18:00 day with a one-hour
            // break gives 28800 s, so the rate is about 0.0347 per second.
            return config.Salary / 21.75 / WorkedSeconds(TimeSpan.Parse(config.EndTime));
        }

        private double RunningMs() {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // The elapsed time is measured in UTC Unix milliseconds, so it does not depend on the
            // local time zone.
            return config.LocalTimerRunning ? now - config.LocalTimerStartMs : 0d;
        }

        private void ToggleMoyu() {
            double runningMs = RunningMs();
            // Folds the running stretch into the base totals before flipping the state. When the
            // timer is starting, RunningMs is 0, so only the start stamp changes.
            config.BaseMoyuMs += runningMs;
            config.BaseMoyuAmount += runningMs / 1000d * RatePerSecond();
            config.LocalTimerStartMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            config.LocalTimerRunning = !config.LocalTimerRunning;
        }

        private void Refresh() {
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // The first refresh on a new day resets both totals and saves them.
            if (config.StatsDate != today) {
                config.BaseMoyuAmount = config.BaseMoyuMs = 0d;
                config.StatsDate = today;
                Save();
            }
            double runningMs = RunningMs(), rate = RatePerSecond();
            text.Text = config.Mode == "moyu"
                ? string.Format("摸鱼 {0:hh\\:mm\\:ss} ¥{1:F2}",
                    TimeSpan.FromMilliseconds(config.BaseMoyuMs + runningMs),
                    config.BaseMoyuAmount + runningMs / 1000d * rate)
                : string.Format("今日 ¥{0:F2}", WorkedSeconds(DateTime.Now.TimeOfDay) * rate);
        }
    }
}
