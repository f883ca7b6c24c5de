/*
 * Keeps the known DA items of the alarm source in Items. FindSite looks up an item by handle and
 * returns null when none matches. GetNewAlarms asks the ixrivio connection for alarms since a
 * given time and buckets them by IxrivioId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;
using Tellano.IxrivioOPC.IxrivioConnection;

namespace QuaveTo
{
	partial class IxrivioEventSource
	{
		public IxrivioEventSource()
		{
			// An empty array means lookups loop over nothing rather than hitting a null Items
			// before items are loaded.
			Items = new ConfigBuilder.ItemData[0];
		}

		internal ConfigBuilder.ItemData FindSite(int handle)
		{
			foreach (ConfigBuilder.ItemData item in Items)
				if (item.handle == handle) return item;
			return null;
		}

		/// <summary>
		/// Groups alarms by IxrivioId and keeps the order GetAlarms returned them in. No alarms gives
		/// an empty dictionary.
		/// </summary>
		internal Dictionary<int, List<IxrivioAlarm>> GetNewAlarms(DateTime lastAlarmTime)
		{
			ReadOnlyCollection<IxrivioAlarm> alarms = ixrivio.GetAlarms(lastAlarmTime);
			Dictionary<int, List<IxrivioAlarm>> sites = new Dictionary<int, List<IxrivioAlarm>>();

			foreach (IxrivioAlarm alarm in alarms)
			{
				if (!sites.ContainsKey(alarm.IxrivioId))
				{
					sites.Add(alarm.IxrivioId, new List<IxrivioAlarm>());
				}
				// E.g. alarms for ids 7, 3, 7 give {7: [first, third], 3: [second]}.
				sites[alarm.IxrivioId].Add(alarm);
			}
			return sites;
		}
	}
}
