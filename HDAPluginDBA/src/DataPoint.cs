/*
 * Plain field holders for history values: a value with quality and timestamp, the same plus
 * modification time, user and edit type, and an annotation text with its timestamps and user.
 */
using System;

namespace HDAPluginDBA
{
	/// <summary>
	/// Summary description for DataPoint.
	/// </summary>
	public class DataPoint
	{
        public object val;
        public int quality;
        public DateTime timestamp;
	}
	public class DataPointModified
	{
        public object val;
        public int quality;
        public DateTime timestamp;
        public DateTime modificationTime;
        public string user;
        public int editType;
	}
    public class DataPointAnnotation
    {
        public DateTime timestamp;
        public string Text;
        public DateTime AnnotationTime;
        public string User;
    }
}
