using System;

namespace DralaRia.Progression.Onboarding
{
    /// <summary>
    /// The tutorial as a row of steps. A child completes each step by doing it. The step is
    /// then praised for a moment, and after that the next one starts.
    ///
    /// When the last step is done, or the tutorial is skipped, the soul is told the tutorial
    /// is finished.
    /// </summary>
    public sealed class TutorialFlow
    {
        public const float WalkMetres = 6f;
        public const float SprintSeconds = 1.5f;
        public const float CrouchSeconds = 1.0f;

        /// <summary>
        /// How long a finished step is praised before the next one starts.
        /// </summary>
        public const float PraiseSeconds = 1.3f;

        /// <summary>
        /// StepCount must match the number of Step values before Done.
        /// </summary>
        public const int StepCount = 8;

        readonly Soul _soul;
        float _amount;
        float _praisedFor;

        public TutorialFlow(Soul soul)
        {
            // With no soul given, a private Soul is made so the finishing calls still have
            // somewhere to go.
            _soul = soul ?? new Soul();
            // A soul that has finished starts the flow at Done, so reports and ticks do nothing.
            if (_soul.TutorialDone) Current = Step.Done;
        }

        public Step Current { get; private set; }
        public bool Praising { get; private set; }
        public bool Skipped { get; private set; }
        public bool IsOver => Current == Step.Done;

        /// <summary>
        /// How far through the current step they are, from 0 to 1. It stays at 1 while the step
        /// is being praised.
        /// </summary>
        public float Progress => Praising
            ? 1f
            : System.Math.Min(1f, _amount / Needed(Current));

        /// <summary>
        /// Which step this is, from one to eight. It stays at eight once the row is done.
        /// </summary>
        public int Number => Math.Min(StepCount, (int)Current + 1);

        /// <summary>
        /// Tells the tutorial what the game just saw the child do. A report for any step other
        /// than the current one is ignored, and so is any report made while a step is being
        /// praised.
        /// </summary>
        public void Report(Step what, float amount = 1f)
        {
            if (IsOver || Praising || what != Current || amount <= 0f) return;

            _amount += amount;
            // Any amount past what is needed is lost, because the step's amount is reset when it
            // moves on.
            if (_amount >= Needed(Current)) { Praising = true; _praisedFor = 0f; }
        }

        public void Tick(float seconds)
        {
            if (!Praising || seconds <= 0f) return;
            _praisedFor += seconds;
            // Praise lasts until at least 1.3 seconds of ticks add up, so one long tick ends it at
            // once.
            if (_praisedFor < PraiseSeconds) return;

            Praising = false;
            _amount = 0f;
            // Steps follow the order of the enum, so reordering the values reorders the tutorial.
            Current++;
            if (IsOver) _soul.FinishTutorial();
        }

        /// <summary>
        /// Lets a child who already knows all this end the tutorial at once.
        /// </summary>
        public void Skip()
        {
            if (IsOver) return;
            Skipped = true;
            Praising = false;
            Current = Step.Done;
            _soul.FinishTutorial();
        }

        static float Needed(Step step) => step switch
        {
            Step.Walk => WalkMetres,
            Step.Sprint => SprintSeconds,
            Step.Crouch => CrouchSeconds,
            _ => 1f,
        };

        public enum Step
        {
            Walk,
            Jump,
            Sprint,
            Crouch,
            Grab,
            Throw,
            Slide,
            Talk,
            Done,
        }
    }
}
