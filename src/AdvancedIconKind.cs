/*
 * Lists the interactable categories that can get a custom radar icon; None means no match.
 */
namespace AdvancedRadarScanner;

internal enum AdvancedIconKind
{
    None = 0,
    LegendaryChest = 1,
    Multishop = 2,
    Scrapper = 3,
    EquipmentBarrel = 4,
    VoidCradle = 5,
    RadioScanner = 6,
    Lunar = 7
}
