using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BIMReview
{
	/// <summary>
	/// Reads an enquiry set file (.sps). The file is plain text: a line "[Group]" starts a group
	/// and each following line is one checked user property key (SM_...) of that group.
	/// </summary>
	internal static class PropertySetReader
	{
		/// <summary>
		/// The groups of a set, in the order the enquiry window shows them.
		/// </summary>
		public static readonly string[] GroupNames = { "Progress", "AssemblyCategories", "MaterialandPurchasingDetails", "DocumentManagement" };

		/// <summary>
		/// Checked keys of each group that belong to assemblies. Every group is returned, empty
		/// when none of its keys are checked.
		/// </summary>
		public static List<Tuple<string, List<string>>> ReadAssemblyKeys(string path)
		{
			return ReadKeys(path, UserAttributeLogic.AssemblyAttributeKeys);
		}

		/// <summary>
		/// Checked keys of each group that belong to parts. Every group is returned, empty when
		/// none of its keys are checked.
		/// </summary>
		public static List<Tuple<string, List<string>>> ReadPartKeys(string path)
		{
			return ReadKeys(path, UserAttributeLogic.PartAttributeKeys);
		}

		private static List<Tuple<string, List<string>>> ReadKeys(string path, Dictionary<string, string> attributeKeys)
		{
			List<Tuple<string, List<string>>> result = GroupNames.Select(name => Tuple.Create(name, new List<string>())).ToList();
			List<string> keys = null;
			using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.StartsWith("[") && line.EndsWith("]"))
					{
						keys = result.Where(group => group.Item1 == line.Substring(1, line.Length - 2)).Select(group => group.Item2).FirstOrDefault();
					}
					else if (keys != null && attributeKeys.ContainsKey(line))
					{
						keys.Add(line);
					}
				}
			}
			return result;
		}
	}
}
