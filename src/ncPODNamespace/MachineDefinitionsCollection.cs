/*
 * Keeps a file-backed collection of machine definitions and, when the file cannot be read,
 * replaces the items with a single new definition named "Factory Settings", which also serves as
 * the default.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace ncPODNamespace
{
	[Serializable]
	internal class MachineDefinitionsCollection : SaveableItemsCollection
	{
		protected override void couldNotReadFile()
		{
			var aList = new List<SaveableItem>();
			SaveableItem mc = newItem();

			mc.Name = "Factory Settings";

			aList.Add(mc);
			Items = aList;
		}

		/// <summary>
		/// Looks the item up by name and casts it to MachineDefinition; newItem always supplies
		/// that type.
		/// </summary>
		internal MachineDefinition FactorySettings { get { return (MachineDefinition)this["Factory Settings"]; } }

		internal override SaveableItem Default { get { return FactorySettings; } }

		protected override string namePrefix() { return "Machine Definition "; }

		protected override SaveableItem newItem() { return new MachineDefinition(); }

		internal MachineDefinitionsCollection(string setFileName) { FileName = setFileName; }
	}
}
