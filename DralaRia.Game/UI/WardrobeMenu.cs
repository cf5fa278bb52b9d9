/*
 * Runs a per-seat wardrobe menu as a flat list of rows that is rebuilt on every Rows read: a tab
 * row first, then either look categories or owned gear. Open binds the wardrobe, look book, seat
 * and anchor. Until then Rows is empty, so Press and Change do nothing. Selection moves, Press and
 * Activate all go through Change, which cycles a look, toggles gear or flips the tab, and counts
 * each edit in Changes. Drag on the model collects as degrees in PendingSpin until the view takes
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using DralaRia.Game.Characters;
using DralaRia.Progression.Appearance;
using DralaRia.Progression.Cosmetics;

namespace DralaRia.Game.UI;

/// <summary>
/// Wardrobe menu for one seat: its looks and its worn gear.
/// </summary>
public sealed class WardrobeMenu
{
    public enum Tab { Looks, Gear }
    public enum RowKind { Tabs, Look, Gear, Info }

    public readonly struct Row
    {
        public readonly RowKind Kind;
        public readonly string Id;
        public readonly string LabelKey;
        public readonly string ValueKey;

        public Row(RowKind kind, string id, string labelKey, string valueKey)
        {
            Kind = kind;
            Id = id;
            LabelKey = labelKey;
            ValueKey = valueKey;
        }
    }

    /// <summary>Kawaii mode: these come from the kawaii body unless chosen.</summary>
    private static readonly HashSet<string> KawaiiOwn = new HashSet<string> { "skin", "hairColor", "shirt", "trousers", "shoes" };
    /// <summary>
    /// These categories are hidden while the kawaii avatar is on; with it off, only kawaiiHair is
    /// hidden (see Shown).
    /// </summary>
    private static readonly HashSet<string> BeanOnly = new HashSet<string> { "body", "hair", "eyes", "eyeColor", "cheeks", "nose", "mouth" };

    private Wardrobe _wardrobe;
    private LookBook _looks;
    private int _seat;
    private readonly List<Row> _rows = new List<Row>();

    public bool IsOpen => _wardrobe != null;
    public Rect ModelView { get; set; } = new Rect(0.3f, 0.10f, 0.4f, 0.80f);
    public Transform Anchor { get; private set; }
    public Tab Current { get; private set; }
    public int Selected { get; private set; }
    public float PendingSpin { get; private set; }
    public int Changes { get; private set; }

    public static bool Shown(string category) =>
        KawaiiAvatar.Enabled ? !BeanOnly.Contains(category) : category != "kawaiiHair";

    /// <summary>Rebuilt from this seat's own choices on every read, so it is never stale.</summary>
    public IReadOnlyList<Row> Rows
    {
        get
        {
            // The same list instance is cleared and refilled on each read, so a list a caller got
            // earlier changes after any later Rows access.
            _rows.Clear();
            if (_wardrobe == null)
            {
                return _rows;
            }

            // While the menu is open the tab row is always index zero, and Open, ShowTab and
            // Change all rely on that.
            _rows.Add(new Row(RowKind.Tabs, null, "wardrobe.tab", Current == Tab.Looks ? "wardrobe.tab_looks" : "wardrobe.tab_gear"));
            if (Current == Tab.Looks)
            {
                if (_looks != null)
                {
                    Dictionary<string, string> choices = KawaiiAvatar.Enabled ? _looks.Choices(_seat) : null;
                    foreach (AppearanceCategory category in _looks.Catalog.Categories)
                    {
                        if (!Shown(category.Id))
                        {
                            continue;
                        }

                        // In kawaii mode, a body-supplied category the seat has not chosen shows
                        // the shared own key instead of a look name; otherwise the value key is
                        // null whenever Get returns null.
                        string valueKey = choices != null && KawaiiOwn.Contains(category.Id) && !choices.ContainsKey(category.Id)
                            ? "look.kawaiiHair.own"
                            : _looks.Get(_seat, category.Id)?.NameKey;
                        _rows.Add(new Row(RowKind.Look, category.Id, category.NameKey, valueKey));
                    }
                }
            }
            else
            {
                foreach (CosmeticDefinition def in _wardrobe.Owned(_seat))
                {
                    _rows.Add(new Row(RowKind.Gear, def.Id, def.NameKey, _wardrobe.IsWorn(_seat, def.Id) ? "wardrobe.worn_on" : "wardrobe.worn_off"));
                }

                // Only the tab row was added, so the seat owns no gear, and the info row keeps the
                // gear tab from showing nothing.
                if (_rows.Count == 1)
                {
                    _rows.Add(new Row(RowKind.Info, null, "wardrobe.no_gear", null));
                }
            }

            return _rows;
        }
    }

    public void Open(Wardrobe wardrobe, LookBook looks, int seat, Transform anchor)
    {
        _wardrobe = wardrobe;
        _looks = looks;
        _seat = seat;
        Anchor = anchor;
        Current = Tab.Looks;
        // Selection starts on the first real row, past the tab row, or on the tab row when no
        // other row exists.
        Selected = Rows.Count > 1 ? 1 : 0;
        PendingSpin = 0f;
    }

    public void MoveSelection(int step)
    {
        int count = Rows.Count;
        if (count == 0 || step == 0)
        {
            return;
        }

        // The double modulo keeps negative steps in range: Selected 0, step -1, count 5 gives -1 %
        // 5 = -1, then (-1 + 5) % 5 = 4, the last row.
        Selected = ((Selected + step) % count + count) % count;
    }

    public void Select(int index)
    {
        if (index >= 0 && index < Rows.Count)
        {
            Selected = index;
        }
    }

    /// <summary>Row plus or minus arrow; a zero step counts as one.</summary>
    public void Press(int index, int step)
    {
        if (index < 0 || index >= Rows.Count)
        {
            return;
        }

        Selected = index;
        Change(step == 0 ? 1 : step);
    }

    public void ShowTab(Tab tab)
    {
        // Selection returns to the tab row even when the tab does not change; Changes grows only
        // on an actual switch.
        Selected = 0;
        if (Current != tab)
        {
            Current = tab;
            Changes++;
        }
    }

    /// <summary>The drag on the model accumulates degrees.</summary>
    public void Spin(float degrees) => PendingSpin += degrees;

    /// <summary>Taken by the view each frame it turns, then cleared.</summary>
    public float TakeSpin()
    {
        float spin = PendingSpin;
        PendingSpin = 0f;
        return spin;
    }

    /// <summary>±1 on a look steps to the neighbouring option; on a tab row it switches the tab; on gear it wears or unwears.</summary>
    public void Change(int step)
    {
        IReadOnlyList<Row> rows = Rows;
        if (Selected < 0 || Selected >= rows.Count || step == 0)
        {
            return;
        }

        Row row = rows[Selected];
        switch (row.Kind)
        {
            case RowKind.Tabs:
                // Selected is zero here because that is the tab row, so it stays valid after the
                // rows switch to the other tab.
                Current = Current == Tab.Looks ? Tab.Gear : Tab.Looks;
                break;
            case RowKind.Look:
                if (_looks == null)
                {
                    return;
                }

                _looks.Cycle(_seat, row.Id, step);
                break;
            case RowKind.Gear:
                _wardrobe.Toggle(_seat, row.Id);
                break;
            default:
                return;
        }

        // Only a tab flip, a look cycle or a gear toggle reaches this count; Info rows and a
        // missing look book return before it.
        Changes++;
    }

    /// <summary>Same as a step of one on the selected row.</summary>
    public void Activate() => Change(1);

    public void Close()
    {
        // Clearing the wardrobe makes IsOpen false. Current, the seat and Changes are kept, and
        // the next Open sets Current back to Looks.
        _wardrobe = null;
        _looks = null;
        Anchor = null;
        Selected = 0;
        PendingSpin = 0f;
    }
}
