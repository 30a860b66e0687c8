namespace lib.rssp.exsig;

// Signature forms per document type: B is the basic signature, T adds a timestamp and LT adds the
// revocation data needed to validate it later.

public enum PdfForm
{
    [Form("PAdES", "B", false, false, false)] B,
    [Form("PAdES", "T", true, false, false)] T,
    [Form("PAdES", "LT", true, true, false)] LT
}

public enum XmlForm
{
    [Form("XAdES", "B", false, false, false)] B,
    [Form("XAdES", "T", true, false, false)] T,
    [Form("XAdES", "LT", true, true, false)] LT
}

public enum CAdESForm
{
    [Form("CAdES", "B", false, false, false)] B,
    [Form("CAdES", "T", true, false, false)] T,
    [Form("CAdES", "LT", true, true, false)] LT
}

public enum OfficeForm
{
    [Form("OOXML", "B", false, false, false)] B,
    [Form("OOXML", "T", true, false, false)] T,
    [Form("OOXML", "LT", true, true, false)] LT
}
