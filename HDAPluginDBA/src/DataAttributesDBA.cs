/*
 * Answers attribute reads for one item. It splits the item's dot-separated name into site, channel
 * and attribute, asks the IIxrivio connection for attribute values per timestamp, and appends
 * them, converted by attribute ID, to the caller's DataPointAttr entries. For each returned
 * timestamp it also adds fixed data type, machine name, process name and item ID values to the
 * entries that ask for those attributes. The caller owns the idat array and its lists; this class
 * only appends to them.
 */
using System;
using System.Configuration;
using System.Collections.Generic;

using Tellano.IxrivioOPC.IxrivioConnection;
using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;
using IxrivioLogManager;

namespace HDAPluginDBA
{
    /// <summary> Summary for DataAttributesDBA.
    /// </summary>
    public class DataAttributesDBA
    {
        /// <summary>
        /// These attribute IDs are matched against DataPointAttr.attributeID, and ConvertVal uses
        /// them to pick the result type.
        /// </summary>
        private const int DataTypeAttribute = 1;
        private const int DescriptionAttribute = 2;
        private const int EngineeringUnitsAttribute = 3;
        private const int SteppedAttribute = 4;
        private const int ArchivingAttribute = 5;
        private const int DeriveEquationAttribute = 6;
        private const int NodeNameAttribute = 7;
        private const int ProcessNameAttribute = 8;
        private const int SourceNameAttribute = 9;
        private const int SourceTypeAttribute = 10;
        private const int NormalMaximumAttribute = 11;
        private const int NormalMinimumAttribute = 12;
        private const int ItemIdAttribute = 13;
        private const int MaxTimeIntervalAttribute = 14;
        private const int MinTimeIntervalAttribute = 15;
        private const int ExceptionDeviationAttribute = 16;
        private const int ExceptionDeviationTypeAttribute = 17;
        private const int HighEntryLimitAttribute = 18;
        private const int LowEntryLimitAttribute = 19;

        private HandleList itemHandles;
        private DataRawDBA dataRawHnd;
        /// <summary>
        /// One connection shared by all instances, created by the static field initializer.
        /// </summary>
        private static IIxrivio ixrivio = IxrivioFactory.Create();
        
        public DataAttributesDBA(HandleList itemHandList, DataRawDBA rawHnd)
        {
            itemHandles = itemHandList;
            dataRawHnd = rawHnd;
        }

        
        /// <summary> Get the attributes for an item </summary>
        /// <param name="item">The item </param>
        /// <param name="idat">The attributes of the item </param>
        /// <param name="startTime">Start time for data - not relevant for summary data</param>
        /// <param name="endTime">End time for data - not relevant for summary data</param>
        public int GetItemData(ItemInfo item, DataPointAttr[] idat, DateTime startTime, DateTime endTime)
        {
	         try
	        {
                LogWriter.LogInfo("DataAttributesDBA.GetItemData item:" + item.Name + " tag:" + item.Tag + " Start:" + startTime.ToString() + " End:" + endTime.ToString());

	            // The outer key is the timestamp and the inner key the attribute ID, with the raw
	            // text as the value; an empty result adds nothing, and the method returns Ok.
	            Dictionary<DateTime, Dictionary<int, string>> attributes = GetIxrivioDataAttributes(item.Name, startTime, endTime);
                foreach (DateTime time in attributes.Keys)
                {
                    foreach (int attributeID in attributes[time].Keys)
                    {
                        try
                        {
                            // Every idat entry with a matching ID gets the value, so repeated
                            // requests for one attribute are each filled; val and timestamp grow
                            // together and keep the same index.
                            for (int ii = 0; ii < idat.Length; ii++)
                            {
                                DataPointAttr attr = idat[ii];
                                if (attributeID == attr.attributeID)
                                {
                                    attr.timestamp.Add(time);
                                    attr.val.Add(ConvertVal(attributeID, attributes[time][attributeID]));
                                }

                            }
                        }
                        catch (Exception exc)
                        {
                            // A failed conversion stops the whole read with Fail; values already
                            // appended stay in idat.
                            LogWriter.LogException("DataAttributesDBA.GetItemData failed:" + exc.Message, exc);
                            return HRESULTS.Fail;
                        }
                    }

                    // These four attributes are filled for every timestamp the connection
                    // returned, in addition to anything it returned for them.
                    for (int ii = 0; ii < idat.Length; ii++)
                    {
                        DataPointAttr attr = idat[ii];
                        if (idat[ii].attributeID == DataTypeAttribute)
                        {
                            attr.timestamp.Add(time);
                            // The fixed text is converted like any other DataType value, giving a
                            // boxed Int16.
                            attr.val.Add(ConvertVal(DataTypeAttribute, "5"));
                        }
                        else if (idat[ii].attributeID == NodeNameAttribute)
                        {
                            attr.timestamp.Add(time);
                            attr.val.Add(Environment.MachineName);
                        }
                        else if (idat[ii].attributeID == ProcessNameAttribute)
                        {
                            attr.timestamp.Add(time);
                            // Uses the CurrServerProgID app setting when it is present, otherwise
                            // the built-in name.
                            attr.val.Add(System.Configuration.ConfigurationManager.AppSettings["CurrServerProgID"] ?? "Tellano.IXRIVIO.OPC.HDA");
                        }
                        else if (idat[ii].attributeID == ItemIdAttribute)
                        {
                            attr.timestamp.Add(time);
                            attr.val.Add(item.Name);
                        }
                    }
                    
                }
	        }
	        catch (Exception exc)
	        {
                LogWriter.LogException("DataAttributesDBA.GetItemData failed:" + exc.Message, exc);
                throw;
	        }
            return HRESULTS.Ok;
        }

