/*
 * Attaches metadata for each algorithm to members of the Algorithm enum and reads it back through
 * reflection. The metadata is an identifier, a MIME type, an OID, the XML signature and digest
 * methods, and a signer name. AlgorithmAttr holds the same six fields as a plain object copied
 * from that attribute.
 */
using System;

namespace lib.rssp.exsig;

public class AlgorithmAttribute : Attribute
{
    public string oid;

    public string value;
    public string mimeType;
    
    public string xmlSignatureMethod;

    public string xmlDigestMethod;

    public string bcSigner;
    public AlgorithmAttribute(string value, string mimeType, string oid, string xmlSignatureMethod,
        string xmlDigestMethod, string bcSigner)
    {
        this.value = value;
        this.mimeType = mimeType;
        this.oid = oid;
        this.xmlSignatureMethod = xmlSignatureMethod;
        this.xmlDigestMethod = xmlDigestMethod;
        this.bcSigner = bcSigner;
    }

    public static AlgorithmAttribute Load(Algorithm algorithm)
    {
        // Enum.GetName turns the value into its member name, and GetField finds that enum field. A
        // value that is not a named member gives a null name, so GetField throws
        // ArgumentNullException.
        var memInfo = typeof(Algorithm).GetField(Enum.GetName(typeof(Algorithm), algorithm));
        return (AlgorithmAttribute)Attribute.GetCustomAttribute(memInfo, typeof(AlgorithmAttribute));
    }
}

public class AlgorithmAttr : Attribute
{
    public string oid;

    public string value;
    public string mimeType;
    
    public string xmlSignatureMethod;

    public string xmlDigestMethod;

    public string bcSigner;
    public AlgorithmAttr(string value, string mimeType, string oid, string xmlSignatureMethod,
        string xmlDigestMethod, string bcSigner)
    {
        this.value = value;
        this.mimeType = mimeType;
        this.oid = oid;
        this.xmlSignatureMethod = xmlSignatureMethod;
        this.xmlDigestMethod = xmlDigestMethod;
        this.bcSigner = bcSigner;
    }

    public static AlgorithmAttr Load(Algorithm algorithm)
    {
        // If the member has no AlgorithmAttribute, the Load above returns null and this
        // dereference throws NullReferenceException.
        var attribute = AlgorithmAttribute.Load(algorithm);
        return new AlgorithmAttr(attribute.value, attribute.mimeType, attribute.oid, attribute.xmlSignatureMethod,
            attribute.xmlDigestMethod, attribute.bcSigner);
    }
}
