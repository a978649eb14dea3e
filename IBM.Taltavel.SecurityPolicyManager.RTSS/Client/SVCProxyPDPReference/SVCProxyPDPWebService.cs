namespace IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference
{
    using System;
    
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://security.taltavel.ibm.com/schemas/entitlements")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EntitlementType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.SubjectType SubjectField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.ResourceType ResourceField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] ActionField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] EnvironmentField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.ObligationType[] ObligationsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.SubjectType Subject {
            get {
                return this.SubjectField;
            }
            set {
                this.SubjectField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=1)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.ResourceType Resource {
            get {
                return this.ResourceField;
            }
            set {
                this.ResourceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=2)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Attribute", IsNullable=false)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] Action {
            get {
                return this.ActionField;
            }
            set {
                this.ActionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Attribute", IsNullable=false)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] Environment {
            get {
                return this.EnvironmentField;
            }
            set {
                this.EnvironmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os", Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Obligation", IsNullable=false)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.ObligationType[] Obligations {
            get {
                return this.ObligationsField;
            }
            set {
                this.ObligationsField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    public class ResourceType {
        private System.Xml.XmlElement ResourceContentField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] AttributeField;
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Name="ResourceContent", Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=0)]
        public System.Xml.XmlElement ResourceContent {
            get {
                return this.ResourceContentField;
            }
            set {
                this.ResourceContentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Attribute", Order=1)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] Attribute {
            get {
                return this.AttributeField;
            }
            set {
                this.AttributeField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://security.taltavel.ibm.com/schemas/entitlements")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EntitlementResponseType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.StatusType StatusField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.EntitlementType[] EntitlementField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.StatusType Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Entitlement", Order=1)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.EntitlementType[] Entitlement {
            get {
                return this.EntitlementField;
            }
            set {
                this.EntitlementField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    public class StatusType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.StatusCodeType StatusCodeField;
        private string StatusMessageField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.StatusDetailType StatusDetailField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.StatusCodeType StatusCode {
            get {
                return this.StatusCodeField;
            }
            set {
                this.StatusCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string StatusMessage {
            get {
                return this.StatusMessageField;
            }
            set {
                this.StatusMessageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.StatusDetailType StatusDetail {
            get {
                return this.StatusDetailField;
            }
            set {
                this.StatusDetailField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class StatusCodeType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.StatusCodeType StatusCodeField;
        private string ValueField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.StatusCodeType StatusCode {
            get {
                return this.StatusCodeField;
            }
            set {
                this.StatusCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class StatusDetailType {
        private System.Xml.XmlElement[] AnyField;
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=0)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.AnyField;
            }
            set {
                this.AnyField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://security.taltavel.ibm.com/schemas/entitlements")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AttributeDesignatorsType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.SubjectAttributeDesignatorType[] SubjectAttributeDesignatorField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeDesignatorType[] ResourceAttributeDesignatorField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeDesignatorType[] ActionAttributeDesignatorField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeDesignatorType[] EnvironmentAttributeDesignatorField;
        
        [System.Xml.Serialization.XmlElementAttribute("SubjectAttributeDesignator", Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os", Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.SubjectAttributeDesignatorType[] SubjectAttributeDesignator {
            get {
                return this.SubjectAttributeDesignatorField;
            }
            set {
                this.SubjectAttributeDesignatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ResourceAttributeDesignator", Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os", Order=1)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeDesignatorType[] ResourceAttributeDesignator {
            get {
                return this.ResourceAttributeDesignatorField;
            }
            set {
                this.ResourceAttributeDesignatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ActionAttributeDesignator", Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os", Order=2)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeDesignatorType[] ActionAttributeDesignator {
            get {
                return this.ActionAttributeDesignatorField;
            }
            set {
                this.ActionAttributeDesignatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EnvironmentAttributeDesignator", Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os", Order=3)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeDesignatorType[] EnvironmentAttributeDesignator {
            get {
                return this.EnvironmentAttributeDesignatorField;
            }
            set {
                this.EnvironmentAttributeDesignatorField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://security.taltavel.ibm.com/schemas/entitlements")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EntitlementRequestType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.RequestType RequestField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeDesignatorsType AttributeDesignatorsField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.DecisionType DecisionField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.RequestType Request {
            get {
                return this.RequestField;
            }
            set {
                this.RequestField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeDesignatorsType AttributeDesignators {
            get {
                return this.AttributeDesignatorsField;
            }
            set {
                this.AttributeDesignatorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=2)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.DecisionType Decision {
            get {
                return this.DecisionField;
            }
            set {
                this.DecisionField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class TerminateType {
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class IDPEntryType {
        private string ProviderIDField;
        private string NameField;
        private string LocField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string ProviderID {
            get {
                return this.ProviderIDField;
            }
            set {
                this.ProviderIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string Loc {
            get {
                return this.LocField;
            }
            set {
                this.LocField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IDPListType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.IDPEntryType[] IDPEntryField;
        private string GetCompleteField;
        
        [System.Xml.Serialization.XmlElementAttribute("IDPEntry", Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.IDPEntryType[] IDPEntry {
            get {
                return this.IDPEntryField;
            }
            set {
                this.IDPEntryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI", Order=1)]
        public string GetComplete {
            get {
                return this.GetCompleteField;
            }
            set {
                this.GetCompleteField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ScopingType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.IDPListType IDPListField;
        private string[] RequesterIDField;
        private string ProxyCountField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.IDPListType IDPList {
            get {
                return this.IDPListField;
            }
            set {
                this.IDPListField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RequesterID", DataType="anyURI", Order=1)]
        public string[] RequesterID {
            get {
                return this.RequesterIDField;
            }
            set {
                this.RequesterIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
        public string ProxyCount {
            get {
                return this.ProxyCountField;
            }
            set {
                this.ProxyCountField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class NameIDPolicyType {
        private string FormatField;
        private string SPNameQualifierField;
        private bool AllowCreateField;
        private bool AllowCreateFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string Format {
            get {
                return this.FormatField;
            }
            set {
                this.FormatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SPNameQualifier {
            get {
                return this.SPNameQualifierField;
            }
            set {
                this.SPNameQualifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowCreate {
            get {
                return this.AllowCreateField;
            }
            set {
                this.AllowCreateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowCreateSpecified {
            get {
                return this.AllowCreateFieldSpecified;
            }
            set {
                this.AllowCreateFieldSpecified = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="AttributeType", Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class AttributeType1 {
        private object[] AttributeValueField;
        private string NameField;
        private string NameFormatField;
        private string FriendlyNameField;
        private System.Xml.XmlAttribute[] AnyAttrField;
        
        [System.Xml.Serialization.XmlElementAttribute("AttributeValue", IsNullable=true, Order=0)]
        public object[] AttributeValue {
            get {
                return this.AttributeValueField;
            }
            set {
                this.AttributeValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string NameFormat {
            get {
                return this.NameFormatField;
            }
            set {
                this.NameFormatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FriendlyName {
            get {
                return this.FriendlyNameField;
            }
            set {
                this.FriendlyNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.AnyAttrField;
            }
            set {
                this.AnyAttrField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class EvidenceType {
        private object[] ItemsField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.ItemsChoiceType8[] ItemsElementNameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Assertion", typeof(IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AssertionType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("AssertionIDRef", typeof(string), DataType="NCName", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("AssertionURIRef", typeof(string), DataType="anyURI", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("EncryptedAssertion", typeof(IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.EncryptedElementType), Order=0)]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items {
            get {
                return this.ItemsField;
            }
            set {
                this.ItemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName", Order=1)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.ItemsChoiceType8[] ItemsElementName {
            get {
                return this.ItemsElementNameField;
            }
            set {
                this.ItemsElementNameField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SubjectType", Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SubjectType2 {
        private object[] ItemsField;
        
        [System.Xml.Serialization.XmlElementAttribute("BaseID", typeof(IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.BaseIDAbstractType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("EncryptedID", typeof(IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.EncryptedElementType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("NameID", typeof(IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.NameIDType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("SubjectConfirmation", typeof(IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.SubjectConfirmationType), Order=0)]
        public object[] Items {
            get {
                return this.ItemsField;
            }
            set {
                this.ItemsField = value;
            }
        }
    }
}
