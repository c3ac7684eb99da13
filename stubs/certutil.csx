// Stand-in for Windows' certutil -verify FILE: builds the certificate's chain against the trusted roots of
// Mono's stores (LocalMachine Root among them) and prints dwErrorStatus=<chain status flags in hex>,
// 0 only when the chain reaches a trusted root. Run by the certutil script beside it.
using System.Security.Cryptography.X509Certificates;

var cert = new X509Certificate2(Args[Array.IndexOf(Args, "-verify") + 1]);
var chain = new X509Chain();
chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
bool trusted = chain.Build(cert);
X509ChainStatusFlags status = X509ChainStatusFlags.NoError;
foreach (X509ChainStatus s in chain.ChainStatus)
    status |= s.Status;
Console.WriteLine("Issuer: " + cert.Issuer);
Console.WriteLine("Subject: " + cert.Subject);
Console.WriteLine("ChainContext: dwErrorStatus=" + ((int)status).ToString("X") + " (" + status + ")");
Console.WriteLine("CertUtil: -verify command completed.");
