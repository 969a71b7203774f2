/*
 * Checks the shortcut that hides and restores one revealed object's radar marker on this machine
 * only. Each test drives the shortcut through PluginTest's one-frame key press, then reads the
 * result from each indicator sprite renderer's enabled flag and from the logged output. The target
 * is whatever the interaction driver aims at, or its best nearby object when nothing is aimed at.
 */
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace AdvancedRadarScanner.Tests;

public class LocalIgnoreTests : PluginTest
{
    [Fact]
    public void ShortcutHidesTheAimedChestsMarkerAndAgainShowsIt()
    {
        var revealed = RevealAimedChest();

        PressShortcut();
        // All three renderers under the indicator are disabled, and the second press below turns
        // them all back on.
        Assert.Equal(new[] { false, false, false }, Shown(revealed));
        Assert.Contains("已忽略雷达标记（仅本地）：GoldChest", Output);

        PressShortcut();
        Assert.Equal(new[] { true, true, true }, Shown(revealed));
        Assert.Contains("已恢复雷达标记（仅本地）：GoldChest", Output);
    }

    [Fact]
    public void RestoreGivesEachRendererItsPriorFlag()
    {
        var revealed = Reveal(Interactable("GoldChest"));
        // A renderer that was already off before the ignore must come back off, not on, so
        // restoring returns each saved flag instead of enabling everything.
        Renderers(revealed)[0].enabled = false;
        Driver.currentInteractable = revealed.gameObject;

        PressShortcut();
        PressShortcut();

        Assert.Equal(new[] { false, true, true }, Shown(revealed));
    }

    [Fact]
    public void WithNothingAimedAtTheBestNearbyInteractableIsToggled()
    {
        var revealed = Reveal(Interactable("GoldChest"));

        PressShortcut();
        Assert.Contains("没有选中可交互物", Output);

        // This is the fallback target, used when currentInteractable is unset.
        Driver.BestInteractableObject = revealed.gameObject;
        PressShortcut();
        Assert.Equal(new[] { false, false, false }, Shown(revealed));
    }

    [Fact]
    public void NothingHappensWhileTheUiHasFocus()
    {
        var revealed = RevealAimedChest();
        // While the UI has focus the press is ignored entirely, so neither the renderers nor the
        // log change.
        User.isUIFocused = true;

        PressShortcut();

        Assert.Equal(new[] { true, true, true }, Shown(revealed));
        Assert.DoesNotContain("雷达标记", Output);
    }

    [Fact]
    public void MarkerRevealedWhileItsTargetIsIgnoredStartsHidden()
    {
        var target = Interactable("GoldChest");
        Driver.currentInteractable = target;
        PressShortcut();

        // Ignoring a target before its marker exists means the new marker is hidden as soon as it
        // is revealed.
        Assert.Equal(new[] { false, false, false }, Shown(Reveal(target)));
    }

    [Fact]
    public void IgnoringAParentHidesItsChildsMarker()
    {
        var parent = Interactable("Shrine");
        var child = Interactable("GoldChest");
        child.transform.SetParent(parent.transform);
        var revealed = Reveal(child);
        Driver.currentInteractable = parent;

        PressShortcut();

        Assert.Equal(new[] { false, false, false }, Shown(revealed));
    }

    [Fact]
    public void IndicatorInactiveInTheHierarchyKeepsItsState()
    {
        var revealed = Reveal(Interactable("GoldChest"));
        // An indicator that is inactive in the hierarchy is left alone: no visibility state
        // component is attached and its flags stay on.
        revealed.positionIndicator.gameObject.SetActive(false);
        Driver.currentInteractable = revealed.gameObject;

        PressShortcut();

        Assert.Equal(new[] { true, true, true }, Shown(revealed));
        Assert.Null(revealed.positionIndicator.GetComponent<MarkerVisibilityState>());
    }
}
