/*
 * Fetches certificate and revocation data over HTTP and converts strings to and from UTF-8 bytes.
 * GetCertPath builds a chain by downloading issuer certificates, and GetCrlFormCerts takes such a
 * chain and downloads one CRL for each certificate that names a distribution point. Any download
 * or parse failure propagates to the caller as an exception.
 */
using System.Collections.Generic;
using System.Text;
using iTextSharp.text.pdf.security;
using lib.rssp.exsig;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace lib.rssp.util;

public static class Utils
{
    /// <summary>
    /// The chain from the given certificate up, following each Authority Information Access
    /// caIssuers URL until a self-signed certificate or one without that URL.
    /// </summary>
    public static List<X509Certificate> GetCertPath(byte[] cert)
    {
        var chain = new List<X509Certificate>();
        var current = new X509CertificateParser().ReadCertificate(cert);
        while (current != null)
        {
            chain.Add(current);
            // A certificate counts as a root when its issuer DN equals its subject DN; the
            // signature is not checked. For example, the Local Signer certificate names Local Root
            // as issuer, so its URL is followed, while Local Root names itself, so the loop stops
            // there.
            var url = current.IssuerDN.Equivalent(current.SubjectDN) ? null : GetCaIssuersUrl(current);
            // A null URL ends the walk, so a chain can end below a root when an intermediate
            // carries no caIssuers URL.
            current = url == null ? null : new X509CertificateParser().ReadCertificate(Download(url));
        }

        return chain;
    }

    /// <summary>
    /// Downloads the CRL named by each certificate's CRL distribution point.
    /// </summary>
    public static List<X509Crl> GetCrlFormCerts(List<X509Certificate> certs)
    {
        var crls = new List<X509Crl>();
        foreach (var cert in certs)
        {
            var url = CertificateUtil.GetCrlUrl(cert);
            // Certificates without a CRL URL are skipped, so the result can be shorter than certs:
            // a chain of signer and root yields one CRL when only the signer names one.
            if (url != null)
            {
                crls.Add(new X509CrlParser().ReadCrl(Download(url)));
            }
        }

        return crls;
    }

    public static byte[] StringToByteArray(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    public static string ByteArrayToString(byte[] data)
    {
        return Encoding.UTF8.GetString(data);
    }

    private static string GetCaIssuersUrl(X509Certificate cert)
    {
        var extension = cert.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
        if (extension == null)
        {
            return null;
        }

        var aia = AuthorityInformationAccess.GetInstance(X509ExtensionUtilities.FromExtensionValue(extension));
        foreach (var description in aia.GetAccessDescriptions())
        {
            // Only the first caIssuers entry given as a URI is used; entries with other access
            // methods or other name forms are passed over.
            if (description.AccessMethod.Equals(AccessDescription.IdADCAIssuers)
                && description.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
            {
                return DerIA5String.GetInstance(description.AccessLocation.Name).GetString();
            }
        }

        return null;
    }

    private static byte[] Download(string url)
    {
        using (var client = new MyWebClient())
        {
            return client.DownloadData(url);
        }
    }
}
