/*
 * Draws each icon kind procedurally into a 64x64 RGBA buffer, adds a dark semi-transparent
 * outline, uploads the result to a texture and wraps it in a sprite. Initialize fills the Sprites
 * cache once for every kind except None. Get and GetSizedLike then serve lookups; GetSizedLike
 * builds and caches extra sprites over the same textures, with a pixels-per-unit value chosen to
 * match another sprite's world size. Every shape helper writes through SetPixel, which clips to
 * the canvas. Dispose destroys everything created and empties the caches, after which Initialize
 * can build them again.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace AdvancedRadarScanner;

internal static class RuntimeIconFactory
{
    /// <summary>
    /// Edge length in pixels of every generated texture; it is also the pixels-per-unit of the base
    /// sprites, which makes them one world unit across.
    /// </summary>
    private const int Size = 64;

    internal static void Initialize()
    {
        // The cache check makes repeated calls do nothing; after Dispose empties the cache, the
        // next call rebuilds all sprites.
        if (Sprites.Count != 0)
        {
            return;
        }

        foreach (AdvancedIconKind kind in Enum.GetValues(typeof(AdvancedIconKind)))
        {
            if (kind == AdvancedIconKind.None)
            {
                continue;
            }

            Sprites[kind] = Create(kind);
        }
    }

    /// <summary>
    /// Returns null for None, and for any kind before Initialize has run.
    /// </summary>
    internal static Sprite Get(AdvancedIconKind kind)
    {
        return Sprites.TryGetValue(kind, out Sprite sprite) ? sprite : null;
    }

    internal static Sprite GetSizedLike(AdvancedIconKind kind, Sprite reference)
    {
        Sprite sprite = Get(kind);
        // Returns the base sprite unchanged when either sprite is missing or the reference has no
        // positive size.
        if (!sprite || !reference)
        {
            return sprite;
        }

        Vector3 referenceBounds = reference.bounds.size;
        float referenceExtent = Mathf.Max(referenceBounds.x, referenceBounds.y);
        if (referenceExtent <= 0f)
        {
            return sprite;
        }

        // Worked example: a reference 0.5 by 0.4 units gives extent 0.5 and 64 / 0.5 = 128 pixels
        // per unit, stored as 128000, so the icon also spans 0.5 units on its longer side.
        // Rounding to thousandths lets references of nearly the same size share one cache key, and
        // the floor of 1 keeps the value positive.
        float intrinsicPixelsPerUnit = Size / referenceExtent;
        int pixelsPerUnitMilli = Mathf.Max(
            1,
            Mathf.RoundToInt(intrinsicPixelsPerUnit * 1000f));
        string cacheKey = $"{kind}:{pixelsPerUnitMilli}";
        // A cached sprite that has since been destroyed fails the truth check and is rebuilt.
        if (SizedSprites.TryGetValue(cacheKey, out Sprite sizedSprite) && sizedSprite)
        {
            return sizedSprite;
        }

        // Only a new Sprite is made; it reuses the base texture, which stays owned by Textures.
        sizedSprite = Sprite.Create(
            sprite.texture,
            new Rect(0f, 0f, Size, Size),
            new Vector2(0.5f, 0.5f),
            pixelsPerUnitMilli / 1000f);
        sizedSprite.name = $"{sprite.name}_Sized_{pixelsPerUnitMilli}";
        sizedSprite.hideFlags = HideFlags.HideAndDontSave;
        SizedSprites[cacheKey] = sizedSprite;
        return sizedSprite;
    }

    /// <summary>
    /// Sized sprites and base sprites are destroyed before the textures they were cut from. The
    /// caches are cleared afterwards, so later lookups return null until Initialize runs again.
    /// </summary>
    internal static void Dispose()
    {
        foreach (Sprite sprite in SizedSprites.Values)
        {
            if (sprite)
            {
                UnityEngine.Object.Destroy(sprite);
            }
        }

        foreach (Sprite sprite in Sprites.Values)
        {
            if (sprite)
            {
                UnityEngine.Object.Destroy(sprite);
            }
        }

        foreach (Texture2D texture in Textures)
        {
            if (texture)
            {
                UnityEngine.Object.Destroy(texture);
            }
        }

        SizedSprites.Clear();
        Sprites.Clear();
        Textures.Clear();
    }

    /// <summary>
    /// Shapes are drawn first and outlined afterwards, because the outline depends on the final set
    /// of opaque pixels.
    /// </summary>
    private static Sprite Create(AdvancedIconKind kind)
    {
        Color32[] pixels = new Color32[Size * Size];
        Draw(kind, pixels);
        AddTransparentOutline(pixels);

        Texture2D texture = new(Size, Size, TextureFormat.RGBA32, false)
        {
            name = $"AdvancedRadarScanner_{kind}",
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            hideFlags = HideFlags.HideAndDontSave
        };
        texture.SetPixels32(pixels);
        // No mipmaps are built, and the CPU copy is released once the pixels are uploaded, so they
        // cannot be read back from this texture.
        texture.Apply(false, true);
        // Kept so Dispose can destroy the texture, since destroying the sprites does not destroy
        // it.
        Textures.Add(texture);

        Sprite sprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, Size, Size),
            new Vector2(0.5f, 0.5f),
            Size);
        sprite.name = texture.name;
        sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }

    /// <summary>
    /// A kind with no case, such as None, leaves the buffer fully transparent.
    /// </summary>
    private static void Draw(AdvancedIconKind kind, Color32[] pixels)
    {
        switch (kind)
        {
            case AdvancedIconKind.LegendaryChest:
                DrawChest(pixels);
                break;
            case AdvancedIconKind.Multishop:
                DrawMultishop(pixels);
                break;
            case AdvancedIconKind.Scrapper:
                DrawScrapper(pixels);
                break;
            case AdvancedIconKind.EquipmentBarrel:
                DrawEquipmentBarrel(pixels);
                break;
            case AdvancedIconKind.VoidCradle:
                DrawVoidCradle(pixels);
                break;
            case AdvancedIconKind.RadioScanner:
                DrawRadioScanner(pixels);
                break;
            case AdvancedIconKind.Lunar:
                DrawLunar(pixels);
                break;
        }
    }

    /// <summary>
    /// Coordinates count from the bottom-left, because Unity's SetPixels32 rows run bottom to top.
    /// The Clear shapes come after the Ink ones and cut a band, a vertical strip and a star out of
    /// the solid body.
    /// </summary>
    private static void DrawChest(Color32[] pixels)
    {
        FillRect(pixels, 8, 14, 56, 40, Ink);
        FillRect(pixels, 6, 38, 58, 48, Ink);
        FillRect(pixels, 8, 30, 56, 33, Clear);
        FillRect(pixels, 28, 14, 35, 40, Clear);
        FillStar(pixels, 32, 40, 9, 4, Clear);
    }

    /// <summary>
    /// Three Ink blocks, the middle one taller, each with a square hole cut out.
    /// </summary>
    private static void DrawMultishop(Color32[] pixels)
    {
        FillRect(pixels, 6, 20, 21, 44, Ink);
        FillRect(pixels, 24, 14, 40, 50, Ink);
        FillRect(pixels, 43, 20, 58, 44, Ink);
        FillRect(pixels, 10, 31, 17, 38, Clear);
        FillRect(pixels, 28, 35, 36, 43, Clear);
        FillRect(pixels, 47, 31, 54, 38, Clear);
    }

    /// <summary>
    /// The Clear bar and triangle cut a notch into the top of the body, while a thin Clear strip
    /// and a row of Clear triangles cut openings lower down.
    /// </summary>
    private static void DrawScrapper(Color32[] pixels)
    {
        FillRect(pixels, 8, 7, 56, 46, Ink);
        FillDiamond(pixels, 32, 53, 5, Clear);
        FillRect(pixels, 29, 37, 35, 46, Clear);
        FillTriangle(pixels, 24, 38, 40, 38, 32, 29, Clear);

        FillRect(pixels, 13, 10, 51, 13, Clear);
        FillTriangle(pixels, 12, 30, 22, 30, 17, 20, Clear);
        FillTriangle(pixels, 22, 30, 32, 30, 27, 20, Clear);
        FillTriangle(pixels, 32, 30, 42, 30, 37, 20, Clear);
        FillTriangle(pixels, 42, 30, 52, 30, 47, 20, Clear);
    }

    /// <summary>
    /// A rectangle capped by two ellipses forms the body; two thick Clear lines cut bands, and a
    /// three-segment Clear zigzag crosses the middle.
    /// </summary>
    private static void DrawEquipmentBarrel(Color32[] pixels)
    {
        FillRect(pixels, 13, 17, 51, 47, Ink);
        FillEllipse(pixels, 32, 47, 19, 7, Ink);
        FillEllipse(pixels, 32, 17, 19, 7, Ink);
        DrawLine(pixels, 15, 27, 49, 27, 3, Clear);
        DrawLine(pixels, 15, 38, 49, 38, 3, Clear);
        DrawLine(pixels, 37, 40, 28, 31, 5, Clear);
        DrawLine(pixels, 28, 31, 36, 31, 5, Clear);
        DrawLine(pixels, 36, 31, 27, 21, 5, Clear);
    }

    /// <summary>
    /// A Clear circle and a Clear triangle-and-bars shape are cut out of a tall Ink ellipse, with
    /// the cut running past its top edge.
    /// </summary>
    private static void DrawVoidCradle(Color32[] pixels)
    {
        FillEllipse(pixels, 32, 31, 22, 26, Ink);
        FillCircle(pixels, 32, 29, 10, Clear);
        FillTriangle(pixels, 25, 56, 39, 56, 32, 44, Clear);
        FillRect(pixels, 27, 48, 37, 59, Clear);
        FillRect(pixels, 30, 42, 34, 54, Clear);
    }

    /// <summary>
    /// Two concentric arcs of thickness 6 run counterclockwise from -0.34 to 3.48 radians over the
    /// top of a solid dot. A bar and a flat ellipse below form a stand; everything is Ink, so
    /// nothing is cut out.
    /// </summary>
    private static void DrawRadioScanner(Color32[] pixels)
    {
        DrawArc(pixels, 32, 33, 24, -0.34, 3.48, 6);
        DrawArc(pixels, 32, 33, 16, -0.34, 3.48, 6);
        FillCircle(pixels, 32, 33, 8);
        FillRect(pixels, 29, 12, 35, 33, Ink);
        FillEllipse(pixels, 32, 11, 13, 6, Ink);
    }

    /// <summary>
    /// A Clear circle offset up and to the right overlaps the Ink disc and leaves a crescent.
    /// </summary>
    private static void DrawLunar(Color32[] pixels)
    {
        FillCircle(pixels, 31, 32, 24, Ink);
        FillCircle(pixels, 42, 39, 22, Clear);
    }

    private static void DrawBox(Color32[] pixels, int left, int bottom, int right, int top, int thickness)
    {
        DrawLine(
            pixels,
            left,
            bottom,
            right,
            bottom,
            thickness);
        DrawLine(
            pixels,
            right,
            bottom,
            right,
            top,
            thickness);
        DrawLine(
            pixels,
            right,
            top,
            left,
            top,
            thickness);
        DrawLine(
            pixels,
            left,
            top,
            left,
            bottom,
            thickness);
    }

    /// <summary>
    /// Outlines transparent pixels near the shape, measured against the untouched copy in source,
    /// so pixels outlined in this pass never seed more outline.
    /// </summary>
    private static void AddTransparentOutline(Color32[] pixels)
    {
        Color32[] source = (Color32[])pixels.Clone();
        bool[] exterior = FindExteriorTransparentPixels(source);
        for (int y = 0; y < Size; y++)
        {
            for (int x = 0; x < Size; x++)
            {
                int target = y * Size + x;
                if (source[target].a != 0)
                {
                    continue;
                }

                // Stays int.MaxValue when no opaque pixel lies within the 9 by 9 window, which
                // leaves the pixel clear.
                int nearestOpaque = int.MaxValue;
                for (int offsetY = -4; offsetY <= 4; offsetY++)
                {
                    for (int offsetX = -4; offsetX <= 4; offsetX++)
                    {
                        int sourceY = y + offsetY;
                        int sourceX = x + offsetX;
                        // The uint cast turns negative coordinates into large values, so one
                        // comparison rejects both edges.
                        if ((uint)sourceX >= Size || (uint)sourceY >= Size)
                        {
                            continue;
                        }

                        if (source[sourceY * Size + sourceX].a == 0)
                        {
                            continue;
                        }

                        int distance = offsetX * offsetX + offsetY * offsetY;
                        if (distance < nearestOpaque)
                        {
                            nearestOpaque = distance;
                        }
                    }
                }

                // Distances are squared. Pixels connected to the border are outlined up to 4
                // pixels out (limit 16), while enclosed holes get only a 2-pixel rim (limit 4).
                int limit = exterior[target] ? 16 : 4;
                if (nearestOpaque <= limit)
                {
                    pixels[target] = Outline;
                }
            }
        }
    }

    /// <summary>
    /// Breadth-first flood fill from all four edges through 4-connected transparent pixels.
    /// Whatever it reaches counts as exterior; transparent pixels it cannot reach are enclosed
    /// holes.
    /// </summary>
    private static bool[] FindExteriorTransparentPixels(Color32[] pixels)
    {
        bool[] exterior = new bool[Size * Size];
        Queue<int> queue = new();

        void EnqueueTransparent(int x, int y)
        {
            if ((uint)x >= Size || (uint)y >= Size)
            {
                return;
            }

            int index = y * Size + x;
            // Marking a pixel when it is enqueued keeps it from entering the queue twice.
            if (exterior[index] || pixels[index].a != 0)
            {
                return;
            }

            exterior[index] = true;
            queue.Enqueue(index);
        }

        for (int i = 0; i < Size; i++)
        {
            EnqueueTransparent(0, i);
            EnqueueTransparent(Size - 1, i);
            EnqueueTransparent(i, 0);
            EnqueueTransparent(i, Size - 1);
        }

        while (queue.Count != 0)
        {
            int index = queue.Dequeue();
            int x = index % Size;
            int y = index / Size;
            EnqueueTransparent(x - 1, y);
            EnqueueTransparent(x + 1, y);
            EnqueueTransparent(x, y - 1);
            EnqueueTransparent(x, y + 1);
        }

        return exterior;
    }

    /// <summary>
    /// Bounds are inclusive on both ends, so left 8, bottom 14, right 56, top 40 covers 49 by 27
    /// pixels.
    /// </summary>
    private static void FillRect(Color32[] pixels, int left, int bottom, int right, int top, Color32 color)
    {
        for (int y = bottom; y <= top; y++)
        {
            for (int x = left; x <= right; x++)
            {
                SetPixel(pixels, x, y, color);
            }
        }
    }

    private static void FillEllipse(
        Color32[] pixels,
        int centerX,
        int centerY,
        int radiusX,
        int radiusY,
        Color32 color)
    {
        // Integer form of x²/rx² + y²/ry² ≤ 1, multiplied through by rx²·ry² to avoid division;
        // for radii 19 and 7 the limit is 361·49 = 17689.
        int radiusXSquared = radiusX * radiusX;
        int radiusYSquared = radiusY * radiusY;
        int limit = radiusXSquared * radiusYSquared;
        for (int y = centerY - radiusY; y <= centerY + radiusY; y++)
        {
            for (int x = centerX - radiusX; x <= centerX + radiusX; x++)
            {
                int dx = x - centerX;
                int dy = y - centerY;
                if (dx * dx * radiusYSquared + dy * dy * radiusXSquared <= limit)
                {
                    SetPixel(pixels, x, y, color);
                }
            }
        }
    }

    /// <summary>
    /// Builds a ten-vertex polygon that alternates outer and inner radius, starting straight up at
    /// π/2 and stepping 36 degrees. It then fills every pixel in the outer-radius bounding box that
    /// the polygon test accepts.
    /// </summary>
    private static void FillStar(
        Color32[] pixels,
        int centerX,
        int centerY,
        int outerRadius,
        int innerRadius,
        Color32 color)
    {
        (int X, int Y)[] points = new (int X, int Y)[10];
        for (int i = 0; i < points.Length; i++)
        {
            int radius = i % 2 == 0 ? outerRadius : innerRadius;
            double angle = Math.PI / 2d + i * Math.PI / 5d;
            points[i] = (
                centerX + (int)Math.Round(Math.Cos(angle) * radius),
                centerY + (int)Math.Round(Math.Sin(angle) * radius));
        }

        int minX = centerX - outerRadius;
        int maxX = centerX + outerRadius;
        int minY = centerY - outerRadius;
        int maxY = centerY + outerRadius;
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                if (IsInsidePolygon(x, y, points))
                {
                    SetPixel(pixels, x, y, color);
                }
            }
        }
    }

    /// <summary>
    /// Four triangles, each made of the centre and two adjacent tips, together cover the diamond.
    /// </summary>
    private static void FillDiamond(Color32[] pixels, int centerX, int centerY, int radius, Color32 color)
    {
        FillTriangle(
            pixels,
            centerX,
            centerY + radius,
            centerX + radius,
            centerY,
            centerX,
            centerY,
            color);
        FillTriangle(
            pixels,
            centerX + radius,
            centerY,
            centerX,
            centerY - radius,
            centerX,
            centerY,
            color);
        FillTriangle(
            pixels,
            centerX,
            centerY - radius,
            centerX - radius,
            centerY,
            centerX,
            centerY,
            color);
        FillTriangle(
            pixels,
            centerX - radius,
            centerY,
            centerX,
            centerY + radius,
            centerX,
            centerY,
            color);
    }

    /// <summary>
    /// Even-odd test that counts the edges crossed by a ray running right from (x, y). The strict Y
    /// comparison treats each edge as half-open, so a ray through a shared vertex is counted once,
    /// and horizontal edges never reach the division.
    /// </summary>
    private static bool IsInsidePolygon(int x, int y, (int X, int Y)[] points)
    {
        bool inside = false;
        int previous = points.Length - 1;
        for (int current = 0; current < points.Length; current++)
        {
            (int X, int Y) currentPoint = points[current];
            (int X, int Y) previousPoint = points[previous];
            bool crossesRay = (currentPoint.Y > y) != (previousPoint.Y > y);
            if (crossesRay)
            {
                double intersectionX = (double)(previousPoint.X - currentPoint.X) *
                    (y - currentPoint.Y) / (previousPoint.Y - currentPoint.Y) +
                    currentPoint.X;
                if (x < intersectionX)
                {
                    inside = !inside;
                }
            }

            previous = current;
        }

        return inside;
    }

    private static void DrawEllipse(
        Color32[] pixels,
        int centerX,
        int centerY,
        int radiusX,
        int radiusY,
        int thickness)
    {
        const int segments = 48;
        int previousX = centerX + radiusX;
        int previousY = centerY;
        for (int step = 1; step <= segments; step++)
        {
            double angle = step * Math.PI * 2d / segments;
            int x = centerX + (int)Math.Round(Math.Cos(angle) * radiusX);
            int y = centerY + (int)Math.Round(Math.Sin(angle) * radiusY);
            DrawLine(pixels, previousX, previousY, x, y, thickness);
            previousX = x;
            previousY = y;
        }
    }

    private static void DrawArc(
        Color32[] pixels,
        int centerX,
        int centerY,
        int radius,
        double startAngle,
        double endAngle,
        int thickness)
    {
        // Splits the sweep into 48 equal steps and joins the rounded points with thick lines;
        // angles are in radians, counterclockwise from +x.
        const int segments = 48;
        int previousX = centerX + (int)Math.Round(Math.Cos(startAngle) * radius);
        int previousY = centerY + (int)Math.Round(Math.Sin(startAngle) * radius);
        for (int step = 1; step <= segments; step++)
        {
            double angle = startAngle + (endAngle - startAngle) * step / segments;
            int x = centerX + (int)Math.Round(Math.Cos(angle) * radius);
            int y = centerY + (int)Math.Round(Math.Sin(angle) * radius);
            DrawLine(pixels, previousX, previousY, x, y, thickness);
            previousX = x;
            previousY = y;
        }
    }

    private static void FillCircle(Color32[] pixels, int centerX, int centerY, int radius)
    {
        FillCircle(pixels, centerX, centerY, radius, Ink);
    }

    private static void FillCircle(
        Color32[] pixels,
        int centerX,
        int centerY,
        int radius,
        Color32 color)
    {
        // Inclusive test on squared distances; radius 0 fills just the centre pixel.
        int limit = radius * radius;
        for (int y = centerY - radius; y <= centerY + radius; y++)
        {
            for (int x = centerX - radius; x <= centerX + radius; x++)
            {
                int dx = x - centerX;
                int dy = y - centerY;
                if (dx * dx + dy * dy <= limit)
                {
                    SetPixel(pixels, x, y, color);
                }
            }
        }
    }

    private static void FillTriangle(
        Color32[] pixels,
        int ax,
        int ay,
        int bx,
        int by,
        int cx,
        int cy)
    {
        FillTriangle(pixels, ax, ay, bx, by, cx, cy, Ink);
    }

    private static void FillTriangle(
        Color32[] pixels,
        int ax,
        int ay,
        int bx,
        int by,
        int cx,
        int cy,
        Color32 color)
    {
        // Evaluates the three edge functions over the bounding box. A pixel is inside when all
        // three share a sign, with zero counting for both, so pixels on an edge are filled and
        // either winding order works.
        int minX = Math.Min(ax, Math.Min(bx, cx));
        int maxX = Math.Max(ax, Math.Max(bx, cx));
        int minY = Math.Min(ay, Math.Min(by, cy));
        int maxY = Math.Max(ay, Math.Max(by, cy));
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                int first = Sign(x, y, ax, ay, bx, by);
                int second = Sign(x, y, bx, by, cx, cy);
                int third = Sign(x, y, cx, cy, ax, ay);
                bool allPositive = first >= 0 && second >= 0 && third >= 0;
                bool allNegative = first <= 0 && second <= 0 && third <= 0;
                if (allPositive || allNegative)
                {
                    SetPixel(pixels, x, y, color);
                }
            }
        }
    }

    /// <summary>
    /// Twice the signed area of triangle p, a, b; its sign tells which side of line a–b the point
    /// lies on.
    /// </summary>
    private static int Sign(int px, int py, int ax, int ay, int bx, int by)
    {
        return (px - bx) * (ay - by) - (ax - bx) * (py - by);
    }

    private static void DrawLine(Color32[] pixels, int x0, int y0, int x1, int y1, int thickness)
    {
        DrawLine(pixels, x0, y0, x1, y1, thickness, Ink);
    }

    /// <summary>
    /// Bresenham walk that covers every direction through stepX and stepY, stamping a filled circle
    /// of radius thickness/2 at each step, endpoints included. Thickness 3 gives radius 1,
    /// thickness 5 gives 2 and thickness 6 gives 3.
    /// </summary>
    private static void DrawLine(Color32[] pixels, int x0, int y0, int x1, int y1, int thickness, Color32 color)
    {
        int deltaX = Math.Abs(x1 - x0);
        int stepX = x0 < x1 ? 1 : -1;
        int deltaY = -Math.Abs(y1 - y0);
        int stepY = y0 < y1 ? 1 : -1;
        int error = deltaX + deltaY;
        int radius = Math.Max(0, thickness / 2);

        while (true)
        {
            FillCircle(pixels, x0, y0, radius, color);
            if (x0 == x1 && y0 == y1)
            {
                break;
            }

            int doubledError = 2 * error;
            if (doubledError >= deltaY)
            {
                error += deltaY;
                x0 += stepX;
            }

            if (doubledError <= deltaX)
            {
                error += deltaX;
                y0 += stepY;
            }
        }
    }

    /// <summary>
    /// Drops pixels outside the canvas without error, so shapes may extend past its edges.
    /// </summary>
    private static void SetPixel(Color32[] pixels, int x, int y, Color32 color)
    {
        if ((uint)x >= Size || (uint)y >= Size)
        {
            return;
        }

        pixels[y * Size + x] = color;
    }

    /// <summary>
    /// Base sprites by kind, filled by Initialize.
    /// </summary>
    private static readonly Dictionary<AdvancedIconKind, Sprite> Sprites = new();
    /// <summary>
    /// Resized copies keyed by kind and thousandths of pixels per unit, for example
    /// LegendaryChest:128000.
    /// </summary>
    private static readonly Dictionary<string, Sprite> SizedSprites = new();
    private static readonly List<Texture2D> Textures = new();
    /// <summary>
    /// Opaque white for shapes, fully transparent for cut-outs, and black at alpha 125 for the
    /// outline.
    /// </summary>
    private static readonly Color32 Ink = new(255, 255, 255, 255);
    private static readonly Color32 Clear = new(0, 0, 0, 0);
    private static readonly Color32 Outline = new(0, 0, 0, 125);
}
