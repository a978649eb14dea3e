/*
 * Ties SharePoint feature lifecycle events to tracing and to per-web-application configuration
 * deployment. Installing only writes a verbose trace. Uninstalling traces first and then calls
 * TSPMTraceProvider.RemoveLog. Activation and deactivation both take the feature's parent as an
 * SPWebApplication, log its name and id, get a TSPMWebConfigManager for it, and call DeployConfig
 * or UndeployConfig.
 */
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web;
using System.Web.Configuration;
using System.Xml.Serialization;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Trace;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer
{
	class FeatureReceiver : SPFeatureReceiver
	{
		override public void FeatureInstalled(SPFeatureReceiverProperties properties)
		{
			TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "FeatureReceiver.FeatureInstalled(): 1.0.02.0");
		}

		override public void FeatureUninstalling(SPFeatureReceiverProperties properties)
		{
			TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "FeatureReceiver.FeatureUninstalling(): 1.0.02.0");
			
			// Runs after the trace call so the uninstall entry is written before RemoveLog is
			// called.
			TSPMTraceProvider.RemoveLog();
		}

		override public void FeatureActivated(SPFeatureReceiverProperties properties)
		{
			TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "FeatureReceiver.FeatureActivated(): 1.0.02.0");
			
			// The cast throws InvalidCastException unless the feature's parent is an
			// SPWebApplication.
			SPWebApplication spWebApp = (SPWebApplication)properties.Feature.Parent;
			TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Info, "FeatureReceiver.FeatureActivated(): Web Application " + spWebApp.Name + "(" + spWebApp.Id.ToString() + ")");

			TSPMWebConfigManager configManager = TSPMWebConfigManager.getConfigManager(spWebApp);
			configManager.DeployConfig();
		}

		override public void FeatureDeactivating(SPFeatureReceiverProperties properties) 
		{
			TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "FeatureReceiver.FeatureDeactivating(): 1.0.02.0");

			SPWebApplication spWebApp = (SPWebApplication)properties.Feature.Parent;
			TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Info, "FeatureReceiver.FeatureDeactivating(): Web Application " + spWebApp.Name + "(" + spWebApp.Id.ToString() + ")");

			// Mirrors activation: the manager comes from the same factory, keyed on the same web
			// application.
			TSPMWebConfigManager configManager = TSPMWebConfigManager.getConfigManager(spWebApp);
			configManager.UndeployConfig();
		}

	}
}
