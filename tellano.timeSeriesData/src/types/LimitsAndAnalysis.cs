/*
 * Plain data holders for value and time ranges and for analysed unit and series details.
 * ValueLimits and TimeLimits start inverted, Min or Start at MaxValue and Max or End at MinValue,
 * so the first real value replaces them. A TimeLimits.Start of MaxValue marks an empty range in
 * the other code. The Analysed types have internal constructors, so only this assembly creates
 * them.
 */
using System;

namespace tellano.timeSeriesData.types
{
	public class ValueLimits
	{
		public int DP = 0;
        public double Min = double.MaxValue;
		public double Max = double.MinValue;

        public ValueLimits()
        {
        }

	}

	public class TimeLimits
	{
        public override string ToString()
        {
            return Start.ToString() + " - " + End.ToString(); 
        }
        public DateTime Start = DateTime.MaxValue;
        public DateTime End = DateTime.MinValue;
	}

	public class AnalysedUnits
	{
		internal AnalysedUnits() {}
		public int unitId;
		public ValueLimits limits = new ValueLimits();
	}

	public class AnalysedSeries
	{
		internal AnalysedSeries() {}
		public string id;
		public int unitId;
		public string unitStr;
		public string measurand;
		public string name;
		public int axisIndex;

        public override string ToString()
        {
            // A unitId of 255 prints as null.
            return string.Format("AnalysedSeries [id: {0}, units: {1}, unitStr: {2}, measurand: {3}, name: {4}, axisIndex: {5}]", 
                id == null ? "null" : id.ToString(),
                unitId == 255 ? "null" : unitId.ToString(),
                unitStr == null ? "null" : unitStr,
                measurand == null ? "null" : measurand.ToString(),
                name == null ? "null" : name.ToString(),
                axisIndex);
        }
	}

	public class AnalysedDetails
	{
		internal AnalysedDetails() {}
		public AnalysedUnits[] unitList;
		public AnalysedSeries[] seriesList;
	}		
}
