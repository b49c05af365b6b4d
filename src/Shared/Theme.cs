using UnityEngine;

namespace BRATAVIK.Shared
{
    // The palette and text styles the browser draws with: dark stone, lit by brass.
    internal static class Theme
    {
        // Stone, from the deepest inset up to the lit edge of a hovered surface.
        internal static readonly Color StoneDeep = new Color(0.055f, 0.052f, 0.050f);
        internal static readonly Color Stone = new Color(0.100f, 0.095f, 0.090f);
        internal static readonly Color StoneHi = new Color(0.160f, 0.150f, 0.140f);
        internal static readonly Color StoneLit = new Color(0.250f, 0.235f, 0.215f);

        // Brass for rules, marks and primary buttons. BrassInk is the dark text set on brass.
        internal static readonly Color Brass = new Color(0.720f, 0.560f, 0.300f);
        internal static readonly Color BrassHi = new Color(0.930f, 0.780f, 0.480f);
        internal static readonly Color BrassInk = new Color(0.120f, 0.080f, 0.030f);

        // Warm off-whites, so text sits in the stone rather than glaring off it.
        internal static readonly Color Text = new Color(0.800f, 0.770f, 0.710f);
        internal static readonly Color TextHi = new Color(0.960f, 0.940f, 0.890f);
        internal static readonly Color Faint = new Color(0.520f, 0.500f, 0.460f);

        // Status: up or hosting; down, failing or full (and the danger button); nearly full.
        internal static readonly Color Good = new Color(0.450f, 0.750f, 0.400f);
        internal static readonly Color Bad = new Color(0.850f, 0.330f, 0.280f);
        internal static readonly Color Warn = new Color(0.920f, 0.680f, 0.250f);

        private static bool _built;
        private static Texture2D _px;

        internal static GUIStyle Blank, Field;
        internal static GUIStyle Body, BodyHi, Small, SmallRight, Dim, MonoDim, Danger;
        internal static GUIStyle Heading, Wordmark, TabOn, TabOff;

        // White, so a fill takes all of its colour from GUI.color. Made on first use rather than
        // in EnsureBuilt, so a Fill that comes before the build still draws.
        internal static Texture2D Px
        {
            get
            {
                // Unity's == also catches a texture that was destroyed, which is then made again.
                if (_px == null)
                {
                    _px = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
                    _px.SetPixel(0, 0, Color.white);
                    _px.Apply();
                }
                return _px;
            }
        }

        internal static void EnsureBuilt()
        {
            // As in Chrome, the flag is set first, so the build runs a single time.
            if (_built) return;
            _built = true;

            // Draws nothing at all: no background, no text colour to show, and no padding or
            // margin to shift anything. It serves the invisible buttons laid over labels, and the
            // window itself, whose look DrawSlab paints inside it.
            Blank = new GUIStyle
            {
                padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0),
                border = new RectOffset(0, 0, 0, 0), overflow = new RectOffset(0, 0, 0, 0)
            };

            Body = Style(15, Text);
            BodyHi = Style(15, TextHi, FontStyle.Bold);
            Small = Style(12, Text);
            SmallRight = Style(12, Text, FontStyle.Normal, TextAnchor.MiddleRight);
            Dim = Style(14, Faint);
            // There is no monospaced face to hand, so keys and addresses are set small and faint.
            MonoDim = Style(12, Faint);
            Danger = Style(14, Bad);
            Heading = Style(20, TextHi, FontStyle.Bold);
            Wordmark = Style(30, BrassHi, FontStyle.Bold);
            TabOn = Style(15, BrassHi, FontStyle.Bold, TextAnchor.MiddleCenter);
            TabOff = Style(15, Text, FontStyle.Normal, TextAnchor.MiddleCenter);

            // The text box's text only: its box is drawn behind it by Chrome.Field.
            Field = Style(15, TextHi);
        }

        // One line each, clipped to its rect and centred in its height, since the callers lay out
        // fixed rows. Rich text is off so a server's or world's name that happens to hold markup
        // shows as written.
        private static GUIStyle Style(int size, Color color, FontStyle weight = FontStyle.Normal,
            TextAnchor anchor = TextAnchor.MiddleLeft)
        {
            return new GUIStyle
            {
                fontSize = size, fontStyle = weight, alignment = anchor,
                wordWrap = false, richText = false, clipping = TextClipping.Clip,
                padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0),
                normal = { textColor = color }
            };
        }

        // ------------------------------------------------------------- drawing

        internal static void Fill(Rect r, Color c)
        {
            // The previous colour is put back, so a fill never tints what is drawn after it.
            Color was = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, Px, ScaleMode.StretchToFill, true);
            GUI.color = was;
        }

        // The sides fit between the top and bottom edges, so a translucent colour does not
        // double up at the corners.
        internal static void Outline(Rect r, Color c, float thickness = 1f)
        {
            Fill(new Rect(r.x, r.y, r.width, thickness), c);
            Fill(new Rect(r.x, r.yMax - thickness, r.width, thickness), c);
            Fill(new Rect(r.x, r.y + thickness, thickness, r.height - thickness * 2f), c);
            Fill(new Rect(r.xMax - thickness, r.y + thickness, thickness, r.height - thickness * 2f), c);
        }

        // The window's stone: lit along the top, shaded at the foot, cut out by a dark edge, with
        // a brass hairline set a few pixels in.
        internal static void DrawSlab(Rect r)
        {
            Fill(r, Stone);
            Fill(new Rect(r.x + 1f, r.y + 1f, r.width - 2f, 1f), new Color(1f, 1f, 1f, 0.08f));
            Fill(new Rect(r.x + 1f, r.yMax - 4f, r.width - 2f, 3f), new Color(0f, 0f, 0f, 0.25f));
            Outline(r, new Color(0f, 0f, 0f, 0.85f));
            Outline(new Rect(r.x + 4f, r.y + 4f, r.width - 8f, r.height - 8f),
                new Color(Brass.r, Brass.g, Brass.b, 0.35f));
        }
    }
}
