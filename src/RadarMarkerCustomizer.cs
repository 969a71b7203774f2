/*
 * Swaps the scanner's default markers for generated icons, and hides or restores markers for
 * objects the player ignores. TryCustomize handles each revealed scanner target. It records the
 * marker in ActiveMarkers, classifies the target, replaces its sprites with ones from
 * RuntimeIconFactory, and hides the marker if the target is already ignored.
 * RefreshIgnoreVisibility and RefreshSharedIgnoreVisibility later walk ActiveMarkers to hide or
 * restore markers whose revealer is the toggled object, an ancestor or a descendant. Hiding and
 * restoring both go through a MarkerVisibilityState component on the indicator.
 */
using System.Collections.Generic;

using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AdvancedRadarScanner;

internal static class RadarMarkerCustomizer
{
    internal static void TryCustomize(ChestRevealer.RevealedObject revealedObject)
    {
        PositionIndicator positionIndicator = revealedObject.positionIndicator;
        if (!positionIndicator)
        {
            Plugin.Log.LogWarning(
                $"Scanner target {revealedObject.gameObject.name} has no position indicator.");
            return;
        }

        // Recorded before the ignore check, so a marker hidden here can still be found and
        // restored when the target is unignored.
        RememberMarker(revealedObject, positionIndicator);
        CustomizeIcon(revealedObject, positionIndicator);
        if (RadarIgnoreController.IsIgnored(revealedObject.gameObject))
        {
            HideMarker(positionIndicator);
        }
    }

    private static void CustomizeIcon(
        ChestRevealer.RevealedObject revealedObject,
        PositionIndicator positionIndicator)
    {
        AdvancedIconKind iconKind = InteractableClassifier.Classify(
            revealedObject.gameObject,
            out string objectFingerprint);
        // IsEnabled returns false for None and for kinds switched off in the config, and those
        // leave the game's own icon untouched.
        if (!IsEnabled(iconKind))
        {
            return;
        }

        // Get returns null until RuntimeIconFactory.Initialize has run, so nothing is replaced
        // before then.
        Sprite sprite = RuntimeIconFactory.Get(iconKind);
        if (!sprite)
        {
            return;
        }

        // One set is shared by all three passes, so an object reached from more than one view
        // object is counted once in the debug log.
        HashSet<GameObject> modifiedObjects = new();
        ReplaceSprites(positionIndicator.insideViewObject, iconKind, modifiedObjects);
        ReplaceSprites(positionIndicator.outsideViewObject, iconKind, modifiedObjects);
        ReplaceSprites(positionIndicator.alwaysVisibleObject, iconKind, modifiedObjects);

        // The whole indicator hierarchy is searched only when none of the three view objects held
        // a replaceable sprite.
        if (modifiedObjects.Count == 0)
        {
            ReplaceSprites(
                positionIndicator.gameObject,
                iconKind,
                modifiedObjects);
        }

        if (Plugin.DebugLogging.Value)
        {
            Plugin.Log.LogInfo(
                $"Scanner target '{revealedObject.gameObject.name}' -> {iconKind}; " +
                $"renderers={modifiedObjects.Count}; fingerprint='{objectFingerprint}'");
        }
    }

    /// <summary>
    /// Acts on each recorded marker whose revealer is the target, an ancestor or a descendant;
    /// ignored=false restores those markers instead of hiding them.
    /// </summary>
    internal static void RefreshIgnoreVisibility(GameObject target, bool ignored)
    {
        if (!ignored)
        {
            RestoreForRelatedTarget(target);
            return;
        }

        // Matching keys are collected here and pruned after the loop, because removing entries
        // from ActiveMarkers while enumerating it would throw.
        List<GameObject> revealers = new();
        foreach (KeyValuePair<GameObject, List<ActiveMarker>> entry in ActiveMarkers)
        {
            if (!entry.Key || !IsRelated(target, entry.Key))
            {
                continue;
            }

            revealers.Add(entry.Key);
            foreach (ActiveMarker marker in entry.Value)
            {
                // Markers whose objects are gone, or whose indicator is inactive, are skipped and
                // keep their current state.
                if (!marker.RevealedObject || !marker.PositionIndicator ||
                    !marker.PositionIndicator.gameObject.activeInHierarchy)
                {
                    continue;
                }

                SetMarkerVisibility(marker.PositionIndicator, false);
            }
        }

        foreach (GameObject revealer in revealers)
        {
            // Drops markers whose revealed object or indicator has been destroyed, and removes the
            // whole entry once its list is empty.
            ActiveMarkers[revealer].RemoveAll(marker =>
                !marker.RevealedObject || !marker.PositionIndicator);
            if (ActiveMarkers[revealer].Count == 0)
            {
                ActiveMarkers.Remove(revealer);
            }
        }
    }

    /// <summary>
    /// Reads the per-kind config toggle on each call, so a change applies to the next reveal; None
    /// and any other value give false.
    /// </summary>
    private static bool IsEnabled(AdvancedIconKind kind) => kind switch
    {
        AdvancedIconKind.LegendaryChest => Plugin.EnableLegendaryChest.Value,
        AdvancedIconKind.Multishop => Plugin.EnableMultishop.Value,
        AdvancedIconKind.Scrapper => Plugin.EnableScrapper.Value,
        AdvancedIconKind.EquipmentBarrel => Plugin.EnableEquipmentBarrel.Value,
        AdvancedIconKind.VoidCradle => Plugin.EnableVoidCradle.Value,
        AdvancedIconKind.RadioScanner => Plugin.EnableRadioScanner.Value,
        AdvancedIconKind.Lunar => Plugin.EnableLunar.Value,
        _ => false
    };

