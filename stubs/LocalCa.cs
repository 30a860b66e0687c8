// Stand-in, not part of the library: the hosts a signer's caller has and these machines lack. A
// certificate authority that issues a root, a signer and a timestamp certificate and serves the root
// certificate and its CRL; an RFC 3161 timestamp authority; and the signer's key, signing hashes as
// the remote signing service would. It listens on 127.0.0.1 at the port the caller gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace lib.rssp.stubs;

public sealed class LocalCa : IDisposable
{
    public readonly string Url;
    public readonly X509Certificate Root;
    public readonly X509Certificate Signer;
    private readonly AsymmetricKeyParameter signerKey;
    private readonly X509Crl crl;
    private readonly TimeStampResponseGenerator tsaGenerator;
    private readonly HttpListener listener = new HttpListener();

    public LocalCa(int port)
    {
        Url = "http://127.0.0.1:" + port + "/";
        var rootKey = NewKey();
        Root = Issue("CN=Local Root", rootKey.Public, "CN=Local Root", rootKey.Private,
            (X509Extensions.BasicConstraints, true, new BasicConstraints(true)));
        var signer = NewKey();
        signerKey = signer.Private;
        var crlPoint = new DistributionPoint(new DistributionPointName(new GeneralNames(
            new GeneralName(GeneralName.UniformResourceIdentifier, Url + "root.crl"))), null, null);
        Signer = Issue("CN=Local Signer", signer.Public, "CN=Local Root", rootKey.Private,
            (X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(new AccessDescription(
                AccessDescription.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, Url + "root.cer")))),
            (X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { crlPoint })));
        var tsaKey = NewKey();
        var tsaCertificate = Issue("CN=Local TSA", tsaKey.Public, "CN=Local Root", rootKey.Private,
            (X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping)));

        var crlGenerator = new X509V2CrlGenerator();
        crlGenerator.SetIssuerDN(Root.SubjectDN);
        crlGenerator.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
        crlGenerator.SetNextUpdate(DateTime.UtcNow.AddDays(1));
        // The CRL lists no revoked certificates, so any certificate it covers passes a revocation
        // check.
        crl = crlGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", rootKey.Private));

        var tokenGenerator = new TimeStampTokenGenerator(tsaKey.Private, tsaCertificate, TspAlgorithms.Sha256, "1.2.3.4");
        tokenGenerator.SetCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { tsaCertificate }));
        tsaGenerator = new TimeStampResponseGenerator(tokenGenerator, TspAlgorithms.Allowed);

        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    public static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    /// <summary>Signs each base64 hash (PKCS#1 v1.5, RSA) with the signer's key.</summary>
    public List<string> SignHashes(List<string> hashList, string digestOid)
    {
        var signatures = new List<string>();
        foreach (var hash in hashList)
        {
            var signer = new RsaDigestSigner(new NullDigest(), new DerObjectIdentifier(digestOid));
            signer.Init(true, signerKey);
            var bytes = Convert.FromBase64String(hash);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            signatures.Add(Convert.ToBase64String(signer.GenerateSignature()));
        }

        return signatures;
    }

    public void Dispose()
    {
        listener.Close();
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            // Unlike an RFC 3161 server, this stub sets no application/timestamp-reply content
            // type, accepts any HTTP method and never checks the request's content type.
            var answer = context.Request.Url.AbsolutePath switch
            {
                "/root.cer" => Root.GetEncoded(),
                "/root.crl" => crl.GetEncoded(),
                "/tsa" => tsaGenerator.Generate(new TimeStampRequest(body.ToArray()),
                    BigInteger.ValueOf(DateTime.UtcNow.Ticks), DateTime.UtcNow).GetEncoded(),
                _ => null
            };
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.OutputStream.Write(answer ?? new byte[0]);
            context.Response.Close();
        }
    }

    private static AsymmetricCipherKeyPair NewKey()
    {
        var generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
        return generator.GenerateKeyPair();
    }

    private static X509Certificate Issue(string subject, AsymmetricKeyParameter publicKey, string issuer,
        AsymmetricKeyParameter issuerKey, params (DerObjectIdentifier oid, bool critical, Asn1Encodable value)[] extensions)
    {
        var generator = new X509V3CertificateGenerator();
        generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
        generator.SetSubjectDN(new X509Name(subject));
        generator.SetIssuerDN(new X509Name(issuer));
        generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
        generator.SetPublicKey(publicKey);
        foreach (var extension in extensions)
        {
            generator.AddExtension(extension.oid, extension.critical, extension.value);
        }

        return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", issuerKey));
    }
}
