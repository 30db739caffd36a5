/*
 * Tests the MD5 helpers and formSplash's licence check against real per-user registry keys. Each
 * instance uses a product name made unique with a GUID, and Dispose deletes that key tree, so
 * tests neither see each other's values nor leave any behind.
 */
using System;
using gallerex.forms;
using gallerex.toolbox;
using Microsoft.Win32;
using Xunit;

// The tests create Windows Forms controls, which Mono's X11 driver wants on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ToolboxTests : IDisposable
{
    readonly string product = "IPDogTest" + Guid.NewGuid().ToString("N");

    public void Dispose()
    {
        Registry.CurrentUser.DeleteSubKeyTree("Software\\gallerex\\" + product, false);
    }

    RegistryKey Key()
    {
        return Registry.CurrentUser.CreateSubKey("Software\\gallerex\\" + product);
    }

    [Fact]
    public void RegKeyIsSixUpperCaseCharactersOfTheDigest()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.GetMD5FromString("abc"));
        // The expected key is the six hex characters at offsets 4 to 9 of the digest above,
        // uppercased.
        Assert.Equal("50983C", MD5.GetRegKey("abc"));
    }

    [Fact]
    public void FirstStartIsWrittenAndTheTrialRuns()
    {
        Assert.True(new formSplash { SplashTestPeriod = 30 }.checkSetup(product));
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Key().GetValue("FirstStart"));
    }

    [Fact]
    public void ExpiredTrialStops()
    {
        // With a 30-day period and a start 31 days ago, daysLeft is -1; the dialog shows until the
        // one-second timer closes it, and then false is returned.
        Key().SetValue("FirstStart", DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd"));
        Assert.False(new formSplash { SplashTestPeriod = 30, SplashWaitSecondsIfExpired = 1 }.checkSetup(product));
    }

    [Fact]
    public void OnlyAMatchingKeyRegisters()
    {
        formSplash splash = new formSplash();
        Assert.False(splash.isRegistered(product));
        Key().SetValue("User", "someone");
        // A stored User and Key that do not match the key made from product plus "someone" still
        // leave the product unregistered.
        Key().SetValue("Key", "XXXXXX");
        Assert.False(splash.isRegistered(product));
    }
}
