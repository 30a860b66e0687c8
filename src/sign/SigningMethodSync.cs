using System.Collections.Generic;

namespace lib.rssp.sign;

/// <summary>
/// A remote signing service that signs at once; implemented by the caller.
/// </summary>
public interface SigningMethodSync
{
    /// <summary>Base64 certificates, the signer's first.</summary>
    List<string> GetCert();

    /// <summary>Signs each base64 hash and returns the base64 signatures in the same order.</summary>
    List<string> Sign(List<string> hashList);
}
