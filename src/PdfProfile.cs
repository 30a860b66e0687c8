using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using lib.rssp.util;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.X509;

namespace lib.rssp.exsig;

/// <summary>
/// Signs PDF documents (PAdES forms) with an invisible signature field named signatureId.
/// </summary>
public class PdfProfile : Profile
{
    public PdfProfile(PdfForm form, Algorithm algorithm) : base(algorithm)
    {
        var attribute = FormAttribute.Load(form);
        name = attribute.ToString();
        tsa = attribute.tsa;
        revocation = attribute.revocation;
        lta = attribute.lta;
    }

    /// <summary>
    /// Prepares each PDF with space reserved for the signature, keeps it in tempDataList with the
    /// digest of its signed byte range in otherList, and adds the hash to be signed to hashList.
    /// </summary>
    public override void GenerateHash(List<byte[]> dataToBeSign)
    {
        signatureId ??= "Signature-" + Guid.NewGuid().ToString("N");
        for (var i = 0; i < dataToBeSign.Count; i++)
        {
            using var output = new MemoryStream();
            var stamper = PdfStamper.CreateSignature(OpenPdf(dataToBeSign[i], i), output, '\0', null, true);
            var appearance = stamper.SignatureAppearance;
            appearance.SetVisibleSignature(new Rectangle(0, 0, 0, 0), 1, signatureId);
            appearance.SignDate = new DateTime(timeMillis);
            var container = new Container(algorithmAttr.value, null);
            MakeSignature.SignExternalContainer(appearance, container, 8192 + ltvSize + tsaSize);
            tempDataList.Add(output.ToArray());
            otherList.Add(container.digest);
            var attributes = PdfPkcs7.GetAuthenticatedAttributeBytes(container.digest, new DateTime(timeMillis), ocsp);
            hashList.Add(Convert.ToBase64String(DigestAlgorithms.Digest(algorithmAttr.value, attributes)));
        }
    }

    /// <summary>
    /// Embeds each signature, with the timestamp and revocation data the form asks for, into its
    /// prepared PDF and returns the signed PDFs.
    /// </summary>
    public override List<byte[]> AppendSignature(List<string> signatureList)
    {
        var chain = new List<X509Certificate>();
        foreach (var certificate in certificates)
        {
            chain.Add(new X509CertificateParser().ReadCertificate(certificate));
        }

        var tsaClient = !tsa ? null
            : iTSAClient ?? (tsaData == null ? null : new TsaClientBouncyCastle(tsaData[0], tsaData[1], tsaData[2]));
        var signed = new List<byte[]>();
        for (var i = 0; i < tempDataList.Count; i++)
        {
            var pkcs7 = new PdfPkcs7(chain, algorithmAttr.value, false);
            pkcs7.SetExternalDigest(Convert.FromBase64String(signatureList[i]), null, "RSA");
            var encoded = AddCrls(pkcs7.GetEncodedPkcs7(otherList[i], new DateTime(timeMillis), tsaClient, ocsp));
            using var output = new MemoryStream();
            MakeSignature.SignDeferred(OpenPdf(tempDataList[i], i), signatureId, output, new Container(null, encoded));
            signed.Add(output.ToArray());
        }

        return signed;
    }

    private PdfReader OpenPdf(byte[] pdf, int index)
    {
        var password = passwordList != null && index < passwordList.Count ? passwordList[index] : null;
        return password == null ? new PdfReader(pdf) : new PdfReader(pdf, Utils.StringToByteArray(password));
    }

    /// <summary>
    /// PdfPkcs7 writes no CRLs into the SignedData, so they are added to its crls field here; that
    /// field is not signed, so the signature stays valid.
    /// </summary>
    private byte[] AddCrls(byte[] pkcs7)
    {
        if (crls == null || crls.Count == 0)
        {
            return pkcs7;
        }

        var content = ContentInfo.GetInstance(Asn1Object.FromByteArray(pkcs7));
        var signedData = SignedData.GetInstance(content.Content);
        var crlSet = new Asn1EncodableVector();
        foreach (var crl in crls)
        {
            crlSet.Add(Asn1Object.FromByteArray(crl));
        }

        return new ContentInfo(content.ContentType, new SignedData(signedData.DigestAlgorithms,
            signedData.EncapContentInfo, signedData.Certificates, new DerSet(crlSet), signedData.SignerInfos)).GetDerEncoded();
    }

    /// <summary>
    /// Without a signature it records the digest of the signed byte range and leaves the reserved
    /// space blank; with one it writes that signature into the space.
    /// </summary>
    private class Container : IExternalSignatureContainer
    {
        private readonly string algorithm;
        private readonly byte[] signature;
        public byte[] digest;

        public Container(string algorithm, byte[] signature)
        {
            this.algorithm = algorithm;
            this.signature = signature;
        }

        public byte[] Sign(Stream data)
        {
            if (algorithm != null)
            {
                digest = DigestAlgorithms.Digest(data, algorithm);
            }

            return signature ?? new byte[0];
        }

        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Put(PdfName.Filter, PdfName.AdobePpklite);
            signDic.Put(PdfName.Subfilter, PdfName.AdbePkcs7Detached);
        }
    }
}
