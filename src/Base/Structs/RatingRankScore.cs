/*
 * A user's score and rank on one leaderboard, as GetRatingRankScore reads them.
 */
namespace Obravel.Redis.Rating.Base.Structs
{
    /// <summary>
    /// Score and zero-based rank of a user
    /// </summary>
    public struct RatingRankScore
    {
        public int Score { get; set; }

        public int Rank { get; set; }
    }
}
