/*
 * Builds a tree of event areas: AddArea sets the child's Parent and appends it to SubAreas, and
 * AddSource stamps the severity on each condition definition, then hands off to onAddSource, which
 * here, like FindSource, returns null.
 */
using System.Collections;

namespace QuaveTo
{
	public class EventArea
	{
		public string Name;
		public string FullName;
		public ArrayList SubAreas;
		public ArrayList Sources;
		public EventArea Parent;
		/// <summary>
		/// When true, Condition.GetState reports no state for sources anywhere below this area.
		/// </summary>
		public bool Disabled = false;

		public EventArea(string name)
		{
			this.Name = name;
			this.SubAreas = new ArrayList();
			this.Sources = new ArrayList();
		}

		public virtual EventSource onAddSource(string name, int daIndex, int severity, EventCategoryDef cat, ConditionDef[] cdef)
		{
			return null;
		}

		public virtual EventSource FindSource(string qName)
		{
			return null;
		}

		internal void AddArea(EventArea subarea)
		{
			subarea.Parent = this;
			SubAreas.Add(subarea);
		}

		internal EventSource AddSource(string name, int daIndex, int severity, EventCategoryDef cat, ConditionDef[] cdef)
		{
			// add severity info to condition definitions
			if (cdef != null)
				foreach (ConditionDef condef in cdef)
					condef.Severity = severity;

			return this.onAddSource(name, daIndex, severity, cat, cdef);
		}
	}
}
