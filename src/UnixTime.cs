using System;

namespace Dratalor.API
{
    public static class UnixTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC; a local time is converted to UTC first.
        /// </summary>
        public static int ToUnixTime(DateTime dateTime)
        {
            return (int)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
