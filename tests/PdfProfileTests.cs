/*
 * Signs generated PDFs against a local CA and timestamp server and verifies the results with
 * iText. The tests cover every PDF form in one pass, owner-password PDFs, the two-phase flow in
 * which the hash is signed between CreateTemporalFile and Profile.Sign, and a caller-supplied
 * timestamp client. They also check the errors raised for null or empty input, bad temporal bytes
 * and an unreachable CA.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using lib.rssp.exsig;
using lib.rssp.sign;
using lib.rssp.stubs;
using lib.rssp.util;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Xunit;

namespace lib.rssp.tests;

public class PdfProfileTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets its own CA and timestamp
    /// server on a fresh port, closed again in Dispose.
    /// </summary>
    private readonly LocalCa ca = new LocalCa(LocalCa.FreePort());

    public void Dispose() => ca.Dispose();

    /// <summary>The caller's signing method, on the stand-in's key.</summary>
    private class RemoteSigning : SigningMethodSync, SigningMethodAsync
    {
        private readonly LocalCa ca;
        /// <summary>
        /// Holds the hashes between GenerateTempFile and Pack; Pack signs them only then, with the
        /// same key and OID as Sign, so both paths yield the same signatures.
        /// </summary>
        private List<string> pending;
        public RemoteSigning(LocalCa ca) => this.ca = ca;
        public List<string> GetCert() => new List<string> { Convert.ToBase64String(ca.Signer.GetEncoded()) };
        public List<string> Sign(List<string> hashList) => ca.SignHashes(hashList, AlgorithmAttr.Load(Algorithm.SHA256).oid);
        public void GenerateTempFile(List<string> hashList) => pending = hashList;
        public List<string> Pack() => Sign(pending);
    }

    /// <summary>A caller's own timestamp client, set with SetTSAClient.</summary>
    private class UrlTsaClient : ITsaClient
    {
        public string Url;
        public int GetTokenSizeEstimate() => 4096;
        /// <summary>
        /// A new BouncyCastle client is made for each token, with only the URL and no credentials.
        /// </summary>
        public byte[] GetTimeStampToken(PdfPkcs7 caller, byte[] imprint) => new TsaClientBouncyCastle(Url).GetTimeStampToken(caller, imprint);
    }

    private static byte[] NewPdf(string text, string ownerPassword = null)
    {
        var output = new MemoryStream();
        var document = new Document();
        var writer = PdfWriter.GetInstance(document, output);
        if (ownerPassword != null)
        {
            writer.SetEncryption(null, Utils.StringToByteArray(ownerPassword), PdfWriter.AllowPrinting, PdfWriter.STRENGTH128BITS);
        }

        document.Open();
        document.Add(new Paragraph(text));
        document.Close();
        return output.ToArray();
    }

    private static PdfPkcs7 Verified(byte[] pdf)
    {
        var fields = new PdfReader(pdf).AcroFields;
        // Only the first signature field is checked; each PDF here gets exactly one.
        var pkcs7 = fields.VerifySignature(fields.GetSignatureNames()[0]);
        Assert.True(pkcs7.Verify());
        return pkcs7;
    }

    private PdfProfile NewProfile(PdfForm form)
    {
        var profile = new PdfProfile(form, Algorithm.SHA256);
        profile.SetTsaHttpData(ca.Url + "tsa");
        return profile;
    }

    [Fact]
    public void SignB()
    {
        var signed = NewProfile(PdfForm.B).Sign(new RemoteSigning(ca), new List<byte[]> { NewPdf("one"), NewPdf("two") });
        Assert.Equal(2, signed.Count);
        // Form B asks for no timestamp, so the signature must carry none.
        Assert.All(signed, pdf => Assert.Null(Verified(pdf).TimeStampToken));
    }

    [Fact]
    public void SignT()
    {
        var signed = NewProfile(PdfForm.T).Sign(new RemoteSigning(ca), new List<byte[]> { NewPdf("one") });
        Assert.NotNull(Verified(signed[0]).TimeStampToken);
    }

    [Fact]
    public void SignLT()
    {
        var profile = NewProfile(PdfForm.LT);
        var signed = profile.Sign(new RemoteSigning(ca), new List<byte[]> { NewPdf("one") });
        // For LT the profile must have reserved revocation space and collected two certificates,
        // the signer and the root fetched through its caIssuers URL.
        Assert.True(profile.ltvSize > 0);
        Assert.Equal(2, profile.certificates.Count);
        var pkcs7 = Verified(signed[0]);
        Assert.NotNull(pkcs7.TimeStampToken);
        Assert.Equal(2, pkcs7.Certificates.Length);
        var fields = new PdfReader(signed[0]).AcroFields;
        // PdfPkcs7 exposes no CRLs, so the raw Contents bytes are parsed as CMS to find the CRL
        // that AddCrls inserted; exactly one is expected, issued by the root.
        var contents = fields.GetSignatureDictionary(fields.GetSignatureNames()[0]).GetAsString(PdfName.Contents).GetOriginalBytes();
        var cms = new CmsSignedData(ContentInfo.GetInstance(new Asn1InputStream(contents).ReadObject()));
        Assert.Equal(ca.Root.SubjectDN, cms.GetCrls().EnumerateMatches(new AllSelector()).Single().IssuerDN);
    }

    [Fact]
    public void ProtectedPdfOpensWithItsPassword()
    {
        var pdf = NewPdf("secret", "owner");
        // Opening an owner-protected PDF for changes without its password throws, so signing fails
        // until passwordList supplies the password at the same index as the PDF.
        Assert.Throws<BadPasswordException>(() => NewProfile(PdfForm.B).Sign(new RemoteSigning(ca), new List<byte[]> { pdf }));
        var profile = NewProfile(PdfForm.B);
        profile.passwordList = new List<string> { "owner" };
        Verified(profile.Sign(new RemoteSigning(ca), new List<byte[]> { pdf })[0]);
    }

    [Fact]
    public void SignInTwoPhases()
    {
        var signing = new RemoteSigning(ca);
        var temp = NewProfile(PdfForm.T).CreateTemporalFile(signing, new List<byte[]> { NewPdf("one"), NewPdf("two") });
        // No profile is passed to the second phase, so whatever it needs must come from the
        // signing method and the bytes that CreateTemporalFile returned.
        var signed = Profile.Sign<PdfProfile>(signing, temp);
        Assert.Equal(2, signed.Count);
        Assert.All(signed, pdf => Assert.NotNull(Verified(pdf).TimeStampToken));
        var profile = new PdfProfile(PdfForm.T, Algorithm.SHA256);
        // No TSA URL is set on this profile; the timestamp must come only from the caller's
        // client.
        profile.SetTSAClient(new UrlTsaClient { Url = ca.Url + "tsa" });
        temp = profile.CreateTemporalFile(signing, new List<byte[]> { NewPdf("three") });
        Assert.NotNull(Verified(Profile.Sign<PdfProfile>(signing, temp)[0]).TimeStampToken);
    }

    [Fact]
    public void NullOrEmptyInputThrows()
    {
        var profile = NewProfile(PdfForm.B);
        // The exception messages are matched word for word, so any change to their text in Profile
        // breaks these assertions.
        Assert.Equal("SigningMethod is null", Assert.Throws<Exception>(() => profile.Sign(null, new List<byte[]>())).Message);
        Assert.Equal("dataToBeSign is empty",
            Assert.Throws<Exception>(() => profile.Sign(new RemoteSigning(ca), new List<byte[]>())).Message);
        Assert.Equal("Data to be sign can't be null",
            Assert.Throws<Exception>(() => profile.CreateTemporalFile(new RemoteSigning(ca), null)).Message);
        Assert.Equal("Can't append signautre :",
            Assert.Throws<Exception>(() => Profile.Sign<PdfProfile>(new RemoteSigning(ca), Utils.StringToByteArray("{"))).Message);
    }

    [Fact]
    public void UnreachableRevocationDataThrows()
    {
        var signing = new RemoteSigning(ca);
        // Closing the listener makes the root certificate and CRL downloads fail, while the
        // signing key stays usable in memory, so the LT failure can only come from gathering
        // certificates.
        ca.Dispose();
        var error = Assert.Throws<Exception>(() => NewProfile(PdfForm.LT).Sign(signing, new List<byte[]> { NewPdf("one") }));
        Assert.Equal("Can't init Certificates", error.Message);
    }
}
