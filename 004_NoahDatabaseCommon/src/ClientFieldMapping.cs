using System;
using System.Xml;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class ClientFieldMapping {
    
    private ClientFieldMappingConverters[] itemsField;
    
    [System.Xml.Serialization.XmlElementAttribute("Converters", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClientFieldMappingConverters[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class ClientFieldMappingConverters {
    
    private ClientFieldMappingConvertersConverter[] converterField;
    
    [System.Xml.Serialization.XmlElementAttribute("Converter", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClientFieldMappingConvertersConverter[] Converter {
        get {
            return this.converterField;
        }
        set {
            this.converterField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class ClientFieldMappingConvertersConverter {
    
    private ClientFieldMappingConvertersConverterField[] fieldField;
    
    private string lCIDField;
    
    private string sourceField;
    
    [System.Xml.Serialization.XmlElementAttribute("Field", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ClientFieldMappingConvertersConverterField[] Field {
        get {
            return this.fieldField;
        }
        set {
            this.fieldField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string LCID {
        get {
            return this.lCIDField;
        }
        set {
            this.lCIDField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Source {
        get {
            return this.sourceField;
        }
        set {
            this.sourceField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class ClientFieldMappingConvertersConverterField {
    
    private string sourceField;
    
    private string source2Field;
    
    private string destinationField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Source {
        get {
            return this.sourceField;
        }
        set {
            this.sourceField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Source2 {
        get {
            return this.source2Field;
        }
        set {
            this.source2Field = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Destination {
        get {
            return this.destinationField;
        }
        set {
            this.destinationField = value;
        }
    }
}
