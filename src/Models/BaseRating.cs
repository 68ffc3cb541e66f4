/*
 * Builds each leaderboard's Redis key. The key starts with a fixed prefix, subclasses add
 * colon-separated segments, and Key rebuilds the full string on every read.
 * Subclasses also give the rating type, which selects the write rule.
 */
using System.Text;
using Obravel.Redis.Rating.Base.Enums;

namespace Obravel.Redis.Rating.Models
{
    /// <summary>
    /// Redis Add
    /// Ranking key
    /// </summary>
    public abstract class BaseRating
    {
        /// <summary>
        /// RedisKey name
        /// </summary>
        internal const string RatingKey = "urn:Rating";

        public abstract RatingType Type { get; }
        public abstract string Item { get; }

        private StringBuilder KeySb { get; }

        /// <summary>
        /// Key is built from the builder each time it is read, so parts appended later change the
        /// key.
        /// </summary>
        public string Key => KeySb.ToString();

        protected BaseRating()
        {
            KeySb = new StringBuilder(RatingKey);
        }

        protected void AppendToKey(object value)
        {
            AppendToKey(value.ToString());
        }

        /// <summary>
        /// Each call adds ":" and the value, so calling it with "daily" and then 5 gives the prefix
        /// followed by ":daily:5".
        /// </summary>
        protected void AppendToKey(string value)
        {
            // For example, appending 5 and then "week" gives "urn:Rating:5:week".
            KeySb.AppendFormat(":{0}", value);
        }
    }
}
