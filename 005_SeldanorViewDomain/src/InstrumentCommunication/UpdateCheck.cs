using Seldanor.View.Domain.Properties;
using Seldanor.View.Domain.Utilities;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seldanor.View.Domain.InstrumentCommunication
{
[GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
[XmlRootAttribute(Namespace="", IsNullable=false)]
public class UpdateCheck : XsdBase {

    private object itemField;

    private static readonly string[] schemas = new string[] { Resources.UpdateCheck};

    private static readonly XmlSerializer serializer = new XmlSerializer(typeof(UpdateCheck));

    protected override string[] Schemas { get { return schemas; } }

    protected override XmlSerializer Serializer { get { return serializer; } }

    public static UpdateCheck Deserialize(string xmlData) { return (UpdateCheck)Deserialize(xmlData, serializer, schemas); }

    [XmlElementAttribute("Error", typeof(UpdateCheckError), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
    [XmlElementAttribute("OK", typeof(string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
    public object Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }
}
}
