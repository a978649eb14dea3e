namespace IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference
{
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class EvaluateXACMLResponse {
    
    [System.Xml.Serialization.XmlArrayAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os")]
    [System.Xml.Serialization.XmlArrayItemAttribute("Result", IsNullable=false)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oasis:names:tc:xacml:2.0:context:schema:os", Order=0)]
    public ResultType[] Response;
    
    public EvaluateXACMLResponse() {
    }
    
    public EvaluateXACMLResponse(ResultType[] Response) {
        this.Response = Response;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class EvaluateSAMLRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oasis:xacml:2.0:saml:protocol:schema:os", Order=0)]
    public XACMLAuthzDecisionQueryType XACMLAuthzDecisionQuery;
    
    public EvaluateSAMLRequest() {
    }
    
    public EvaluateSAMLRequest(XACMLAuthzDecisionQueryType XACMLAuthzDecisionQuery) {
        this.XACMLAuthzDecisionQuery = XACMLAuthzDecisionQuery;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class EvaluateSAMLResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oasis:names:tc:SAML:2.0:protocol", Order=0)]
    public ResponseType1 Response;
    
    public EvaluateSAMLResponse() {
    }
    
    public EvaluateSAMLResponse(ResponseType1 Response) {
        this.Response = Response;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class EvaluateEntitlementsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://security.taltavel.ibm.com/schemas/entitlements", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute(Namespace="http://security.taltavel.ibm.com/schemas/entitlements")]
    public EntitlementRequestType EntitlementRequest;
    
    public EvaluateEntitlementsRequest() {
    }
    
    public EvaluateEntitlementsRequest(EntitlementRequestType EntitlementRequest) {
        this.EntitlementRequest = EntitlementRequest;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class EvaluateEntitlementsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://security.taltavel.ibm.com/schemas/entitlements", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute(Namespace="http://security.taltavel.ibm.com/schemas/entitlements")]
    public EntitlementResponseType EntitlementResponse;
    
    public EvaluateEntitlementsResponse() {
    }
    
    public EvaluateEntitlementsResponse(EntitlementResponseType EntitlementResponse) {
        this.EntitlementResponse = EntitlementResponse;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
public class AuthzServiceClient : System.ServiceModel.ClientBase<AuthzService>, AuthzService {
    
    public AuthzServiceClient() {
    }
    
    public AuthzServiceClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public AuthzServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public AuthzServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public AuthzServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EvaluateXACMLResponse AuthzService.EvaluateXACML(EvaluateXACMLRequest request) {
        return base.Channel.EvaluateXACML(request);
    }
    
    public ResultType[] EvaluateXACML(RequestType Request) {
        EvaluateXACMLRequest inValue = new EvaluateXACMLRequest();
        inValue.Request = Request;
        EvaluateXACMLResponse retVal = ((AuthzService)(this)).EvaluateXACML(inValue);
        return retVal.Response;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EvaluateSAMLResponse AuthzService.EvaluateSAML(EvaluateSAMLRequest request) {
        return base.Channel.EvaluateSAML(request);
    }
    
    public ResponseType1 EvaluateSAML(XACMLAuthzDecisionQueryType XACMLAuthzDecisionQuery) {
        EvaluateSAMLRequest inValue = new EvaluateSAMLRequest();
        inValue.XACMLAuthzDecisionQuery = XACMLAuthzDecisionQuery;
        EvaluateSAMLResponse retVal = ((AuthzService)(this)).EvaluateSAML(inValue);
        return retVal.Response;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EvaluateEntitlementsResponse AuthzService.EvaluateEntitlements(EvaluateEntitlementsRequest request) {
        return base.Channel.EvaluateEntitlements(request);
    }
    
    public EntitlementResponseType EvaluateEntitlements(EntitlementRequestType EntitlementRequest) {
        EvaluateEntitlementsRequest inValue = new EvaluateEntitlementsRequest();
        inValue.EntitlementRequest = EntitlementRequest;
        EvaluateEntitlementsResponse retVal = ((AuthzService)(this)).EvaluateEntitlements(inValue);
        return retVal.EntitlementResponse;
    }
}
}
