using System;
using System.Xml.Serialization;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference
{
[Serializable]
[XmlType(Namespace = "urn:oasis:xacml:2.0:saml:protocol:schema:os", IncludeInSchema = false)]
[System.CodeDom.Compiler.GeneratedCode("svcutil", "3.0.4506.2152")]
public enum ItemsChoiceType4
{
	[XmlEnum("urn:oasis:names:tc:xacml:2.0:context:schema:os:Request")]
	Request,
	[XmlEnum("urn:oasis:names:tc:xacml:2.0:policy:schema:os:PolicyIdReference")]
	PolicyIdReference,
	[XmlEnum("urn:oasis:names:tc:xacml:2.0:policy:schema:os:PolicySetIdReference")]
	PolicySetIdReference,
	[XmlEnum("urn:oasis:names:tc:xacml:2.0:policy:schema:os:Target")]
	Target,
}

[Serializable]
[XmlType(Namespace = "http://www.w3.org/2001/04/xmlenc#", IncludeInSchema = false)]
[System.CodeDom.Compiler.GeneratedCode("svcutil", "3.0.4506.2152")]
public enum ItemsChoiceType5
{
	DataReference,
	KeyReference,
}

[Serializable]
[XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IncludeInSchema = false)]
[System.CodeDom.Compiler.GeneratedCode("svcutil", "3.0.4506.2152")]
public enum ItemsChoiceType6
{
	[XmlEnum("##any:")]
	Item,
	Assertion,
	AssertionIDRef,
	AssertionURIRef,
	EncryptedAssertion,
}

[Serializable]
[XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IncludeInSchema = false)]
[System.CodeDom.Compiler.GeneratedCode("svcutil", "3.0.4506.2152")]
public enum ItemsChoiceType7
{
	AuthnContextClassRef,
	AuthnContextDecl,
	AuthnContextDeclRef,
}

[Serializable]
[XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IncludeInSchema = false)]
[System.CodeDom.Compiler.GeneratedCode("svcutil", "3.0.4506.2152")]
public enum ItemsChoiceType8
{
	Assertion,
	AssertionIDRef,
	AssertionURIRef,
	EncryptedAssertion,
}

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("svcutil", "3.0.4506.2152")]
[XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:protocol", IncludeInSchema = false)]
public enum ItemsChoiceType9
{
	[XmlEnum("urn:oasis:names:tc:SAML:2.0:assertion:AuthnContextClassRef")]
	AuthnContextClassRef,
	[XmlEnum("urn:oasis:names:tc:SAML:2.0:assertion:AuthnContextDeclRef")]
	AuthnContextDeclRef,
}
}
