/*
 * Unit tests that pin the behaviour of the shared helpers: value conversion with fallbacks, string
 * shaping, URL splitting, XML reading and merging, token parsing, script escaping, size
 * formatting, line iteration and reflection access to private members. Each assertion records one
 * input and the exact output the helper must return, so a changed expectation here means callers
 * elsewhere see different text or values. No test depends on another, but the token parser tests
 * change settings on the shared default parser instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PelteNix.Helpers;
using Xunit;

namespace PelteNix.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ConversionsAndStringsFollowTheirDefaults()
        {
            // An empty string counts as missing and yields the default, while any non-empty text
            // is returned as given.
            Assert.Equal("d", Helper.GetStringOrDefault("", "d"));
            Assert.Equal("x", Helper.GetStringOrDefault("x", "d"));
            Assert.Equal(12, Helper.GetIntegerOrDefault("12", 0));
            // Text that does not parse as an integer falls back to the default instead of
            // throwing.
            Assert.Equal(5, Helper.GetIntegerOrDefault("twelve", 5));
            // Boolean parsing ignores case, so "On" counts as true and "off" as false.
            Assert.True(Helper.GetBooleanOrDefault("On", false));
            Assert.False(Helper.GetBooleanOrDefault("off", true));
            // A word that is neither a true nor a false form leaves the default in place.
            Assert.True(Helper.GetBooleanOrDefault("maybe", true));
            Assert.Equal(new DateTime(2020, 1, 2), Helper.GetDateTimeOrDefault("2020-01-02", DateTime.MinValue));
            Assert.Equal(DateTime.MinValue, Helper.GetDateTimeOrDefault("never", DateTime.MinValue));
            Assert.Equal(true, Helper.ConvertToType("true", typeof(bool)));
            // For an int target, unparsable text comes back as -1 rather than as an exception.
            Assert.Equal(-1, Helper.ConvertToType("x", typeof(int)));
            Assert.Equal(DayOfWeek.Friday, Helper.ConvertToType("Friday", typeof(DayOfWeek)));
            // A value that is not a string comes back as it was, still a long, even though int was
            // asked for.
            Assert.Equal(7L, Helper.ConvertToType(7L, typeof(int)));
            Assert.Equal(DayOfWeek.Monday, Helper.GetEnumValue("Monday", DayOfWeek.Sunday));
            // An unknown enum name and a null name both yield the given fallback.
            Assert.Equal(DayOfWeek.Sunday, Helper.GetEnumValue("Funday", DayOfWeek.Sunday));
            Assert.Equal(DayOfWeek.Sunday, Helper.GetEnumValue<DayOfWeek>(null, DayOfWeek.Sunday));

            // The arguments after the joiner come in text/splitter pairs: "a;b" splits on ';' and
            // " b ,c," on ','. Pieces are trimmed, empty pieces and the repeated "b" are dropped,
            // and the trailing "z" has no splitter, so it never appears in the result.
            Assert.Equal("a, b, c", Helper.CombineStrings(", ", "a;b", ";", " b ,c,", ",", "z"));
            // Accented letters fold to their ASCII base letter, the comma and '!' are dropped, and
            // spaces and the dash survive.
            Assert.Equal("Hello World-2", Helper.ConvertToAlphaNumericalAsciiString("Héllo, Wörld-2!"));
            // Here the text is lower-cased, and every run of spaces, dashes or punctuation between
            // words shrinks to one dash, with none left at the end.
            Assert.Equal("hello-world-2", Helper.ConvertToLowerAlphaNumericalDashedAsciiString("Héllo,  Wörld - 2!"));
            string high, low;
            // long.MaxValue splits into its upper 32 bits (0x7FFFFFFF) and lower 32 bits
            // (0xFFFFFFFF), each formatted as eight upper-case hex digits after "0x".
            Helper.ConvertULongToInt32HexPair(long.MaxValue, out high, out low);
            Assert.Equal("0x7FFFFFFF", high);
            Assert.Equal("0xFFFFFFFF", low);
            string random = Helper.CreateRandomString(60);
            // The pattern allows lower-case letters except 'l', plus digits, and requires exactly
            // the asked length.
            Assert.Matches("^[a-km-z0-9]{60}$", random);
            Assert.NotEqual(random, Helper.CreateRandomString(60));

            // A null assembly and an assembly without a file version attribute both give an empty
            // string.
            Assert.Equal(string.Empty, Helper.GetAssemblyFileVersion(null));
            Assert.Equal(string.Empty, Helper.GetAssemblyFileVersion(typeof(Helper).Assembly));
            // The resource name is matched inside the given assembly's manifest resources, here
            // the ASP.NET script resource of System.Web.
            Assert.Contains("function WebForm_", Helper.GetAssemblyResource("webform.js", typeof(System.Web.UI.Page).Assembly));
            // Without an assembly argument, the call throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Helper.GetAssemblyResource("PelteNix.Helpers.Content.WSPSettings.xml"));
            // Texts that are no "$Resources:class,key" come back unchanged without asking ASP.NET.
            Assert.Equal("Plain", Helper.GetHttpResource("Plain"));
            Assert.Equal("$Resources:t", Helper.GetHttpResource("$Resources:t"));
            // An empty class part before the comma also counts as no resource reference.
            Assert.Equal("$Resources:,Greeting", Helper.GetHttpResource("$Resources:,Greeting"));
        }

        [Fact]
        public void UrlPathSplitsAndComposesPaths()
        {
            // The absolute URL is split into protocol, server, directory, name, extension and
            // query. The dot in "a.b" is not taken for an extension, because only the last path
            // segment is searched for one.
            UrlPath url = new UrlPath("http://intranet.example/sites/a.b/page.aspx?x=1&y=2");
            Assert.Equal("http", url.Protocol);
            Assert.Equal("intranet.example", url.Server);
            // For an absolute URL the directory has no leading slash, while the relative path
            // below keeps its leading slash.
            Assert.Equal("sites/a.b", url.Directory);
            Assert.Equal("page", url.Name);
            Assert.Equal("aspx", url.Extension);
            Assert.Equal("x=1&y=2", url.QueryString);
            Assert.Equal("http://intranet.example/sites/a.b/page.aspx", url.FullPathWithoutQueryString);
            // Renaming changes only the name part, and FullPath rebuilds the URL with the old
            // extension and query string.
            url.Name = "other";
            Assert.Equal("http://intranet.example/sites/a.b/other.aspx?x=1&y=2", url.FullPath);
            UrlPath folder = new UrlPath("/sites/a.b/Lists");
            Assert.Equal("/sites/a.b", folder.Directory);
            Assert.Equal("Lists", folder.Name);
            // A last segment without a dot gives an empty extension, and FullPath then adds no
            // trailing dot.
            Assert.Equal(string.Empty, folder.Extension);
            Assert.Equal("/sites/a.b/Lists", folder.FullPath);
            Assert.Equal("http://intranet.example/default.aspx", new UrlPath("http://intranet.example/default.aspx").FullPath);

            // Subsumption compares paths without regard to case and accepts any deeper path below
            // the parent.
            Assert.True(UrlPath.IsPathSubsumed("/Sites/A/Lists/x", "/sites/a"));
            Assert.False(UrlPath.IsPathSubsumed("/sites/b", "/sites/a"));
            // Keys and values are trimmed. "c" without '=' and "=3" with an empty key are both
            // dropped, leaving exactly a and b.
            Dictionary<string, string> parameters = UrlPath.GetParametersFromQueryString(UrlPath.ExtractQueryString("page.aspx?a=1& b = 2 &c&=3"));
            Assert.Equal(2, parameters.Count);
            Assert.Equal("1", parameters["a"]);
            Assert.Equal("2", parameters["b"]);
            Assert.Equal(string.Empty, UrlPath.ExtractQueryString("?a=1"));
            // ExtractUrlBeforeQueryString keeps everything before the first '?'.
            Assert.Equal("page.aspx", UrlPath.ExtractUrlBeforeQueryString("page.aspx?a=1"));
        }

        [Fact]
        public void XmlHelperReadsWithDefaultsAndMergesAttributes()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Feature Id='1'><Title>T</Title><Sub><Deep>D</Deep></Sub></Feature>");
            XmlNode node = doc.DocumentElement;
            // Element lookup covers only direct children, so the grandchild "Deep" is not found
            // and yields null.
            Assert.Equal("T", XmlHelper.GetElementText(node, "Title"));
            Assert.Null(XmlHelper.GetElementText(node, "Deep"));
            // The cast to object picks the overload that takes the attribute name as object; an
            // absent attribute gives null.
            Assert.Equal("1", XmlHelper.GetAttribute(node, (object)"Id"));
            Assert.Null(XmlHelper.GetAttribute(node, "Scope"));
            Assert.Equal("Web", XmlHelper.GetAttribute(node, "Scope", "Web"));
            // The default is used only when the attribute is missing, so the existing Id wins over
            // "Web".
            Assert.Equal("1", XmlHelper.GetAttribute(node, (object)"Id", "Web"));
            // Merge keeps the first document's root name and children and takes attributes from
            // the second root, overwriting b and adding d. The second root's children are ignored,
            // and the result is written with double quotes and a self-closed empty element.
            Assert.Equal("<r a=\"1\" b=\"3\" d=\"4\"><c /></r>", XmlHelper.Merge("<r a='1' b='2'><c/></r>", "<u b='3' d='4'><x/></u>"));
        }

        /// <summary>
        /// A test stub for token lookup. It records every whole text it is handed, knows only the
        /// key "Title" (upper-cased when the "upper" attribute is present), and answers prefixed
        /// tokens only for the prefix "list".
        /// </summary>
        class Dictionary : IStringDictionary
        {
            public List<string> Wholes = new List<string>();

            public string GetString(string key, string whole, List<string> attributes)
            {
                Wholes.Add(whole);
                string value = key == "Title" ? "Doc" : null;
                return value != null && attributes.Contains("upper") ? value.ToUpperInvariant() : value;
            }

            public string GetString(string key, string whole, List<string> attributes, string prefix)
            {
                return prefix == "list" ? "List " + key : null;
            }
        }

        [Fact]
        public void TextParserFillsTokensPrefixesAndFormatsAndHandlesMissingValues()
        {
            Dictionary dictionary = new Dictionary();
            TextParser parser = TextParser.Default;
            // The default parser resolves [Title] through the plain lookup, [Title,upper] with the
            // attribute list, and [Name:list] through the prefix overload. The "d" prefix formats
            // the current date with the pattern before the colon. An unknown token stays in the
            // text without its attributes.
            Assert.Equal("Hi Doc, DOC in List Name " + DateTime.Now.Year + " [Missing]", parser.ParseText("Hi [Title], [Title,upper] in [Name:list] [yyyy:d] [Missing,upper]", dictionary));
            // The lookup receives the entire input text as its whole argument, not only the token.
            Assert.Equal("Hi [Title], [Title,upper] in [Name:list] [yyyy:d] [Missing,upper]", dictionary.Wholes[0]);
            // TextParser.Default is a shared instance, so these mode and filler changes stay in
            // effect for later users of Default in the same process.
            parser.OnNullMode = OnNullMode.EmptyString;
            // In empty-string mode, a missing token and a token with an unknown prefix both
            // vanish, and so does the unclosed "[open" at the end.
            Assert.Equal("a  c ", parser.ParseText("a [Missing] [x:y]c [open", dictionary));
            parser.CustomFiller = "?";
            // Once a filler is set, missing tokens are replaced by it instead of by nothing.
            Assert.Equal("a ?", parser.ParseText("a [Missing]", dictionary));
            Assert.Null(parser.ParseText(null, dictionary));

            // With true, the whole block including its content goes; with false, only the [B] and
            // [/B] markers are removed.
            Assert.Equal("xy", TextParser.RemoveBlock("x[B]in[/B]y", "B", true));
            Assert.Equal("xiny", TextParser.RemoveBlock("x[B]in[/B]y", "B", false));
        }

        [Fact]
        public void ScriptStringsAndSizes()
        {
            // Each item is wrapped in single quotes and joined with commas, without surrounding
            // brackets.
            Assert.Equal("'a','b'", JavascriptHelper.ListToJsArray(new List<string> { "a", "b" }));
            // The chosen quote gets a backslash, and a backslash standing before that quote is
            // doubled first. The backslash in "a\b" is not followed by a quote and stays as it is.
            Assert.Equal(@"it\'s \\\'x\' a\b", JavascriptHelper.EscapeChar(@"it's \'x' a\b", '\''));
            Assert.Equal(string.Empty, JavascriptHelper.EscapeChar(null, '\''));

            // Sizes below 1024 stay in bytes. 1536 is 1.5 times 1024, shown as "1.5 KB", and whole
            // results carry no decimals.
            Assert.Equal("1023 B", CapacityFormatter.FormatBytes(1023));
            Assert.Equal("1.5 KB", CapacityFormatter.FormatBytes(1536));
            Assert.Equal("3 MB", CapacityFormatter.FormatBytes(3L << 20));
            Assert.Equal("5 GB", CapacityFormatter.FormatBytes(5L << 30));
            // 1L << 40 bytes lies beyond the gigabyte range and is reported as "ERROR".
            Assert.Equal("ERROR", CapacityFormatter.FormatBytes(1L << 40));
        }

        [Fact]
        public void StreamIteratorKeepsTheLastTwoLines()
        {
            // The iterator keeps the line just read and the one before it, and reports the end as
            // soon as the last line has been read.
            StreamIterator lines = new StreamIterator(new StringReader("a\nb"));
            Assert.Equal("a", lines.ReadCurrent());
            Assert.Null(lines.Previous);
            Assert.False(lines.EndOfStream);
            Assert.Equal("b", lines.ReadCurrent());
            Assert.Equal("a", lines.Previous);
            Assert.True(lines.EndOfStream);
            // Reading past the end returns null and still moves the last real line into Previous.
            Assert.Null(lines.ReadCurrent());
            Assert.Equal("b", lines.Previous);
        }

        /// <summary>
        /// Reflection target whose private fields, properties and methods, both instance and
        /// static, can only be reached through the wrappers.
        /// </summary>
        public class Target
        {
            private int count;
            private string Name { get; set; }
            public int Number { get; set; }
            public Target Child { get; set; }
            public string Echo(string first, string second) { return first + "|" + (second ?? "null"); }
            private string Secret() { return "secret " + count; }
            private string Twice(string text) { return text + text; }
            private static string Hidden() { return "hidden"; }
            private static string Shout(string text) { return text.ToUpperInvariant(); }
        }

        [Fact]
        public void WrapperObjectReachesMembersByNameAndPath()
        {
            Target target = new Target { Child = new Target { Number = 5 } };
            WrapperObject wrapper = new WrapperObject(target);
            // The string "7" is converted to the field's int type; setting an unknown field is
            // ignored without an exception.
            wrapper.SetField("count", "7");
            wrapper.SetField("unknown", 1);
            Assert.Equal("secret 7", wrapper.Invoke("Secret"));
            Assert.Equal("abab", wrapper.Invoke("Twice", "ab"));
            // The path walks to Child and calls Echo. The quoted 'x' is passed as a string, while
            // the unquoted y arrives as null.
            Assert.Equal("x|null", wrapper.GetMember("Child.Echo('x', y)"));
            Assert.Equal(7, wrapper.GetMember("count"));
            // A null link in the path (Child.Child) ends the walk with null instead of throwing.
            Assert.Null(wrapper.GetMember("Child.Child.Number"));
            // Setting by path reaches the child's private Name, and "6" is converted to int for
            // Number.
            wrapper.SetProperty("Child.Name", "inner");
            wrapper.SetProperty("Child.Number", "6");
            Assert.Equal("inner", wrapper.GetProperty<string>("Child.Name"));
            Assert.Equal(6, wrapper.GetProperty<int>("Child.Number"));
            // The outer target's Name was never set, so it reads as null.
            Assert.Null(wrapper.GetProperty<string>("Name"));
            Assert.Equal("6", WrapperObject.GetPropertyAsString(target, "Child.Number"));
            Assert.Null(WrapperObject.GetPropertyAsString(target, "Missing"));
            // The type is created from its assembly-qualified name through its parameterless
            // constructor.
            Assert.IsType<Target>(WrapperObject.InstantiateObject<object>(typeof(Target).AssemblyQualifiedName));

            // WrapperType reaches private static members, with and without arguments.
            WrapperType type = new WrapperType(typeof(Target));
            Assert.Equal("hidden", type.Invoke("Hidden"));
            Assert.Equal("LOUD", type.Invoke("Shout", "loud"));
        }
    }
}
