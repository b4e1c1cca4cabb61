/// <summary>
/// Holds a fixed set of GUID-formatted text values as compile-time string constants, guid00 through
/// guid30, for use elsewhere in the assembly. There is no logic or mutable state: callers read the
/// values through the type name, and the empty constructor exists only so the class can be
/// instantiated.
/// </summary>
internal class guids
{
    /// <summary>
    /// As const fields, these values are copied into each using site at compile time, so changing
    /// one only takes effect in code that is rebuilt. They are hyphenated 8-4-4-4-12 hex text
    /// without braces, which Guid.Parse accepts.
    /// </summary>
    internal const string guid00 = "9931EB0A-697A-432C-8B91-C0779128B94D";
    internal const string guid01 = "5B50600E-DBC3-4481-BDF1-1868C67B12D8";
    internal const string guid02 = "6F37B194-2CFB-4829-B8E3-FBF45A2FF08B";
    internal const string guid03 = "307275F9-975D-491C-A5FB-64E3F1A8AA67";
    internal const string guid04 = "411F2D95-3EED-488A-87CD-0C9CAFD64F6F";
    internal const string guid05 = "DA287113-B826-472C-8A93-DBABCE600FB5";
    internal const string guid06 = "3E21C9D1-CDBB-4C1D-A926-F9783608C5CB";
    internal const string guid07 = "0977ADA1-D8A6-4DD3-AB43-06AD14F6FED9";
    internal const string guid08 = "EA8A91AC-0C8E-474B-A2F1-CC6FFCF4B8F0";
    internal const string guid09 = "01F3A8F9-CAAA-45FA-BAE6-8F731E7BDDE3";
    internal const string guid10 = "BCE33850-2628-47ED-BC9E-9D280635657C";
    internal const string guid11 = "CFDFA012-BFE9-4B62-9F3A-2B293362C455";
    internal const string guid12 = "D76F25A5-7E33-409E-BA1E-7C1EFB080FC7";
    internal const string guid13 = "85A9612E-28E1-4B99-A482-22CC613593A0";
    internal const string guid14 = "7E0587D3-2307-4065-825B-D6FA7C7A5268";
    internal const string guid15 = "B13FC5EA-9883-4D4C-A7A5-C21CD583D9BE";
    internal const string guid16 = "8129FBE3-59C5-4A05-94AC-A71ED2E8027E";
    internal const string guid17 = "58E9F721-F22E-40DE-8AD0-87E423738834";
    internal const string guid18 = "69694947-DF46-42B5-B10A-DC46DFF53867";
    internal const string guid19 = "1454D0B7-0084-495A-B406-1DC0A3D8C188";
    internal const string guid20 = "CB052FF7-14BC-4C3A-AA74-E027854009A9";
    internal const string guid21 = "C58C5CF6-9EC1-4192-82C3-273C30B3E187";
    internal const string guid22 = "D98907D5-C165-48E4-92FA-C9AE065D5D47";
    internal const string guid23 = "C84D70AB-378B-4A11-9D2C-1040E1455D17";
    internal const string guid24 = "6B5503C1-5AC0-4CF6-9440-B86324E04101";
    internal const string guid25 = "80757AA6-7988-4B1A-A344-31415F0DC09F";
    internal const string guid26 = "69DDC6EC-3467-4F70-B103-E26B969BC807";
    internal const string guid27 = "75294C25-726B-4966-AC2D-E50DA42E106F";
    internal const string guid28 = "1DCF866C-26D1-429B-8437-7F46B491DBFD";
    internal const string guid29 = "83F73437-13FB-4F6B-82A0-A97BF8B947DB";
    internal const string guid30 = "B11B22A5-FFC8-4916-8D04-B2869475167E";
    /// <summary>
    /// Only calls the object constructor, and instances carry no data because every field is const.
    /// </summary>
    public guids() : base()
    {
    }
}
