/*
 * Describes a timer job declared in a list feature's element XML and creates, finds, reschedules
 * or deletes the matching SharePoint job definition in the list's web application. Job names
 * combine the element Name with the feature Id, so each list feature instance gets its own job,
 * and lookups match on that exact name. Activate and Deactivate act only in Automatic mode.
 * Activate loads the job class by reflection, constructs it with name, web application, server and
 * lock type, and then writes the feature's tracker data into the job. Setting ScheduleString
 * stores the value and also reschedules the existing job.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Reflection;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures.Elements
{
	/// <summary>
	/// A list feature element that represents a timer job.
	/// </summary>
	public class ListFeatureTimerJobElement : ListFeatureElement, IListFeatureTrackerReferencee
	{
		public static string RootTag
		{
			get { return "TimerJob"; }
		}

		#region Keys
		/// <summary>
		/// Defines the different keys used by the manager to fetch entries.
		/// </summary>
		/// <remarks>
		/// Keys must be distinct within the inheritance tree.
		/// </remarks>
		public enum Keys
		{
			/// <summary>
			/// The date scheduled for this timerjob, represented by a string 
			/// to access the <see cref="Schedule"/>
			/// </summary>
			ScheduleString,
			/// <summary>
			/// The server to which this job should be bound, represented by a string 
			/// to access the <see cref="Server"/>
			/// </summary>
			ServerString
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Returns the full key of this element.
		/// </summary>
		public override string FullKey
		{
			get
			{
				// Combines the "TimerJobs" section with Name, so two timer job elements with the
				// same Name share a key.
				return ListFeatureKeyManager.GenerateDottedKey(
					"TimerJobs",
					Key
					);
			}
		}

		/// <summary>
		/// Returns the key of this element used to store values in the parent container.
		/// </summary>
		public override string Key
		{
			get
			{
				return Name;
			}
		}

		public override bool Customizable
		{
			get { return true; }
		}

		public override void Activate(ListFeature listFeature)
		{
			// In Manual mode, elements are skipped here and left for other code to manage.
			if (ActivationMode == ActivationMode.Automatic)
			{
				SPWebApplication webApp = listFeature.ParentList.ParentWeb.Site.WebApplication;
				SPJobDefinition job = CreateJob(this, webApp, listFeature);
				// CreateJob returns null when a job with this name already exists; that null
				// matches neither type below, so nothing is updated.
				UpdateTrackerReference(listFeature, job);
			}
		}

		private static void UpdateTrackerReference(ListFeature listFeature, SPJobDefinition timerJob)
		{
			// Only jobs derived from ListFeatureJobDefinition or ListFeatureWorkItemJobDefinition
			// can hold tracker data; other job types are left as they are.
			if (timerJob is ListFeatureJobDefinition)
			{
				ListFeatureJobDefinition lfTimerJob = timerJob as ListFeatureJobDefinition;

				// The tracker data is written and saved under elevated privileges; this happens
				// only for the two list feature job types.
				Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(
					delegate
					{
						lfTimerJob.ListFeatureTrackerData = listFeature.TrackerData;
						lfTimerJob.Update();
					});
			}
			else if (timerJob is ListFeatureWorkItemJobDefinition)
			{
				ListFeatureWorkItemJobDefinition lfWorkItemJob = timerJob as ListFeatureWorkItemJobDefinition;

				Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(
					delegate
					{
						lfWorkItemJob.ListFeatureTrackerData = listFeature.TrackerData;
						lfWorkItemJob.Update();
					});
			}
		}

		public override void Deactivate(ListFeature listFeature)
		{
			if (ActivationMode == ActivationMode.Automatic)
			{
				SPWebApplication webApp = listFeature.ParentList.ParentWeb.Site.WebApplication;
				DeleteJob(this, webApp, listFeature);
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Any exception is swallowed and yields null, so callers cannot tell a lookup failure from
		/// a missing job.
		/// </summary>
		protected SPJobDefinition GetJobDefinition(ListFeature listFeature)
		{
			SPJobDefinition job = null;
			
			try
			{
				SPWebApplication webApp = listFeature.ParentList.ParentWeb.Site.WebApplication;
				job = GetJob(this, webApp, listFeature);
			}
			catch { }
			
			return job;
		}

		protected string GenerateJobName(ListFeature listFeature)
		{
			if (listFeature == null)
			{
				return Name;
			}

			// For example, Name "Cleanup" and a feature Id g give "Cleanup.g"; with no feature,
			// the bare Name is used.
			return string.Format("{0}.{1}", Name, listFeature.Id);
		}

		protected string GenerateJobTitle(ListFeature listFeature)
		{
			if (listFeature == null)
			{
				return Title;
			}

			// The title takes the feature's title in the current culture as a prefix, ahead of the
			// element's own Title.
			return string.Format("List Feature - {0}: {1}", listFeature.GetTitle(SPHelper.CurrentCultureInfo), Title);
		}
		#endregion

		#region XML elements
		public string Assembly
		{
			// These properties read child element text directly, so a missing child element makes
			// the access throw.
			get { return XmlDefinition["Assembly"].InnerText; }
		}

		public string Class
		{
			get { return XmlDefinition["Class"].InnerText; }
		}

		public SPJobLockType JobLockType
		{
			get
			{
				try
				{
					// A missing element or an unknown enum name falls back to SPJobLockType.None.
					return (SPJobLockType)Enum.Parse(typeof(SPJobLockType), XmlDefinition["JobLockType"].InnerText);
				}
				catch { return SPJobLockType.None; }
			}
		}

		public string Name
		{
			get { return XmlDefinition["Name"].InnerText; }
		}

		public string Title
		{
			get { return XmlDefinition["Title"].InnerText; }
		}

		public SPServer Server
		{
			get
			{
				SPPersistedObjectCollection<SPServer> servers = SPFarm.Local.Servers;
				// Looks up the farm server by the name from ServerString, which may itself pick
				// and store a default.
				return servers[ServerString];
			}
		}
		#endregion

		#region Element attributes

		public ActivationMode ActivationMode
		{
			get
			{
				// An absent or empty attribute means Automatic; any value that is not an enum name
				// makes Enum.Parse throw.
				string value = GetDefaultAttribute("ActivationMode");
				if (string.IsNullOrEmpty(value))
				{
					return ActivationMode.Automatic;
				}
				return (ActivationMode)Enum.Parse(typeof(ActivationMode), value);
			}
		}

		public string ServerString
		{
			get
			{
				string sServer = GetElement("Server");

				// If no server is stored, the first farm server with the Application role is
				// chosen and saved back; the empty check inside the loop keeps that first match.
				// If no such server exists, the empty value reaches CreateJob, which then throws.
				if (string.IsNullOrEmpty(sServer))
				{
					SPServerCollection servers = SPFarm.Local.Servers;
					
					foreach (SPServer server in servers)
					{
						if (server.Role == SPServerRole.Application && string.IsNullOrEmpty(sServer))
						{
							sServer = server.Name;
							SetElement("Server", sServer);
						}
					}
				}
				return sServer;
			}
			set
			{
				// if parameter is not null set the new value
				if (value != null)
					SetElement("Server", value);
			}
		}

		public SPSchedule Schedule
		{
			get
			{
				return SPHelper.ScheduleFromString(ScheduleString);
			}
		}

		public string ScheduleString
		{
			get
			{
				return GetElement("Schedule");
			}
			set
			{
				// if parameter is not null set the new value
				if (value != null)
				{
					// A value that does not parse to a schedule is ignored without error, so the
					// stored schedule stays unchanged.
					SPSchedule schedule = SPHelper.ScheduleFromString(value);
					if (schedule != null)
					{
						SetElement("Schedule", value);

						// When bound to a feature, the live job is rescheduled as well, under
						// elevated privileges.
						if (Feature != null)
						{
							SPJobDefinition job = GetJobDefinition(Feature);
							if (job != null)
							{
								Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
								{
									job.Schedule = schedule;
									job.Update();
								});
							}
						}
					}
				}
			}
		}
		#endregion

		#region Static methods
		public static void DeleteJob(ListFeatureTimerJobElement element, SPWebApplication webApplication, ListFeature listFeature)
		{
			SPJobDefinition job = GetJob(element, webApplication, listFeature);

			if (job != null)
			{
				job.Delete();
			}
		}

		public static SPJobDefinition CreateJob(ListFeatureTimerJobElement element, SPWebApplication webApplication, ListFeature listFeature)
		{
			// The assembly is loaded before the duplicate check, so a bad assembly name fails even
			// when the job already exists.
			Assembly assemblyLoaded = System.Reflection.Assembly.Load(element.Assembly);
			Type type = assemblyLoaded.GetType(element.Class);

			// An existing job with the generated name makes this return null instead of creating a
			// duplicate.
			if (GetJob(element, webApplication, listFeature) != null)
			{
				//job already exists.
				return null;
			}

			if (type != null)
			{
				if (!string.IsNullOrEmpty(element.ServerString))
				{
					SPJobDefinition timerJob = null;
					Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate()
					{
						// The job class needs a constructor taking (string, SPWebApplication,
						// SPServer, SPJobLockType), in that order.
						timerJob = (SPJobDefinition)Activator.CreateInstance(
								type,
								new object[] { element.GenerateJobName(listFeature), webApplication, element.Server, element.JobLockType }
								);

						timerJob.Title = element.GenerateJobTitle(listFeature);
						timerJob.Schedule = element.Schedule;
						timerJob.Update();
					});

					return timerJob;
				}

				throw new Exception("Please give an application server to run the timerjob on.");
			}

			// This is reached when the class name is not found in the loaded assembly.
			throw new DllNotFoundException(string.Format("Could not find class: {0}", element.Class));
		}

		public static SPJobDefinition GetJob(ListFeatureTimerJobElement element, SPWebApplication webApplication, ListFeature listFeature)
		{
			string name = element.GenerateJobName(listFeature);
			// Linear scan of the web application's jobs, matching on the exact generated name.
			foreach (SPJobDefinition job in webApplication.JobDefinitions)
			{
				if (job.Name == name)
				{
					return job;
				}
			}

			return null;
		}

		public static ListFeatureTimerJobElement GetTimerJobElement(ListFeatureDefinition definition, string name)
		{
			// Returns the first timer job element whose Name matches, or null if none does.
			List<ListFeatureTimerJobElement> timerJobs = definition.Elements.Get<ListFeatureTimerJobElement>();

			foreach (ListFeatureTimerJobElement timerJob in timerJobs)
			{
				if (timerJob.Name == name)
				{
					return timerJob;
				}
			}
			return null;
		}

		public void UpdateTrackerReference(ListFeature listFeature, string oldTrackerData)
		{
			SPWebApplication webApp = listFeature.ParentList.ParentWeb.Site.WebApplication;
			// GetJob may return null here; the private overload then does nothing.
			SPJobDefinition timerJob = GetJob(this, webApp, listFeature);

			UpdateTrackerReference(listFeature, timerJob);
		}

		#endregion
	}
}
