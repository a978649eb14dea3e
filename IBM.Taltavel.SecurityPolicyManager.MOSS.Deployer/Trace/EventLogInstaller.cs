using System;
using System.Configuration.Install;
using System.Diagnostics;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Trace;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.Trace
{
	/// <summary>
	/// The install utility only picks up this installer because of RunInstallerAttribute(true).
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
    public class EventLogInstaller : Installer
	{
		public EventLogInstaller()
		{
			// The first entry is used to create the log, so it must stay the deployment source.
			String[] sources = new String[] {"SharePoint Deployment", "SharePoint PEP", "SharePoint PEP HTTP Module", "SharePoint PEP Item Event Receiver", "Runtime Security Services Client"};

			bool firstTimeCreated = false;

			try
			{
				// Create the log, if it does not already exist.
				if (!EventLog.Exists("Taltavel Security Policy Manager"))
				{
					// Writing an entry through a source is what creates the log if it is missing.
					EventLog tmpLog = new EventLog("Taltavel Security Policy Manager"); 
					tmpLog.Log = "Taltavel Security Policy Manager";
					tmpLog.Source = sources[0];
					tmpLog.WriteEntry("Taltavel Security Policy Manager log created.");
					tmpLog.Dispose();
					firstTimeCreated = true;
				}
			
				//if we created it, set the default policy to auto-clean
				if (firstTimeCreated)
				{
					EventLog tmpLog = new EventLog("Taltavel Security Policy Manager");
					tmpLog.MaximumKilobytes = WindowsEventLog.defaultMaximumKilobytes;
					tmpLog.ModifyOverflowPolicy(WindowsEventLog.defaultOverflowAction, WindowsEventLog.defaultRetentionDays);
					tmpLog.Source = sources[0];
					tmpLog.WriteEntry("Setting default values for log overflow:\n" + "\tMaximim log size: " 
						+ WindowsEventLog.defaultMaximumKilobytes + " KB\n" 
						+ "\tWhen maximum log size is reached: Overwrite events as needed"
						, EventLogEntryType.Information);
					tmpLog.Dispose();
				}
			}
			catch (Exception e) 
			{
				
			}
			
			// Sources that already exist are skipped, so a rerun adds no duplicate installers.
			//make an installer for each with a shared log
			foreach (String s in sources)
			{
				if (!EventLog.SourceExists(s))
				{
					System.Diagnostics.EventLogInstaller elInstaller = new System.Diagnostics.EventLogInstaller();
					elInstaller.Source = s;
					elInstaller.Log = "Taltavel Security Policy Manager";
					this.Installers.Add(elInstaller);
				}
			}
		}
    }
}
