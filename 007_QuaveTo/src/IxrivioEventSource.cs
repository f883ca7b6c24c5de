using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;
using Tellano.IxrivioOPC.IxrivioConnection;

namespace QuaveTo
{
	class IxrivioEventSource
	{
		IIxrivio ixrivio = IxrivioFactory.Create();

		public IxrivioEventSource()
		{
			// Start with an empty array so CreateServerItems and FindSite work before Load runs.
			Items = new ConfigBuilder.ItemData[0];
		}

		public ConfigBuilder.ItemData[] Items { get; private set; }

		internal void Load()
		{
			ReadOnlyCollection<string> sites = ixrivio.GetSiteList();
			// Each Load replaces the whole item set, one item per site; an empty site list leaves
			// no items.
			Items = new ConfigBuilder.ItemData[sites.Count];
			for (int i = 0; i < sites.Count; i++)
			{
				string site = sites[i];

				ConfigBuilder.ConfigDefs cd = new ConfigBuilder.ConfigDefs();

				cd.quality = ConfigBuilder.OPCQuality.GOOD;
				cd.activeDef = true;
				cd.accRightSpecified = true;
				cd.accRight = ConfigBuilder.OPCAccess.READABLE;
				cd.dataTypeSpecified = true;
				cd.dataType = drvtypes.Type.FLOAT;
				cd.deviceAddrSpecified = true;
				cd.deviceAddr = String.Empty;
				cd.deviceIDSpecified = true;
				cd.deviceID = site;
				cd.qualitySpecified = true;
				cd.scanRateSpecified = true;
				cd.scanRate = 0;
				cd.signalTypeSpecified = true;
				cd.signalType = ConfigBuilder.SignalType.INTERN;

				Items[i] = new ConfigBuilder.ItemData();
				Items[i].name = "Sites." + site;
				// Site names must parse as integers, or int.Parse throws and Load stops partway.
				// This number is the handle that FindSite and getDAItemQuality match on.
				Items[i].handle = int.Parse(site);
				Items[i].itemDefs = cd;
			}
		}

		internal void CreateServerItems(AddItem cbAddItem)
		{
			foreach (ConfigBuilder.ItemData item in Items)
			{
				short constAccess = (short)item.itemDefs.accRight;
				// -1 is passed when no scan rate is given; items built by Load always specify 0.
				int scanRate = -1;
				if (item.itemDefs.scanRateSpecified) { scanRate = item.itemDefs.scanRate; }

				// An item with no value gets a zero or empty default of its data type. An array
				// type gets a one-element array.
				if (item.Value == null)
				{
					if (item.itemDefs.dataTypeSpecified)
					{
						Type typ = drvtypes.Type.GetSystemType(item.itemDefs.dataType);
						// handle arrays
						if (typ.IsArray)
						{
							Type eltype = typ.GetElementType();
							object obj = CreateObject(eltype);

							ArrayList list = new ArrayList();
							list.Add(obj);
							// create array with one element
							item.Value = list.ToArray(eltype);
						} // scalar
						else
						{
							item.Value = CreateObject(typ);
						}
					}
					else { item.Value = String.Empty; }
				}
				// Notice: If there is any error while registering the item with the OPC server, 
				// AddItem will return an error back. SRCError should be 0 otherwise!
				int SRCerror = cbAddItem(item.handle, item.name, constAccess, item.Value, 192, DateTime.UtcNow, scanRate);
				// record the server error on the item
				if (SRCerror != 0)
				{
					item.Error = SRCerror;
				}

			}
		}

		/// <summary>
		/// Returns the first item with this handle, or null when none matches.
		/// </summary>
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
			System.Collections.Generic.Dictionary<int, List<IxrivioAlarm>> sites = new Dictionary<int, List<IxrivioAlarm>>();

			foreach (IxrivioAlarm alarm in alarms)
			{
				if (!sites.ContainsKey(alarm.IxrivioId))
				{
					sites.Add(alarm.IxrivioId, new List<IxrivioAlarm>());
				}
				sites[alarm.IxrivioId].Add(alarm);
			}
			return sites;
		}

		/// <summary>
		/// Returns the zero or empty value of the type, or null for any type not listed.
		/// </summary>
		private object CreateObject(Type typ)
		{
			if (typ == typeof(object))
				return new object();
			else if (typ == typeof(sbyte))
				return (sbyte)0;
			else if (typ == typeof(byte))
				return (byte)0;
			else if (typ == typeof(short))
				return (short)0;
			else if (typ == typeof(ushort))
				return (ushort)0;
			else if (typ == typeof(int))
				return (int)0;
			else if (typ == typeof(uint))
				return (uint)0;
			else if (typ == typeof(long))
				return (long)0;
			else if (typ == typeof(ulong))
				return (ulong)0;
			else if (typ == typeof(float))
				return (float)0;
			else if (typ == typeof(double))
				return (double)0;
			else if (typ == typeof(decimal))
				return (decimal)0;
			else if (typ == typeof(DateTime))
				return default(DateTime);
			else if (typ == typeof(TimeSpan))
				return default(TimeSpan);
			else if (typ == typeof(bool))
				return (bool)false;
			else if (typ == typeof(string))
				return String.Empty;
			else if (typ == typeof(System.Xml.XmlQualifiedName))
				return new System.Xml.XmlQualifiedName();
			else
				return null;
		}

	}
}
