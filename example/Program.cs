/*
 * Runs each shared piece once against a real host and screen, and reports the results on the
 * console. It builds a connection endpoint and a self-signed RSA certificate, then writes a
 * connection file that pins the certificate's SHA-256 hash and holds a random 32-byte key. It
 * reads that file back and checks it, saves one JPEG screenshot of the given area, and captures
 * three stream frames. Invalid data or capture state exits with code 1 and the message. Other
 * exceptions, such as a non-numeric port from int.Parse, are not caught.
 */
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BionicRemote.Shared;
// Arguments: HOST PORT OUTDIR WIDTH HEIGHT. Does the calling program's part: endpoint, connection
// file, certificate pin, one screenshot and three frames of the stream.
try
{
    var endpoint=ConnectionConfig.BuildEndpoint(args[0],int.Parse(args[1])); Console.WriteLine($"Endpoint: {endpoint}");
    using var key=RSA.Create(2048);
    // NotBefore lies a day back, so the current time falls inside the validity window, which
    // certificate matching also checks.
    using var certificate=new CertificateRequest("CN=BionicRemote",key,HashAlgorithmName.SHA256,RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1),DateTimeOffset.UtcNow.AddYears(1));
    var config=new ConnectionConfig{ServerId=Guid.NewGuid(),ClientId=Guid.NewGuid(),Endpoint=endpoint,CertificateSha256=Convert.ToHexString(certificate.GetCertHash(HashAlgorithmName.SHA256)),AccessKey=Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))};
    Directory.CreateDirectory(args[2]); var path=Path.Combine(args[2],"connection.json"); config.Write(path);
    // Checking the file against the config it came from passes, because an equal revision of the
    // same pair is accepted.
    var read=ConnectionConfig.Read(path); read.ValidateReplacement(config);
    Console.WriteLine($"Config: {path}; certificate matches: {read.MatchesCertificate(certificate)}");
    var bounds=new Rectangle(0,0,int.Parse(args[3]),int.Parse(args[4]));
    var jpeg=DesktopCapture.Capture(bounds); File.WriteAllBytes(Path.Combine(args[2],"desktop.jpg"),jpeg); Console.WriteLine($"Screenshot: {jpeg.Length} bytes");
    // The source reads the bounds through the delegate on each capture, so changing them later
    // would resize the stream.
    using var source=new DesktopFrameSource(()=>bounds);
    // All three frames use stream 1. The first is a full JPEG, and later ones carry only the tiles
    // that changed since the previous frame.
    for(var i=0;i<3;i++){var frame=source.Capture(new StreamSettings(),1); Console.WriteLine($"Frame {frame.Sequence}: Full={frame.Full}, Patches={frame.Patches}, {frame.Bytes.Length} bytes");}
    return 0;
}
catch(Exception e) when (e is InvalidDataException or InvalidOperationException) { Console.Error.WriteLine(e.Message); return 1; }
