/*
 * Extension methods keep game leaderboards in Redis sorted sets, where each player ID string is a
 * member and the player's points are its score. Write calls go through AddOrUpdateRating, which
 * picks a store rule from the board's Type and sends it to one of the increment, max or min
 * helpers, or to a plain overwrite. Every method reads the Redis key from the BaseRating it is
 * given, so two boards share data exactly when their keys match. Read methods rank players by
 * descending score, so the highest score comes first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obravel.Redis.Rating.Base.Enums;
using Obravel.Redis.Rating.Base.Structs;
using Obravel.Redis.Rating.Models;
using ServiceStack.CacheAccess;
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
    public static class RedisRatingExt
    {
        public static void AddOrUpdateRating(this IRedisClient redisClient, BaseRating baseRating, long userId, double value, double? defaultValue = null)
                => redisClient.AddOrUpdateRating(baseRating, userId.ToString(CultureInfo.InvariantCulture), value, defaultValue);

        /// <summary>
        /// The rule depends on baseRating.Type: Min and Max keep only a lower or higher score,
        /// IncreaseBy adds to the stored total, and Wins overwrites it with value. Any other type
        /// throws. defaultValue is used only for IncreaseBy, and 0 stands in when it is null.
        /// </summary>
        public static void AddOrUpdateRating(this IRedisClient redisClient, BaseRating baseRating, string userId, double value, double? defaultValue = null)
        {
            switch (baseRating.Type)
            {
                case RatingType.Min:
                    redisClient.SetMinRating(baseRating.Key, userId, value);
                    break;

                case RatingType.Max:
                    redisClient.SetMaxRating(baseRating.Key, userId, value);
                    break;

                case RatingType.IncreaseBy:
                    redisClient.IncreaseRating(baseRating.Key, userId, value, defaultValue ?? 0);
                    break;

                case RatingType.Wins:
                    redisClient.AddItemToSortedSet(baseRating.Key, userId, value);
                    break;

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
                var getScoreForUser = redisClient.GetItemScoreInSortedSet(sortedSetKey, userId);
                if (score > getScoreForUser)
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
                var getScoreForUser = redisClient.GetItemScoreInSortedSet(sortedSetKey, userId);
                if (score < getScoreForUser)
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
        /// The rank is the zero-based position in descending score order, so the top player gets 0.
        /// </summary>
        public static long GetRatingRank(this IRedisClient redisClient, BaseRating baseRating, long userId)
            => redisClient.GetItemIndexInSortedSetDesc(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture));

        public static double GetRatingScore(this IRedisClient redisClient, BaseRating baseRating, long userId)
            => redisClient.GetItemScoreInSortedSet(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture));

        public static RatingRankScore GetRatingRankScore(this IRedisClient redisClient,
            BaseRating baseRating, long userId)
        {
            // The cast to int drops any fraction, so a stored 12.7 becomes 12.
            var ratingRankScore = new RatingRankScore
            {
                Score = (int) redisClient.GetItemScoreInSortedSet(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture))
            };

            // The rank is read only for a positive score. For a score of zero or below, Rank keeps
            // whatever value RatingRankScore starts with.
            if (ratingRankScore.Score > 0)
            {
                ratingRankScore.Rank = (int) redisClient.GetItemIndexInSortedSetDesc(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture));
            }

            return ratingRankScore;
        }

        /// <summary>
        /// fromRank and toRank are zero-based positions in descending order, and both ends are
        /// included, so 0 to 9 gives the top ten with their scores.
        /// </summary>
        public static IDictionary<string, double> GetRatingTopWithScore(this IRedisClient redisClient, BaseRating baseRating, int fromRank, int toRank)
            => redisClient.GetRangeWithScoresFromSortedSetDesc(baseRating.Key, fromRank, toRank);

        public static IList<string> GetRatingTop(this IRedisClient redisClient, BaseRating baseRating, int fromRank, int toRank)
            => redisClient.GetRangeFromSortedSetDesc(baseRating.Key, fromRank, toRank);

        /// <summary>
        /// This returns every member of the board with its score, with no range limit.
        /// </summary>
        public static IDictionary<string, double> GetRating(this IRedisClient redisClient, BaseRating baseRating)
            => redisClient.GetAllWithScoresFromSortedSet(baseRating.Key);
        
        public static long GetRatingCount(this IRedisClient redisClient, BaseRating baseRating)
            => redisClient.GetSortedSetCount(baseRating.Key);

        /// <summary>
        /// The whole key is deleted, so the board loses all its players at once.
        /// </summary>
        public static void CleanRating(this IRedisClient redisClient, BaseRating baseRating)
            => redisClient.Remove(baseRating.Key);

        /// <summary>
        /// The keys of the given boards are passed to StoreIntersectFromSets, and the result is
        /// written under baseRating's key.
        /// </summary>
        public static void IntersectRating(this IRedisClient redisClient, BaseRating baseRating, params BaseRating[] sets)
          => redisClient.IntersectRating(baseRating.Key, sets.Select(x => x.Key).ToArray());

        private static void IntersectRating(this IRedisClient redisClient, string intoSetId, params string[] setIds)
        {
            redisClient.StoreIntersectFromSets(intoSetId, setIds);
        }

        #region System function

        public static void CleanRatings(this IRedisClient redisClient)
        {
        }

        public static void RemoveFromRatings(this IRedisClient redisClient, long userId)
        {
        }
        #endregion
    }
}
