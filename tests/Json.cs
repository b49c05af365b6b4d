using System.Linq;
using BRATAVIK.Shared;
using Xunit;

namespace Skald.Tests
{
    /// <summary>JsonValue, the reader and writer of servers.json.</summary>
    [Collection("in-process")]
    public class JsonRules
    {
        [Fact]
        public void Strings_numbers_and_pretty_output_round_trip()
        {
            // Every escape JSON has, a control character, non-ASCII, a surrogate pair and a lone half.
            string tricky = "quote \" backslash \\ slash / newline \n tab \t cr \r bs \b ff \f ctrl \u0001 é 漢 😀 lone \ud800 end";
            var list = JsonValue.NewArray();
            list.Add(JsonValue.NewObject().Set("k", 1L));
            list.Add(JsonValue.NewArray());
            var root = JsonValue.NewObject().Set("s", "placeholder").Set("n", -42L).Set("list", list).Set("s", tricky);

            string pretty = root.ToPrettyString();
            Assert.Contains("é 漢 😀", pretty);
            Assert.Contains("\\u0001", pretty);
            Assert.Contains("\\ud800", pretty);
            JsonValue back = JsonValue.TryParse(pretty);
            Assert.Equal(tricky, back["s"].AsString(null));
            Assert.Equal(-42, back["n"].AsLong(0));
            Assert.Equal(1, back["list"].Items[0]["k"].AsInt(0));
            Assert.Equal(pretty, back.ToPrettyString());
            // Set replaced "s" in its place rather than adding a second one.
            Assert.StartsWith("{\n  \"s\": \"quote", pretty);
            Assert.Single(pretty.Split('\n'), l => l.StartsWith("  \"s\""));

            Assert.Equal("\"\\/\b\f\n\r\té😀", JsonValue.TryParse("\"\\\"\\\\\\/\\b\\f\\n\\r\\t\\u00e9\\ud83d\\ude00\"").AsString(null));
            // A repeated key keeps the last value; numbers are written back as they were read.
            Assert.Equal(2, JsonValue.TryParse("{\"k\": 1, \"k\": 2}")["k"].AsInt(0));
            Assert.Equal("{\n  \"n\": [\n    1.50,\n    -0,\n    2e3\n  ],\n  \"e\": {},\n  \"a\": []\n}",
                JsonValue.TryParse(" {\"n\":[1.50,-0,2e3],\"e\":{ },\"a\":[]} ").ToPrettyString());
        }

        [Fact]
        public void Bad_text_gives_null()
        {
            string[] bad =
            {
                null, "", "  ", "{", "}", "[1,]", "[1 2]", "{\"a\" 1}", "{\"a\":1,}", "{'a':1}", "{a:1}",
                "01", "+1", "1.", ".5", "1e", "-", "tru", "nul", "\"abc", "\"a\nb\"", "\"\\x\"", "\"\\u12G4\"",
                "\"\\u-123\"", "\"\\u12\"", "1 2", "{} x",
            };
            Assert.All(bad, text => Assert.Null(JsonValue.TryParse(text)));
        }

        [Fact]
        public void Missing_keys_and_wrong_kinds_read_as_defaults()
        {
            var v = JsonValue.TryParse("{\"n\": 5, \"s\": \"text\", \"a\": [1, \"two\"], \"f\": 1.9, \"neg\": -2.5, " +
                                       "\"huge\": 1e30, \"wide\": 3000000000, \"t\": true, \"z\": null}");

            JsonValue missing = v["nope"];
            Assert.NotNull(missing);
            Assert.True(missing.IsNull);
            Assert.True(missing["deeper"]["still"].IsNull);
            Assert.Empty(missing.Items);
            Assert.Equal("def", missing.AsString("def"));
            Assert.Equal(9, missing.AsLong(9));
            Assert.True(v[null].IsNull);
            Assert.True(JsonValue.TryParse("[1]")["k"].IsNull);

            // Wrong kinds: a string read as a number, a number as a string, a lookup in a non-object.
            Assert.Equal(-1, v["s"].AsLong(-1));
            Assert.Equal("def", v["n"].AsString("def"));
            Assert.Equal("def", v["t"].AsString("def"));
            Assert.True(v["n"]["x"].IsNull);
            Assert.True(v["a"]["x"].IsNull);
            Assert.Empty(v["s"].Items);
            Assert.True(v["z"].IsNull);
            Assert.Equal(new[] { 1L, -7L }, v["a"].Items.Select(i => i.AsLong(-7)));

            // Numbers: the integral part, or the default when it does not fit.
            Assert.Equal(1, v["f"].AsLong(0));
            Assert.Equal(-2, v["neg"].AsInt(0));
            Assert.Equal(-1, v["huge"].AsLong(-1));
            Assert.Equal(3000000000L, v["wide"].AsLong(0));
            Assert.Equal(-1, v["wide"].AsInt(-1));
        }
    }
}