        internal Dictionary<DateTime, Dictionary<int, string>> GetIxrivioDataAttributes(string ixrivioReference, DateTime startTime, DateTime endTime)
        {
            // The last three dot-separated parts are the site, the channel and the attribute part,
            // so the name needs at least three parts: "Sites.S1.C1.Line-Temp" gives site S1,
            // channel C1 and last part "Line-Temp".
            string[] itemParts = ixrivioReference.Split(new char[] { '.' });
            string site = itemParts[itemParts.Length - 3].Trim();
            string channel = itemParts[itemParts.Length - 2].Trim();
            string attribute = itemParts[itemParts.Length - 1].Trim();
            // Only the text after the last '-' is passed on, here "Temp"; a last part without a
            // '-' sends an empty attribute.
            if(attribute.Contains("-"))
            {
                attribute = attribute.Substring(attribute.LastIndexOf('-')+1).Trim();
            }
            else
            {
                attribute = string.Empty;
            }
            return ixrivio.GetAttributes(site, channel, attribute, startTime, endTime);
        }


        /// <summary>
        /// Turns the raw text into the .NET type used for the attribute ID: Int16, string, Boolean
        /// or Double, with unknown IDs kept as strings. The Convert calls use the current culture,
        /// so "1.5" parses as a Double only where '.' is the decimal separator.
        /// </summary>
        private object ConvertVal(int id, string sdat)
        {
            object retval;
	        try
	        {
                switch (id)
                {
                    case DataTypeAttribute:
                    case ExceptionDeviationTypeAttribute:
                        retval = Convert.ToInt16(sdat);
                        break;
                    case DescriptionAttribute:
                    case EngineeringUnitsAttribute:
                    case DeriveEquationAttribute:
                    case NodeNameAttribute:
                    case ProcessNameAttribute:
                    case SourceNameAttribute:
                    case SourceTypeAttribute:
                    case ItemIdAttribute:
                        retval = sdat;
                        break;
                    case SteppedAttribute:
                    case ArchivingAttribute:
                        retval = Convert.ToBoolean(sdat);
                        break;
                    case NormalMaximumAttribute:
                    case NormalMinimumAttribute:
                    case MaxTimeIntervalAttribute:
                    case MinTimeIntervalAttribute:
                    case ExceptionDeviationAttribute:
                    case HighEntryLimitAttribute:
                    case LowEntryLimitAttribute:
                        retval = Convert.ToDouble(sdat);
                        break;
                    default:
                        retval = sdat;
                        break;
                }                      
            }
	        catch (Exception exc)
	        {
		         // Any conversion error is rethrown with the text and the attribute ID, and the
		         // original error is kept as the inner exception.
		         throw new Exception("Could not convert " + sdat + " to type " + id.ToString(), exc);   
	        }
            return retval;

        }
    }
}
