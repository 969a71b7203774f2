/*
 * Checks how revealed interactables get their radar icon. The classifier builds a fingerprint from
 * an object's names and tokens, and the first matching rule picks an icon kind. The customizer
 * then swaps each placeholder sprite for that kind's runtime icon, rescaled to the placeholder's
 * bounds. The tests also pin the icon factory's sizing cache and outline pixels, the per-kind
 * config switch, which renderers are searched, and the warning logged when an indicator is
 * missing.
 */
using System;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AdvancedRadarScanner.Tests;

public class RadarIconTests : PluginTest
{
    [Fact]
    public void RevealedGoldChestShowsTheLegendaryChestIconSizedLikeThePlaceholder()
    {
        // An unclassified rock keeps the placeholder, so its sprite serves as the size reference.
        var placeholder = Renderers(Reveal(Interactable("Rock")))[0].sprite;

        var revealed = Reveal(Interactable("GoldChest"));

        Assert.Equal(3, Renderers(revealed).Length);
        Assert.All(Renderers(revealed), renderer =>
        {
            Assert.Same(RuntimeIconFactory.Get(AdvancedIconKind.LegendaryChest).texture, renderer.sprite.texture);
            Assert.Equal(placeholder.bounds.size.x, renderer.sprite.bounds.size.x, 4);
            Assert.Equal(placeholder.bounds.size.y, renderer.sprite.bounds.size.y, 4);
        });
    }

    /// <summary>
    /// The scrapper fingerprint also holds the multishop and gold chest words, and the lunar one
    /// holds chest, so these cases fix the rule order. Lower-case, underscored input must match
    /// too.
    /// </summary>
    [Theory]
    [InlineData("LUNAR CHEST2", "Lunar")]
    [InlineData("MULTISHOP GOLDCHEST SCRAPPER", "Scrapper")]
    [InlineData("gold_chest", "LegendaryChest")]
    [InlineData("a void cradle", "VoidCradle")]
    [InlineData("barrel1", "None")]
    public void RulesTakeTheFirstMatch(string fingerprint, string kind)
    {
        Assert.Equal(kind, ClassificationRules.Classify(fingerprint).ToString());
    }

    [Theory]
    [InlineData("parent name")]
    [InlineData("purchase token")]
    [InlineData("display token of a child")]
    public void FingerprintReachesBeyondTheObjectsOwnName(string source)
    {
        // The object's own name carries no kind, so only the chosen source can make it a legendary
        // chest.
        var target = new GameObject("Interactable");
        if (source == "parent name")
        {
            target.transform.SetParent(new GameObject("GoldChest(Clone)").transform);
        }
        else if (source == "purchase token")
        {
            target.AddComponent<PurchaseInteraction>().contextToken = "GOLDCHEST_CONTEXT";
        }
        else
        {
            var child = new GameObject("Model");
            child.transform.SetParent(target.transform);
            child.AddComponent<GenericDisplayNameProvider>().displayToken = "GOLDCHEST_NAME";
        }

        Assert.Equal(AdvancedIconKind.LegendaryChest, InteractableClassifier.Classify(target, out _));
    }

    [Fact]
    public void KindSwitchedOffOrNoKindKeepsThePlaceholder()
    {
        // Switching the LegendaryChest kind off must leave gold chests on the placeholder, just
        // like a rock that has no kind.
        Load("[Icons]\nLegendaryChest = false\n");

        Assert.All(new[] { "GoldChest", "Rock" }, name =>
            Assert.All(Renderers(Reveal(Interactable(name))), renderer => Assert.Equal("ScannerPlaceholder", renderer.sprite.name)));
    }

    [Fact]
    public void UiImageGetsTheBaseSprite()
    {
        var image = new GameObject("Image").AddComponent<Image>();
        image.sprite = BlankSprite();

        Customize(indicator => indicator.insideViewObject = Child(indicator, image.gameObject));

        // A UI image gets the cached base sprite itself, not a copy sized like its old sprite.
        Assert.Same(RuntimeIconFactory.Get(AdvancedIconKind.LegendaryChest), image.sprite);
    }

    [Fact]
    public void WholeIndicatorIsSearchedOnlyWhenItsViewObjectsHoldNoSprite()
    {
        var icon = RuntimeIconFactory.Get(AdvancedIconKind.LegendaryChest).texture;
        SpriteRenderer own = null!;
        SpriteRenderer view = null!;

        // With no view objects, the renderer on the indicator itself is the one that gets
        // replaced.
        Customize(indicator => own = Placeholder(indicator.gameObject));
        Assert.Same(icon, own.sprite.texture);

        Customize(indicator =>
        {
            own = Placeholder(indicator.gameObject);
            var viewObject = new GameObject("View");
            view = Placeholder(viewObject);
            indicator.outsideViewObject = Child(indicator, viewObject);
        });
        Assert.Same(icon, view.sprite.texture);
        // Once a view object holds a sprite, only that sprite is changed, and the indicator's own
        // renderer keeps its placeholder.
        Assert.Equal("ScannerPlaceholder", own.sprite.name);
    }

