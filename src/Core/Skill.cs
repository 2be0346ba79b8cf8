using System;
using System.Collections.Generic;
using System.Linq;

namespace Crimson.Aim.Core
{
    public static class Skill
    {
        public static readonly (string Name, int Min, string Color)[] Ranks =
        {
            ("Bronze", 0, "#C07A45"), ("Silver", 20, "#B8C2D6"), ("Gold", 35, "#FFC83D"),
            ("Platinum", 50, "#5FE3D0"), ("Diamond", 63, "#5AA9FF"), ("Elite", 75, "#C38BFF"),
            ("Champion", 86, "#FF8A3D"), ("Crimson", 94, "#FF2D4B"),
        };

        /// <summary>
        /// Rating for a scenario: the average of the three best per-minute scores from the
        /// last 30 days (runs under 20 seconds are skipped), measured against the pro score.
        /// Returns -1 when there is no data.
        /// </summary>
        public static double Rating(History h, Scenario s, DateTime now)
        {
            // Scores are normalised to per minute. For example, 5000 in 30 s gives 10000.
            var recent = h.For(s.Id)
                .Where(r => (now - r.Time).TotalDays <= 30 && r.Seconds >= 20)
                .Select(r => r.Score * 60.0 / r.Seconds)
                .OrderByDescending(x => x)
                .Take(3)
                .ToList();
            if (recent.Count == 0) return -1;

            double perf = recent.Average() / s.ProScore;
            // A saturating curve scaled so that matching the pro score gives 100 before the 0.95
            // factor. Pro pace rates 95, and half the pro score rates about 66. A rating of 100
            // needs roughly 1.6× the pro score.
            double skill = 100.0 * (1 - Math.Exp(-1.6 * perf)) / (1 - Math.Exp(-1.6));
            return Math.Round(Math.Max(0, Math.Min(100, skill * 0.95)));
        }

        /// <summary>Per-category ratings (best scenario in the category), -1 if nothing played.</summary>
        public static Dictionary<string, double> Categories(History h, DateTime now)
        {
            var byCat = new Dictionary<string, double>();
            foreach (var cat in Scenarios.Categories)
            {
                // Each category uses its best scenario, not an average, so one strong exercise
                // carries the whole category.
                var ratings = Scenarios.All().Where(s => s.Category == cat)
                                             .Select(s => Rating(h, s, now))
                                             .Where(v => v >= 0).ToList();
                // Categories with no rated runs stay at -1 and are left out of Overall.
                byCat[cat] = ratings.Count == 0 ? -1 : Math.Round(ratings.Max());
            }
            return byCat;
        }

        /// <summary>Overall rating: mean of played categories. -1 when nothing played.</summary>
        public static double Overall(History h, DateTime now)
        {
            var played = Categories(h, now).Values.Where(v => v >= 0).ToList();
            return played.Count == 0 ? -1 : Math.Round(played.Average());
        }

        public static (string Name, string Color, int NextAt) Rank(double overall)
        {
            if (overall < 0) return ("Unranked", "#8A93AD", 0);
            int idx = 0;
            // This relies on Ranks being in ascending Min order; the last threshold met wins.
            for (int i = 0; i < Ranks.Length; i++) if (overall >= Ranks[i].Min) idx = i;
            // At the top rank, the next threshold is reported as 100.
            int next = idx + 1 < Ranks.Length ? Ranks[idx + 1].Min : 100;
            return (Ranks[idx].Name, Ranks[idx].Color, next);
        }
    }
}
