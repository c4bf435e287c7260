/*
 * One activity log entry records when it happened, which user acted, and its text.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    public class ActivityLogModel
    {
        public DateTime Date { get; set; }

        public string Username { get; set; }

        public string Text { get; set; }
    }
}
