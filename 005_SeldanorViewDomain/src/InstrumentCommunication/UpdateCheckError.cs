using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seldanor.View.Domain.InstrumentCommunication
{
/// <summary>
/// The Error element of an update check: the base unit cannot take the update, Value tells why.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class UpdateCheckError {

    private string valueField;

    [XmlTextAttribute()]
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}
}
