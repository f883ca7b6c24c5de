/*
 * EventCategoryDef holds a category's ID, description, event type and optional attribute and
 * condition definitions, and GetAttributeDef finds an attribute definition by linear search over
 * Attr. EventCondition ties a source to its condition definition. getDAItemQuality looks up a DA
 * item's quality among the plugin's IxrivioEventSource items by handle. GetState and
 * onHandleStateChange do nothing here and are meant to be overridden.
 */
using System;

namespace QuaveTo
{
	public class EventCategoryDef
	{
		public int ID;
		public string Description;
		public EventAttributeDef[] Attr;
		public ConditionDef[] Conditions;
		public EventType EType;

		public EventCategoryDef(int catID, string catDesc, EventType et)
		{
			this.ID = catID;
			this.Description = catDesc;
			this.EType = et;
		}

		public EventCategoryDef(int catID, string catDesc, EventType et, EventAttributeDef[] attrib)
		{
			this.ID = catID;
			this.Description = catDesc;
			this.EType = et;
			this.Attr = attrib;
		}

		public EventCategoryDef(int catID, string catDesc, EventType et, ConditionDef[] conds, EventAttributeDef[] attrib)
		{
			this.ID = catID;
			this.Description = catDesc;
			this.EType = et;
			this.Conditions = conds;
			this.Attr = attrib;
		}

		public EventAttributeDef GetAttributeDef(int AttrID)
		{
			// Categories built with only the first constructor have no attributes, so every lookup
			// gives null.
			if (Attr == null)
				return null;
			foreach (EventAttributeDef ad in Attr)
				if (ad.ID == AttrID)
					return ad;
			return null;
		}
	}

	public class EventCondition
	{
		public EventSource Source;
		public ConditionDef Def;

		public int getDAItemQuality(int DAItemIndex)
		{
			var items = AppPlugin.IxrivioEventSource.Items;
			// Null entries are skipped, and the first item whose handle matches wins.
			foreach (var item in items)
			{
				if(item != null && item.handle == DAItemIndex)
				{	
					return (short)item.Quality;
				}
			}
			// No match, including an empty Items array, throws instead of returning a quality.
			throw new Exception("Item not found");
		}

		/// <summary>
		/// The condition's state for the source's attribute values, as OPC_CONDITION_* bits, and
		/// the message that tells it; the base has no state.
		/// </summary>
		public virtual int GetState(object[] attributes, out string message)
		{
			message = null;
			return 0;
		}

		public virtual void onHandleStateChange(DateTime eventTime, ConditionDef activeCond, string activeSubCondName, object[] attributes)
		{
		}

	}
}
