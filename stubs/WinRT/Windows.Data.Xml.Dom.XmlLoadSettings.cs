// Stands for the Windows Runtime's Windows.Data.Xml.Dom.XmlLoadSettings (the suite's files import Windows.Data.Xml.Dom; none of its members is called).
namespace Windows.Data.Xml.Dom
{
    public sealed partial class XmlLoadSettings
    {
    }
}
