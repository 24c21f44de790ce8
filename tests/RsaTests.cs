using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Licensing;
using StringDecoder;
using Xunit;

public class RsaTests
{
    private static readonly RSAParameters Key = CreateKey();

    private static RSAParameters CreateKey()
    {
        using (RSA rsa = RSA.Create(1024))
        {
            return rsa.ExportParameters(true);
        }
    }

    internal static CodeGenerator.PkcsRsaProvider Provider()
    {
        CodeGenerator.PkcsRsaProvider provider = new CodeGenerator.PkcsRsaProvider();
        provider.ImportParameters(Key);
        return provider;
    }

    internal static byte[] Sign(byte[] data)
    {
        using (RSA rsa = RSA.Create(Key))
        {
            return rsa.SignData(data, HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
        }
    }

    private static byte[] Trim(byte[] value)
    {
        return value.SkipWhile(b => b == 0).ToArray();
    }

    // A key's XML with its elements under the names that FromXmlString looks for.
    private static string KeyXml(bool includePrivate)
    {
        string xml = "<RSAKeyValue>" + Element(3350, Key.Modulus) + Element(3368, Key.Exponent);
        if (includePrivate)
        {
            xml += Element(3388, Key.P) + Element(3394, Key.Q) + Element(3400, Key.DP) + Element(3408, Key.DQ)
                + Element(3416, Key.InverseQ) + Element(3436, Key.D);
        }
        return xml + "</RSAKeyValue>";
    }

    private static string Element(int id, byte[] value)
    {
        string name = DecodingProvider.Decode(id);
        return "<" + name + ">" + Convert.ToBase64String(value) + "</" + name + ">";
    }

    [Fact]
    public void PublicKeyBlockDecryptsWithThePrivateKey()
    {
        CodeGenerator.PkcsRsaProvider provider = Provider();
        byte[] block = new byte[128];
        new Random(7).NextBytes(block);
        block[0] = 0;

        byte[] encrypted = provider.EncryptWithPublicKey(block);

        Assert.Equal(128, encrypted.Length);
        Assert.Equal(block, provider.DecryptWithPrivateKey(encrypted));
    }

    [Fact]
    public void ExportedParametersAreTheImportedNumbers()
    {
        RSAParameters exported = Provider().ExportParameters(true);

        Assert.Equal(Trim(Key.Modulus), exported.Modulus);
        Assert.Equal(Trim(Key.Exponent), exported.Exponent);
        Assert.Equal(Trim(Key.P), exported.P);
        Assert.Equal(Trim(Key.Q), exported.Q);
        Assert.Equal(Trim(Key.DP), exported.DP);
        Assert.Equal(Trim(Key.DQ), exported.DQ);
        Assert.Equal(Trim(Key.InverseQ), exported.InverseQ);
        Assert.Equal(Trim(Key.D), exported.D);
    }

    [Fact]
    public void SignatureVerifiesOnlyForItsData()
    {
        CodeGenerator.PkcsRsaProvider provider = Provider();
        byte[] data = { 1, 2, 3, 4, 5 };
        byte[] signature = Sign(data);

        Assert.True(provider.VerifySignature(data, signature));
        Assert.False(provider.VerifySignature(new byte[] { 1, 2, 3, 4, 6 }, signature));
        signature[64] ^= 1;
        Assert.False(provider.VerifySignature(data, signature));
    }

    [Fact]
    public void BlocksOfWrongLengthOrNotBelowTheModulusThrow()
    {
        CodeGenerator.PkcsRsaProvider provider = Provider();
        byte[] large = Enumerable.Repeat((byte)0xFF, 128).ToArray();

        Assert.Throws<ArgumentException>(() => provider.EncryptWithPublicKey(new byte[127]));
        Assert.Throws<ArgumentException>(() => provider.EncryptWithPublicKey(large));
        Assert.Throws<ArgumentException>(() => provider.DecryptWithPrivateKey(new byte[129]));
        Assert.Throws<ArgumentException>(() => provider.DecryptWithPrivateKey(large));
    }

    [Fact]
    public void FromXmlStringReadsAPublicKey()
    {
        CodeGenerator.PkcsRsaProvider provider = new CodeGenerator.PkcsRsaProvider();

        provider.FromXmlString(KeyXml(false));

        Assert.Equal(Trim(Key.Modulus), provider.ExportParameters(false).Modulus);
        Assert.Equal(Trim(Key.Exponent), provider.ExportParameters(false).Exponent);
        Assert.Throws<ArgumentException>(() => provider.DecryptWithPrivateKey(new byte[128]));
    }

    [Fact]
    public void ImportKeyTakesEachForm()
    {
        CodeGenerator.HardwareFingerprint fingerprint = new CodeGenerator.HardwareFingerprint();
        byte[] first = fingerprint.GetKeyBytes();

        fingerprint.ImportKey("  ");
        Assert.Equal(32, fingerprint.GetKeyBytes().Length);
        Assert.NotEqual(first, fingerprint.GetKeyBytes());

        fingerprint.ImportKey("ABCDEFGHIJKLMNOPQRSTUVWXYZ01234\u0141");
        Assert.Equal((byte)'A', fingerprint.GetKeyBytes()[0]);
        Assert.Equal(0x41, fingerprint.GetKeyBytes()[31]);

        byte[] digits = Enumerable.Range(0, 32).Select(i => (byte)(i * 8)).ToArray();
        fingerprint.ImportKey(string.Concat(digits.Select(b => b.ToString("000"))));
        Assert.Equal(digits, fingerprint.GetKeyBytes());
        Assert.True(fingerprint.GetIsEncoded());

        fingerprint.ImportKey("256" + new string('0', 93));
        Assert.Equal(32, fingerprint.GetKeyBytes().Length);
        Assert.NotEqual(new byte[32], fingerprint.GetKeyBytes());

        byte[] keyBytes = { 9, 8, 7, 6 };
        fingerprint.ImportKey(Convert.ToBase64String(keyBytes) + "|" + KeyXml(true));
        Assert.Equal(keyBytes, fingerprint.GetKeyBytes());
        Assert.False(fingerprint.GetIsEncoded());
        Assert.Equal(Trim(Key.Modulus), fingerprint.GetRsa().ExportParameters(false).Modulus);
        Assert.EndsWith(fingerprint.GetRsa().ToXmlString(true), fingerprint.ToString());
    }

    [Fact]
    public void KeyFilesLoadAndSave()
    {
        string directory = Directory.CreateTempSubdirectory().FullName;
        string raw = Path.Combine(directory, "raw.key");
        byte[] keyBytes = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(raw, keyBytes);
        CodeGenerator.HardwareFingerprint fingerprint = new CodeGenerator.HardwareFingerprint();

        fingerprint.LoadFromFile(raw);
        Assert.Equal(keyBytes, fingerprint.GetKeyBytes());
        Assert.True(fingerprint.GetIsEncoded());

        string saved = Path.Combine(directory, "saved.key");
        fingerprint.SaveToFile(saved);
        Assert.Equal(fingerprint.ToString(), File.ReadAllText(saved));
    }

    [Fact]
    public void StaticVerifySignatureReportsAProviderWithoutKeyAsFalse()
    {
        Assert.False(CodeGenerator.HardwareFingerprint.VerifySignature(new CodeGenerator.PkcsRsaProvider(), new byte[] { 1 }, new byte[128]));
    }
}
