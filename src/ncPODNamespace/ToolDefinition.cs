using System;

namespace ncPODNamespace
{
	/// <summary>
	/// A tool: its length offset applies to the Z axis's offset coordinate.
	/// </summary>
	[Serializable]
	public class ToolDefinition : SaveableItem
	{
		private Mm lengthOffset = new Mm();

		internal ToolDefinition()
		{
			// A new tool starts with this placeholder name and a fresh lengthOffset.
			name = "Enter Tool Name";
		}

		private ToolDefinition(ToolDefinition another)
		{
			name = another.name;
			// The copy gets its own lengthOffset object, so editing one tool's LengthOffset leaves
			// the other unchanged.
			lengthOffset = new Mm(another.lengthOffset);
		}

		internal override SaveableItem copySaveableItem()
		{
			return new ToolDefinition(this);
		}

		public string LengthOffset
		{
			get
			{
				// The offset is read and written as a formatted string. LengthOffsetInMm exposes
				// the same value as a number.
				return lengthOffset.FormattedString;
			}
			set
			{
				lengthOffset.FormattedString = value;
			}
		}

		internal double LengthOffsetInMm
		{
			get
			{
				return lengthOffset.Quantity;
			}
		}
	}

	[Serializable]
	internal class ToolDefinitionsCollection : SaveableItemsCollection
	{
		protected override string namePrefix() { return "Tool "; }

		protected override SaveableItem newItem() { return new ToolDefinition(); }

		internal ToolDefinitionsCollection(string setFileName) { FileName = setFileName; }
	}

	[Serializable]
	internal class MacrosCollection : SaveableItemsCollection
	{
		protected override string namePrefix() { return "Macro "; }

		protected override SaveableItem newItem() { return new Macro(); }

		internal MacrosCollection(string setFileName) { FileName = setFileName; }
	}
}
