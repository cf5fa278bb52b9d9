using System.Collections.Generic;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.Sports
{
    using DralaRia.Content;
    using DralaRia.Game.Bootstrap;
    using DralaRia.Game.Player;
    using DralaRia.Game.World;
    using DralaRia.Progression.Sports;

    /// <summary>Counts the goals and the baskets, hands out facts, and times the sprint.</summary>
    public sealed class SportsDirector : MonoBehaviour
    {
        /// <summary>
        /// Times longer than this many seconds are dropped as a walk rather than a sprint.
        /// </summary>
        private const float SlowestSprint = 30f;

        private readonly Dictionary<LocalPlayer, float> _startedAt = new Dictionary<LocalPlayer, float>();

        private GameContext _context;
        private SportsFacts _facts;
        private SportsBook _book;
        private float _sprintLength;
        public void Init(GameContext context, SportsFacts facts, float sprintLength)
        {
            _context = context;
            _facts = facts;
            _book = context.Story.Progress.Sports;
            _sprintLength = sprintLength;
        }

        /// <summary>A goal on the football pitch.</summary>
        public void Goal()
        {
            _book.Goal();
            _context.Sound?.Play2D("ui.reward", 1f, 1f);
            _context.Players.ToastAll(_context.Text.Format("sport.goal", _book.Goals.ToString(), Fact()), "trophy");
        }

        /// <summary>A basket in the basketball court.</summary>
        public void Basket()
        {
            _book.Basket();
            _context.Sound?.Play2D("ui.reward", 1f, 1f);
            _context.Players.ToastAll(_context.Text.Format("sport.basket", _book.Baskets.ToString(), Fact()), "trophy");
        }

        /// <summary>Someone stepped on the start line. Sticks until the finish line is crossed.</summary>
        public void Started(LocalPlayer player)
        {
            if (player == null) return;
            // The "ready" toast shows only on the first touch. Stepping on the line again just
            // restarts the clock.
            if (!_startedAt.ContainsKey(player)) player.Toasts.Push(_context.Text.Get("sport.sprint_ready"), "flag");
            // The timer is kept per player, so several players can run at once.
            _startedAt[player] = Time.time;
        }

        /// <summary>Someone crossed the finish line; only counts after having started.</summary>
        public void Finished(LocalPlayer player)
        {
            if (player == null || !_startedAt.TryGetValue(player, out float started)) return;
            // The start is removed before the time is judged, so a rejected time still needs a new
            // start.
            _startedAt.Remove(player);
            // Rounded to tenths: 5.64 s becomes 5.6 s. The record and the toast use the same
            // rounded value.
            float seconds = Mathf.Round((Time.time - started) * 10f) / 10f;
            // Anything of 0.5 s or less is taken as crossing both lines at once and is not
            // counted.
            if (seconds <= 0.5f || seconds > SlowestSprint) return;
            System.Globalization.CultureInfo culture = Culture();
            (float kmh, int grade) = SportsBook.Speed(_sprintLength, seconds);
            LocalizationTable text = _context.Text;
            _context.Sound?.Play2D("ui.correct", 1f, 1f);
            player.Toasts.Push(text.Format("sport.sprint", Mathf.RoundToInt(_sprintLength).ToString(), seconds.ToString("0.0", culture), kmh.ToString("0.0", culture), grade.ToString()), "flag");
            if (_book.Sprint(seconds))
            {
                _context.Sound?.Play2D("ui.unlock", 1f, 1f);
                _context.Players.ToastAll(text.Format("sport.sprint_record", seconds.ToString("0.0", culture)), "trophy");
            }
        }

        private string Fact()
        {
            int index = _book.NextFact(_facts.Facts.Count);
            // A negative index means there is no fact to give, and the toast gets an empty fact.
            if (index < 0) return "";
            return _context.Text.Get(_facts.Facts[index]);
        }

        // Tenths are "5,7" in Polish and "5.7" everywhere else. The locale need not be installed.
        private System.Globalization.CultureInfo Culture()
        {
            try { return System.Globalization.CultureInfo.GetCultureInfo(_context.Text.Language); }
            catch (System.Globalization.CultureNotFoundException) { return System.Globalization.CultureInfo.InvariantCulture; }
        }
    }

    /// <summary>
    /// The start or the finish line of the sprint: a trigger that tells the director who crossed it.
    /// </summary>
    public sealed class SprintLine : MonoBehaviour
    {
        private SportsDirector _director;
        private bool _finish;

        public void Init(SportsDirector director, bool finish)
        {
            _director = director;
            _finish = finish;
        }

        private void OnTriggerEnter(Collider other)
        {
            LocalPlayer player = other.GetComponentInParent<LocalPlayer>();
            if (player == null) return;
            if (_finish) _director.Finished(player);
            else _director.Started(player);
        }
    }

    /// <summary>
    /// The football goal's trigger: counts the ball when it enters and sends it back to its spot.
    /// </summary>
    public sealed class BallGoal : MonoBehaviour
    {
        private SportsDirector _director;
        private Rigidbody _ball;
        private BallHome _home;

        public void Init(SportsDirector director, Rigidbody ball)
        {
            _director = director;
            _ball = ball;
            _home = ball.GetComponent<BallHome>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_ball == null || other.attachedRigidbody != _ball) return;
            // Still on its way back, so it found the net again.
            if (_home != null && _home.Returning) return;
            _director.Goal();
            // Back to its spot after a moment.
            if (_home != null) _home.Return(1.6f);
        }
    }

    /// <summary>The basketball hoop's trigger: counts the ball falling through it.</summary>
    public sealed class Hoop : MonoBehaviour
    {
        private SportsDirector _director;
        private Rigidbody _ball;
        /// <summary>
        /// It starts at -10 so the very first basket is never inside the 1.5 s window.
        /// </summary>
        private float _scoredAt = -10f;

        public void Init(SportsDirector director, Rigidbody ball)
        {
            _director = director;
            _ball = ball;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_ball == null || other.attachedRigidbody != _ball) return;
            // Going up through the ring is no basket.
            if (PhysicsCompat.GetVelocity(_ball).y > 0f) return;
            // And one throw counts once.
            if (Time.time - _scoredAt < 1.5f) return;
            _scoredAt = Time.time;
            _director.Basket();
        }
    }

    /// <summary>
    /// Puts a ball back on its spot if it strays too far or falls off the pitch, and after a goal.
    /// </summary>
    public sealed class BallHome : MonoBehaviour
    {
        private Rigidbody _body;
        private Vector3 _home;
        private float _range;
        private float _returnAt = -1f;

        /// <summary>
        /// Between being sent back and being back in its place. A ball sitting in the net must not
        /// score again.
        /// </summary>
        public bool Returning => _returnAt > 0f;

        public void Init(Vector3 home, float range)
        {
            _body = GetComponent<Rigidbody>();
            _home = home;
            _range = range;
        }

        /// <summary>Go back after a moment, so a goal reads as a goal before the ball leaves it.</summary>
        public void Return(float delay)
        {
            if (_returnAt < 0f) _returnAt = Time.time + delay;
        }

        private void Update()
        {
            if (_body == null) return;
            Vector3 away = transform.position - _home;
            // The ball is sent back if it drops 4 below its spot or strays past the range across
            // the ground. It waits 3 s, so a ball that left play is seen to leave first.
            if (_returnAt < 0f && (away.y < -4f || new Vector2(away.x, away.z).magnitude > _range)) Return(3f);
            if (_returnAt < 0f || Time.time < _returnAt) return;
            // The flag is cleared before the ball moves, so it is Returning no longer once it sits
            // at home.
            _returnAt = -1f;
            PhysicsCompat.SetVelocity(_body, Vector3.zero);
            _body.angularVelocity = Vector3.zero;
            // Both the body and the transform are moved, so the ball is home this frame and not
            // only after the next physics step.
            _body.position = _home;
            transform.position = _home;
        }
    }
}
