/*
 * Settings held as public fields with no behaviour; schedule times are stored as hour:minute text,
 * and salary, schedule, mode, opacity and scale start with defaults, while both position fields
 * start at -1.
 */
namespace MoyuDesktopWidget {
    public class WidgetConfig {
        public int Skin;
        public bool OvertimeLive;
        public double BaseMoyuAmount;
        public double BaseMoyuMs;
        public bool LocalTimerRunning;
        public long LocalTimerStartMs;
        public string Mode = "moyu";
        public double Salary = 9600d;
        public string StartTime = "09:00";
        public string EndTime = "18:00";
        public string BreakStart = "12:00";
        public string BreakEnd = "13:00";
        public string StatsDate = "";
        public string PairCode = "";
        public double Opacity = 0.98;
        public double Scale = 1d;
        public double Left = -1d;
        public double Top = -1d;
    }
}
