using System.IO;
using Licensing;
using StringDecoder;
using Xunit;

public class IniTests
{
    private static CodeGenerator.ExportBuilder Parse(string text, CodeGenerator.IniParseOptions options = CodeGenerator.IniParseOptions.Standard)
    {
        return new CodeGenerator.ExportBuilder(new StringReader(text), options);
    }

    private static string Write(CodeGenerator.ExportBuilder builder)
    {
        StringWriter writer = new StringWriter();
        builder.Write(writer);
        return writer.ToString();
    }

    private static string Describe(CodeGenerator.ExportBuilder builder)
    {
        string text = "";
        for (int i = 0; i < builder.GetSections().Count; i++)
        {
            CodeGenerator.IniSection section = builder.GetSections().GetAt(i);
            text += "[" + section.Name + "|" + section.GetComment() + "]";
            for (int j = 0; j < section.GetItemCount(); j++)
            {
                CodeGenerator.IniEntry entry = section.GetItem(j);
                text += " " + entry.GetKind() + ":" + entry.Name + "=" + entry.GetValue() + "|" + entry.GetComment();
            }
        }
        return text;
    }

    [Fact]
    public void ParsedDocumentWritesAndParsesBackUnchanged()
    {
        CodeGenerator.ExportBuilder builder = Parse(
            "; file comment\n\n[first] ; first section\nalpha = 1 ; the first key\n  beta=two\n# inside first\n[second]\ngamma = 3\n");
        string expected = "[first|first section] Key:alpha=1|the first key Key:beta=two| Comment:=|inside first"
            + "[second|] Key:gamma=3|";
        Assert.Equal(expected, Describe(builder));

        string written = Write(builder);
        Assert.StartsWith("; file comment", written);
        CodeGenerator.ExportBuilder again = Parse(written);
        Assert.Equal(expected, Describe(again));
        Assert.Equal(written, Write(again));
        Assert.Equal("two", again.GetSections().Find("first").GetValue("beta"));
        Assert.Null(again.GetSections().Find("first").GetValue("gamma"));
        Assert.Null(again.GetSections().Find("third"));
    }

    [Fact]
    public void ParseOptionsChangeTheKeyForm()
    {
        CodeGenerator.IniSection colon = Parse("[s]\nname: value ; kept\n", CodeGenerator.IniParseOptions.ColonDelimited).GetSections().GetAt(0);
        Assert.Equal("value ; kept", colon.GetValue("name"));

        CodeGenerator.IniSection bare = Parse("[s]\nbare\nset = 1\n", CodeGenerator.IniParseOptions.KeysWithoutValues).GetSections().GetAt(0);
        Assert.Equal("", bare.GetValue("bare"));
        Assert.Equal("1", bare.GetValue("set"));
    }

    [Fact]
    public void RepeatedSectionReplacesTheEarlierOne()
    {
        CodeGenerator.ExportBuilder builder = Parse("[a]\nx = 1\n[b]\n[a]\ny = 2\ny = 3\n");

        Assert.Equal("[b|][a|] Key:y=3|", Describe(builder));
    }

    [Fact]
    public void MalformedLinesThrowParseExceptionAtTheirLine()
    {
        CodeGenerator.ParseException section = Assert.Throws<CodeGenerator.ParseException>(() => Parse("[a]\nx = 1\n  [broken\n"));
        Assert.Equal(3, section.GetLineNumber());
        Assert.Equal(3, section.GetColumnNumber());
        Assert.Equal(DecodingProvider.Decode(-1633398512 >> 3 ^ -204170594), section.Message);

        CodeGenerator.ParseException key = Assert.Throws<CodeGenerator.ParseException>(() => Parse("[a]\n\nbare\n"));
        Assert.Equal(3, key.GetLineNumber());
    }

    [Fact]
    public void KeyValueConfigReadsKeysAndValues()
    {
        string separator = DecodingProvider.Decode(unchecked(-753105858 + -1684102112) ^ 1857763376);
        CodeGenerator.KeyValueConfig config = new CodeGenerator.KeyValueConfig(new string[]
        {
            separator + "alpha" + separator + "one",
            separator + "beta",
            "two",
            separator + "alpha" + separator + "three",
            "ignored",
        });

        Assert.Equal("one", config.GetEntry("alpha"));
        Assert.Equal("two", config.GetEntry("beta"));
        Assert.Null(config.GetEntry("ignored"));
    }
}
