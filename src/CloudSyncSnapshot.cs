/*
 * Plain data holder with public fields and no behaviour; the nickname, sponsor text and price
 * start with defaults, and all other fields start at zero, false, empty text or the minimum
 * DateTime until assigned.
 */
using System;

namespace MoyuDesktopWidget {
    public class CloudSyncSnapshot {
        public DateTime ReceivedAtUtc;
        public bool Configured;
        public double RatePerSecond;
        public double MoyuRaw;
        public double MoyuDurationMs;
        public bool MoyuTicking;
        public bool ActiveRunning;
        public double WorkRaw;
        public bool WorkTicking;
        public int ShiftPercent;
        public string Nickname = "工位摸鱼人";
        public string ActiveCategory = "";
        public double SponsorPrice = 16d;
        public string SponsorName = "冰美式";
    }
}
