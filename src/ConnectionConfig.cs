/*
 * Describes one client's connection to a server: identities, revision, the wss endpoint, the
 * expected certificate hash and an access key. It is stored as indented JSON. Read caps the file
 * size, deserializes and validates. Write validates before saving, and ValidateReplacement adds a
 * revision check against an earlier import. BuildEndpoint turns a typed host and port into the
 * endpoint form Validate accepts. MatchesCertificate checks a presented server certificate against
 * the stored hash and its validity dates.
 */
using System.Text.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BionicRemote.Shared;

public sealed record ConnectionConfig
{
    /// <summary>
    /// Property names are matched case-sensitively, and Read and Write share these options.
    /// </summary>
    public static JsonSerializerOptions JsonOptions { get; } = new() { WriteIndented = true, PropertyNameCaseInsensitive = false };
    public string Format { get; init; } = "deskmirror";
    public int Version { get; init; } = 1;
    public Guid ServerId { get; init; }
    public Guid ClientId { get; init; }
    public long Revision { get; init; } = 1;
    public string ServerName { get; init; } = "Meine Zentrale";
    public string ClientName { get; init; } = "Client";
    public string Endpoint { get; init; } = "";
    public string CertificateSha256 { get; init; } = "";
    public string AccessKey { get; init; } = "";
    public DateTimeOffset ExportedAt { get; init; } = DateTimeOffset.UtcNow;
    public void Validate()
    {
        // Either of the two Format values is accepted, but only with Version 1.
        if ((Format is not "deskmirror" and not "bionic-remote") || Version != 1) throw new InvalidDataException(L.T("Die Datei ist keine unterstützte DeskMirror-Konfiguration (Version 1)."));
        if (ServerId == Guid.Empty || ClientId == Guid.Empty || Revision < 1) throw new InvalidDataException(L.T("Server-/Clientkennung oder Konfigurationsstand fehlt."));
        if (!Uri.TryCreate(Endpoint, UriKind.Absolute, out var u) || u.Scheme != "wss" || string.IsNullOrWhiteSpace(u.Host) || u.Port is < 1 or > 65535 || u.UserInfo.Length > 0 || u.Query.Length > 0 || u.Fragment.Length > 0 || u.AbsolutePath != "/session") throw new InvalidDataException(L.T("Erwartet wird eine verschlüsselte Adresse wss://SERVER:PORT/session."));
        // Unspecified addresses are rejected because a client cannot connect to them.
        if (u.Host is "0.0.0.0" or "::" or "[::]") throw new InvalidDataException(L.T("Eine erreichbare IP-Adresse oder ein DNS-Name muss angegeben werden."));
        if (ServerName.Length is < 1 or > 100 || ClientName.Length is < 1 or > 100) throw new InvalidDataException(L.T("Server- und Clientname müssen 1 bis 100 Zeichen lang sein."));
        // The hash must be 64 hex characters, which decode to 32 bytes, and the key must be Base64
        // for 32 bytes. The inner throw routes a wrong length into the same catch as malformed
        // text.
        try { if (Convert.FromHexString(CertificateSha256).Length != 32 || Convert.FromBase64String(AccessKey).Length != 32) throw new FormatException(); }
        catch (FormatException) { throw new InvalidDataException(L.T("Zertifikatskennung oder Zugangsschlüssel ist ungültig.")); }
    }
    /// <summary>
    /// The size limit of 64 KiB is checked before the text is read, and a JSON null yields the
    /// "empty" error.
    /// </summary>
    public static ConnectionConfig Read(string path) { if(new FileInfo(path).Length>64*1024) throw new InvalidDataException(L.T("Die Konfigurationsdatei ist zu groß.")); var c=JsonSerializer.Deserialize<ConnectionConfig>(File.ReadAllText(path),JsonOptions)??throw new InvalidDataException(L.T("Die Konfiguration ist leer.")); c.Validate(); return c; }
    /// <summary>
    /// Only an older revision for the same server and client pair is refused. An equal revision or
    /// different identities pass.
    /// </summary>
    public void ValidateReplacement(ConnectionConfig? previous) { Validate(); if(previous!=null&&ServerId==previous.ServerId&&ClientId==previous.ClientId&&Revision<previous.Revision) throw new InvalidDataException(L.T("Die Datei ist älter als die bereits importierte Konfiguration. Bitte eine aktuelle Datei verwenden.")); }
    public void Write(string path) { Validate(); File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOptions)); }
    /// <summary>
    /// NotBefore and NotAfter are converted to UTC before comparison. FixedTimeEquals returns false
    /// on a length mismatch as well as on differing bytes.
    /// </summary>
    public bool MatchesCertificate(X509Certificate? certificate) { if(certificate==null) return false; using var presented=new X509Certificate2(certificate); return DateTime.UtcNow>=presented.NotBefore.ToUniversalTime()&&DateTime.UtcNow<=presented.NotAfter.ToUniversalTime()&&CryptographicOperations.FixedTimeEquals(presented.GetCertHash(HashAlgorithmName.SHA256),Convert.FromHexString(CertificateSha256)); }
    public static string BuildEndpoint(string host,int port){host=host.Trim(); if(Uri.TryCreate(host,UriKind.Absolute,out var u)&&u.Scheme is "https"or"wss"){if(u.AbsolutePath!="/"||u.Query.Length>0||u.UserInfo.Length>0||u.Fragment.Length>0)throw new InvalidDataException(L.T("Bitte nur einen Hostnamen oder eine IP-Adresse eingeben."));host=u.Host;} host=host.Trim('[',']'); if(Uri.CheckHostName(host)==UriHostNameType.Unknown||host is "0.0.0.0" or "::")throw new InvalidDataException(L.T("Bitte eine gültige öffentliche IP-Adresse oder einen DNS-Namen eintragen.")); return new UriBuilder("wss",host,port,"/session").Uri.AbsoluteUri;}
}
