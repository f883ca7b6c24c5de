using System;

namespace QuaveTo
{
	partial class IxrivioEventSource
	{
		const int AlarmSeverity = 500;

		/// <summary>
		/// Lays the area tree under root: an area per site, named as the site's items begin
		/// ("0012"), and in it a source per alarm item of a channel ("01 (Level).HighAlarm"), with
		/// the HI or LO condition, reporting that item. The item gets the source as AESource.
		/// Areas are of root's own kind.
		/// </summary>
		internal void BuildAreaTree(EventArea root)
		{
			root.FullName = string.Empty;
			foreach (ConfigBuilder.ItemData item in Items)
			{
				if (item == null)
					continue;
				var details = siteHandles.GetDetails(item.handle);
				int function = details.GetFunction();
				if (function != (int)HandleToSite.Function.AOHIGH_CURRENT && function != (int)HandleToSite.Function.AOLOW_CURRENT)
					continue;

				int dot = item.name.IndexOf('.');
				string siteName = item.name.Substring(0, dot);
				EventArea site = null;
				foreach (EventArea area in root.SubAreas)
					if (area.Name == siteName)
						site = area;
				if (site == null)
				{
					site = (EventArea)Activator.CreateInstance(root.GetType(), siteName);
					site.FullName = siteName;
					root.AddArea(site);
				}

				// The alarm's own name under the site: "01 (Level).HighAlarm" for the item
				// "0012.01 (Level).HighAlarm.Triggered", "01.AlarmHigh" for Cloud's "0012.01.AlarmHigh".
				string sourceName = item.name.Substring(dot + 1);
				if (sourceName.EndsWith(".Triggered"))
					sourceName = sourceName.Substring(0, sourceName.Length - ".Triggered".Length);
				ConditionDef condition = function == (int)HandleToSite.Function.AOHIGH_CURRENT ? AlarmEventServer.CondHI : AlarmEventServer.CondLO;
				item.AESource = site.AddSource(sourceName, item.handle, AlarmSeverity, AlarmEventServer.CatLevel, new[] { condition });
			}
		}
	}
}
