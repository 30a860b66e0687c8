/*
 * Tags members of the XmlForm, CAdESForm, PdfForm and OfficeForm enums with a prefix, a name and
 * three flags: tsa, revocation and lta. Each Load overload finds the member's field by name
 * through reflection and returns its FormAttribute, or null when the member has none.
 */
using System;

namespace lib.rssp.exsig;

public class FormAttribute : Attribute
{
    public string preifx;
    public string name;
    public bool tsa;
    public bool revocation;
    public bool lta;

    /// <summary>
    /// Leaves both strings null and every flag false.
    /// </summary>
    public FormAttribute()
    {
    }

    public FormAttribute(string preifx, string name, bool tsa, bool revocation, bool lta)
    {
        this.preifx = preifx;
        this.name = name;
        this.tsa = tsa;
        this.revocation = revocation;
        this.lta = lta;
    }

    public override string ToString()
    {
        // Joins the two strings with a hyphen, so preifx "A" and name "B" give "A-B".
        return preifx + "-" + name;
    }

    public static FormAttribute Load(XmlForm form)
    {
        var memInfo = typeof(XmlForm).GetField(Enum.GetName(typeof(XmlForm), form));
        return (FormAttribute)Attribute.GetCustomAttribute(memInfo, typeof(FormAttribute));
    }

    public static FormAttribute Load(CAdESForm form)
    {
        var memInfo = typeof(CAdESForm).GetField(Enum.GetName(typeof(CAdESForm), form));
        return (FormAttribute)Attribute.GetCustomAttribute(memInfo, typeof(FormAttribute));
    }

    public static FormAttribute Load(PdfForm form)
    {
        var memInfo = typeof(PdfForm).GetField(Enum.GetName(typeof(PdfForm), form));
        return (FormAttribute)Attribute.GetCustomAttribute(memInfo, typeof(FormAttribute));
    }

    public static FormAttribute Load(OfficeForm form)
    {
        var memInfo = typeof(OfficeForm).GetField(Enum.GetName(typeof(OfficeForm), form));
        return (FormAttribute)Attribute.GetCustomAttribute(memInfo, typeof(FormAttribute));
    }
}
