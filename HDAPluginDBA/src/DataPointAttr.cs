/*
 * Holds all values read for one attribute ID, where val[i] was taken at timestamp[i]; both lists
 * start empty.
 */
using System;
using System.Collections.Generic;

namespace HDAPluginDBA
{
	/// <summary>
	/// Summary description for DataPointAttr.
	/// </summary>
	public class DataPointAttr
	{
        public int attributeID;
        public List<object> val;
        public List<DateTime> timestamp;

        public DataPointAttr()
        {
            val = new List<object>();
            timestamp = new List<DateTime>();
        }
	}
}
