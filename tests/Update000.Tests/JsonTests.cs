/*
 * Tests the CYLARIO JSON type's parser, writer and collection members with xUnit facts that build
 * their input inline. The parse tests accept text before the first bracket, single-quoted strings,
 * unquoted keys and values, and keys read back without regard to case. The round-trip test writes
 * values under a German culture and checks the text against a fixed string, so number and date
 * output must not follow the current culture. The last fact uses objects and arrays through their
 * dictionary-style members.
 */
using System;
using System.Collections;
using System.Globalization;
using CYLARIO;
using Xunit;

namespace Update000.Tests
{
    public class JsonTests
    {
        [Fact]
        public void ParseReadsNestedObjectsArraysAndValues()
        {
            // The string uses quote, newline, hex and unicode escapes, plus the unknown escape \q,
            // which the assert below expects kept as a backslash and q. The bare 12 reads back as
            // the string "12".
            JSON j = JSON.Parse("x = { \"Name\":'a\\\"b\\n\\x41\\u4E2D\\q', bare : 12 , list:[1 ,\"two\", {\"k\":\"v\"}, [3]], obj:{\"ID\":\"7\"} }");
            Assert.Null(j.Error);
            Assert.False(j.IsArray);
            Assert.Equal("a\"b\nA中\\q", j["name"]);
            Assert.Equal("12", j["BARE"]);
            JSON list = (JSON)j["list"];
            Assert.True(list.IsArray);
            Assert.Equal(4, list.Count);
            Assert.Equal("1", list[0]);
            Assert.Equal("two", list[1]);
            Assert.Equal("v", ((JSON)list[2])["K"]);
            // The fourth list item is the nested array [3], so its element 0 is "3".
            Assert.Equal("3", ((JSON)list[3])[0]);
            Assert.Equal("7", ((JSON)j["obj"])["id"]);
        }

        [Fact]
        public void ParseSetsErrorOnBrokenText()
        {
            // Text with no bracket at all gives null, not an object with Error set, so callers
            // must test for null before reading Error.
            Assert.Null(JSON.Parse("no brackets"));
            // A missing comma between members or items, an unterminated string and an unclosed
            // array each still return an object, with Error filled in.
            Assert.NotNull(JSON.Parse("{\"a\":\"x\" \"b\":1}").Error);
            Assert.NotNull(JSON.Parse("[\"a\" 1]").Error);
            Assert.NotNull(JSON.Parse("[\"unterminated]").Error);
            Assert.NotNull(JSON.Parse("[1,2").Error);
        }

        [Fact]
        public void WrittenTextReadsBackTheSameValues()
        {
            // The string holds a double quote, backslash, single quote, newline, tab and carriage
            // return, so every one must be escaped by ToJs and restored by Parse.
            string odd = "q\"uote\\ back'n\nnew\ttab\r";
            JSON.JObject o = new JSON.JObject();
            o["text"] = odd;
            o["n"] = 5;
            o["d"] = 1.5;
            o["ok"] = true;
            o["when"] = new DateTime(2026, 1, 2, 3, 4, 5);
            o["none"] = null;
            o["arr"] = JSON.Parse("[\"a\",{\"b\":\"c\"}]");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // In de-DE, culture-sensitive formatting would write 1.5 as "1,5". The culture is
            // restored before the asserts run.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            string text = o.ToString();
            CultureInfo.CurrentCulture = culture;
            // Members stay in insertion order, true is written bare, the DateTime is quoted as
            // "yyyy-MM-dd HH:mm:ss" and null is written as an empty string.
            Assert.Equal("{\"text\":\"" + JSON.ToJs(odd) + "\",\"n\":5,\"d\":1.5,\"ok\":true,\"when\":\"2026-01-02 03:04:05\",\"none\":\"\",\"arr\":[\"a\",{\"b\":\"c\"}]}", text);

            JSON back = JSON.Parse(text);
            Assert.Null(back.Error);
            Assert.Equal(odd, back["text"]);
            Assert.Equal("5", back["n"]);
            Assert.Equal("c", ((JSON)((JSON)back["arr"])[1])["b"]);
            // ToJs of an empty string returns null, not "".
            Assert.Null(JSON.ToJs(""));
        }

        [Fact]
        public void ObjectAndArrayWorkAsDictionaries()
        {
            JSON o = new JSON.JObject();
            o.Add("Key", "1");
            o.Add("other", "2");
            // "KEY" matches "Key", so it replaces that value. The keys and enumerator below show
            // that the first spelling is kept.
            o["KEY"] = "3";
            Assert.Equal(2, o.Count);
            Assert.True(o.Contains(" key "));
            Assert.Equal(new[] { "Key", "other" }, o.Keys);
            Assert.Equal(new object[] { "3", "2" }, o.Values);
            IDictionaryEnumerator e = o.GetEnumerator();
            Assert.True(e.MoveNext());
            Assert.Equal("Key", e.Key);
            Assert.Equal("3", e.Value);
            // Remove matches keys the same case-insensitive way, and Contains also ignores
            // surrounding spaces.
            o.Remove("KEY");
            Assert.False(o.Contains("key"));
            Assert.Equal(new[] { "other" }, o.Keys);

            JSON a = JSON.Parse("[\"x\",\"y\"]");
            // On an array, Add appends its first argument as a value and Remove deletes by value.
            // The string "1" indexes element 1.
            a.Add("z", null);
            a.Remove("x");
            Assert.Equal(new object[] { "y", "z" }, a.Values);
            Assert.True(a.Contains("z"));
            Assert.Equal("z", a["1"]);

            // ToInt takes strings and longs. "1.5" and null both give the supplied default.
            Assert.Equal(12, JSON.ToInt("12", 0));
            Assert.Equal(7, JSON.ToInt(7L, 0));
            Assert.Equal(-1, JSON.ToInt("1.5", -1));
            Assert.Equal(-1, JSON.ToInt(null, -1));
        }
    }
}
