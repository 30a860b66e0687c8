namespace lib.rssp.exsig;

/// <summary>
/// Digest algorithms a profile can sign with; each member's AlgorithmAttribute holds its name, MIME
/// micalg, digest OID, XML DSig signature and digest methods and BouncyCastle signer name.
/// </summary>
public enum Algorithm
{
    [Algorithm("SHA-1", "sha-1", "1.3.14.3.2.26", "http://www.w3.org/2000/09/xmldsig#rsa-sha1",
        "http://www.w3.org/2000/09/xmldsig#sha1", "SHA1withRSA")]
    SHA1,

    [Algorithm("SHA-256", "sha-256", "2.16.840.1.101.3.4.2.1", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
        "http://www.w3.org/2001/04/xmlenc#sha256", "SHA256withRSA")]
    SHA256,

    [Algorithm("SHA-384", "sha-384", "2.16.840.1.101.3.4.2.2", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384",
        "http://www.w3.org/2001/04/xmldsig-more#sha384", "SHA384withRSA")]
    SHA384,

    [Algorithm("SHA-512", "sha-512", "2.16.840.1.101.3.4.2.3", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512",
        "http://www.w3.org/2001/04/xmlenc#sha512", "SHA512withRSA")]
    SHA512
}
