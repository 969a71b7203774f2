/*
 * Maps a text fingerprint to an icon kind by upper-casing it, stripping underscores and testing
 * ordinal substrings in a fixed order, so the first matching rule wins.
 */
using System;

namespace AdvancedRadarScanner;

internal static class ClassificationRules
{
    internal static AdvancedIconKind Classify(string fingerprint)
    {
        var normalized = Normalize(fingerprint);

        // Order decides overlaps: a fingerprint holding both SCRAPPER and LUNAR returns Scrapper.
        // Spaced candidates can match only because spaces survive normalization, e.g. 'Equipment
        // Barrel' becomes EQUIPMENT BARREL.
        if (ContainsAny(normalized, "SCRAPPER")) { return AdvancedIconKind.Scrapper; }
        if (ContainsAny(normalized, "EQUIPMENTBARREL", "EQUIPMENT BARREL")) { return AdvancedIconKind.EquipmentBarrel; }
        if (ContainsAny(normalized, "VOIDCHEST", "VOIDCRADLE", "VOID CRADLE")) { return AdvancedIconKind.VoidCradle; }
        if (ContainsAny(normalized, "RADARSCANNER", "RADAR SCANNER")) { return AdvancedIconKind.RadioScanner; }
        if (ContainsAny(normalized, "LUNAR")) { return AdvancedIconKind.Lunar; }
        if (ContainsAny(normalized, "TRIPLESHOP", "MULTISHOP", "MULTI SHOP")) { return AdvancedIconKind.Multishop; }
        if (ContainsAny(normalized, "GOLDCHEST", "LEGENDARYCHEST", "CHEST2")) { return AdvancedIconKind.LegendaryChest; }
        return AdvancedIconKind.None;
    }

    private static bool ContainsAny(string value, params string[] candidates)
    {
        foreach (var candidate in candidates)
        {
            if (value.IndexOf(candidate, StringComparison.Ordinal) >= 0)
            {
                return true;
            }
        }

        return false;
    }

    private static string Normalize(string value)
    {
        // Applying this twice gives the same result, so an already normalized fingerprint passes
        // through unchanged.
        return value.ToUpperInvariant().Replace("_", string.Empty);
    }
}
