using System.Collections.Generic;

namespace lib.rssp.sign;

/// <summary>
/// A remote signing service that signs later; implemented by the caller.
/// </summary>
public interface SigningMethodAsync
{
    /// <summary>Base64 certificates, the signer's first.</summary>
    List<string> GetCert();

    /// <summary>Hands the base64 hashes to the service to be signed.</summary>
    void GenerateTempFile(List<string> hashList);

    /// <summary>Collects the base64 signatures of the hashes handed in, in the same order.</summary>
    List<string> Pack();
}
