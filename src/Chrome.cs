using System.Collections.Generic;
using UnityEngine;
using BRATAVIK.Shared;

namespace BRATAVIK.Skald
{
    // One-shot textures and shared styles, built on first use.
    internal static class Chrome
    {
        private static bool _built;
        private static Texture2D _grad;
        private static Texture2D _glow;
        private static Texture2D _sheen;
        private static Texture2D _px;

        internal static GUIStyle ScrollV, ScrollThumb;
        internal static GUIStyle Numeral, Caps, FieldLabel, Entry;
        internal static GUIStyle Mid, MidHi;

        internal static void EnsureBuilt()
        {
            // The flag is set before anything is built, so later calls return at once and the
            // build runs a single time.
            if (_built) return;
            _built = true;
            Theme.EnsureBuilt();
            _px = Theme.Px;
            _grad = BuildGradient(64);
            _glow = BuildGlow(64);
            _sheen = BuildSheen(64);

            Numeral = new GUIStyle(Theme.BodyHi) { fontSize = 21, alignment = TextAnchor.MiddleLeft };
            Caps = new GUIStyle(Theme.Small) { alignment = TextAnchor.MiddleLeft, fontSize = 12, fontStyle = FontStyle.Bold };
            FieldLabel = new GUIStyle(Theme.Body) { alignment = TextAnchor.MiddleLeft };
            // The theme's Field style is the starting point; the overrides below strip out
            // everything that would draw or offset the box.
            Entry = new GUIStyle(Theme.Field)
            {
                // The textbox centres its own text vertically; its framing is
                // drawn behind it, so the style carries no background, border
                // or margin of its own.
                alignment = TextAnchor.MiddleLeft,
                padding = new RectOffset(9, 9, 0, 0),
                margin = new RectOffset(0, 0, 0, 0),
                border = new RectOffset(0, 0, 0, 0),
                fixedHeight = 0f,
                normal = { background = null }, focused = { background = null },
                hover = { background = null }, active = { background = null }
            };
            Mid = new GUIStyle(Theme.Body) { alignment = TextAnchor.MiddleCenter };
            MidHi = new GUIStyle(Theme.BodyHi) { alignment = TextAnchor.MiddleCenter };

            // The 6px fixed width must match ScrollV so the thumb covers its track exactly.
            ScrollThumb = new GUIStyle
            {
                normal = { background = Solid(Theme.StoneLit) },
                hover = { background = Solid(Theme.Brass) },
                active = { background = Solid(Theme.BrassHi) },
                border = new RectOffset(0, 0, 0, 0),
                fixedWidth = 6f
            };
            ScrollV = new GUIStyle
            {
                normal = { background = Solid(new Color(0f, 0f, 0f, 0.45f)) },
                fixedWidth = 6f
            };
        }

        private static Texture2D Solid(Color c)
        {
            // Each call makes a new 1x1 texture; it is only called from the one-time build above.
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            t.SetPixel(0, 0, c); t.Apply(); return t;
        }

