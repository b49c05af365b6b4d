using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BRATAVIK.Shared
{
    // A JSON value: null, true or false, a number, a string, an array or an object. Reads never
    // throw and never give a C# null: a missing key, or a lookup on something that is not an
    // object, gives a null value whose reads return their defaults, so a chain like
    // root["servers"].Items walks an old or hand-edited file without checks.
    internal sealed class JsonValue
    {
        private enum Kind { Null, Bool, Number, String, Array, Object }

        // Every missing lookup returns this one value. Set and Add refuse it, so it never changes.
        private static readonly JsonValue Null = new JsonValue(Kind.Null);

        private readonly Kind _kind;
        private bool _bool;

        // A string's value, or a number's text as read, so a number is written back as it came.
        private string _text;
        // Set when the number is a plain integer that fits a long.
        private bool _isLong;
        private long _long;
        private List<JsonValue> _items;
        // In insertion order, so the saved file keeps its shape.
        private List<KeyValuePair<string, JsonValue>> _members;

        private JsonValue(Kind kind) { _kind = kind; }

        public static JsonValue NewObject() => new JsonValue(Kind.Object) { _members = new List<KeyValuePair<string, JsonValue>>() };
        public static JsonValue NewArray() => new JsonValue(Kind.Array) { _items = new List<JsonValue>() };
        private static JsonValue Of(string s) => s is null ? Null : new JsonValue(Kind.String) { _text = s };
        private static JsonValue Of(long n) =>
            new JsonValue(Kind.Number) { _text = n.ToString(CultureInfo.InvariantCulture), _isLong = true, _long = n };

        public bool IsNull => _kind == Kind.Null;

        // Keys compare exactly, as in JSON.
        public JsonValue this[string key]
        {
            get
            {
                if (_kind != Kind.Object || key is null) return Null;
                foreach (KeyValuePair<string, JsonValue> m in _members)
                    if (m.Key == key) return m.Value;
                return Null;
            }
        }

        // An array's elements; empty for anything else.
        public IReadOnlyList<JsonValue> Items => _kind == Kind.Array ? _items : Array.Empty<JsonValue>();

        public string AsString(string def) => _kind == Kind.String ? _text : def;

        // A number's integral part (1.9 gives 1, 2e3 gives 2000), or def when this is not a
        // number or the number does not fit.
        public long AsLong(long def)
        {
            if (_kind != Kind.Number) return def;
            if (_isLong) return _long;
            // A fraction, an exponent or a very long integer. Infinity fails the range test.
            if (!double.TryParse(_text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return def;
            d = Math.Truncate(d);
            return d >= -9223372036854775808.0 && d < 9223372036854775808.0 ? (long)d : def;
        }

        public int AsInt(int def)
        {
            // def is an int, so when AsLong falls back to it, it passes the range test.
            long n = AsLong(def);
            return n >= int.MinValue && n <= int.MaxValue ? (int)n : def;
        }

        // Adds a member, or replaces one in its place. Returns this object, so calls chain.
        public JsonValue Set(string key, JsonValue value)
        {
            if (_kind != Kind.Object) throw new InvalidOperationException("Set needs a JSON object.");
            if (key is null) throw new ArgumentNullException(nameof(key));
            var member = new KeyValuePair<string, JsonValue>(key, value ?? Null);
            for (int i = 0; i < _members.Count; i++)
                if (_members[i].Key == key) { _members[i] = member; return this; }
            _members.Add(member);
            return this;
        }

        public JsonValue Set(string key, string value) => Set(key, Of(value));
        public JsonValue Set(string key, long value) => Set(key, Of(value));
        public JsonValue Set(string key, int value) => Set(key, Of(value));

        public void Add(JsonValue value)
        {
            if (_kind != Kind.Array) throw new InvalidOperationException("Add needs a JSON array.");
            _items.Add(value ?? Null);
        }

        // ------------------------------------------------------------- reading

        // C# null unless the text is exactly one JSON value, give or take whitespace around it.
        public static JsonValue TryParse(string text)
        {
            if (text is null) return null;
            var p = new Parser(text);
            JsonValue v = p.Value();
            p.SkipSpace();
            return v != null && p.AtEnd ? v : null;
        }

        // Each step returns null on bad text, and that null travels straight up to TryParse.
        private sealed class Parser
        {
            private readonly string _s;
            private int _i;

            internal Parser(string s) { _s = s; }
            internal bool AtEnd => _i >= _s.Length;
            internal void SkipSpace() { while (!AtEnd && " \t\n\r".IndexOf(_s[_i]) >= 0) _i++; }

            private bool Eat(char c)
            {
                if (AtEnd || _s[_i] != c) return false;
                _i++;
                return true;
            }

            internal JsonValue Value()
            {
                SkipSpace();
                if (AtEnd) return null;
                switch (_s[_i])
                {
                    case '{': return ParseObject();
                    case '[': return ParseArray();
                    case '"': string s = ParseString(); return s is null ? null : Of(s);
                    case 't': return Word("true") ? new JsonValue(Kind.Bool) { _bool = true } : null;
                    case 'f': return Word("false") ? new JsonValue(Kind.Bool) : null;
                    case 'n': return Word("null") ? Null : null;
                    default: return ParseNumber();
                }
            }

            private bool Word(string w)
            {
                if (string.CompareOrdinal(_s, _i, w, 0, w.Length) != 0) return false;
                _i += w.Length;
                return true;
            }

            private JsonValue ParseObject()
            {
                _i++;
                JsonValue o = NewObject();
                SkipSpace();
                if (Eat('}')) return o;
                while (true)
                {
                    SkipSpace();
                    if (AtEnd || _s[_i] != '"') return null;
                    string key = ParseString();
                    SkipSpace();
                    if (key is null || !Eat(':')) return null;
                    JsonValue v = Value();
                    if (v is null) return null;
                    // A repeated key keeps the last value read.
                    o.Set(key, v);
                    SkipSpace();
                    if (Eat(',')) continue;
                    return Eat('}') ? o : null;
                }
            }

            private JsonValue ParseArray()
            {
                _i++;
                JsonValue a = NewArray();
                SkipSpace();
                if (Eat(']')) return a;
                while (true)
                {
                    JsonValue v = Value();
                    if (v is null) return null;
                    a._items.Add(v);
                    SkipSpace();
                    if (Eat(',')) continue;
                    return Eat(']') ? a : null;
                }
            }

            private string ParseString()
            {
                _i++;
                var b = new StringBuilder();
                while (_i < _s.Length)
                {
                    char c = _s[_i++];
                    if (c == '"') return b.ToString();
                    // JSON allows no raw control characters in a string.
                    if (c < ' ') return null;
                    if (c != '\\') { b.Append(c); continue; }
                    if (AtEnd) return null;
                    c = _s[_i++];
                    // Each escape letter and the character it stands for, at the same place.
                    int e = "\"\\/bfnrt".IndexOf(c);
                    if (e >= 0) { b.Append("\"\\/\b\f\n\r\t"[e]); continue; }
                    // \uXXXX is one UTF-16 unit, so the two halves of a surrogate pair land side
                    // by side and make their character. AllowHexSpecifier alone takes no sign or space.
                    if (c != 'u' || _i + 4 > _s.Length
                        || !int.TryParse(_s.Substring(_i, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int code))
                        return null;
                    b.Append((char)code);
                    _i += 4;
                }
                return null;
            }

            private bool Digits()
            {
                int start = _i;
                while (!AtEnd && _s[_i] >= '0' && _s[_i] <= '9') _i++;
                return _i > start;
            }

            // JSON's grammar: no leading zeros or '+', digits on both sides of a '.'.
            private JsonValue ParseNumber()
            {
                int start = _i;
                Eat('-');
                if (!Eat('0') && !Digits()) return null;
                bool plain = true;
                if (Eat('.')) { plain = false; if (!Digits()) return null; }
                if (Eat('e') || Eat('E')) { plain = false; if (!Eat('+')) Eat('-'); if (!Digits()) return null; }
                var v = new JsonValue(Kind.Number) { _text = _s.Substring(start, _i - start) };
                v._isLong = plain && long.TryParse(v._text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v._long);
                return v;
            }
        }

        // ------------------------------------------------------------- writing

        // Two spaces a level, one member or element per line.
        public string ToPrettyString()
        {
            var b = new StringBuilder();
            Write(b, 0);
            return b.ToString();
        }

        private void Write(StringBuilder b, int depth)
        {
            if (_kind == Kind.Null) { b.Append("null"); return; }
            if (_kind == Kind.Bool) { b.Append(_bool ? "true" : "false"); return; }
            if (_kind == Kind.Number) { b.Append(_text); return; }
            if (_kind == Kind.String) { Quote(b, _text); return; }

            bool obj = _kind == Kind.Object;
            int count = obj ? _members.Count : _items.Count;
            b.Append(obj ? '{' : '[');
            for (int i = 0; i < count; i++)
            {
                b.Append(i > 0 ? ",\n" : "\n").Append(' ', depth * 2 + 2);
                if (obj) { Quote(b, _members[i].Key); b.Append(": "); }
                (obj ? _members[i].Value : _items[i]).Write(b, depth + 1);
            }
            // An empty one closes on the same line: {} and [].
            if (count > 0) b.Append('\n').Append(' ', depth * 2);
            b.Append(obj ? '}' : ']');
        }

        private static void Quote(StringBuilder b, string s)
        {
            b.Append('"');
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int e = "\"\\\b\f\n\r\t".IndexOf(c);
                if (e >= 0)
                    b.Append('\\').Append("\"\\bfnrt"[e]);
                else if (char.IsHighSurrogate(c) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                    b.Append(c).Append(s[++i]);
                // A lone surrogate cannot live in a UTF-8 file (it would come back as U+FFFD), so
                // it goes as an escape, like the other control characters.
                else if (c < ' ' || char.IsSurrogate(c))
                    b.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                else
                    b.Append(c);
            }
            b.Append('"');
        }
    }
}
