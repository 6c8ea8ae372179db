using System;
using System.Collections;
using System.Xml;

namespace LpWeb
{
	/// <summary>
	/// The projects of the configuration file.
	/// </summary>
	public class WebProjects : ArrayList
	{
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public WebProjects()
		{
		}

		/// <summary>
		/// Reads every element that holds a ProjectID from the file.
		/// </summary>
		/// <returns>0, 3002 when the file can't be read, 3005 when it holds no project, or the
		/// first error of a project</returns>
		public int readFromXML(string path)
		{
			int e = 0;
			Clear();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				XmlNodeList lst = doc.SelectNodes("//*[ProjectID]");
				for (int i = 0; i < lst.Count; i++)
				{
					// a relative generator path is taken from the folder of the configuration file
					XmlNode gp = lst.Item(i).SelectSingleNode("GeneratorPath");
					if (gp != null && gp.InnerText != "" && !System.IO.Path.IsPathRooted(gp.InnerText))
					{
						gp.InnerText = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)), gp.InnerText);
					}
					WebProject proj = new WebProject();
					int pe = proj.readFromNodeList(lst.Item(i));
					if (pe == 0)
					{
						Add(proj);
						proj.logMe(i);
					}
					else
					{
						log.Error("Project " + i + " of " + path + " has error " + pe);
						if (e == 0)
						{
							e = pe;
						}
					}
				}
				if (Count == 0 && e == 0)
				{
					log.Error("No projects in " + path);
					e = 3005;
				}
			}
			catch (Exception ex)
			{
				log.Error("Reading projects from " + path + " failed.", ex);
				e = 3002;
			}
			return e;
		}

		public WebProject getProject(string projectname)
		{
			foreach (WebProject proj in this)
			{
				if (String.Compare(proj.ProjectID, projectname, true) == 0)
				{
					return proj;
				}
			}
			return null;
		}

		public bool existsProject(string projectname)
		{
			return getProject(projectname) != null;
		}

		/// <summary>
		/// The project with this ProjectID, else the one with this description.
		/// </summary>
		public WebProject getProjectByIdOrDesc(string idOrDescription)
		{
			WebProject proj = getProject(idOrDescription);
			if (proj == null)
			{
				foreach (WebProject p in this)
				{
					if (String.Compare(p.ProjectDescription, idOrDescription, true) == 0)
					{
						return p;
					}
				}
			}
			return proj;
		}
	}
}