    [Fact]
    public void SizedCopySpansTheReferencesLargerBoundAndIsCached()
    {
        var kind = AdvancedIconKind.Multishop;
        var wide = Sprite.Create(new Texture2D(200, 100, TextureFormat.RGBA32, false), new Rect(0f, 0f, 200f, 100f), new Vector2(0.5f, 0.5f), 100f);
        var tall = Sprite.Create(wide.texture, new Rect(0f, 0f, 100f, 200f), new Vector2(0.5f, 0.5f), 100f);
        var empty = Sprite.Create(wide.texture, new Rect(0f, 0f, 0f, 0f), new Vector2(0.5f, 0.5f), 100f);

        // Wide is 200 by 100 pixels at 100 per unit, so its bounds are 2 by 1 units and the copy
        // spans the larger bound, 2 units wide.
        var sized = RuntimeIconFactory.GetSizedLike(kind, wide);

        Assert.Equal(2f, sized.bounds.size.x, 4);
        Assert.EndsWith("_Sized_32000", sized.name);
        // Tall is 1 by 2 units, and its larger bound is also 2, so the cache returns the same
        // copy; a zero-size reference falls back to the unsized base sprite.
        Assert.Same(sized, RuntimeIconFactory.GetSizedLike(kind, tall));
        Assert.Same(RuntimeIconFactory.Get(kind), RuntimeIconFactory.GetSizedLike(kind, empty));
    }

    [Fact]
    public void OutlineRingsTheShapeUpToFourPixelsOutsideAndTwoInsideAHole()
    {
        // The multishop's left box spans x 6..21, y 20..44, with a hole at x 10..17, y 31..38.
        var pixels = RuntimeIconFactory.Get(AdvancedIconKind.Multishop).texture.GetPixels32();
        // Rows run bottom to top in a 64-pixel-wide texture, so At(6, 32) reads index 32 * 64 + 6
        // = 2054.
        Color32 At(int x, int y) => pixels[y * 64 + x];

        Assert.Equal(255, At(6, 32).a);
        // Four pixels left of the box edge at x 6 is still outline, half transparent with zero
        // red; one pixel further out is clear.
        Assert.Equal(125, At(2, 32).a);
        Assert.Equal(0, At(2, 32).r);
        Assert.Equal(0, At(1, 32).a);
        Assert.Equal(125, At(11, 34).a);
        // Inside the hole that starts at x 10, pixels 10 and 11 are outline and pixel 12 is clear.
        Assert.Equal(0, At(12, 34).a);
    }

    [Fact]
    public void RevealedObjectWithoutIndicatorLogsAWarning()
    {
        var target = Interactable("GoldChest");
        // Deactivating the target before Reveal leaves it without an indicator, which the
        // customizer reports with a warning and then skips.
        target.SetActive(false);
        var revealed = Reveal(target);

        RadarMarkerCustomizer.TryCustomize(revealed);

        Assert.Contains("[Warning:Advanced Radar Scanner] Scanner target GoldChest has no position indicator.", Output);
        Assert.Null(revealed.positionIndicator);
    }

    /// <summary>Runs the plug-in's customization for a gold chest whose indicator the test builds.</summary>
    private static void Customize(Action<PositionIndicator> build)
    {
        var target = Interactable("GoldChest");
        // The inactive target again gets no indicator of its own, so the test can attach one built
        // by the delegate before customizing.
        target.SetActive(false);
        var revealed = Reveal(target);
        target.SetActive(true);
        revealed.positionIndicator = new GameObject("Indicator").AddComponent<PositionIndicator>();
        build(revealed.positionIndicator);
        RadarMarkerCustomizer.TryCustomize(revealed);
    }

    private static GameObject Child(PositionIndicator indicator, GameObject child)
    {
        child.transform.SetParent(indicator.transform);
        return child;
    }

    private static SpriteRenderer Placeholder(GameObject owner)
    {
        var renderer = owner.AddComponent<SpriteRenderer>();
        renderer.sprite = BlankSprite();
        renderer.sprite.name = "ScannerPlaceholder";
        return renderer;
    }

    private static Sprite BlankSprite()
    {
        return Sprite.Create(new Texture2D(8, 8, TextureFormat.RGBA32, false), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f), 8f);
    }
}
