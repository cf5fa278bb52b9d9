using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DralaRia.Feedback
{
    /// <summary>
    /// The reward owed for one kind of feedback once it is resolved:
    /// what is granted and which language keys the toast shows.
    /// </summary>
    public sealed class FeedbackReward
    {
        /// <summary><c>complaint</c> | <c>suggestion</c> | <c>bug</c>.</summary>
        public string Kind { get; set; }

        /// <summary>What is granted.</summary>
        public string Item { get; set; }

        /// <summary>Language key of what is shown for one report.</summary>
        public string ToastKey { get; set; }

        /// <summary>Shown instead of <see cref="ToastKey"/> when there is already a reward in this account.</summary>
        public string AgainKey { get; set; }
    }

    /// <summary>
    /// The kinds of feedback and their rewards, read from data. An unknown
    /// kind, a repeated kind or a reward without a toast key rejects the file.
    /// </summary>
    public sealed class FeedbackRewards
    {
        private readonly Dictionary<FeedbackKind, FeedbackReward> _byKind
            = new Dictionary<FeedbackKind, FeedbackReward>();

        /// <summary>
        /// Each call builds a fresh instance, so callers cannot share state through it.
        /// </summary>
        public static FeedbackRewards Empty => new FeedbackRewards();

        /// <summary>Validates the file as a whole before accepting it.</summary>
        public static FeedbackRewards FromJson(string json)
        {
            var set = new FeedbackRewards();
            // A null input is deserialised from an empty string, which gives null and so an empty
            // set; malformed JSON throws a JsonException to the caller.
            var file = JsonConvert.DeserializeObject<RewardsFile>(json ?? string.Empty, Json);
            if (file?.Rewards == null)
            {
                return set;
            }

            foreach (var reward in file.Rewards)
            {
                if (reward == null)
                {
                    continue;
                }
                // Kinds are matched exactly in lower case, so "Bug" rejects the whole file.
                if (!FeedbackRules.TryParseKind(reward.Kind, out var kind))
                {
                    throw new FormatException($"Unknown feedback kind '{reward.Kind}'.");
                }
                // No partial set ever escapes: any throw loses the whole set, which was only a
                // local until now.
                if (set._byKind.ContainsKey(kind))
                {
                    throw new FormatException($"Two rewards for '{reward.Kind}'.");
                }
                if (string.IsNullOrEmpty(reward.ToastKey))
                {
                    throw new FormatException($"The reward for '{reward.Kind}' has no toastKey.");
                }
                set._byKind[kind] = reward;
            }
            return set;
        }

        /// <summary>Every reward declared.</summary>
        public IEnumerable<FeedbackReward> All
        {
            get { return _byKind.Values; }
        }

        /// <summary>The reward of a kind, or nothing.</summary>
        public FeedbackReward For(FeedbackKind kind)
        {
            return _byKind.TryGetValue(kind, out var reward) ? reward : null;
        }

        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
        };

        private sealed class RewardsFile
        {
            public int Version { get; set; }
            public List<FeedbackReward> Rewards { get; set; }
        }
    }
}
