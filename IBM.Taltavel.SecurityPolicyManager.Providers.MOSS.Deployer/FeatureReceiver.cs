/*
 * Hooks SharePoint feature events to deploy and remove configuration for the web application that
 * owns the feature. Install and uninstall events only write verbose traces. Activation deploys the
 * configuration through the manager returned for the parent web application, and deactivation
 * undeploys it through the manager for that same application.
 */
using System.Diagnostics;
using System.Security.Policy;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer.Trace;

namespace IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer
{
  class FeatureReceiver : SPFeatureReceiver
  {
    public override void FeatureInstalled(
        SPFeatureReceiverProperties properties)
    {
      // Installation changes nothing; configuration is applied only when the feature is activated.
      TSPMTraceProvider.Trace(
        "SharePoint Deployment",
        TraceLevel.Verbose,
        "FeatureReceiver.FeatureInstalled(): 1.0.02.0");
    }

    public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
    {
      TSPMTraceProvider.Trace(
        "SharePoint Deployment",
        TraceLevel.Verbose,
        "FeatureReceiver.FeatureUninstalling(): 1.0.02.0");
    }

    public override void FeatureActivated(SPFeatureReceiverProperties properties)
    {
      TSPMTraceProvider.Trace(
        "SharePoint Deployment",
        TraceLevel.Verbose,
        "FeatureReceiver.FeatureActivated(): 1.0.02.0");

      // The feature's parent must be a web application; any other parent makes this cast throw
      // InvalidCastException, so nothing is deployed.
      SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
      TSPMTraceProvider.Trace(
        "SharePoint Deployment",
        TraceLevel.Info,
        "FeatureReceiver.FeatureActivated(): Web Application " + webApp.Name + "(" + webApp.Id.ToString() + ")");

      TSPMWebConfigManager.getConfigManager(webApp).DeployConfig();
    }

    public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
    {
      TSPMTraceProvider.Trace(
        "SharePoint Deployment",
        TraceLevel.Verbose,
        "FeatureReceiver.FeatureDeactivating(): 1.0.02.0");
      // The cast has the same web-application precondition as in FeatureActivated.
      SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
      TSPMTraceProvider.Trace(
        "SharePoint Deployment",
        TraceLevel.Info,
        "FeatureReceiver.FeatureDeactivating(): Web Application " + webApp.Name + "(" + webApp.Id.ToString() + ")");

      // Reverses the DeployConfig call made on activation.
      TSPMWebConfigManager.getConfigManager(webApp).UndeployConfig();
    }
  }
}
