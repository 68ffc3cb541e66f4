/*
 * Builds a leaderboard's store key from a fixed prefix plus parts that subclasses append, each
 * after a colon. Subclasses also give the rating type, which selects the write rule.
 */
using System.Text;
using Obravel.Redis.Rating.Base.Enums;

namespace Obravel.Redis.Rating.Models
{
    public abstract class BaseRating
    {
        private const string RatingKey = "urn:Rating";


        private StringBuilder KeySb { get; }

        /// <summary>
        /// Key is built from the builder each time it is read, so parts appended later change the
        /// key.
        /// </summary>
        public string Key => KeySb.ToString();

        public abstract RatingType Type { get; }
        public abstract string Item { get; }


        protected BaseRating()
        {
            KeySb = new StringBuilder(RatingKey);
        }

        protected void AppendToKey(object value)
        {
            AppendToKey(value.ToString());
        }

        protected void AppendToKey(string value)
        {
            // For example, appending 5 and then "week" gives "urn:Rating:5:week".
            KeySb.AppendFormat(":{0}", value);
        }
    }
}
