using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ncPODNamespace
{
	/// <summary>
	/// An item kept by name in a SaveableItemsCollection and stored in its file. The event and the
	/// collection are not serialized.
	/// </summary>
	[Serializable]
	public abstract class SaveableItem
	{
		protected string name;

		[NonSerialized]
		private SaveableItemsCollection collection;

		[field: NonSerialized]
		public event EventHandler NameChanged;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				if (NameChanged != null)
				{
					NameChanged(this, EventArgs.Empty);
				}
			}
		}

		internal SaveableItemsCollection Collection
		{
			get
			{
				return collection;
			}
			set
			{
				collection = value;
			}
		}

		internal void delete()
		{
			if (collection != null)
			{
				collection.remove(this);
			}
		}

		internal abstract SaveableItem copySaveableItem();
	}

	/// <summary>
	/// Items by name, read from FileName when it is set and written back by writeToFile.
	/// </summary>
	[Serializable]
	internal abstract class SaveableItemsCollection
	{
		private string fileName;
		private List<SaveableItem> items = new List<SaveableItem>();

		[field: NonSerialized]
		internal event EventHandler Changed;

		protected abstract string namePrefix();

		protected abstract SaveableItem newItem();

		protected virtual void couldNotReadFile()
		{
			Items = new List<SaveableItem>();
		}

		internal virtual SaveableItem Default
		{
			get
			{
				return null;
			}
		}

		internal List<SaveableItem> Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
				foreach (SaveableItem item in items)
				{
					item.Collection = this;
				}
			}
		}

		internal string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
				try
				{
					using (FileStream stream = File.OpenRead(fileName))
					{
						Items = (List<SaveableItem>)new BinaryFormatter().Deserialize(stream);
					}
				}
				catch (Exception)
				{
					couldNotReadFile();
				}
			}
		}

		internal void writeToFile()
		{
			using (FileStream stream = File.Create(fileName))
			{
				new BinaryFormatter().Serialize(stream, items);
			}
		}

		/// <summary>
		/// The item of that name, or null. Setting replaces the item of that name or adds it.
		/// </summary>
		internal SaveableItem this[string name]
		{
			get
			{
				return items.Find(delegate(SaveableItem item) { return item.Name == name; });
			}
			set
			{
				value.Collection = this;
				int index = items.FindIndex(delegate(SaveableItem item) { return item.Name == name; });
				if (index < 0)
				{
					items.Add(value);
				}
				else
				{
					items[index] = value;
				}
				onChanged();
			}
		}

		internal bool Contains(SaveableItem item)
		{
			return items.Contains(item);
		}

		internal IEnumerable<string> Names
		{
			get
			{
				return items.ConvertAll(delegate(SaveableItem item) { return item.Name; });
			}
		}

		/// <summary>
		/// A new item named with the prefix and the first free number; it is not added.
		/// </summary>
		internal SaveableItem createNewItem()
		{
			int number = 1;
			while (this[namePrefix() + number] != null)
			{
				number++;
			}
			SaveableItem item = newItem();
			item.Name = namePrefix() + number;
			return item;
		}

		internal SaveableItem getOrCreateDefinition(string name)
		{
			if (this[name] == null)
			{
				SaveableItem item = newItem();
				item.Name = name;
				this[name] = item;
			}
			return this[name];
		}

		internal void remove(SaveableItem item)
		{
			items.Remove(item);
			onChanged();
		}

		private void onChanged()
		{
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}
	}
}
