using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Licensing;
using StringDecoder;
using Xunit;

// The hardware values are read once per process, so every test that reaches them sits here and
// the WMI objects file is named before the first read.
public class HardwareTests
{
    static HardwareTests()
    {
        Environment.SetEnvironmentVariable("WMI_OBJECTS", Path.Combine(AppContext.BaseDirectory, "wmi-objects.txt"));
    }

    private static readonly string Separator = DecodingProvider.Decode(1522);

    private static string Segment(string value)
    {
        byte[] hash = MD5.HashData(Encoding.Unicode.GetBytes(value));
        return (hash[3].ToString(DecodingProvider.Decode(2416)) + hash[11].ToString(DecodingProvider.Decode(2416))).ToUpper();
    }

    [Fact]
    public void FingerprintGroupDerivedFromEarlierGroupsWhenSwitchedOff()
    {
        string[] all = CodeGenerator.BuildFingerprint(true, true, true, true).Split(Separator);
        string[] third = CodeGenerator.BuildFingerprint(true, true, false, true).Split(Separator);

        Assert.Equal(5, all.Length);
        Assert.All(all, group => Assert.StartsWith(DecodingProvider.Decode(2416).Replace("_0", "_"), group));
        Assert.Equal(5, third.Length);
        Assert.Equal(all[0], third[0]);
        Assert.Equal(all[1], third[1]);
        Assert.NotEqual(all[2], third[2]);
        Assert.Equal(all[3], third[3]);
        Assert.NotEqual(all[4], third[4]);
    }

    [Fact]
    public void HostKeyIsFiveGroupsOfFourAndCached()
    {
        string key = CodeGenerator.HostIdentity.GetHostKey();

        string[] groups = key.Split(Separator);
        Assert.Equal(5, groups.Length);
        Assert.All(groups, group => Assert.Equal(4, group.Length));
        Assert.Equal(key, CodeGenerator.HostIdentity.GetHostKey());
    }

    [Fact]
    public void CollectIdentifiersKeepsTheFirstDeviceThatPassesTheFilters()
    {
        CodeGenerator.HostIdentity.CollectIdentifiers();
        List<string> segments = CodeGenerator.HostIdentity.allowedFourthSegments.Cast<string>().ToList();

        Assert.Contains(Segment("KeptAdapter"), segments);
        Assert.DoesNotContain(Segment("Marked s2498_0 adapter"), segments);
        Assert.DoesNotContain(Segment("FirstExcluded"), segments);
        Assert.DoesNotContain(Segment("SecondExcluded"), segments);
        Assert.DoesNotContain(Segment("LaterAdapter"), segments);
    }

    [Fact]
    public void Crc32OfCheckStringMatchesTheStandardValue()
    {
        CodeGenerator.Crc32.InitializeDefaultTable();

        Assert.Equal(0xCBF43926u, BitConverter.ToUInt32(CodeGenerator.Crc32.ComputeAsciiCrc("123456789"), 0));
    }
}
