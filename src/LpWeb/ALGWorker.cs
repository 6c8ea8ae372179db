using System;
using System.IO;
using System.Xml;
using LPWASInterface;

namespace LpWeb
{
	/// <summary>
	/// Runs the project's key generator for a web service call, in a work directory of its own
	/// for every call; with the call's own configuration when one is given.
	/// </summary>
	public class ALGWorker
	{
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public ALGWorker()
		{
		}

		public int execALG(string generatorPath, string generatorApp, string generatorConfig, string product, string regname,
		                   string instcode, int usedCopyProtection, ref ALGkeys algKeys, ref string moreinfo,
		                   XmlDocument config = null)
		{
			int nRetVal = LPWebConstants.lpwALGfailed;
			string workDir = Path.Combine(Path.GetTempPath(), "lpws" + Guid.NewGuid().ToString("N"));
			try
			{
				Directory.CreateDirectory(workDir);

				WebProject proj = new WebProject();
				// the generator is started with its path as working directory, so a relative path is made full
				proj.GeneratorPath = (generatorPath != "") ? Path.GetFullPath(generatorPath) : "";
				proj.GeneratorApp = generatorApp;
				proj.GeneratorConfig = generatorConfig;
				if (config != null)
				{
					// written beside the order; LPWASALGInterface takes GeneratorPath + GeneratorConfig,
					// so the way leads from GeneratorPath up to the root and down to the file
					string configFile = Path.Combine(workDir, "config-algcall.xml");
					config.Save(configFile);
					proj.GeneratorConfig = configFile;
					if (proj.GeneratorPath != "")
					{
						proj.GeneratorConfig = configFile.Substring(Path.GetPathRoot(configFile).Length);
						for (DirectoryInfo d = new DirectoryInfo(proj.GeneratorPath); d.Parent != null; d = d.Parent)
						{
							proj.GeneratorConfig = "../" + proj.GeneratorConfig;
						}
					}
				}

				// ends with "/": the generator's command line takes a backslash for an escape character
				LPWASALGInterface alg = new LPWASALGInterface(proj, workDir + "/", "english");
				nRetVal = alg.GenerateKey4Service(product, regname, usedCopyProtection, instcode, ref algKeys, ref moreinfo);
				log.Debug("execALG for product " + product + " returns " + nRetVal + " " + moreinfo);
			}
			catch (Exception e)
			{
				log.Error("execALG failed.", e);
				moreinfo = e.Message;
				nRetVal = LPWebConstants.lpwALGfailed;
			}
			finally
			{
				try
				{
					Directory.Delete(workDir, true);
				}
				catch (Exception)
				{
				}
			}
			return nRetVal;
		}
	}
}
