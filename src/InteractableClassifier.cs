/*
 * Builds a text fingerprint for a game object and hands it to ClassificationRules. The text holds
 * the object's own name, up to three ancestor names and its component type names. It also holds
 * the name tokens of purchase and display-name components found on the object, its parents or its
 * children. The normalized fingerprint is also handed back through the out parameter.
 */
using System.Collections.Generic;
using System.Text;
using RoR2;
using UnityEngine;

namespace AdvancedRadarScanner;

internal static class InteractableClassifier
{
    internal static AdvancedIconKind Classify(GameObject target, out string fingerprint)
    {
        var purchaseInteractions = CollectNearby<PurchaseInteraction>(target);
        var builder = new StringBuilder(target.name);
        AppendHierarchyNames(target.transform, builder);
        AppendComponentNames(target, builder);

        foreach (var purchaseInteraction in purchaseInteractions)
        {
            Append(builder, purchaseInteraction.displayNameToken);
            Append(builder, purchaseInteraction.contextToken);
        }

        foreach (var provider in CollectNearby<GenericDisplayNameProvider>(target))
        {
            Append(builder, provider.displayToken);
        }

        fingerprint = Normalize(builder.ToString());
        return ClassificationRules.Classify(fingerprint);
    }

    /// <summary>
    /// The target's own components come back from all three lookups, so without deduplication each
    /// of their tokens would be appended up to three times; inactive objects are included.
    /// </summary>
    private static List<T> CollectNearby<T>(GameObject target) where T : Component
    {
        var values = new List<T>();
        AddUnique(values, target.GetComponents<T>());
        AddUnique(values, target.GetComponentsInParent<T>(true));
        AddUnique(values, target.GetComponentsInChildren<T>(true));
        return values;
    }

    private static void AddUnique<T>(List<T> destination, IEnumerable<T> source) where T : Component
    {
        foreach (var value in source)
        {
            // The Unity bool check drops destroyed components.
            if (value && !destination.Contains(value))
            {
                destination.Add(value);
            }
        }
    }

    private static void AppendHierarchyNames(Transform? transform, StringBuilder builder)
    {
        var current = transform;
        // Visits the transform itself plus at most three ancestors, so the target name appears
        // twice in the fingerprint; the loop stops early at the root.
        for (var depth = 0; current && depth < 4; depth++, current = current!.parent)
        {
            Append(builder, current!.name);
        }
    }

    private static void AppendComponentNames(GameObject target, StringBuilder builder)
    {
        foreach (var component in target.GetComponents<Component>())
        {
            if (component)
            {
                Append(builder, component.GetType().Name);
            }
        }
    }

    private static void Append(StringBuilder builder, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            // The leading space keeps neighbouring names apart, so e.g. 'Equipment' followed by
            // 'Barrel' can still match EQUIPMENT BARREL.
            builder.Append(' ').Append(value);
        }
    }

    private static string Normalize(string value)
    {
        return value.ToUpperInvariant().Replace("_", string.Empty);
    }
}
