/*
 * Checks the attribute loaders, the serializer, the match-everything selector and the network
 * helpers in Utils. The last two tests start a local CA so that certificates are issued and
 * downloaded for real.
 */
using System.Collections.Generic;
using System.Linq;
using lib.rssp.exsig;
using lib.rssp.stubs;
using lib.rssp.util;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Xunit;

namespace lib.rssp.tests;

public class LibraryTests
{
    [Fact]
    public void AlgorithmAttrCarriesAllIdentifiers()
    {
        var attr = AlgorithmAttr.Load(Algorithm.SHA256);
        Assert.Equal(new[] { "SHA-256", "sha-256", "2.16.840.1.101.3.4.2.1", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
                "http://www.w3.org/2001/04/xmlenc#sha256", "SHA256withRSA" },
            new[] { attr.value, attr.mimeType, attr.oid, attr.xmlSignatureMethod, attr.xmlDigestMethod, attr.bcSigner });
    }

    [Fact]
    public void FormAttributeLoadsTheForm()
    {
        var form = FormAttribute.Load(PdfForm.LT);
        Assert.Equal("PAdES-LT", form.ToString());
        // These flags mirror the Form attribute on PdfForm.LT, which sets timestamp and revocation
        // but not lta.
        Assert.True(form.tsa && form.revocation && !form.lta);
        Assert.Equal("PAdES-T", FormAttribute.Load(PdfForm.T).ToString());
    }

    [Fact]
    public void SerializerRoundTrips()
    {
        var xml = Serializer.Serialize(new FormAttribute("XAdES", "T", true, false, false));
        var form = Serializer.Deserialize<FormAttribute>(xml);
        Assert.Equal("XAdES-T", form.ToString());
        Assert.True(form.tsa);
    }

    [Fact]
    public void AllSelectorMatchesEveryEntry()
    {
        using var ca = new LocalCa(LocalCa.FreePort());
        var store = CollectionUtilities.CreateStore(new List<X509Certificate> { ca.Root, ca.Signer });
        // A selector that matches every entry must return both stored certificates.
        Assert.Equal(2, store.EnumerateMatches(new AllSelector()).Count());
    }

    [Fact]
    public void UtilsFetchesIssuerAndCrl()
    {
        using var ca = new LocalCa(LocalCa.FreePort());
        var chain = Utils.GetCertPath(ca.Signer.GetEncoded());
        // The chain runs from the leaf upward: signer first, then the root downloaded from the CA.
        Assert.Equal(new[] { ca.Signer, ca.Root }, chain);
        var crls = Utils.GetCrlFormCerts(chain);
        // Only the signer names a CRL distribution point, so a single CRL comes back, issued by
        // the root.
        Assert.Equal(ca.Root.SubjectDN, Assert.Single(crls).IssuerDN);
    }
}
