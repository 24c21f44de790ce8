using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Licensing;
using StringDecoder;
using Xunit;

public class GenerationOptionsTests
{
    // The section and key names that ReadSettings looks up are hidden strings: a document names
    // them with the stand-in's placeholders.
    private static readonly string Section = "[" + DecodingProvider.Decode(14252) + "]\n";

    private static string Key(int id, string value)
    {
        return DecodingProvider.Decode(id) + " = " + value + "\n";
    }

    private static CodeGenerator.ExportBuilder Document(string text)
    {
        return new CodeGenerator.ExportBuilder(new StringReader(text));
    }

    /// <summary>
    /// The array is read after the using block because disposing the GZipStream writes the final
    /// block and footer. MemoryStream.ToArray still works once the stream is closed.
    /// </summary>
    private static byte[] Gzip(string text)
    {
        MemoryStream output = new MemoryStream();
        using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            gzip.Write(bytes, 0, bytes.Length);
        }
        return output.ToArray();
    }

    /// <summary>
    /// Encrypts the way the text fields are expected in a file: TripleDES in ECB with default
    /// padding, over UTF-16 text. The key is the MD5 of the file name's UTF-16 bytes. Its 16 bytes
    /// make this two-key TripleDES.
    /// </summary>
    private static string Encrypt(string fileName, string text)
    {
        using (TripleDES des = TripleDES.Create())
        {
            des.Key = MD5.HashData(Encoding.Unicode.GetBytes(fileName));
            des.Mode = CipherMode.ECB;
            byte[] data = Encoding.Unicode.GetBytes(text);
            using (ICryptoTransform encryptor = des.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }

    [Fact]
    public void ReadSettingsReadsEveryValue()
    {
        // Each byte becomes three decimal digits, so "[" (91) is written as "091".
        string embedded = string.Concat(Encoding.UTF8.GetBytes("[inner]\nk = v\n").Select(b => b.ToString("000")));
        CodeGenerator.GenerationOptions options = new CodeGenerator.GenerationOptions();

        // An unparseable "x" leaves IndentWidth at its default of 1. The custom list's unpaired
        // last item is dropped, leaving two entries.
        options.ReadSettings(Document(Section + Key(12250, "true") + Key(12292, "20260115") + Key(13304, "True")
            + Key(12094, " true ") + Key(12132, "false") + Key(12170, "yes") + Key(12212, "false") + Key(13354, "true")
            + Key(13408, "Trial_Days") + Key(13458, "3") + Key(13090, "true") + Key(13152, "false")
            + Key(14288, "AQID") + Key(13224, "true") + Key(12780, "x") + Key(12828, "30") + Key(14208, "note")
            + Key(14336, embedded) + Key(11290, "a|1|b|2" + DecodingProvider.Decode(11252) + "|odd")));

        Assert.True(options.IsModified);
        Assert.Equal(new DateTime(2026, 1, 15), options.ActivationDate);
        Assert.True(options.IsValid);
        Assert.True(options.RequiresActivation);
        Assert.False(options.AllowOffline);
        Assert.True(options.AllowTrial);
        Assert.False(options.AutoSave);
        Assert.True(options.AutoRecover);
        Assert.Equal(CodeGenerator.LicenseEnums.IStyleProvider.Trial_Days, options.DefaultStyle);
        Assert.Equal(3, options.SchemaVersion);
        Assert.True(options.IsFloating);
        Assert.False(options.ShowPreview);
        Assert.Equal(new byte[] { 1, 2, 3 }, options.keyBytes);
        Assert.True(options.HasIcon);
        Assert.Equal(1, options.IndentWidth);
        Assert.Equal(30, options.GracePeriodDays);
        Assert.Equal("note", options.Comment);
        Assert.Equal("v", options.EmbeddedLicense.GetSections().Find("inner").GetValue("k"));
        Assert.Equal(2, options.customValues.Count);
        Assert.Equal("1", options.customValues["a"]);
        Assert.Equal("2" + DecodingProvider.Decode(11246), options.customValues["b"]);
    }

    [Fact]
    public void ReadSettingsOfAnEmptySectionGivesTheDefaults()
    {
        CodeGenerator.GenerationOptions options = new CodeGenerator.GenerationOptions();

        options.ReadSettings(Document(Section));

        Assert.False(options.IsValid);
        Assert.False(options.RequiresActivation);
        Assert.True(options.AllowOffline);
        Assert.True(options.AllowTrial);
        Assert.True(options.AutoSave);
        Assert.True(options.ShowPreview);
        Assert.Equal(1, options.SchemaVersion);
        Assert.Equal(1, options.IndentWidth);
        Assert.Equal(5, options.GracePeriodDays);
        Assert.Equal(CodeGenerator.LicenseEnums.IStyleProvider.Trial_Days, options.DefaultStyle);
        // Key bytes missing from the section are still filled in, 32 of them.
        Assert.Equal(32, options.keyBytes.Length);
        Assert.Null(options.EmbeddedLicense);
        Assert.Empty(options.customValues);
    }

    [Fact]
    public void ReadSettingsThrowsWithoutPreviewAndWithoutItsValue()
    {
        CodeGenerator.GenerationOptions options = new CodeGenerator.GenerationOptions();

        Assert.Throws<ArgumentNullException>(() => options.ReadSettings(Document(Section + Key(13152, "false"))));
    }

    [Fact]
    public void LoadFromFileDecryptsTheTextFieldsWithTheFileName()
    {
        // The file name alone, not the full path, is the key, so Encrypt is given only the name.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "customer.lic");
        File.WriteAllBytes(path, Gzip(Section + Key(12828, "12") + "LicenseeName = " + Encrypt("customer.lic", "Jane Roe") + "\n"
            + "LicenseeEmail = " + Encrypt("customer.lic", "jane@example.org") + "\n"));
        CodeGenerator.GenerationOptions options = new CodeGenerator.GenerationOptions();

        options.LoadFromFile(path);

        Assert.Equal("Jane Roe", options.LicenseeName);
        Assert.Equal("jane@example.org", options.LicenseeEmail);
        // A text field absent from the file reads as "", not null.
        Assert.Equal("", options.Notes);
        Assert.Equal(12, options.GracePeriodDays);
    }

    [Fact]
    public void LoadFromTextFileReadsAPlainFile()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "plain.ini");
        // A plain, uncompressed file still has its text fields encrypted with its own name.
        File.WriteAllText(path, Section + Key(12828, "9") + "Notes = " + Encrypt("plain.ini", "paid") + "\n");
        CodeGenerator.GenerationOptions options = new CodeGenerator.GenerationOptions();

        options.LoadFromTextFile(path);

        Assert.Equal(9, options.GracePeriodDays);
        Assert.Equal("paid", options.Notes);
    }

    [Fact]
    public void SignedLicenseIsReadOnlyWithAValidSignature()
    {
        byte[] payload = Gzip(Section + Key(12828, "21"));
        byte[] signature = RsaTests.Sign(payload);
        CodeGenerator.GenerationOptions keys = new CodeGenerator.GenerationOptions();
        keys.Fingerprint = new CodeGenerator.HardwareFingerprint(RsaTests.Provider());
        Func<byte[], byte[]> outer = sig => Gzip("[" + DecodingProvider.Decode(14376) + "]\n"
            + Key(14424, Convert.ToBase64String(payload)) + Key(14454, Convert.ToBase64String(sig)));

        CodeGenerator.GenerationOptions valid = new CodeGenerator.GenerationOptions();
        valid.DecodeLicense(outer(signature), true, keys);
        Assert.Equal(21, valid.GracePeriodDays);
        Assert.True(valid.IsEncrypted);

        // Flipping the lowest bit of one signature byte is enough to fail verification.
        signature[10] ^= 1;
        CodeGenerator.GenerationOptions forged = new CodeGenerator.GenerationOptions();
        CodeGenerator.HardwareFingerprint before = forged.Fingerprint;
        forged.DecodeLicense(outer(signature), true, keys);
        // A failed signature leaves no values read. It replaces the fingerprint instead of keeping
        // the earlier one, and IsEncrypted is set either way.
        Assert.Equal(0, forged.GracePeriodDays);
        Assert.True(forged.IsEncrypted);
        Assert.NotSame(before, forged.Fingerprint);
    }

    [Fact]
    public void LoadFileWithFallbackOfAMissingFileResetsTheFingerprint()
    {
        CodeGenerator.GenerationOptions options = new CodeGenerator.GenerationOptions();
        CodeGenerator.HardwareFingerprint before = options.Fingerprint;

        options.LoadFileWithFallback(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic"), true, options);

        // A missing file is not an error, but it still resets the fingerprint.
        Assert.NotSame(before, options.Fingerprint);
    }

    [Fact]
    public void ParseDocumentReturnsTheDecompressedSections()
    {
        CodeGenerator.ExportBuilder builder = new CodeGenerator.GenerationOptions().ParseDocument(Gzip("[a]\nx = 1\n[b]\n"));

        // A section with no keys still counts, and sections keep their file order.
        Assert.Equal(2, builder.GetSections().Count);
        Assert.Equal("1", builder.GetSections().Find("a").GetValue("x"));
        Assert.Equal("b", builder.GetSections().GetAt(1).Name);
    }
}
