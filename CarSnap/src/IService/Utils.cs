/*
 * Turns the time between two DateTimes into a short relative string, showing at most the two
 * largest nonzero units among days, hours and minutes.
 */
using System;

namespace IService
{
    public class Utils
    {
        public static string getDiffTimeStr(DateTime start, DateTime end) {
            string diffStr = string.Empty;
            // If end is before start, every component is negative, all checks fail and the result
            // is "just now.".
            TimeSpan diffTimes = end - start;

            // For 1 day, 0 hours and 30 minutes the result is "1d ago."; minutes are dropped
            // whenever days are shown.
            if (diffTimes.Days > 0) {
                if (diffTimes.Hours > 0) {
                    diffStr = diffTimes.Days + "d " + diffTimes.Hours + "h ago.";
                } else {
                    diffStr = diffTimes.Days + "d ago.";
                }
            } else {
                if (diffTimes.Hours > 0) {
                    if (diffTimes.Minutes > 0) {
                        diffStr = diffTimes.Hours + "h " + diffTimes.Minutes + "m ago.";
                    } else {
                        diffStr = diffTimes.Hours + "h ago.";
                    }
                } else {
                    // For 2 hours 5 minutes the branch above gives "2h 5m ago."; under one minute
                    // ends in "just now.".
                    if (diffTimes.Minutes > 0) {
                        diffStr = diffTimes.Minutes + "m ago.";
                    } else {
                        diffStr = "just now.";
                    }
                }
            }
            return diffStr;
        }
    }
}
