using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// A page navigator over a list of rows: the rows, the pages, the
    /// cursor, and the moving that wraps it.
    public sealed class GameMenu
    {
        public enum Row { Continue, Map, Collections, Backpack, Save, Load, Options, Title, Quit, Music, Effects, Minimap, Graphics, FullScreen, Language, Help, Back, Yes, No, Toon }

        /// The pages within the menu's view.
        public enum MenuPage { Main, Options, Confirm }

        /// <summary>
        /// The order here is the on-screen order, and Selected indexes into it, so inserting a row
        /// shifts every index after it.
        /// </summary>
        private static readonly Row[] MainRows = { Row.Continue, Row.Map, Row.Collections, Row.Backpack, Row.Save, Row.Load, Row.Options, Row.Title, Row.Quit };
        /// A web build has no browser quit, so the row is dropped.
        private static readonly Row[] MainRowsNoQuit = { Row.Continue, Row.Map, Row.Collections, Row.Backpack, Row.Save, Row.Load, Row.Options, Row.Title };
        private static readonly Row[] OptionRows = { Row.Music, Row.Effects, Row.Minimap, Row.Graphics, Row.Toon, Row.FullScreen, Row.Language, Row.Help, Row.Back };
        /// A web build owns none of the window, and runs on a simpler look:
        /// both rows go.
        private static readonly Row[] OptionRowsWeb = { Row.Music, Row.Effects, Row.Minimap, Row.Toon, Row.Language, Row.Help, Row.Back };
        /// <summary>
        /// No comes first so that Ask, which selects index 0, lands on the harmless answer.
        /// </summary>
        private static readonly Row[] ConfirmRows = { Row.No, Row.Yes };

        /// Whether this runtime can quit by itself: the desktop yes, a web
        /// page no.
        public static bool CanQuit =>
            Application.platform != RuntimePlatform.WebGLPlayer;

        public bool IsOpen { get; private set; }
        public int Selected { get; private set; }
        public MenuPage Showing { get; private set; } = MenuPage.Main;
        public Row Asking { get; private set; }

        /// The rows of whatever page is up, in order.
        public IReadOnlyList<Row> Rows
        {
            get
            {
                switch (Showing)
                {
                    // The web list is shorter, so an index chosen on one list does not match the
                    // other; both lists are picked by the same CanQuit test.
                    case MenuPage.Options: return CanQuit ? OptionRows : (IReadOnlyList<Row>)OptionRowsWeb;
                    case MenuPage.Confirm: return ConfirmRows;
                    default: return CanQuit ? MainRows : (IReadOnlyList<Row>)MainRowsNoQuit;
                }
            }
        }

        public void Open()
        {
            IsOpen = true;
            Showing = MenuPage.Main;
            Selected = 0;
            LoadArmed = false;
            // Opening clears any click still pending, so a stale index is not acted on.
            Clicked = -1;
        }

        public void Close()
        {
            IsOpen = false;
            LoadArmed = false;
            // Close also drops the collections and backpack pages, so the next Open starts on the
            // plain main page.
            ShowingCollections = false;
            ShowingBackpack = false;
            Showing = MenuPage.Main;
            Clicked = -1;
        }

        public void OpenOptions()
        {
            Showing = MenuPage.Options;
            Selected = 0;
            LoadArmed = false;
            // Opening options discards any earlier language pick, so the language row starts with
            // none.
            LanguagePick = -1;
        }

        public void Ask(Row about)
        {
            Asking = about;
            Showing = MenuPage.Confirm;
            Selected = 0;
        }

        public void Back()
        {
            switch (Showing)
            {
                case MenuPage.Options:
                    Showing = MenuPage.Main;
                    // Back returns the cursor to the row that led here, not to the top; SelectRow
                    // leaves Selected unchanged if that row is absent on this build.
                    SelectRow(Row.Options);
                    break;
                case MenuPage.Confirm:
                    Showing = MenuPage.Main;
                    SelectRow(Asking);
                    break;
                default:
                    Close();
                    break;
            }
        }

        private void SelectRow(Row row)
        {
            IReadOnlyList<Row> rows = Rows;
            for (int index = 0; index < rows.Count; index++)
            {
                if (rows[index] == row)
                {
                    Selected = index;
                }
            }
        }

        /// Whether the backpack page is up, and which pocket is picked.
        public bool ShowingBackpack { get; private set; }

        public int Pocket { get; private set; }

        public void OpenBackpack()
        {
            ShowingBackpack = true;
            Pocket = 0;
        }

        public void CloseBackpack()
        {
            ShowingBackpack = false;
        }

        public void MovePocket(int step, int tools)
        {
            if (tools <= 0)
            {
                return;
            }

            // Adding tools once keeps a step of -1 from 0 non-negative: with 4 tools that gives 3.
            // Steps larger than tools in the negative direction are not covered.
            Pocket = (Pocket + step + tools) % tools;
        }

        public void KeepPocketWithin(int tools)
        {
            // With no tools this yields 0, not -1.
            Pocket = Math.Max(0, Math.Min(Pocket, tools - 1));
        }

        /// Whether the collections page is up, and on which shelf and page.
        /// Page 0 is the cover; `Page` counts from there.
        public bool ShowingCollections { get; private set; }
        public int Shelf { get; private set; }
        public int Page { get; private set; }

        public void OpenCollections()
        {
            ShowingCollections = true;
            Shelf = 0;
            Page = 0;
        }

        public void CloseCollections()
        {
            ShowingCollections = false;
        }

        /// Turns to the next shelf, wrapping, back to its cover: `shelves`
        /// is how many the album has open.
        public void MoveShelf(int step, int shelves)
        {
            if (shelves <= 0)
            {
                return;
            }

            // Changing shelf always returns to its cover, since page counts differ between
            // shelves.
            Shelf = (Shelf + step + shelves) % shelves;
            Page = 0;
        }

        /// Goes straight to a shelf, to its cover. An index with no shelf
        /// there is left alone.
        public void PickShelf(int index, int shelves)
        {
            if (index < 0 || index >= shelves)
            {
                return;
            }

            Shelf = index;
            Page = 0;
        }

        /// Turns the page along within the shelf, stopping at the first.
        public void TurnPage(int step)
        {
            // There is no upper bound here; the caller follows with KeepPageWithin once the page
            // count is known.
            Page = Math.Max(0, Page + step);
        }

        public void KeepPageWithin(int pages)
        {
            // With zero pages this clamps to the cover, page 0.
            Page = Math.Min(Page, Math.Max(0, pages - 1));
        }

        /// Moves across the rows, wrapping.
        public void MoveSelection(int step)
        {
            int count = Rows.Count;
            // Any move disarms a pending load, so a load armed on one row is never confirmed from
            // another.
            Selected = (Selected + step + count) % count;
            LoadArmed = false;
        }

        /// Picks a row by index.
        public void Select(int index)
        {
            if (index < 0 || index >= Rows.Count)
            {
                return;
            }

            if (index != Selected)
            {
                // Picking the row that is already selected keeps the arm, so a second click on
                // Load can confirm it.
                LoadArmed = false;
            }

            Selected = index;
        }

        /// Whether a save exists to load.
        public bool CanLoad { get; set; }
        public bool LoadArmed { get; set; }

        /// <summary>
        /// Clamped so a Selected left from a longer page cannot index past the current one.
        /// </summary>
        public Row Current => Rows[Mathf.Clamp(Selected, 0, Rows.Count - 1)];

        /// Whether the cursor is on one of the two volume rows - the only
        /// rows a step along changes a value rather than choosing one.
        public bool OnVolume => IsOpen && !ShowingCollections && !ShowingBackpack
            && Showing == MenuPage.Options
            && (Current == Row.Music || Current == Row.Effects);

        /// Whether the options page's Help row has been chosen once.
        public bool HelpAsked { get; set; }

        /// Which row a click asked for this frame, `-1` for none.
        public int Clicked { get; set; } = -1;

        /// The language row's pick when options are up, `-1` for none.
        public int LanguagePick { get; set; } = -1;
    }

    /// Whether the minimap is shown, per player and saved between runs.
    /// A small local preference, like the music volume, not part of a save.
    public static class MinimapSetting
    {
        /// <summary>
        /// The player number is appended to the key, giving one stored flag per player.
        /// </summary>
        private const string Key = "zenvovan.minimap.p";

        private static readonly System.Collections.Generic.Dictionary<int, bool> Known
            = new System.Collections.Generic.Dictionary<int, bool>();

        public static bool IsOn(int player)
        {
            bool on;
            if (!Known.TryGetValue(player, out on))
            {
                // Off on a fresh install; the player switches it on in the
                // menu, and the choice is kept.
                Known[player] = on = UnityEngine.PlayerPrefs.GetInt(Key + player, 0) == 1;
            }

            return on;
        }

        public static void Set(int player, bool on)
        {
            Known[player] = on;
            // Save is called at once so that the choice survives a closed tab or a crash, not only
            // a clean quit.
            UnityEngine.PlayerPrefs.SetInt(Key + player, on ? 1 : 0);
            UnityEngine.PlayerPrefs.Save();
        }
    }
}
