/*
 * Holds a licence value set as a tree of groups, parts and values, and converts it to and from the
 * transport list. readAllData and storeAllData walk the tree parent before child and skip later
 * children after the first failure. Tagging supports uploads: tagAllLicValues marks every value,
 * applyTransportData clears the mark on those the upload delivers, and deleteTaggedLicValues
 * deletes the rest. getTransportData writes the tree in the fixed section order that
 * applyTransportData reads; getGroup and LicValueGroup.getPart find or append the nodes both of
 * them need.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using PelteLin.NET;

namespace LpWeb
{
	/// <summary>
	/// A row of tblLicValueSet: a licence file of an activation, with its groups, parts and
	/// values. In transport the set is a list of strings: the section flags of LPWebConstants,
	/// each value as token, DELIM_WS, value; a module starts with MID and its id, a data entry
	/// with CID and its name, every key part with KEY.
	/// </summary>
	public class LicValueSet : PelteLinObject
	{
		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// readAllData replaces this collection, so a reference taken before a read points to the
		/// old one.
		/// </summary>
		private LicValueGroups groups;

		public LicValueSet() : base()
		{
			groups = new LicValueGroups();
		}

		public bool readAllData(SJDBProperty dbp)
		{
			// A fresh collection, so a second read does not add its rows to those of the first.
			groups = new LicValueGroups();
			bool retVal = WSWorker.readCollFromDB(dbp, groups, "select * from tblLicValueGroup where idxLicValueSet = @id order by idLicValueGroup",
			                                     new SqlParameter("@id", getFieldByName("idLicValueSet").AsInteger));
			foreach (LicValueGroup grp in groups)
			{
				// With && a group is not read once an earlier read failed, and the result stays
				// false.
				retVal = retVal && grp.readAllData(dbp);
			}
			log.Debug("LicValueSet.readAllData returns " + retVal);
			return retVal;
		}

		/// <summary>
		/// Stores groups, parts and values; the set itself must be stored already.
		/// </summary>
		public bool storeAllData(SJDBProperty dbp)
		{
			// Groups take this set's id in idxLicValueSet before they are stored, and each group
			// stores its parts after its own row, so every child can refer to its parent's id.
			groups.integrateToFamily("idxLicValueSet", this.IDString);
			bool retVal = groups.storeCollInDB(dbp);
			foreach (LicValueGroup grp in groups)
			{
				retVal = retVal && grp.storeAllData(dbp);
			}
			log.Debug("LicValueSet.storeAllData returns " + retVal);
			return retVal;
		}

		/// <summary>
		/// Deletes the parts left without values and the groups left without parts.
		/// </summary>
		public void removeEmpties(SJDBProperty dbp)
		{
			foreach (LicValueGroup grp in groups)
			{
				foreach (LicValuePart part in grp.Parts)
				{
					// Parts are marked deleted and stored before their group is tested, and the
					// groups are stored once after the loop.
					if (part.Values.RealSize == 0)
					{
						part.deleteMe();
					}
				}
				grp.Parts.storeCollInDB(dbp);
				if (grp.Parts.RealSize == 0)
				{
					grp.deleteMe();
				}
			}
			groups.storeCollInDB(dbp);
		}

		/// <summary>
		/// Deleted values are tagged as well; only the values the upload delivers lose the tag
		/// again.
		/// </summary>
		public void tagAllLicValues()
		{
			foreach (LicValueGroup grp in groups)
			{
				foreach (LicValuePart part in grp.Parts)
				{
					foreach (LicValue lv in part.Values)
					{
						lv.Tagged = true;
					}
				}
			}
		}

		/// <summary>
		/// Deletes each value still tagged, that is one the upload neither delivered nor kept for
		/// its server change.
		/// </summary>
		public void deleteTaggedLicValues()
		{
			foreach (LicValueGroup grp in groups)
			{
				foreach (LicValuePart part in grp.Parts)
				{
					foreach (LicValue lv in part.Values)
					{
						if (lv.Tagged)
						{
							lv.deleteMe();
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the uploaded values over as LVValue. Unless overwriteServerChanges, values changed
		/// on the server keep their change and are not deleted when the upload lacks them.
		/// </summary>
		/// <returns>0, or 3006 for a malformed transport list</returns>
		public int applyTransportData(ArrayList transportData, bool overwriteServerChanges)
		{
			// Without overwriteServerChanges, values carrying a server change are untagged first,
			// so deleteTaggedLicValues keeps them even when the upload lacks them.
			if (!overwriteServerChanges)
			{
				foreach (LicValueGroup g in groups)
				{
					foreach (LicValuePart p in g.Parts)
					{
						foreach (LicValue lv in p.Values)
						{
							if (!lv.getFieldByName("LVChangeValue").AsString.Equals(""))
							{
								lv.Tagged = false;
							}
						}
					}
				}
			}

			// Parser state: the current group and part, plus the key part type and the index the
			// next KEY flag selects.
			LicValueGroup grp = null;
			LicValuePart part = null;
			int keyType = LPWebConstants.LVS_PART_LICENCEKEY;
			int keyNo = 0;
			for (int i = 0; i < transportData.Count; i++)
			{
				string s = Convert.ToString(transportData[i]);
				// Entries after END are ignored; a list without END is read to its last entry.
				if (s.Equals(LPWebConstants.TRANSPORTFLAG_END))
				{
					break;
				}
				else if (s.Equals(LPWebConstants.TRANSPORTFLAG_LICENCE))
				{
					// Licence values live in part 0 of the single licence group, whose ModuleId is
					// "".
					grp = getGroup(LPWebConstants.LVS_GROUP_LICENCE, "");
					part = grp.getPart(LPWebConstants.LVS_PART_LICENCE, "", 0);
				}
				else if (s.Equals(LPWebConstants.TRANSPORTFLAG_LICENCEKEYS))
				{
					grp = getGroup(LPWebConstants.LVS_GROUP_LICENCE, "");
					// With no part, a value entry before the first KEY fails with 3006; the keys
					// count from 0 again.
					part = null;
					keyType = LPWebConstants.LVS_PART_LICENCEKEY;
					keyNo = 0;
				}
				else if (s.Equals(LPWebConstants.TRANSPORTFLAG_MODULES))
				{
					// With no group until a MODULE flag, a KEY or CONFIG here misses its branch
					// and is handled as a value entry.
					grp = null;
					part = null;
				}
				else if (s.Equals(LPWebConstants.TRANSPORTFLAG_MODULE) && i + 1 < transportData.Count)
				{
					// ++i takes the module id, so MODULE followed by "101" selects or creates
					// group "101"; a MODULE flag as the last entry misses this branch and is
					// handled as a value entry.
					grp = getGroup(LPWebConstants.LVS_GROUP_MODULE, Convert.ToString(transportData[++i]));
					part = grp.getPart(LPWebConstants.LVS_PART_MODULE, "", 0);
					keyType = LPWebConstants.LVS_PART_MODULEKEY;
					keyNo = 0;
				}
				else if (s.Equals(LPWebConstants.TRANSPORTFLAG_CONFIGS))
				{
					grp = getGroup(LPWebConstants.LVS_GROUP_CONFIG, "");
					part = null;
				}
				else if (s.Equals(LPWebConstants.TRANSPORTFLAG_CONFIG) && grp != null && i + 1 < transportData.Count)
				{
					// The next entry names the config part; the same name given again reuses that
					// part, since nth is 0.
					part = grp.getPart(LPWebConstants.LVS_PART_CONFIG, Convert.ToString(transportData[++i]), 0);
				}
				else if (s.Equals(LPWebConstants.TRANSPORTFLAG_KEY) && grp != null)
				{
					// Each KEY takes the next key part: the third KEY after a MODULE flag selects
					// module key part nth 2 and appends it when the group has fewer.
					part = grp.getPart(keyType, "", keyNo++);
				}
				else if (!s.Equals(""))
				{
					int pos = s.IndexOf(LPWebConstants.DELIM_WS);
					int token;
					// Returns 3006 when no part is current, DELIM_WS is missing or the text before
					// it is not an integer; entries applied earlier stay in memory.
					if (part == null || pos < 0 || !Int32.TryParse(s.Substring(0, pos), out token))
					{
						log.Error("applyTransportData: unexpected entry " + i + ": '" + s + "'");
						return 3006;
					}
					// Example: "12" + DELIM_WS + "abc" gives token 12 and value "abc"; the value
					// is fetched from the current part by token and untagged.
					string val = s.Substring(pos + LPWebConstants.DELIM_WS.Length);
					LicValue lv = part.Values.getValue(token, true);
					lv.Tagged = false;
					// Written only when it differs, so an upload of the same value leaves the
					// field as it was.
					if (!lv.getFieldByName("LVValue").AsString.Equals(val))
					{
						lv.getFieldByName("LVValue").AsString = val;
					}
					// The server change is dropped when overwriting or when the upload already
					// equals it; getValue then returns the uploaded value.
					if (overwriteServerChanges || lv.getFieldByName("LVChangeValue").AsString.Equals(val))
					{
						lv.getFieldByName("LVChangeValue").AsString = "";
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// The set as transport list joined by Chr(0): with mode DOWNLOAD_ALLDATA every value,
		/// else only those changed on the server.
		/// </summary>
		public string getTransportData(int mode)
		{
			ArrayList items = new ArrayList();
			bool all = (mode == LPWebConstants.DOWNLOAD_ALLDATA);

			// Every section flag is written even when its section is empty, in the order
			// applyTransportData reads: licence, licence keys, modules, configs, END.
			items.Add(LPWebConstants.TRANSPORTFLAG_LICENCE);
			addParts(items, LPWebConstants.LVS_GROUP_LICENCE, LPWebConstants.LVS_PART_LICENCE, "", all);
			items.Add(LPWebConstants.TRANSPORTFLAG_LICENCEKEYS);
			addParts(items, LPWebConstants.LVS_GROUP_LICENCE, LPWebConstants.LVS_PART_LICENCEKEY, LPWebConstants.TRANSPORTFLAG_KEY, all);
			items.Add(LPWebConstants.TRANSPORTFLAG_MODULES);
			// Module groups are walked here rather than through addParts, because each needs its
			// MODULE flag and ModuleId before its values.
			foreach (LicValueGroup grp in groups)
			{
				if (grp.State != PelteLinObject.ST_DEL && grp.State != PelteLinObject.ST_DELNC
					&& grp.getFieldByName("Grouptype").AsInteger == LPWebConstants.LVS_GROUP_MODULE)
				{
					items.Add(LPWebConstants.TRANSPORTFLAG_MODULE);
					items.Add(grp.getFieldByName("ModuleId").AsString);
					addValues(items, grp, LPWebConstants.LVS_PART_MODULE, "", all);
					addValues(items, grp, LPWebConstants.LVS_PART_MODULEKEY, LPWebConstants.TRANSPORTFLAG_KEY, all);
				}
			}
			items.Add(LPWebConstants.TRANSPORTFLAG_CONFIGS);
			addParts(items, LPWebConstants.LVS_GROUP_CONFIG, LPWebConstants.LVS_PART_CONFIG, LPWebConstants.TRANSPORTFLAG_CONFIG, all);
			items.Add(LPWebConstants.TRANSPORTFLAG_END);

			return String.Join(clsVB.Chr(0), (string[])items.ToArray(typeof(string)));
		}

		private void addParts(ArrayList items, int grouptype, int parttype, string flag, bool all)
		{
			foreach (LicValueGroup grp in groups)
			{
				if (grp.State != PelteLinObject.ST_DEL && grp.State != PelteLinObject.ST_DELNC
					&& grp.getFieldByName("Grouptype").AsInteger == grouptype)
				{
					addValues(items, grp, parttype, flag, all);
				}
			}
		}

		private static void addValues(ArrayList items, LicValueGroup grp, int parttype, string flag, bool all)
		{
			foreach (LicValuePart part in grp.Parts)
			{
				if (part.State == PelteLinObject.ST_DEL || part.State == PelteLinObject.ST_DELNC
					|| part.getFieldByName("Parttype").AsInteger != parttype)
				{
					continue;
				}
				// KEY and CONFIG flags are written for every live part even when mode lets none of
				// its values through, so the reader's count of KEY flags keeps each key in its
				// place.
				if (!flag.Equals(""))
				{
					items.Add(flag);
				}
				if (flag.Equals(LPWebConstants.TRANSPORTFLAG_CONFIG))
				{
					items.Add(part.getFieldByName("Partname").AsString);
				}
				foreach (LicValue lv in part.Values)
				{
					// Deleted values are left out; outside DOWNLOAD_ALLDATA only values with a
					// server change are written.
					if (lv.State != PelteLinObject.ST_DEL && lv.State != PelteLinObject.ST_DELNC
						&& (all || !lv.getFieldByName("LVChangeValue").AsString.Equals("")))
					{
						// Example: token 7 with LVValue "a" and LVChangeValue "b" gives "7" +
						// DELIM_WS + "b", the current value.
						items.Add(lv.getFieldByName("LVToken").AsInteger + LPWebConstants.DELIM_WS + lv.getValue());
					}
				}
			}
		}

		/// <summary>
		/// Finds the live group of that type and module id ("" for licence and config groups) or
		/// appends a new one; a deleted group is skipped, so a new group takes its place.
		/// </summary>
		private LicValueGroup getGroup(int grouptype, string moduleId)
		{
			foreach (LicValueGroup grp in groups)
			{
				if (grp.State != PelteLinObject.ST_DEL && grp.State != PelteLinObject.ST_DELNC
					&& grp.getFieldByName("Grouptype").AsInteger == grouptype
					&& grp.getFieldByName("ModuleId").AsString.Equals(moduleId))
				{
					return grp;
				}
			}
			LicValueGroup newGroup = new LicValueGroup();
			newGroup.initObject(groups);
			newGroup.getFieldByName("Grouptype").AsInteger = grouptype;
			newGroup.getFieldByName("ModuleId").AsString = moduleId;
			groups.Add(newGroup);
			return newGroup;
		}
	}
}
