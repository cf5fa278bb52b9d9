/*
 * Builds a greybox test desk where a player can pick any placed activity from the catalogue, play
 * it for a chosen number of iterations and then leave a rating and note. Create assembles the
 * geometry, the trigger and the component. Interact opens the player's TestBench with the entry
 * list and two callbacks. Play starts the chosen activity and runs Watch, which copies progress
 * into the bench each frame. Keep turns the bench state into a TestNote and appends it to a notes
 * folder. NotesFolder prefers the project's Feedback/Proves folder and falls back to persistent
 * data.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Feedback;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.UI;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed class TestStation : MonoBehaviour, IInteractable
    {
        public const string Id = "station.test_all_games";
        public const string NameKey = "place.test_station";

        private GameContext _context;
        /// <summary>
        /// The floating icon that Update spins.
        /// </summary>
        private Transform _cube;
        /// <summary>
        /// Filled on the first Entries call and reused afterwards.
        /// </summary>
        private List<TestEntry> _entries;

        public string InteractableId => Id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position + Vector3.up;

        /// <summary>
        /// Everything is parented to one group root, which also carries the trigger and the
        /// component. The context must supply Palette and Text; Fonts may be null.
        /// </summary>
        public static TestStation Create(GameContext context, Transform parent, Vector3 localPosition, Quaternion localRotation)
        {
            GreyboxPalette palette = context.Palette;
            Transform root = Shapes.Group("TestStation", parent, localPosition, localRotation).transform;

            UnityEngine.Material metal = palette.Get(new Color(0.2f, 0.22f, 0.3f));
            UnityEngine.Material glow = palette.Get(new Color(0.35f, 0.95f, 0.75f), true);

            Shapes.Bevel("Desk", root, new Vector3(0f, 0.5f, 0f), new Vector3(2.2f, 1f, 0.9f), 0.08f, palette.Get(new Color(0.98f, 0.82f, 0.4f)), true);
            Shapes.Bevel("Stand", root, new Vector3(0f, 1.45f, -0.25f), new Vector3(0.2f, 0.9f, 0.2f), 0.04f, metal, false);

            Shapes.Bevel("Screen", root, new Vector3(0f, 2.1f, -0.2f), new Vector3(1.9f, 1.15f, 0.12f), 0.05f, metal, true);
            Shapes.Visual(PrimitiveType.Cube, "Glow", root, new Vector3(0f, 2.1f, -0.13f), new Vector3(1.7f, 0.95f, 0.02f), glow);

            Color[] colours =
            {
                new Color(1f, 0.4f, 0.4f), new Color(1f, 0.8f, 0.3f), new Color(0.4f, 0.6f, 1f), new Color(0.75f, 0.45f, 0.95f)
            };
            // Eight tiles in a 4 x 2 grid with x from -0.6 to 0.6 and rows at 2.32 and 1.90. The
            // colour index (i + i / 4) % 4 shifts the second row by one, so tile 4 gets colour 1
            // rather than 0.
            for (int i = 0; i < 8; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Tile" + i, root,
                    new Vector3(-0.6f + (i % 4) * 0.4f, 2.32f - (i / 4) * 0.42f, -0.11f), new Vector3(0.3f, 0.3f, 0.02f),
                    palette.Get(colours[(i + i / 4) % colours.Length], true));
            }

            Font heavy = context.Fonts != null ? context.Fonts.Heavy : null;
            Shapes.ExtrudedLabel(context.Text.Get("test.station.sign"), root, new Vector3(0f, 3f, -0.2f),
                0.3f, GreyboxPalette.White, new Color(0.3f, 0.3f, 0.4f), 0.03f, heavy);
            Shapes.Visual(PrimitiveType.Cylinder, "Ring", root, new Vector3(0f, 0.05f, 1.6f), new Vector3(2f, 0.04f, 2f),
                palette.Get(new Color(0.35f, 0.95f, 0.75f), true));

            Transform icon = Shapes.Bevel("Icon", root, new Vector3(0f, 3.7f, -0.2f), Vector3.one * 0.4f,
                0.1f, palette.Get(new Color(1f, 0.55f, 0.85f), true), false).transform;

            // Trigger box in front of the desk over the ring, spanning z from -0.1 to 2.5 and y
            // from 0 to 2.
            BoxCollider trigger = root.gameObject.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0f, 1f, 1.2f);
            trigger.size = new Vector3(3f, 2f, 2.6f);

            // Create is where the shown code sets _context and _cube; without _context,
            // CanInteract returns false.
            TestStation station = root.gameObject.AddComponent<TestStation>();
            station._context = context;
            station._cube = icon;
            return station;
        }

        public bool CanInteract(Interactor interactor)
        {
            return _context != null;
        }

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            return new InteractionPrompt("prompt.test_station", NameKey, true, "puzzle");
        }

        public void Interact(Interactor interactor)
        {
            LocalPlayer player = interactor.Player;
            if (player == null) return;

            // Both callbacks capture the player, so the notes and progress belong to whoever
            // opened the bench.
            player.TestBench.Open(Entries(), (entry, count) => Play(player, entry, count), (bench) => Keep(player, bench));
        }

        private void Update()
        {
            if (_cube != null) _cube.Rotate(20f * Time.deltaTime, 60f * Time.deltaTime, 0f, Space.Self);
        }

        // Built once, sorted the same way for everyone.
        private List<TestEntry> Entries()
        {
            // Because of the cache, the list and its localised titles and places are fixed at the
            // first open and do not follow later language or catalogue changes.
            if (_entries != null) return _entries;

            _entries = new List<TestEntry>();
            LocalizationTable text = _context.Text;
            foreach (ActivityDefinition activity in _context.Activities.Catalog.All)
            {
                // Activities without a Spot are left out because Play starts them by spot.
                if (activity == null || string.IsNullOrEmpty(activity.Spot)) continue;
                _entries.Add(new TestEntry
                {
                    Id = activity.Id, Spot = activity.Spot, Game = activity.Game,
                    Title = text.Get(activity.TitleKey),
                    Place = string.IsNullOrEmpty(activity.Place) ? "—" : text.Get(activity.Place)
                });
            }
            // Ordered by folded place and then folded title with ordinal comparison, so entries
            // that fold equal are grouped regardless of case or accents.
            _entries.Sort((a, b) =>
            {
                int order = string.Compare(TestSearch.Fold(a.Place), TestSearch.Fold(b.Place), StringComparison.Ordinal);
                return order != 0 ? order : string.Compare(TestSearch.Fold(a.Title), TestSearch.Fold(b.Title), StringComparison.Ordinal);
            });
            return _entries;
        }

        private bool Play(LocalPlayer player, TestEntry entry, int count)
        {
            // Returns false when the activity refuses to start; testing mode and Watch are then
            // never set up.
            if (!_context.Activities.Start(entry.Spot, player)) return false;

            player.Activity.EnableTesting(count);
            ActivitySession session = player.Activity.Session;
            StartCoroutine(Watch(player, session));
            return true;
        }

        /// <summary>
        /// Runs while the bench waits and the activity stays open. It picks up the newest session
        /// whenever one exists and keeps the previous one otherwise. Answered and correct counts
        /// come only from games that implement IStepRun.
        /// </summary>
        private IEnumerator Watch(LocalPlayer player, ActivitySession session)
        {
            TestBench bench = player.TestBench;
            while (bench.Waiting && player.Activity.IsOpen)
            {
                if (player.Activity.Session != null) session = player.Activity.Session;
                if (session != null && session.Game is IStepRun stepped)
                {
                    bench.Answered = stepped.StepsAnswered;
                    bench.Correct = stepped.CorrectSteps;
                }
                if (session != null) bench.Finished = session.IsFinished;
                yield return null;
            }
        }

        private void Keep(LocalPlayer player, TestBench bench)
        {
            TestEntry entry = bench.Playing;
            // Nothing is saved when no entry is playing.
            if (entry == null) return;

            TestNote note = new TestNote
            {
                When = DateTimeOffset.Now,
                Version = Application.version,
                Language = _context.Text.Language,
                ActivityId = entry.Id,
                Game = entry.Game,
                Title = entry.Title,
                Place = entry.Place,
                Iterations = bench.Count,
                Answered = bench.Answered,
                Correct = bench.Correct,
                Finished = bench.Finished,
                Rating = bench.Rating,
                Text = bench.Text
            };

            string folder = NotesFolder();
            // Only IO and access errors are caught; any other exception propagates to the caller.
            try
            {
                TestNotesFile.Append(folder, note);
                _context.Log.Info("Test note kept in " + folder + ": " + TestNotesFile.ToJsonLine(note));
            }
            catch (Exception problem) when (problem is IOException || problem is UnauthorizedAccessException)
            {
                // The folder was unreachable; keep the line in the log to retype from there.
                _context.Log.Error("Test note could not be kept in " + folder + ": " + problem.Message + " " + TestNotesFile.ToJsonLine(note));
                // The player is told that saving failed, since the note is otherwise only in the
                // log.
                player.Toasts.Push(_context.Text.Get("test.bench.save_failed"));
            }
        }

        /// <summary>
        /// WebGL never searches for a project folder and always uses persistent data.
        /// </summary>
        public static string NotesFolder()
        {
            string project = Application.platform == RuntimePlatform.WebGLPlayer ? null : TestNotesFile.FindProjectFolder(Application.dataPath);
            return project != null ? Path.Combine(project, "Feedback", "Proves") : Path.Combine(Application.persistentDataPath, "proves");
        }
    }
}
