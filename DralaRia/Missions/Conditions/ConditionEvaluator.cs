using System;
using System.Collections.Generic;
using DralaRia.Missions.Definitions;

namespace DralaRia.Missions.Conditions
{
    /// <summary>
    /// What the evaluator can ask about the world, supplied by the game at evaluation time.
    /// </summary>
    public interface IConditionContext
    {
        /// <summary>The current adventure stars.</summary>
        int AdventureStars { get; }

        /// <summary>Whether a mission is completed.</summary>
        bool IsMissionCompleted(string missionId);

        /// <summary>Whether an unlock is granted.</summary>
        bool HasUnlock(string unlockId);

        /// <summary>Whether a location has been discovered in the world.</summary>
        bool HasDiscovered(string locationId);

        /// <summary>How many disciplines the player has practised.</summary>
        int PracticedDisciplineCount { get; }
    }

    /// <summary>
    /// Evaluates missions' activation conditions.
    ///
    /// <para>Conditions are typed and composable, and the set of types is open: more can be
    /// added with <see cref="Register"/> without editing this class. Unknown types fail closed:
    /// <see cref="Evaluate"/> throws rather than guessing.</para>
    /// </summary>
    public sealed class ConditionEvaluator
    {
        /// <summary>
        /// Type names match case-insensitively, so "ALL" and "all" select the same evaluator.
        /// </summary>
        private readonly Dictionary<string, Func<ConditionDefinition, IConditionContext, bool>> _types
            = new Dictionary<string, Func<ConditionDefinition, IConditionContext, bool>>(StringComparer.OrdinalIgnoreCase);

        public ConditionEvaluator()
        {
            // An empty "all" holds; it stops at the first child that fails, so later children are
            // not evaluated.
            Register("all", (c, ctx) =>
            {
                foreach (var child in c.Children)
                {
                    if (!Evaluate(child, ctx))
                        return false;
                }
                return true;
            });

            // An empty "any" fails; it stops at the first child that holds.
            Register("any", (c, ctx) =>
            {
                foreach (var child in c.Children)
                {
                    if (Evaluate(child, ctx))
                        return true;
                }
                return false;
            });

            // Any child count other than exactly one makes "not" false, including zero children.
            Register("not", (c, ctx) => c.Children.Count == 1 && !Evaluate(c.Children[0], ctx));

            // Inclusive threshold: with Value 3, three stars already satisfy it.
            Register("starsAtLeast", (c, ctx) => ctx.AdventureStars >= c.Value);
            Register("missionCompleted", (c, ctx) => ctx.IsMissionCompleted(c.Target));
            Register("hasUnlock", (c, ctx) => ctx.HasUnlock(c.Target));
            Register("discovered", (c, ctx) => ctx.HasDiscovered(c.Target));
            Register("disciplinesPracticed", (c, ctx) => ctx.PracticedDisciplineCount >= c.Value);
        }

        /// <summary>
        /// Registering an existing type, in any letter case, replaces its evaluator, including the
        /// built-in ones.
        /// </summary>
        public void Register(string type, Func<ConditionDefinition, IConditionContext, bool> evaluator)
        {
            if (string.IsNullOrEmpty(type)) throw new ArgumentException("Condition type is required.", nameof(type));
            _types[type] = evaluator ?? throw new ArgumentNullException(nameof(evaluator));
        }

        public bool IsKnown(string type) => type != null && _types.ContainsKey(type);

        /// <summary>True when the condition holds; a null condition always holds.</summary>
        public bool Evaluate(ConditionDefinition condition, IConditionContext context)
        {
            // A null child inside "all" or "any" also holds, because composites recurse through
            // this method.
            if (condition == null) return true;   // no condition = always available
            if (context == null) throw new ArgumentNullException(nameof(context));

            // A null type is looked up as an empty string, which Register never accepts, so it
            // always throws here.
            if (!_types.TryGetValue(condition.Type ?? string.Empty, out var evaluator))
                throw new InvalidOperationException($"Unknown condition type '{condition.Type}'.");

            return evaluator(condition, context);
        }
    }
}
