using System;
using Licensing;
using StringDecoder;
using Xunit;

// The hardware values are read once per process, so every test that reaches them sits here.
public class HardwareTests
{
    private static readonly string Separator = DecodingProvider.Decode(1522);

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
    public void Crc32OfCheckStringMatchesTheStandardValue()
    {
        CodeGenerator.Crc32.InitializeDefaultTable();

        Assert.Equal(0xCBF43926u, BitConverter.ToUInt32(CodeGenerator.Crc32.ComputeAsciiCrc("123456789"), 0));
    }
}
