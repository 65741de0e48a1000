[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class ModifyConsentRecurringRequestType {
    
    private int consentIdField;
    
    private int expMonthField;
    
    private int expYearField;
    
    private string emailField;
    
    private string notesField;
    
    private string zipCodeField;
    
    public int ConsentId {
        get {
            return this.consentIdField;
        }
        set {
            this.consentIdField = value;
        }
    }
    
    public int ExpMonth {
        get {
            return this.expMonthField;
        }
        set {
            this.expMonthField = value;
        }
    }
    
    public int ExpYear {
        get {
            return this.expYearField;
        }
        set {
            this.expYearField = value;
        }
    }
    
    public string Email {
        get {
            return this.emailField;
        }
        set {
            this.emailField = value;
        }
    }
    
    public string Notes {
        get {
            return this.notesField;
        }
        set {
            this.notesField = value;
        }
    }
    
    public string ZipCode {
        get {
            return this.zipCodeField;
        }
        set {
            this.zipCodeField = value;
        }
    }
}
