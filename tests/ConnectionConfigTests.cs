/*
 * Checks how endpoints are normalised and refused, and which language the messages come in. It
 * also covers the file round trip and its size and case rules, each field Validate checks, when a
 * replacement is refused, and when a certificate matches. Valid() builds a config that passes, and
 * each test changes one thing against it.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
namespace BionicRemote.Shared.Tests;
public class ConnectionConfigTests
{
    /// <summary>
    /// The validity bounds are day offsets from now, so a negative upper bound yields an expired
    /// certificate.
    /// </summary>
    static X509Certificate2 Certificate(int fromDays,int toDays){using var key=ECDsa.Create(); return new CertificateRequest("CN=test",key,HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(fromDays),DateTimeOffset.UtcNow.AddDays(toDays));}
    /// <summary>
    /// Valid from yesterday to tomorrow, so it is valid now. Its hash is the pin in every Valid()
    /// config.
    /// </summary>
    static readonly X509Certificate2 Server=Certificate(-1,1);
    static ConnectionConfig Valid()=>new(){ServerId=Guid.NewGuid(),ClientId=Guid.NewGuid(),Endpoint="wss://example.org:8443/session",CertificateSha256=Convert.ToHexString(Server.GetCertHash(HashAlgorithmName.SHA256)),AccessKey=Convert.ToBase64String(new byte[32])};
    static string TempFile(string text){var path=Path.GetTempFileName(); File.WriteAllText(path,text); return path;}

    /// <summary>
    /// Surrounding spaces are trimmed and IPv6 keeps its brackets. A bare https URL with only "/"
    /// reduces to its host, and port 8443 and /session are then added.
    /// </summary>
    [Theory]
    [InlineData(" example.org ","wss://example.org:8443/session")]
    [InlineData("[2001:db8::1]","wss://[2001:db8::1]:8443/session")]
    [InlineData("https://example.org/","wss://example.org:8443/session")]
    public void BuildEndpointAcceptsHostsAndBareUrls(string host,string expected)=>Assert.Equal(expected,ConnectionConfig.BuildEndpoint(host,8443));

    /// <summary>
    /// The English culture is set so the asserted texts come through L.T. A path or user info
    /// counts as more than a host, while the unspecified address [::] and a space are not valid
    /// hosts.
    /// </summary>
    [Theory]
    [InlineData("https://example.org/x","Please enter only a host name or an IP address.")]
    [InlineData("wss://user@example.org","Please enter only a host name or an IP address.")]
    [InlineData("[::]","Please enter a valid public IP address or DNS name.")]
    [InlineData("bad host","Please enter a valid public IP address or DNS name.")]
    public void BuildEndpointRefuses(string host,string english){CultureInfo.CurrentUICulture=new("en-US"); Assert.Equal(english,Assert.Throws<InvalidDataException>(()=>ConnectionConfig.BuildEndpoint(host,8443)).Message);}

    [Fact]
    public void MessagesAreGermanOnlyForGermanCulture()
    {
        // de-AT counts as German.
        CultureInfo.CurrentUICulture=new("de-AT"); Assert.Equal("Die Konfiguration ist leer.",Assert.Throws<InvalidDataException>(()=>ConnectionConfig.Read(TempFile("null"))).Message);
        // A JSON "null" file is read as an empty configuration.
        CultureInfo.CurrentUICulture=new("fr-FR"); Assert.Equal("The configuration is empty.",Assert.Throws<InvalidDataException>(()=>ConnectionConfig.Read(TempFile("null"))).Message); Assert.Equal("Unbekannt",L.T("Unbekannt"));
    }

    [Fact]
    public void WriteThenReadRoundTrips()
    {
        var config=Valid(); var path=Path.GetTempFileName(); config.Write(path);
        // The file is indented JSON, and property names keep their exact case.
        Assert.Contains("\n  \"Endpoint\": \"wss://example.org:8443/session\"",File.ReadAllText(path)); Assert.Equal(config,ConnectionConfig.Read(path));
        // A write that fails validation throws, and the existing file still reads back as before.
        Assert.Throws<InvalidDataException>(()=>(config with{ClientName=""}).Write(path)); Assert.Equal(config,ConnectionConfig.Read(path));
    }

    [Fact]
    public void ReadRefusesLargeAndWrongCaseFiles()
    {
        // One byte over 64 KiB is refused.
        Assert.Throws<InvalidDataException>(()=>ConnectionConfig.Read(TempFile(new string(' ',64*1024+1))));
        // Property names are matched by case, so "endpoint" is not accepted in place of
        // "Endpoint".
        Assert.Throws<InvalidDataException>(()=>ConnectionConfig.Read(TempFile(JsonSerializer.Serialize(Valid(),ConnectionConfig.JsonOptions).Replace("\"Endpoint\"","\"endpoint\""))));
    }

    [Fact]
    public void ValidateChecksEveryField()
    {
        // This Format value passes.
        var c=Valid(); (c with{Format="bionic-remote"}).Validate();
        // Each entry breaks exactly one rule. Among them are a ws scheme, a wrong path, an
        // unspecified address, a 101-character name, a non-hex hash and a 16-byte key.
        ConnectionConfig[] bad=[c with{Format="other"},c with{Version=2},c with{ClientId=Guid.Empty},c with{Revision=0},c with{Endpoint="ws://example.org:8443/session"},c with{Endpoint="wss://example.org:8443/other"},
            c with{Endpoint="wss://0.0.0.0:8443/session"},c with{ServerName=new string('x',101)},c with{CertificateSha256="zz"},c with{AccessKey=Convert.ToBase64String(new byte[16])}];
        foreach(var config in bad) Assert.Throws<InvalidDataException>(config.Validate);
    }

    [Fact]
    public void ReplacementRefusesOnlyLowerRevisionOfSamePair()
    {
        // For the same server and client pair, revision 4 cannot replace revision 5.
        var current=Valid() with{Revision=5}; Assert.Throws<InvalidDataException>(()=>(current with{Revision=4}).ValidateReplacement(current));
        // An equal revision passes, and so does a lower revision for a different pair, since
        // Valid() makes new IDs.
        current.ValidateReplacement(current); (Valid() with{Revision=1}).ValidateReplacement(current);
    }

    [Fact]
    public void CertificateMatchesOnlyPinnedAndValid()
    {
        // A second certificate with the same subject has a different hash and fails.
        var config=Valid(); Assert.True(config.MatchesCertificate(Server)); Assert.False(config.MatchesCertificate(Certificate(-1,1)));
        // An expired certificate fails even when its own hash is the pin.
        using var expired=Certificate(-3,-1); Assert.False((config with{CertificateSha256=Convert.ToHexString(expired.GetCertHash(HashAlgorithmName.SHA256))}).MatchesCertificate(expired));
    }
}
