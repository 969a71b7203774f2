/*
 * Records and turns off every Renderer and UI Graphic under the given roots, then sets each back
 * to its recorded enabled state and removes itself, giving one hide-and-restore cycle per
 * component instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AdvancedRadarScanner;

internal sealed class MarkerVisibilityState : MonoBehaviour
{
    private readonly Dictionary<Renderer, bool> rendererStates = new();
    private readonly Dictionary<Graphic, bool> graphicStates = new();

    internal void Hide(params GameObject[] roots)
    {
        // A second Hide while states are recorded is ignored, so the saved values stay the
        // original ones rather than the false this method sets.
        if (rendererStates.Count > 0 || graphicStates.Count > 0)
        {
            return;
        }

        var processed = new HashSet<GameObject>();
        foreach (var root in roots)
        {
            if (root && processed.Add(root))
            {
                foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
                {
                    // Overlapping roots, such as one nested in another, reach the same component
                    // twice; only the first sighting records its state.
                    if (!rendererStates.ContainsKey(renderer))
                    {
                        rendererStates.Add(renderer, renderer.enabled);
                        renderer.enabled = false;
                    }
                }

                foreach (var graphic in root.GetComponentsInChildren<Graphic>(true))
                {
                    if (!graphicStates.ContainsKey(graphic))
                    {
                        graphicStates.Add(graphic, graphic.enabled);
                        graphic.enabled = false;
                    }
                }
            }
        }
    }

    internal void Restore()
    {
        foreach (var state in rendererStates)
        {
            // Components destroyed since Hide are skipped.
            if (state.Key)
            {
                state.Key.enabled = state.Value;
            }
        }

        foreach (var state in graphicStates)
        {
            if (state.Key)
            {
                state.Key.enabled = state.Value;
            }
        }

        rendererStates.Clear();
        graphicStates.Clear();
        Destroy(this);
    }
}
