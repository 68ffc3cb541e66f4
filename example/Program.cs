/*
 * Example caller: keeps a weekly best-score board in the Redis server that REDIS_HOST and
 * REDIS_PORT name (localhost and 6379 when unset) and prints it back.
 */
using System;
using Obravel.Redis.Rating;
using Obravel.Redis.Rating.Base.Enums;
using Obravel.Redis.Rating.Models;
using ServiceStack.Redis;

namespace Example
{
    /// <summary>
    /// Best score of each player in one week
    /// </summary>
    public class WeeklyBestRating : BaseRating
    {
        public WeeklyBestRating(int week)
        {
            AppendToKey("week");
            AppendToKey(week);
        }

        public override RatingType Type => RatingType.Max;
        public override string Item => "score";
    }

    public static class Program
    {
        public static void Main()
        {
            var host = Environment.GetEnvironmentVariable("REDIS_HOST") ?? "localhost";
            var port = int.Parse(Environment.GetEnvironmentVariable("REDIS_PORT") ?? "6379");
            using var redisClient = new RedisClient(host, port);

            var rating = new WeeklyBestRating(51);
            redisClient.CleanRating(rating);
            redisClient.AddOrUpdateRating(rating, 1, 40);
            redisClient.AddOrUpdateRating(rating, 2, 75);
            redisClient.AddOrUpdateRating(rating, 1, 90);
            redisClient.AddOrUpdateRating(rating, 1, 30);

            Console.WriteLine($"{rating.Key}: {redisClient.GetRatingCount(rating)} players");
            foreach (var entry in redisClient.GetRatingTopWithScore(rating, 0, 9))
            {
                Console.WriteLine($"user {entry.Key}: {entry.Value}");
            }

            var user1 = redisClient.GetRatingRankScore(rating, 1);
            Console.WriteLine($"user 1 is at rank {user1.Rank} with {user1.Score}");
        }
    }
}
