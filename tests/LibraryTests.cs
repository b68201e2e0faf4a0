/*
 * Calls the libraries in process. These tests cover certificate loading and signature checks,
 * SHA-256 and hex conversion, INI values and resource texts, and the GetCertificate binding
 * against the LicenceServer fixture, both through its event and through Begin/End. Each test gets
 * a fresh temp folder, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LicenseChecks;
using QuavoVex;
using Xunit;

/// <summary>
/// The libraries' own calls: LicenseChecks, QuavoVex and the GetCertificate binding of VRLicense.
/// </summary>
public class LibraryTests : IClassFixture<LicenceServer>, IDisposable
{
    // A public CA certificate of the system's store: its private key is not at hand here.
    const string CaCertificate = "/etc/ssl/certs/ISRG_Root_X1.pem";
    readonly LicenceServer server;
    readonly string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public LibraryTests(LicenceServer server)
    {
        this.server = server;
        Directory.CreateDirectory(work);
    }

    public void Dispose()
    {
        Directory.Delete(work, true);
    }

    static byte[] Der()
    {
        string pem = File.ReadAllText(CaCertificate);
        // Searching from index 5 skips the opening dashes of the BEGIN line and finds its closing
        // dashes, and +5 moves past them. The text up to -----END is the base64 body.
        // Convert.FromBase64String ignores the line breaks in it.
        int start = pem.IndexOf("-----", 5) + 5;
        return Convert.FromBase64String(pem.Substring(start, pem.IndexOf("-----END") - start));
    }

    [Fact]
    public void CertificateLoadsFromBytesDerFileAndHexFile()
    {
        var license = new LicenseClass();
        // The same DER bytes are loaded three ways: directly, from a binary file and from a file
        // of hex text.
        Assert.Equal(LicenseErrors.NoError, license.LoadCertificate(Der()));
        File.WriteAllBytes(Path.Combine(work, "ca.der"), Der());
        Assert.Equal(LicenseErrors.NoError, license.LoadCertificate(Path.Combine(work, "ca.der"), CertificateTypes.byteFormat));
        // The hex form is upper case with no separators.
        File.WriteAllText(Path.Combine(work, "ca.hex"), BitConverter.ToString(Der()).Replace("-", ""));
        Assert.Equal(LicenseErrors.NoError, license.LoadCertificate(Path.Combine(work, "ca.hex"), CertificateTypes.hexStringFormat));
    }

    [Fact]
    public void MissingOrBrokenCertificateIsALoadError()
    {
        var license = new LicenseClass();
        // This is valid hex but not a certificate, so it should fail like the missing file and the
        // three raw bytes.
        File.WriteAllText(Path.Combine(work, "broken.hex"), "0a1b2c");
        Assert.Equal(LicenseErrors.CertificateLoadError, license.LoadCertificate(Path.Combine(work, "missing.der"), CertificateTypes.byteFormat));
        Assert.Equal(LicenseErrors.CertificateLoadError, license.LoadCertificate(Path.Combine(work, "broken.hex"), CertificateTypes.hexStringFormat));
        Assert.Equal(LicenseErrors.CertificateLoadError, license.LoadCertificate(new byte[] { 1, 2, 3 }));
    }

    [Fact]
    public void SignatureNotMadeWithTheCertificatesKeyIsRefused()
    {
        var license = new LicenseClass();
        license.LoadCertificate(Der());
        byte[] data = Encoding.ASCII.GetBytes("apps;1;2;3");
        // 512 bytes from seed 1 are the same on every run and were not made with the certificate's
        // key. Every overload must refuse them, for the data and for its SHA-1 hash, as bytes and
        // as hex.
        byte[] signature = new byte[512];
        new Random(1).NextBytes(signature);
        string hex = BitConverter.ToString(signature).Replace("-", "");
        byte[] hash = SHA1.Create().ComputeHash(data);
        Assert.False(license.verify(data, signature));
        Assert.False(license.verify(data, hex));
        Assert.False(license.verifyHash(hash, signature));
        Assert.False(license.verifyHash(hash, hex));
    }

    [Fact]
    public void Sha256AndHexConversions()
    {
        // This is the well-known SHA-256 test vector for "abc".
        Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD",
                     BitConverter.ToString(new LicenseClass().SHA256(Encoding.ASCII.GetBytes("abc"))).Replace("-", ""));
        // By default and with either flag, hex is expected to parse whatever its case.
        Assert.Equal(new byte[] { 0x0A, 0xFF }, LicenseClass.StringToByteArray("0aFF"));
        Assert.Equal(new byte[] { 0x0A, 0xFF }, LicenseClass.StringToByteArray("0aff", false));
        Assert.Equal(new byte[] { 0x0A, 0xFF }, LicenseClass.StringToByteArray("0AFF", true));
        // An odd length is expected to throw ArgumentException by default, but exactly Exception
        // when false is passed. Assert.Throws requires the exact type.
        Assert.Throws<ArgumentException>(() => LicenseClass.StringToByteArray("0aF"));
        Assert.Throws<Exception>(() => LicenseClass.StringToByteArray("0aF", false));
    }

    [Fact]
    public void IniFileWritesAndReadsValuesOfANewFile()
    {
        var ini = new IniFile(Path.Combine(work, "new.ini"));
        // Writing under "res" is expected to replace the RES value, so section names match without
        // case. Values come back trimmed, and a missing key or file reads as "".
        ini.IniWriteValue("RES", "81182.C", "first");
        ini.IniWriteValue("Other", "81182.C", "other");
        ini.IniWriteValue("RES", "81183.C", " second ");
        ini.IniWriteValue("res", "81182.C", "replaced");
        Assert.Equal("replaced", ini.IniReadValue("RES", "81182.C"));
        Assert.Equal("second", ini.IniReadValue("RES", "81183.C"));
        Assert.Equal("other", ini.IniReadValue("Other", "81182.C"));
        Assert.Equal("", ini.IniReadValue("RES", "81184.C"));
        Assert.Equal("", new IniFile(Path.Combine(work, "missing.ini")).IniReadValue("RES", "81182.C"));
    }

    [Fact]
    public void ResourceTextsComeFromTheFileOrTheBuiltInDefaults()
    {
        // With no path set, ReadFromIni gives null, and GetDefaultText gives the built-in text or
        // "" for an unknown id.
        JALTENORRes.SetRessourcePath(null);
        Assert.Null(JALTENORRes.ReadFromIni(81182));
        Assert.Equal("Prüfen und aktivieren", JALTENORRes.GetDefaultText(81183));
        Assert.Equal("", JALTENORRes.GetDefaultText(1));
        JALTENORRes.SetRessourcePath(Path.Combine(LicenceServer.Root, "stubs", "example", "Default_EN.INL"));
        Assert.Equal("Contoso Software Activation", JALTENORRes.ReadFromIni(81182));
        // With no resource file named, RES\Default_DE.INL beside the program is found.
        JALTENORRes.SetRessourcePathL(Path.Combine(LicenceServer.Root, "CEPSWACT", "bin", "Debug", "net48", "CEPSWACT.exe"));
        Assert.Equal("Contoso Software Aktivierung", JALTENORRes.ReadFromIni(81182));
    }

    [Fact]
    public void DirectoryUpAndGetInf()
    {
        // Both with and without a trailing backslash, the parent is expected back with a trailing
        // backslash.
        Assert.Equal(@"C:\App\", JALTENORRes.DirectoryUp(@"C:\App\Bin\"));
        Assert.Equal(@"C:\App\", JALTENORRes.DirectoryUp(@"C:\App\Bin"));
        // The bytes 0x0A and 0xFF are expected as "0AFF", and an empty file as "".
        File.WriteAllBytes(Path.Combine(work, "Results.xml"), new byte[] { 0x0A, 0xFF });
        // Read access alone is asked for: a file that refuses writers, here one held open by a reader, is read.
        using (new FileStream(Path.Combine(work, "Results.xml"), FileMode.Open, FileAccess.Read, FileShare.Read))
            Assert.Equal("0AFF", JALTENORRes.GetInf(Path.Combine(work, "Results.xml")));
        File.WriteAllBytes(Path.Combine(work, "empty.xml"), new byte[0]);
        Assert.Equal("", JALTENORRes.GetInf(Path.Combine(work, "empty.xml")));
    }

    [Fact]
    public void GetCertificateAnswersAsynchronouslyAndThroughBeginEnd()
    {
        // The fixture answers type 1 with "-13", a numeric code, and records each call.
        var binding = new GetCertificateBinding { Url = server.Url };
        string result = null;
        var done = new ManualResetEvent(false);
        // The event may be raised on another thread, so the test waits on the event handle for up
        // to 30 seconds.
        binding.GetCertificateCompleted += (sender, e) => { result = e.Result; done.Set(); };
        binding.GetCertificateAsync(1);
        Assert.True(done.WaitOne(30000));
        Assert.Equal("-13", result);
        Assert.Equal("-13", binding.EndGetCertificate(binding.BeginGetCertificate(1, null, null)));
        Assert.Equal(new[] { "GetCertificate(type=1)", "GetCertificate(type=1)" }, server.Await(2));
    }
}
