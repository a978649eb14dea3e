using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Xml.Serialization;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference
{
[GeneratedCode("System.ServiceModel", "3.0.0.0")]
[ServiceContract(Namespace = "http://xacml.ws.authz.rtss.tscc.vendor.example/rtss/AuthzService",
    ConfigurationName = "AuthzService")]
public interface AuthzService
{
    [OperationContract(Action = "http://xacml.ws.authz.rtss.tscc.vendor.example/rtss/AuthzService/XACML",
        ReplyAction = "*")]
    [XmlSerializerFormat]
    [ServiceKnownType(typeof(MissingAttributeDetailType))]
    [ServiceKnownType(typeof(SignaturePropertiesType))]
    [ServiceKnownType(typeof(ManifestType))]
    [ServiceKnownType(typeof(AgreementMethodType))]
    [ServiceKnownType(typeof(StatusResponseType))]
    [ServiceKnownType(typeof(EncryptedType))]
    [ServiceKnownType(typeof(RequestAbstractType))]
    [ServiceKnownType(typeof(ExpressionType))]
    EvaluateXACMLResponse EvaluateXACML(EvaluateXACMLRequest request);

    [OperationContract(Action = "http://xacml.ws.authz.rtss.tscc.vendor.example/rtss/AuthzService/SAML",
        ReplyAction = "*")]
    [XmlSerializerFormat]
    [ServiceKnownType(typeof(MissingAttributeDetailType))]
    [ServiceKnownType(typeof(SignaturePropertiesType))]
    [ServiceKnownType(typeof(ManifestType))]
    [ServiceKnownType(typeof(AgreementMethodType))]
    [ServiceKnownType(typeof(StatusResponseType))]
    [ServiceKnownType(typeof(EncryptedType))]
    [ServiceKnownType(typeof(RequestAbstractType))]
    [ServiceKnownType(typeof(ExpressionType))]
    EvaluateSAMLResponse EvaluateSAML(EvaluateSAMLRequest request);

    [OperationContract(Action = "http://xacml.ws.authz.rtss.tscc.vendor.example/rtss/AuthzService/Entitlements",
        ReplyAction = "*")]
    [XmlSerializerFormat]
    [ServiceKnownType(typeof(MissingAttributeDetailType))]
    [ServiceKnownType(typeof(SignaturePropertiesType))]
    [ServiceKnownType(typeof(ManifestType))]
    [ServiceKnownType(typeof(AgreementMethodType))]
    [ServiceKnownType(typeof(StatusResponseType))]
    [ServiceKnownType(typeof(EncryptedType))]
    [ServiceKnownType(typeof(RequestAbstractType))]
    [ServiceKnownType(typeof(ExpressionType))]
    EvaluateEntitlementsResponse EvaluateEntitlements(EvaluateEntitlementsRequest request);
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:protocol")]
public enum AuthnContextComparisonType
{
    exact,
    minimum,
    maximum,
    better,
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "urn:oasis:names:tc:xacml:2.0:context:schema:os")]
public enum DecisionType
{
    Permit,
    Deny,
    Indeterminate,
    NotApplicable,
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(TypeName = "DecisionType", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
public enum DecisionType1
{
    Permit,
    Deny,
    Indeterminate,
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "urn:oasis:names:tc:xacml:2.0:policy:schema:os")]
public enum EffectType
{
    Permit,
    Deny,
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "urn:oasis:names:tc:xacml:2.0:policy:schema:os", IncludeInSchema = false)]
public enum ItemChoiceType
{
    ActionAttributeDesignator,
    Apply,
    AttributeSelector,
    AttributeValue,
    EnvironmentAttributeDesignator,
    Function,
    ResourceAttributeDesignator,
    SubjectAttributeDesignator,
    VariableReference,
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "urn:oasis:names:tc:xacml:2.0:policy:schema:os", IncludeInSchema = false)]
public enum ItemChoiceType1
{
    ActionAttributeDesignator,
    Apply,
    AttributeSelector,
    AttributeValue,
    EnvironmentAttributeDesignator,
    Function,
    ResourceAttributeDesignator,
    SubjectAttributeDesignator,
    VariableReference,
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "urn:oasis:names:tc:xacml:2.0:policy:schema:os", IncludeInSchema = false)]
public enum ItemsChoiceType
{
    ActionAttributeDesignator,
    Apply,
    AttributeSelector,
    AttributeValue,
    EnvironmentAttributeDesignator,
    Function,
    ResourceAttributeDesignator,
    SubjectAttributeDesignator,
    VariableReference,
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "urn:oasis:names:tc:xacml:2.0:policy:schema:os", IncludeInSchema = false)]
public enum ItemsChoiceType10
{
    CombinerParameters,
    Policy,
    PolicyCombinerParameters,
    PolicyIdReference,
    PolicySet,
    PolicySetCombinerParameters,
    PolicySetIdReference,
}

[Serializable]
[GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#", IncludeInSchema = false)]
public enum ItemsChoiceType3
{
    [XmlEnum("##any:")]
    Item,
    KeyName,
    KeyValue,
    MgmtData,
    PGPData,
    RetrievalMethod,
    SPKIData,
    X509Data,
}
}
