using System;

namespace InGame.Utils
{
    public static class DateTimeTools
    {
        static readonly string[] units = { "d", "h", "m", "s" };

        /// <summary>
        /// "2d 03h 04m 05s", "3h 04m 05s", "4m 05s", "5s": from the highest unit that isn't zero down to seconds.
        /// </summary>
        public static string countDownDHMS(TimeSpan time)
        {
            return Format(time, 4);
        }

        public static string countDownDHMS(double seconds)
        {
            return Format(TimeSpan.FromSeconds(seconds), 4);
        }

        /// <summary>
        /// The two highest units: "2d 03h", "3h 04m", "4m 05s", "5s".
        /// </summary>
        public static string previewCountDown(TimeSpan time)
        {
            return Format(time, 2);
        }

        /// <summary>
        /// The highest unit only: "2d", "3h", "4m", "5s".
        /// </summary>
        public static string countDownHigherDigit(double seconds)
        {
            return Format(TimeSpan.FromSeconds(seconds), 1);
        }

        static string Format(TimeSpan time, int unitCount)
        {
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;
            int[] parts = { time.Days, time.Hours, time.Minutes, time.Seconds };
            int first = 0;
            while (first < parts.Length - 1 && parts[first] == 0)
                first++;
            string text = parts[first] + units[first];
            for (int i = first + 1; i < parts.Length && i < first + unitCount; i++)
                text += " " + parts[i].ToString("00") + units[i];
            return text;
        }
    }
}
