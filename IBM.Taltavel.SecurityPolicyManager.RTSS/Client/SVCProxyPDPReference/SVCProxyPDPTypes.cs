namespace IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference
{
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class EvaluateXACMLRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.RequestType Request;
        
        public EvaluateXACMLRequest() {
        }
        
        public EvaluateXACMLRequest(IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.RequestType Request) {
            this.Request = Request;
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    public class RequestType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.SubjectType[] SubjectField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.ResourceType[] ResourceField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] ActionField;
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] EnvironmentField;
        
        [System.Xml.Serialization.XmlElementAttribute("Subject", Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.SubjectType[] Subject {
            get {
                return this.SubjectField;
            }
            set {
                this.SubjectField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Resource", Order=1)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.ResourceType[] Resource {
            get {
                return this.ResourceField;
            }
            set {
                this.ResourceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=2)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Attribute", IsNullable=false)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] Action {
            get {
                return this.ActionField;
            }
            set {
                this.ActionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Attribute", IsNullable=false)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] Environment {
            get {
                return this.EnvironmentField;
            }
            set {
                this.EnvironmentField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    public class SubjectType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] AttributeField;
        private string SubjectCategoryField;
        
        [System.Xml.Serialization.XmlElementAttribute("Attribute", Order=0)]
        public IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.AttributeType[] Attribute {
            get {
                return this.AttributeField;
            }
            set {
                this.AttributeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string SubjectCategory {
            get {
                return this.SubjectCategoryField;
            }
            set {
                this.SubjectCategoryField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    public class AttributeType {
        private System.Xml.XmlElement[] AttributeValueField;
        private string AttributeIdField;
        private string DataTypeField;
        private string IssuerField;
        
        [System.Xml.Serialization.XmlAnyElementAttribute("AttributeValue", Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=0)]
        public System.Xml.XmlElement[] AttributeValue {
            get {
                return this.AttributeValueField;
            }
            set {
                this.AttributeValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string AttributeId {
            get {
                return this.AttributeIdField;
            }
            set {
                this.AttributeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string DataType {
            get {
                return this.DataTypeField;
            }
            set {
                this.DataTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Issuer {
            get {
                return this.IssuerField;
            }
            set {
                this.IssuerField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    public class ResultType {
        private IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.DecisionType DecisionField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference.SubjectAttributeDesignatorType))]
    public class AttributeDesignatorType {
        private string AttributeIdField;
        private string DataTypeField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string AttributeId {
            get {
                return this.AttributeIdField;
            }
            set {
                this.AttributeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string DataType {
            get {
                return this.DataTypeField;
            }
            set {
                this.DataTypeField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os")]
    public class SubjectAttributeDesignatorType : AttributeDesignatorType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os")]
    public class ObligationType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:xacml:2.0:saml:protocol:schema:os")]
    public class XACMLAuthzDecisionQueryType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ResponseType", Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class ResponseType1 {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    public class MissingAttributeDetailType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class SignaturePropertiesType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2000/09/xmldsig#")]
    public class ManifestType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/04/xmlenc#")]
    public class AgreementMethodType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class StatusResponseType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/04/xmlenc#")]
    public class EncryptedType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol")]
    public class RequestAbstractType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:policy:schema:os")]
    public class ExpressionType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class AssertionType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class EncryptedElementType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class BaseIDAbstractType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class NameIDType {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:assertion")]
    public class SubjectConfirmationType {
    }
}
