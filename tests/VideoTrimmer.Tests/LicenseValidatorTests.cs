using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VideoTrimmerWPF;
using VideoTrimmerWPF.Stubs;
using Xunit;

namespace VideoTrimmer.Tests;

public class LicenseValidatorTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vt_" + Guid.NewGuid().ToString("N"));
    private readonly string _url = $"http://127.0.0.1:{FreePort()}/";
    private readonly LicenseServer _server;

    public LicenseValidatorTests()
    {
        Directory.CreateDirectory(_dir);
        _server = new LicenseServer(_url);
        LicenseValidator.ServerUrl = _url;
        LicenseValidator.InvalidateCache();
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_dir, true);
    }

    private static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public void SavedKeyIsAskedOnceRefusedAndAskedAgainAfterInvalidate()
    {
        string path = Path.Combine(_dir, "license.dat");
        File.WriteAllText(path, " VT-1234-ABCD\n");

        Assert.False(LicenseValidator.IsProUnlocked(path));
        Assert.Equal(new[] { "VT-1234-ABCD" }, _server.Keys);

        Assert.False(LicenseValidator.IsProUnlocked(path));
        Assert.Single(_server.Keys);

        LicenseValidator.InvalidateCache();
        Assert.False(LicenseValidator.IsProUnlocked(path));
        Assert.Equal(2, _server.Keys.Count);
    }

    [Fact]
    public void MissingLicenseFileIsFalseWithoutAsking()
    {
        Assert.False(LicenseValidator.IsProUnlocked(Path.Combine(_dir, "none.dat")));
        Assert.Empty(_server.Keys);
    }

    [Fact]
    public void EmptyKeyAndUnreachableServerAreRefused()
    {
        Assert.False(LicenseValidator.IsKeyValid(""));
        Assert.Empty(_server.Keys);

        LicenseValidator.ServerUrl = $"http://127.0.0.1:{FreePort()}/";
        Assert.False(LicenseValidator.IsKeyValid("VT-1234-ABCD"));
    }
}
