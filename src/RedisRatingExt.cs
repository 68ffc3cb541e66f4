/*
 * Extension methods keep game leaderboards in Redis sorted sets, where each player ID string is a
 * member and the player's points are its score. Write calls go through AddOrUpdateRating, which
 * picks a store rule from the board's Type and sends it to one of the increment, max or min
 * helpers, or to a plain overwrite. Every method reads the Redis key from the BaseRating it is
 * given, so two boards share data exactly when their keys match. Read methods rank players by
 * descending score, so the highest score comes first.
 */
using System;
using System.Globalization;
using Obravel.Redis.Rating.Base.Enums;
using Obravel.Redis.Rating.Models;
using ServiceStack.Redis;

namespace Obravel.Redis.Rating
{
    /// <summary>
    /// Expansion class for IRedisClient redis client
    /// <para></para>
    /// Logic:
    ///     Leaderboard - ranking is implemented through SortedSet and methods in this class or interface IRating
    ///         Player ID is the element
    ///         Player points are scores
    /// </summary>
    public static partial class RedisRatingExt
    {
        /// <summary>
        /// Add or update rating
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="userId"></param>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        public static void AddOrUpdateRating(this IRedisClient redisClient, BaseRating baseRating, long userId, double value, double? defaultValue = null)
                => redisClient.AddOrUpdateRating(baseRating, userId.ToString(CultureInfo.InvariantCulture), value, defaultValue);

        /// <summary>
        /// The rule depends on baseRating.Type: Min and Max keep only a lower or higher score,
        /// IncreaseBy adds to the stored total, and Wins overwrites it with value. Any other type
        /// throws. defaultValue is used only for IncreaseBy, and 0 stands in when it is null.
        /// </summary>
        public static void AddOrUpdateRating(this IRedisClient redisClient, BaseRating baseRating, string userId, double value, double? defaultValue = null)
        {
            // The rating's Type decides which write rule applies to value.
            switch (baseRating.Type)
            {
                case RatingType.Min:
                    redisClient.SetMinRating(baseRating.Key, userId, value);
                    break;

                case RatingType.Max:
                    redisClient.SetMaxRating(baseRating.Key, userId, value);
                    break;

                case RatingType.IncreaseBy:
                    // A null defaultValue makes a new member's running total start at 0.
                    redisClient.IncreaseRating(baseRating.Key, userId, value, defaultValue ?? 0);
                    break;

                case RatingType.Wins:
                    redisClient.AddItemToSortedSet(baseRating.Key, userId, value);
                    break;

                case RatingType.Average:
                    // Average has no write rule here, so this call always throws for it.
                    throw new NotSupportedException();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A player who is not yet on the board is first seeded with defaultValue, so the increment
        /// starts from that value and not from zero. For example, default 100 and increment 5
        /// returns 105. The result is the new score.
        /// </summary>
        public static double IncreaseRating(this IRedisClient redisClient, string sortedSetKey, string userId, double incrementBy, double defaultValue)
        {
            if (!redisClient.SortedSetContainsItem(sortedSetKey, userId.ToString(CultureInfo.InvariantCulture)))
            {
                redisClient.AddItemToSortedSet(sortedSetKey, userId.ToString(CultureInfo.InvariantCulture), defaultValue);
            }

            return redisClient.IncrementItemInSortedSet(sortedSetKey, userId.ToString(CultureInfo.InvariantCulture), incrementBy);
        }

        /// <summary>
        /// The higher score is kept. If 40 is stored, a score of 30 leaves 40 and a score of 50
        /// stores 50. A player not yet on the board gets the score as given. The return value is
        /// the score stored after these steps.
        /// </summary>
        public static double SetMaxRating(this IRedisClient redisClient, string sortedSetKey, string userId, double score)
        {
            if (redisClient.SortedSetContainsItem(sortedSetKey, userId))
            {
                var last = redisClient.GetItemScoreInSortedSet(sortedSetKey, userId);
                if (score > last)
                {
                    redisClient.AddItemToSortedSet(sortedSetKey, userId, score);
                }
            }
            else
            {
                redisClient.AddItemToSortedSet(sortedSetKey, userId, score);
            }

            return redisClient.GetItemScoreInSortedSet(sortedSetKey, userId);
        }

        /// <summary>
        /// This mirrors SetMaxRating but keeps the lower score. If 40 is stored, a score of 50
        /// leaves 40 and a score of 30 stores 30.
        /// </summary>
        public static double SetMinRating(this IRedisClient redisClient, string sortedSetKey, string userId, double score)
        {
            if (redisClient.SortedSetContainsItem(sortedSetKey, userId))
            {
                var last = redisClient.GetItemScoreInSortedSet(sortedSetKey, userId);
                if (score < last)
                {
                    redisClient.AddItemToSortedSet(sortedSetKey, userId, score);
                }
            }
            else
            {
                redisClient.AddItemToSortedSet(sortedSetKey, userId, score);
            }

            return redisClient.GetItemScoreInSortedSet(sortedSetKey, userId);
        }

        #region System function

        /// <summary>
        /// Deletes every rating board, that is every key under BaseRating's prefix.
        /// </summary>
        public static void CleanRatings(this IRedisClient redisClient)
        {
            redisClient.RemoveAll(redisClient.SearchKeys(BaseRating.RatingKey + "*"));
        }

        /// <summary>
        /// Remove user from all ratings
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="userId"></param>
        public static void RemoveFromRatings(this IRedisClient redisClient, long userId)
        {
            var strUserId = userId.ToString(CultureInfo.InvariantCulture);
            foreach (var key in redisClient.SearchKeys(BaseRating.RatingKey + "*"))
            {
                redisClient.RemoveItemFromSortedSet(key, strUserId);
            }
        }
        #endregion
    }
}