        // Vertical white (alpha-only) gradient, falling off quadratically.
        private static Texture2D BuildGradient(int h)
        {
            var t = new Texture2D(1, h, TextureFormat.RGBA32, false)
            { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            for (int y = 0; y < h; y++)
            {
                // Row 0 is the bottom of a texture, so k runs from 0 at y=0 up to 1 at the top row
                // y=h-1, and alpha is k squared. With h=64 and y=32, k is about 0.508 and alpha is
                // about 0.258. h must be at least 2, or this divides by zero.
                float k = y / (float)(h - 1);
                t.SetPixel(0, y, new Color(1f, 1f, 1f, k * k));
            }
            t.Apply(); return t;
        }

        // Radial white falloff, so it can be tinted through GUI.color.
        private static Texture2D BuildGlow(int size)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            float c = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // d is the distance from the centre over the half size, so it is 1 at the edge
                    // of the inscribed circle. The corners lie beyond that circle and clamp to 0.
                    // Cubing the alpha keeps the bright part tight around the centre.
                    float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
                    float a = Mathf.Clamp01(1f - d);
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, a * a * a));
                }
            t.Apply(); return t;
        }

        // A band on a diagonal with falloff at both edges, laid over a
        // hovered primary button.
        private static Texture2D BuildSheen(int size)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // (x+y)/(2*size-2) runs 0..1 along the diagonal. The band peaks at 0.34 and
                    // reaches zero 1/6 either side of it. With size 64 the divisor is 126, so
                    // x+y=43 gives about 0.341 and close to the full 0.55 alpha.
                    float d = Mathf.Abs((x + y) / (float)(size * 2 - 2) - 0.34f);
                    float a = Mathf.Clamp01(1f - d * 6f);
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, a * 0.55f));
                }
            t.Apply(); return t;
        }

        // A 0..1 value per id, stepped toward its target on each repaint at
        // speed units per second.
        private static readonly Dictionary<int, float> Anim = new Dictionary<int, float>();
        // When each id was last stepped, so every element drawn in a repaint gets its own elapsed time.
        private static readonly Dictionary<int, float> Last = new Dictionary<int, float>();

        internal static float Ease(int id, bool target, float speed = 12f)
        {
            // An id seen for the first time starts at its target, so it appears already settled
            // rather than fading in.
            if (!Anim.TryGetValue(id, out float v)) v = target ? 1f : 0f;
            var ev = Event.current;
            // Values only move on Repaint. Layout and input passes read the current value without
            // stepping it.
            if (ev != null && ev.type == EventType.Repaint)
            {
                float now = Time.realtimeSinceStartup;
                // Capping dt at 0.05s means a long gap (the first frame, or a panel that was
                // hidden) moves a value at most 0.05*speed, which is 0.6 at the default speed.
                Last.TryGetValue(id, out float last);
                float dt = Mathf.Clamp(now - last, 0f, 0.05f);
                Last[id] = now;
                v = Mathf.MoveTowards(v, target ? 1f : 0f, dt * speed);
                Anim[id] = v;
            }
            return v;
        }

        /// <summary>
        /// Clearing the table makes every id snap to its target the next time it is seen.
        /// </summary>
        internal static void Forget() => Anim.Clear();

        // ------------------------------------------------------------- pieces

        // Dropped beneath anything that should sit above the dark.
        internal static void Shadow(Rect r, float depth = 10f, float strength = 0.5f)
        {
            // This draws depth stacked layers, from the widest and faintest out to the tightest.
            // Each layer reaches 0.35*i up and 1.05*i down, so the shadow falls mostly below the
            // rect.
            for (float i = depth; i >= 1f; i--)
            {
                // The outermost layer (i=depth) has alpha 0. With depth 10 and strength 0.5, the
                // innermost layer (i=1) gets 0.5*0.9*0.22 = 0.099, and the stack compounds toward
                // the centre.
                float a = strength * (1f - i / depth) * 0.22f;
                Theme.Fill(new Rect(r.x - i, r.y - i * 0.35f, r.width + i * 2f, r.height + i * 1.4f),
                    new Color(0f, 0f, 0f, a));
            }
        }

        // Raised glass: base colour, a bright top falling to nothing, a hairline
        // catch along the top, a dark under-edge.
        internal static void Surface(Rect r, Color baseColor, float light = 0.1f)
        {
            Theme.Fill(r, baseColor);
            // GUI.color multiplies the white gradient, so light sets how strong the top highlight
            // is. The previous colour is put back afterwards.
            Color was = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, light);
            GUI.DrawTexture(r, _grad, ScaleMode.StretchToFill, true);
            GUI.color = was;
            Theme.Fill(new Rect(r.x, r.y, r.width, 1f), new Color(1f, 1f, 1f, 0.1f));
            Theme.Fill(new Rect(r.x, r.yMax - 1f, r.width, 1f), new Color(0f, 0f, 0f, 0.45f));
        }

        // An inset: darker than its frame, shadow creeping in from the top and
        // left, a lit lip along the bottom, a dark outline.
        internal static void Well(Rect r)
        {
            Theme.Fill(r, Theme.StoneDeep);
            for (int i = 0; i < 6; i++)
            {
                // Alpha steps from 0.16 at the edge to about 0.027 at i=5, with each line inset
                // one more pixel.
                float a = 0.16f * (1f - i / 6f);
                Theme.Fill(new Rect(r.x + i, r.y + i, r.width - i * 2f, 1f), new Color(0f, 0f, 0f, a));
                Theme.Fill(new Rect(r.x + i, r.y + i, 1f, r.height - i * 2f), new Color(0f, 0f, 0f, a));
            }
            Theme.Fill(new Rect(r.x + 1f, r.yMax - 2f, r.width - 2f, 1f), new Color(Theme.StoneLit.r, Theme.StoneLit.g, Theme.StoneLit.b, 0.28f));
            Theme.Outline(r, new Color(0f, 0f, 0f, 0.7f));
        }

        internal static void Glow(Rect r, Color c, float alpha)
        {
            Color was = GUI.color;
            // The glow texture is white, so this colour alone decides its hue and strength.
            GUI.color = new Color(c.r, c.g, c.b, alpha);
            GUI.DrawTexture(r, _glow, ScaleMode.StretchToFill, true);
            GUI.color = was;
        }

        // The brass hairline, with mirrored diamond cuts when it stands alone.
        internal static void Rule(Rect r, bool ornament = false)
        {
            Theme.Fill(r, new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, 0.42f));
            Theme.Fill(new Rect(r.x, r.y + 1f, r.width, 1f), new Color(0f, 0f, 0f, 0.5f));
            if (!ornament) return;
            float mid = r.x + r.width * 0.5f;
            for (int i = 0; i < 4; i++)
            {
                // Rows 7, 5, 3 and 1 wide, drawn above the line and mirrored below it, form a
                // diamond across the hairline.
                float w = 7f - i * 2f;
                Theme.Fill(new Rect(mid - w * 0.5f, r.y - 3f + i, w, 1f), Theme.BrassHi);
                Theme.Fill(new Rect(mid - w * 0.5f, r.y + 4f - i, w, 1f), Theme.BrassHi);
            }
        }

        // Corner brackets: short rules in from each corner, so a box can be
        // marked without a full border.
        internal static void Corners(Rect r, Color c, float len = 14f)
        {
            // Each corner gets a horizontal and a vertical stroke of len pixels. If len is more
            // than half the rect, strokes from neighbouring corners overlap.
            Theme.Fill(new Rect(r.x, r.y, len, 1f), c);
            Theme.Fill(new Rect(r.x, r.y, 1f, len), c);
            Theme.Fill(new Rect(r.xMax - len, r.y, len, 1f), c);
            Theme.Fill(new Rect(r.xMax - 1f, r.y, 1f, len), c);
            Theme.Fill(new Rect(r.x, r.yMax - 1f, len, 1f), c);
            Theme.Fill(new Rect(r.x, r.yMax - len, 1f, len), c);
            Theme.Fill(new Rect(r.xMax - len, r.yMax - 1f, len, 1f), c);
            Theme.Fill(new Rect(r.xMax - 1f, r.yMax - len, 1f, len), c);
        }

        // ----------------------------------------------------------- emblems

        // A framed pixel mark, mirrored about its vertical centre and computed
        // from a string so the same key gets the same crest every time.
        internal static void Crest(Rect r, string key, bool lit)
        {
            EnsureBuilt();
            // The hash is taken once; its bits decide which cells are filled and which are shaded.
            int h = Hash(key);
            Surface(r, Theme.StoneDeep, 0.06f);
            if (lit)
                Glow(new Rect(r.x - 8f, r.y - 8f, r.width + 16f, r.height + 16f), Theme.Brass, 0.16f);
            Theme.Outline(r, new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, lit ? 0.85f : 0.45f));
            Corners(new Rect(r.x + 3f, r.y + 3f, r.width - 6f, r.height - 6f),
                new Color(Theme.BrassHi.r, Theme.BrassHi.g, Theme.BrassHi.b, 0.5f), 6f);

            float inset = 9f;
            // The grid is 9 cells wide and 7 tall, using square cells sized to fit inside a 9px
            // inset, and it is centred in whatever space is left.
            float cell = Mathf.Min((r.width - inset * 2f) / 9f, (r.height - inset * 2f) / 7f);
            float gw = cell * 9f, gh = cell * 7f;
            float ox = r.x + (r.width - gw) * 0.5f, oy = r.y + (r.height - gh) * 0.5f;
            Color ink = lit ? Theme.BrassHi : Theme.Brass;
            for (int gy = 0; gy < 7; gy++)
                for (int g = 0; g < 5; g++)
                {
                    // The 35 cells share 30 hash bits, so the bottom row (bits 30..34 mod 30)
                    // repeats the top row's pattern. The shade bit reads the same stream offset by
                    // 7.
                    int on = (h >> ((gy * 5 + g) % 30)) & 1;
                    int hi = (h >> ((gy * 5 + g + 7) % 30)) & 1;
                    if (on == 0) continue;
                    Color c = hi == 1 ? ink : new Color(ink.r, ink.g, ink.b, 0.45f);
                    // fx is column 4+g and mx is its mirror 4-g. For g=0 they are the same cell,
                    // so the mirrored copy is skipped.
                    float fx = ox + (4 + g) * cell, mx = ox + (4 - g) * cell, fy = oy + gy * cell;
                    Theme.Fill(new Rect(fx + 1f, fy + 1f, cell - 2f, cell - 2f), c);
                    if (g > 0)
                        Theme.Fill(new Rect(mx + 1f, fy + 1f, cell - 2f, cell - 2f), c);
                }
        }

        /// <summary>
        /// This is 32-bit FNV-1a over the UTF-16 chars, and null hashes like an empty string.
        /// </summary>
        private static int Hash(string s)
        {
            unchecked
            {
                uint h = 2166136261;
                for (int i = 0; i < (s?.Length ?? 0); i++) { h ^= s[i]; h *= 16777619; }
                // Masking to 30 bits keeps the result non-negative and matches the 30 bit
                // positions Crest reads.
                return (int)(h & 0x3FFFFFFF);
            }
        }

        // -------------------------------------------------------- controls

        // A themed button. Primary carries a drop shadow, the eased lit
        // surface, an inner brass outline and a sheen that fades in on hover.
        // Returns whether clicked.
        internal static bool Button(Rect r, string label, bool primary, bool danger = false)
        {
            EnsureBuilt();
            bool enabled = GUI.enabled;
            bool hover = enabled && r.Contains(Event.current.mousePosition);
            // The ease id mixes the rect's hash with the label's hash. Two buttons with the same
            // rect and label share one animation.
            float k = Ease(r.GetHashCode() ^ (label != null ? label.GetHashCode() : 0), hover);
            // This polls the live mouse state instead of the current event, so the pressed look
            // follows the physical button.
            bool down = hover && Input.GetMouseButton(0);

            Color c = primary
                ? Color.Lerp(new Color(Theme.Brass.r * .86f, Theme.Brass.g * .86f, Theme.Brass.b * .86f), Theme.BrassHi, k * .6f)
                : Color.Lerp(Theme.StoneHi, Theme.StoneLit, k);
            // Danger replaces the primary colour outright, easing from stone toward Bad.
            if (danger) c = Color.Lerp(Theme.StoneHi, Theme.Bad, k);
            if (!enabled) c = new Color(c.r, c.g, c.b, .3f);
            if (down) c = new Color(c.r * .72f, c.g * .72f, c.b * .72f, c.a);

            // The drop shadow is left out while pressed so the button seems to sink.
            if (primary && enabled && !down) Shadow(r, 8f, .5f);
            Surface(r, c, down ? .04f : (primary ? .22f : .12f));

            if (down)
            {
                // Pressed: shadow takes the top, light the bottom.
                Theme.Fill(new Rect(r.x + 1, r.y + 1, r.width - 2, 1f), new Color(0f, 0f, 0f, .5f));
                Theme.Fill(new Rect(r.x + 1, r.yMax - 2, r.width - 2, 1f), new Color(1f, 1f, 1f, .16f));
            }
            if (primary && k > 0.01f)
            {
                Color was = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, .16f * k);
                GUI.DrawTexture(r, _sheen, ScaleMode.StretchToFill, true);
                GUI.color = was;
            }
            Theme.Outline(r, new Color(0f, 0f, 0f, .75f));
            if (primary)
                Theme.Outline(new Rect(r.x + 2, r.y + 2, r.width - 4, r.height - 4),
                    new Color(Theme.BrassHi.r, Theme.BrassHi.g, Theme.BrassHi.b, .28f + .35f * k));

            Color prev = GUI.contentColor;
            GUI.contentColor = primary ? Theme.BrassInk : (enabled ? Theme.TextHi : Theme.Faint);
            // The label drops 1px while pressed to match the inverted edge lighting.
            GUI.Label(down ? new Rect(r.x, r.y + 1f, r.width, r.height) : r, label, primary ? MidHi : Mid);
            GUI.contentColor = prev;
            // An invisible button drawn over the visuals handles the click itself.
            return GUI.Button(r, GUIContent.none, Theme.Blank);
        }

        // Row lighting: a faint lift over hover, a brighter one with the 3px
        // brass pip while selected, eased in. Returns the ease so the caller
        // can finish the fill.
        internal static float Row(Rect r, int id, bool selected)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            // Selection holds the ease at 1, so a selected row stays lit without hover.
            float k = Ease(id, hover || selected, 14f);
            if (k > 0.01f)
                Theme.Fill(r, new Color(Theme.StoneHi.r, Theme.StoneHi.g, Theme.StoneHi.b, (selected ? .95f : .5f) * k));
            if (selected)
            {
                Color was = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, .05f);
                GUI.DrawTexture(r, _grad, ScaleMode.StretchToFill, true);
                GUI.color = was;
            }
            // The pip grows from the row's vertical centre as k rises.
            float pip = r.height * k;
            if (pip > .5f)
                Theme.Fill(new Rect(r.x, r.y + (r.height - pip) * .5f, selected ? 3f : 2f, pip),
                    selected ? Theme.BrassHi : Theme.Brass);
            Theme.Fill(new Rect(r.x + 10, r.yMax - 1f, r.width - 20, 1f), new Color(0f, 0f, 0f, .32f));
            return k;
        }

        internal static void Meter(Rect r, float frac)
        {
            Theme.Fill(r, new Color(0f, 0f, 0f, .6f));
            Theme.Fill(new Rect(r.x, r.y, r.width, 1f), new Color(0f, 0f, 0f, .35f));
            if (frac <= 0f) return;
            // At 0.999 or above the bar is Bad, above 0.8 it is Warn, and otherwise Good. For
            // example, width 200 at frac 0.5 draws a 100px Good bar.
            Color c = frac >= 0.999f ? Theme.Bad : (frac > 0.8f ? Theme.Warn : Theme.Good);
            // Any positive fraction shows at least 2px, so a tiny value stays visible.
            float w = Mathf.Max(2f, r.width * frac);
            Theme.Fill(new Rect(r.x, r.y, w, r.height), new Color(c.r, c.g, c.b, .85f));
            Theme.Fill(new Rect(r.x, r.y, w, 1f), new Color(1f, 1f, 1f, .35f));
            Theme.Fill(new Rect(r.x + w - 1f, r.y, 1f, r.height), new Color(1f, 1f, 1f, .5f));
        }

        internal static void Field(Rect r)
        {
            // An input well: a short inner shadow from the top and left and a
            // lit lip along the bottom.
            Theme.Fill(r, Theme.StoneDeep);
            for (int i = 0; i < 4; i++)
            {
                float a = 0.2f * (1f - i / 4f);
                Theme.Fill(new Rect(r.x + i, r.y + i, r.width - i * 2f, 1f), new Color(0f, 0f, 0f, a));
                Theme.Fill(new Rect(r.x + i, r.y + i, 1f, r.height - i * 2f), new Color(0f, 0f, 0f, a));
            }
            Theme.Fill(new Rect(r.x + 1f, r.yMax - 2f, r.width - 2f, 1f), new Color(Theme.StoneLit.r, Theme.StoneLit.g, Theme.StoneLit.b, 0.3f));
            Theme.Outline(r, new Color(0f, 0f, 0f, 0.75f));
        }

        // A triangle mark, filled row by row.
        internal static void Tri(Rect r, bool up, Color c)
        {
            // The triangle uses one row per pixel of height, with at least 3 rows. Each row is an
            // extra half pixel tall so rows meet without gaps.
            int rows = Mathf.Max(3, Mathf.RoundToInt(r.height));
            float pitch = r.height / rows;
            for (int i = 0; i < rows; i++)
            {
                // Row width is sampled at the row's centre, so the tip row is never zero wide.
                float t = (i + .5f) / rows;
                float w = up ? r.width * t : r.width * (1f - t);
                Theme.Fill(new Rect(r.x + (r.width - w) * .5f, r.y + i * pitch, w, pitch + .5f), c);
            }
        }

        // A key mark: a square bow, a shaft and two teeth.
        internal static void KeyMark(Rect r, Color c)
        {
            // Stroke thickness is 22% of the height, with a minimum of 2px. The bow is a
            // height-by-height square, so the shaft only shows when the rect is wider than it is
            // tall.
            float s = Mathf.Max(2f, r.height * .22f);
            float bit = r.height;
            Rect a = new Rect(r.x, r.y, bit, bit);
            Theme.Fill(new Rect(a.x, a.y, bit, s), c);
            Theme.Fill(new Rect(a.x, a.yMax - s, bit, s), c);
            Theme.Fill(new Rect(a.x, a.y, s, bit), c);
            Theme.Fill(new Rect(a.xMax - s, a.y, s, bit), c);
            float mid = r.y + (r.height - s) * .5f;
            Theme.Fill(new Rect(a.xMax, mid, r.width - bit, s), c);
            // The teeth hang below the shaft, placed 2 and 4.4 strokes in from the right end.
            Theme.Fill(new Rect(r.xMax - s * 2f, mid, s, s * 2.2f), c);
            Theme.Fill(new Rect(r.xMax - s * 4.4f, mid, s, s * 2.2f), c);
        }

        // A waiting screen: a faint glow, a small diamond between two brass
        // arms, then a title and an optional subtitle.
        internal static void EmptyState(Rect r, string title, string sub)
        {
            EnsureBuilt();
            // The ornament is centred at 42% of the height. The title sits just below it and the
            // subtitle 30px further down.
            float cx = r.x + r.width * .5f, cy = r.y + r.height * .42f;
            Glow(new Rect(cx - 90, cy - 90, 180, 180), Theme.Brass, 0.05f);

            // Two arms either side of a diamond.
            float arm = 46f;
            Theme.Fill(new Rect(cx - arm - 14, cy - 34f, arm, 1f), new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, .5f));
            Theme.Fill(new Rect(cx + 14, cy - 34f, arm, 1f), new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, .5f));
            for (int i = 0; i < 5; i++)
            {
                float w = 11f - i * 2f;
                Theme.Fill(new Rect(cx - w * .5f, cy - 39f + i, w, 1f), Theme.BrassHi);
                Theme.Fill(new Rect(cx - w * .5f, cy - 29f - i, w, 1f), Theme.BrassHi);
            }

            // These styles are created fresh on every call.
            var titleStyle = new GUIStyle(Theme.Heading) { alignment = TextAnchor.MiddleCenter };
            var subStyle = new GUIStyle(Theme.Dim) { alignment = TextAnchor.MiddleCenter };
            GUI.Label(new Rect(r.x, cy - 12f, r.width, 28), title, titleStyle);
            if (!string.IsNullOrEmpty(sub))
                GUI.Label(new Rect(r.x, cy + 18f, r.width, 22), sub, subStyle);
        }

        // An indicator dot with an optional halo.
        internal static void Dot(Rect r, Color c, bool halo)
        {
            if (halo) Glow(new Rect(r.x - 5, r.y - 5, r.width + 10, r.height + 10), c, 0.5f);
            Theme.Fill(r, c);
            Theme.Fill(new Rect(r.x, r.y, r.width, 1f), new Color(1f, 1f, 1f, .45f));
        }

        // Typed value badge: a faint fill in the value's own colour with an
        // outline and the text in that colour.
        internal static void Badge(Rect r, string text, Color c)
        {
            EnsureBuilt();
            Theme.Fill(r, new Color(c.r, c.g, c.b, .16f));
            Theme.Outline(r, new Color(c.r, c.g, c.b, .7f));
            Color prev = GUI.contentColor; GUI.contentColor = c;
            GUI.Label(r, text, Mid);
            GUI.contentColor = prev;
        }

        // A card: a raised dark plaque with a darkened title band, a spaced
        // caps title, a brass rule under the title and brass corners.
        // Returns the body rect (below the title).
        internal static Rect Card(Rect r, string title)
        {
            EnsureBuilt();
            Shadow(r, 9f, .45f);
            Surface(r, new Color(Theme.Stone.r * 1.06f, Theme.Stone.g * 1.06f, Theme.Stone.b * 1.06f), .07f);
            var head = new Rect(r.x, r.y, r.width, 28f);
            Theme.Fill(head, new Color(0f, 0f, 0f, .32f));
            Color prev = GUI.contentColor;
            GUI.contentColor = Theme.BrassHi;
            // Space() spreads the title out. The 14px inset on both sides keeps it clear of the
            // corner brackets.
            GUI.Label(new Rect(head.x + 14f, head.y, head.width - 28f, head.height), Space(title), Caps);
            GUI.contentColor = prev;
            Rule(new Rect(r.x, head.yMax - 1f, r.width, 1f), false);
            Theme.Outline(r, new Color(0f, 0f, 0f, .6f));
            Corners(r, new Color(Theme.Brass.r, Theme.Brass.g, Theme.Brass.b, .45f), 10f);
            // The body rect is inset 16px at the sides, 14px below the 28px title band and 14px
            // from the bottom, so 28+28 comes off the height.
            return new Rect(r.x + 16f, head.yMax + 14f, r.width - 32f, r.height - head.height - 28f);
        }

        // Letter spacing emulated by interleaving single spaces.
        internal static string Space(string s)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(s)) return s;
            var b = new System.Text.StringBuilder(s.Length * 2);
            // A space goes before every character but the first, so "ABC" becomes "A B C".
            for (int i = 0; i < s.Length; i++) { if (i > 0) b.Append(' '); b.Append(s[i]); }
            return b.ToString();
        }
    }
}
