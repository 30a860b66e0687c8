// Signs the PDF files named after the form (B, T or LT) and writes NAME.signed.pdf beside each. The
// certificates, timestamps and signing key come from the local stand-in in stubs/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using lib.rssp.exsig;
using lib.rssp.sign;
using lib.rssp.stubs;

using var ca = new LocalCa(LocalCa.FreePort());
var profile = new PdfProfile(Enum.Parse<PdfForm>(args[0]), Algorithm.SHA256);
profile.SetTsaHttpData(ca.Url + "tsa");
var files = args.Skip(1).ToList();
var signed = profile.Sign(new RemoteSigning(ca), files.Select(File.ReadAllBytes).ToList());
for (var i = 0; i < files.Count; i++)
{
    var path = Path.ChangeExtension(files[i], ".signed.pdf");
    File.WriteAllBytes(path, signed[i]);
    Console.WriteLine($"{profile.name}: wrote {path}");
}

/// <summary>The signing service, here the stand-in's key.</summary>
internal class RemoteSigning(LocalCa ca) : SigningMethodSync
{
    public List<string> GetCert() => new List<string> { Convert.ToBase64String(ca.Signer.GetEncoded()) };

    public List<string> Sign(List<string> hashList) => ca.SignHashes(hashList, AlgorithmAttr.Load(Algorithm.SHA256).oid);
}