    private static void HideMarker(PositionIndicator positionIndicator)
    {
        SetMarkerVisibility(positionIndicator, false);
    }

    /// <summary>
    /// Hiding adds a MarkerVisibilityState on first use and hands it the three view objects plus
    /// the indicator root. Showing only calls Restore on an existing state, so a marker that was
    /// never hidden is left as it is.
    /// </summary>
    private static void SetMarkerVisibility(
        PositionIndicator positionIndicator,
        bool visible)
    {
        MarkerVisibilityState state = positionIndicator.GetComponent<MarkerVisibilityState>();
        if (visible)
        {
            if (state)
            {
                state.Restore();
            }

            return;
        }

        if (!state)
        {
            state = positionIndicator.gameObject.AddComponent<MarkerVisibilityState>();
        }

        GameObject[] knownObjects =
        {
            positionIndicator.insideViewObject,
            positionIndicator.outsideViewObject,
            positionIndicator.alwaysVisibleObject,
            positionIndicator.gameObject
        };
        state.Hide(knownObjects);
    }

    /// <summary>
    /// Keyed by the revealed object's GameObject. A RevealedObject already in the list is not added
    /// again, so repeated calls for one reveal keep a single entry.
    /// </summary>
    private static void RememberMarker(
        ChestRevealer.RevealedObject revealedObject,
        PositionIndicator positionIndicator)
    {
        GameObject revealer = revealedObject.gameObject;
        if (!ActiveMarkers.TryGetValue(revealer, out List<ActiveMarker> markers))
        {
            markers = new List<ActiveMarker>();
            ActiveMarkers[revealer] = markers;
        }

        bool knownMarker = markers.Exists(
            marker => marker.RevealedObject == revealedObject);
        if (!knownMarker)
        {
            markers.Add(new ActiveMarker(revealedObject, positionIndicator));
        }
    }

    /// <summary>
    /// IsChildOf matches at any depth, so ignoring a parent object reaches markers on its children,
    /// and the other way round.
    /// </summary>
    private static bool IsRelated(GameObject first, GameObject second)
    {
        return first == second ||
            first.transform.IsChildOf(second.transform) ||
            second.transform.IsChildOf(first.transform);
    }

    /// <summary>
    /// Resolves a networked id to this client's instance; when the object is not present locally,
    /// nothing changes.
    /// </summary>
    internal static void RefreshSharedIgnoreVisibility(NetworkInstanceId netId, bool ignored)
    {
        GameObject target = ClientScene.FindLocalObject(netId);
        if (target)
        {
            RefreshIgnoreVisibility(target, ignored);
        }
    }

    /// <summary>
    /// Restores markers whose indicator is still active, without pruning the lists.
    /// </summary>
    private static void RestoreForRelatedTarget(GameObject target)
    {
        foreach (KeyValuePair<GameObject, List<ActiveMarker>> entry in ActiveMarkers)
        {
            if (!entry.Key || !IsRelated(target, entry.Key))
            {
                continue;
            }

            foreach (ActiveMarker marker in entry.Value)
            {
                if (!marker.PositionIndicator ||
                    !marker.PositionIndicator.gameObject.activeInHierarchy)
                {
                    continue;
                }

                SetMarkerVisibility(marker.PositionIndicator, true);
            }
        }
    }

    private static void ReplaceSprites(
        GameObject root,
        AdvancedIconKind kind,
        ISet<GameObject> modifiedObjects)
    {
        // Unity's truth check fails for both unassigned fields and destroyed objects, so both are
        // skipped.
        if (!root)
        {
            return;
        }

        // Inactive children are included, so view objects that are currently hidden also get the
        // new icon. SpriteRenderers without a sprite are left alone; the rest get a copy scaled to
        // the old sprite's world size.
        SpriteRenderer[] spriteRenderers = root.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (!spriteRenderer.sprite)
            {
                continue;
            }

            Sprite sizedSprite = RuntimeIconFactory.GetSizedLike(
                kind,
                spriteRenderer.sprite);
            if (sizedSprite)
            {
                spriteRenderer.sprite = sizedSprite;
                modifiedObjects.Add(spriteRenderer.gameObject);
            }
        }

        // UI Images get the base sprite as it is; only SpriteRenderers receive the resized copy.
        Image[] images = root.GetComponentsInChildren<Image>(true);
        foreach (Image image in images)
        {
            if (!image.sprite)
            {
                continue;
            }

            Sprite sprite = RuntimeIconFactory.Get(kind);
            if (sprite)
            {
                image.sprite = sprite;
                modifiedObjects.Add(image.gameObject);
            }
        }
    }

    /// <summary>
    /// Maps each revealed GameObject to the markers recorded for it; entries whose key has been
    /// destroyed are skipped by the truth checks in the refresh loops.
    /// </summary>
    private static readonly
        Dictionary<GameObject, List<ActiveMarker>>
        ActiveMarkers = new();

    /// <summary>
    /// Pairs a revealed object with its indicator, so each can be checked for destruction on its
    /// own.
    /// </summary>
    private sealed class ActiveMarker
    {
        internal readonly ChestRevealer.RevealedObject RevealedObject;
        internal readonly PositionIndicator PositionIndicator;

        internal ActiveMarker(
            ChestRevealer.RevealedObject revealedObject,
            PositionIndicator positionIndicator)
        {
            RevealedObject = revealedObject;
            PositionIndicator = positionIndicator;
        }
    }
}
