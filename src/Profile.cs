/*
 * Holds the settings and intermediate data of one signing job and runs it through two flows, which
 * subclasses complete with GenerateHash and AppendSignature. In the direct flow, Sign checks its
 * inputs, loads certificates with InitCerts, hashes the data, has the signing method sign hashList
 * and passes the base64 signatures to AppendSignature. In the deferred flow, CreateTemporalFile
 * does the same loading and hashing and then serializes the whole profile to JSON bytes. Later the
 * static Sign<T> rebuilds the profile from those bytes and appends the signatures that Pack
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using iTextSharp.text.pdf;
using lib.rssp.sign;
using lib.rssp.util;
using Org.BouncyCastle.X509;

namespace lib.rssp.exsig;

public abstract class Profile
{
    [JsonProperty] public long timeMillis = DateTime.Now.Ticks;
    [JsonProperty] public string name;
    [JsonProperty] public string description;

    [JsonProperty] public bool tsa;

    [JsonProperty] public bool revocation;

    [JsonProperty] public bool lta;

    [JsonProperty] public List<string> hashList = new List<string>();
    /// <summary>
    /// InitCerts adds each collected CRL's encoded length to ltvSize and sets tsaSize to 8192 when
    /// a timestamp source exists.
    /// </summary>
    [JsonProperty] public int ltvSize;
    [JsonProperty] public int tsaSize;
    [JsonProperty] public List<byte[]> certificates;
    [JsonProperty] public string timeFormat = "yyyy-MM-dd HH:mm:ss";

    [JsonProperty] public List<string> passwordList;

    /// <summary>
    /// SetTsaHttpData fills this with URL, username and password. The one-argument overload leaves
    /// the last two null.
    /// </summary>
    [JsonProperty] public string[] tsaData;

    [JsonProperty] public string signatureId;

    [JsonProperty] public List<byte[]> crls;
    [JsonProperty] public byte[] ocsp;

    [JsonProperty] public List<byte[]> tempDataList = new List<byte[]>();

    /// <summary>
    /// Copied from the Algorithm's attribute in the constructor. The enum value itself is not
    /// stored.
    /// </summary>
    [JsonProperty] public AlgorithmAttr algorithmAttr;
    [JsonProperty] public List<byte[]> otherList = new List<byte[]>();

    [JsonProperty] public bool addRootCertificate;

    // The client's type is saved with it, so Sign<T> can restore the interface-typed field.
    [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)] public ITsaClient iTSAClient;

    protected Profile(Algorithm algorithm)
    {
        algorithmAttr = AlgorithmAttr.Load(algorithm);
    }

    public void SetSigningTime(long timeInMillis)
    {
        this.timeMillis = timeInMillis;
    }

    public void SetSigningTime(DateTime date)
    {
        this.timeMillis = date.Ticks;
    }

    public void SetTsaHttpData(string tsaURL, string tsaUsername, string tsaPassword)
    {
        this.tsaData = new[] { tsaURL, tsaUsername, tsaPassword };
    }

    public void SetTsaHttpData(string tsaURL)
    {
        this.tsaData = new[] { tsaURL, null, null };
    }

    public void AddRootCertificate(bool addRootCertificate)
    {
        this.addRootCertificate = addRootCertificate;
    }


    public List<string> getHashList()
    {
        return hashList;
    }

    public void SetTSAClient(ITsaClient tsaClient)
    {
        this.iTSAClient = tsaClient;
    }

    /// <summary>
    /// Any failure comes out wrapped as "Can't init Certificates". Failures in the chain and CRL
    /// stage are wrapped twice, with "Can't load revocation data" as the inner message. An empty
    /// list leaves certificates empty and returns before tsaSize, the chain or CRLs are touched.
    /// </summary>
    public void InitCerts(List<string> base64Certs)
    {
        try
        {
            certificates = new List<byte[]>();
            foreach (var c in base64Certs)
            {
                certificates.Add(Convert.FromBase64String(c));
            }

            if (certificates.Count == 0)
            {
                return;
            }

            var buildChain = addRootCertificate;
            if (tsa)
            {
                // If tsa is on but neither a URL nor a client is set, tsaSize keeps its earlier
                // value.
                if (tsaData != null || iTSAClient != null)
                {
                    tsaSize = 8192;
                }
            }

            if (revocation)
            {
                buildChain = true;
            }

            try
            {
                if (buildChain)
                {
                    var chain = new List<X509Certificate>();
                    // With one certificate, certificates is replaced by the encoded path from
                    // Utils.GetCertPath, so one input becomes however many certificates that path
                    // holds. With several, they are taken as the chain already, only parsed, and
                    // certificates stays as supplied.
                    if (certificates.Count == 1)
                    {
                        chain = Utils.GetCertPath(certificates[0]);
                        certificates = new List<byte[]>();
                        foreach (var cer in chain)
                        {
                            certificates.Add(cer.GetEncoded());
                        }
                    }
                    else
                    {
                        var parser = new X509CertificateParser();
                        foreach (var cer in certificates)
                        {
                            chain.Add(
                                parser.ReadCertificate(cer)
                            );
                        }
                    }

                    
                    if (revocation)
                    {
                        crls = new List<byte[]>();
                        var crlList = Utils.GetCrlFormCerts(chain);
                        foreach (var crl in crlList)
                        {
                            var crlEncoded = crl.GetEncoded();
                            // CRLs with a null encoding are skipped. For example, CRLs of 1000 and
                            // 500 bytes raise ltvSize by 1500.
                            if (crlEncoded != null)
                            {
                                ltvSize += crlEncoded.Length;
                                crls.Add(crlEncoded);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new System.Exception("Can't load revocation data", e);
            }
        }
        catch (Exception e)
        {
            throw new System.Exception("Can't init Certificates", e);
        }
    }

    public byte[] CreateTemporalFile(SigningMethodAsync signingMethod, List<byte[]> dataToBeSign)
    {
        if (signingMethod == null)
        {
            throw new System.Exception("Signing Method can't be null");
        }

        if (dataToBeSign == null)
        {
            throw new System.Exception("Data to be sign can't be null");
        }

        // Certificates and CRLs are loaded before hashing and before the profile is serialized
        // below.
        InitCerts(signingMethod.GetCert());
        GenerateHash(dataToBeSign);
        signingMethod.GenerateTempFile(hashList);
        
        try
        {
            // These JSON bytes must be kept and passed unchanged to Sign<T>. Only IOException is
            // wrapped here.
            return Utils.StringToByteArray(JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented,
                new JsonSerializerSettings()));
        }
        catch (IOException e)
        {
            throw new System.Exception("Can't create temp file :", e);
        }
    }

    public List<byte[]> Sign(SigningMethodSync signingMethod, List<byte[]> dataToBeSign)
    {
        if (signingMethod == null)
        {
            throw new System.Exception("SigningMethod is null");
        }
        if (dataToBeSign == null)
        {
            throw new System.Exception("dataToBeSign is null");
        }
        if (dataToBeSign.Count == 0)
        {
            throw new System.Exception("dataToBeSign is empty");
        }

        var certBase64List = signingMethod.GetCert();
        if (certBase64List == null)
        {
            throw new System.Exception("certBase64List is null");
        }
        if (certBase64List.Count == 0)
        {
            throw new System.Exception("certBase64List is empty");
        }

        InitCerts(certBase64List);
        GenerateHash(dataToBeSign);

        // Sign throws if GenerateHash leaves hashList null or empty.
        if (hashList == null)
        {
            throw new System.Exception("hashList is null");
        }
        if (hashList.Count == 0)
        {
            throw new System.Exception("hashList is empty");
        }

        var signatureBase64 = signingMethod.Sign(hashList);
        if (signatureBase64 == null)
        {
            throw new System.Exception("signatureBase64 is null");
        }
        if (signatureBase64.Count == 0)
        {
            throw new System.Exception("signatureBase64 is empty");
        }
        return AppendSignature(signatureBase64);
    }
    
    public static List<byte[]> Sign<T>(SigningMethodAsync signingMethod, byte[] temp) where T : Profile
    {
        try
        {
            // T must be the concrete subclass, since the abstract Profile cannot be created from
            // the JSON. The hashes, certificates and CRLs come from the snapshot and are not
            // recomputed.
            var profile =
                JsonConvert.DeserializeObject<T>(Utils.ByteArrayToString(temp),
                    new JsonSerializerSettings());
            var signatureBase64 = signingMethod.Pack(); 
            if (signatureBase64 == null)
            {
                throw new System.Exception("signatureBase64 is null");
            }
            if (signatureBase64.Count == 0)
            {
                throw new System.Exception("signatureBase64 is empty");
            }
            return profile.AppendSignature(signatureBase64);
        }
        catch (Exception ex)
        {
            // Every failure in this method, including the null and empty checks and JSON errors,
            // is rethrown under this one message.
            throw new System.Exception("Can't append signautre :", ex);
        }
    }

    public abstract List<byte[]> AppendSignature(List<string> signatureList);
    public abstract void GenerateHash(List<byte[]> dataToBeSign);
}
