using UnityEngine;
using DralaRia.Core.Logging;
using DralaRia.Game.World;

namespace DralaRia.Game.UI;

/// <summary>
/// The game's one font story: load the bold and heavy faces, install them
/// for IMGUI once, and fall back to the engine font when they are missing.
/// </summary>
public sealed class UiFonts
{
    // One family, no italics: heavier weight is the only emphasis offered.
    private const string BoldResource = "ZenvovanFonts/Nunito-Bold";
    private const string HeavyResource = "ZenvovanFonts/Nunito-Black";

    private UiFonts(Font bold, Font heavy)
    {
        Bold = bold;
        Heavy = heavy;
    }

    public Font Bold { get; }
    public Font Heavy { get; }

    public static UiFonts Load(ILog log)
    {
        Font bold = Resources.Load<Font>(BoldResource);
        Font heavy = Resources.Load<Font>(HeavyResource);
        // Either face missing only warns; loading goes on with fallbacks below.
        if (bold == null || heavy == null)
        {
            log.Warn("Missing Resources/ZenvovanFonts/Nunito-Bold or ZenvovanFonts/Nunito-Black; using the engine font.");
        }

        // Install is called even when a face is null. The heavy face is skipped when it is the
        // same object as bold, so one font is not installed twice.
        ImguiFontAtlas.Install(bold, log);
        if (heavy != bold)
        {
            ImguiFontAtlas.Install(heavy, log);
        }

        Font builtin = Shapes.BuiltinFont();
        // Heavy falls back to bold before the engine font, so a lone bold face still serves both
        // weights.
        return new UiFonts(
            bold != null ? bold : builtin,
            heavy != null ? heavy : (bold != null ? bold : builtin));
    }
}
