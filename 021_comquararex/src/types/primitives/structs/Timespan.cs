/*
 * Represents a time interval with an optional start, an optional end and a period string. A
 * missing bound counts as open: the millisecond getters map it to Int64.MinValue or
 * Int64.MaxValue, which containsInstant and intersects rely on. The interval converts to and from
 * a map of epoch milliseconds, a JSON object and a comma-separated string, and compare serves only
 * as an equality test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.quararex.common.utils;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives.structs
{
	public class Timespan
	{
		public static readonly String START = "start";
		public static readonly String END = "end";
		public static readonly String PERIOD = "period";
		
		public static readonly String DEFAULT_PERIOD = "00:00:00:00:01:00";
		
		/// <summary>
		/// Null marks that side of the interval as unbounded.
		/// </summary>
		protected DateTime? _start = null;
		protected DateTime? _end = null;
		protected String _period = DEFAULT_PERIOD;
		
		/*
		 * Default constructor 
		 */
		public Timespan()
		{
		}
		
		public Timespan(DateTime start, DateTime end, String period)
		{
			_start = start;
			_end = end;
			_period = period;
		}
		
		public DateTime? getStart()
		{
			return _start;
		}
		
		public void setStart(DateTime value)
		{
			_start = value;
		}
		
		public DateTime? getEnd()
		{
			return _end;
		}
		
		public void setEnd(DateTime value)
		{
			_end = value;
		}
		
		public String getPeriod()
		{
			return _period;
		}
		
		public void setPeriod(String value)
		{
			_period = value;
		}
		
		
		/**
		 * Returns normalized start date
		 * @return
		 */
		public DateTime? getEffectiveStart()
		{
			return getStart();
		}
		
		/**
		 * Returns normalized end date
		 * @return
		 */
		public DateTime? getEffectiveEnd()
		{
			return getEnd();
		}
		
		/// <summary>
		/// Unlike getEffectiveStartTime, an unset start stays null instead of becoming a sentinel.
		/// </summary>
		public long? getEffectiveStartTimeWithNull()
		{
			if(getStart()!=null)
			{
				return DateUtilities.ToJavaTime(getStart().Value);
			}
			else
			{
				return null;
			}
		}

		public long? getEffectiveEndTimeWithNull()
		{
			if(getEnd()!=null)
			{
				return DateUtilities.ToJavaTime(getEnd().Value);
			}
			else
			{
				return null;
			}
		}
		
		
		/**
		 * Returns UTC time of effective start
		 * If start is unspecified, Long.MIN_VALUE is used
		 * @return
		 */
		public long getEffectiveStartTime()
		{
			// Int64.MinValue makes the lower-bound check in containsInstant pass for any time.
			if(getStart()!=null)
			{
				return DateUtilities.ToJavaTime(getStart().Value);
			}
			else
			{
				return Int64.MinValue;
			}
		}
		
		/**
		 * Returns UTC time of effective end
		 * If end is unspecified, Long.MAX_VALUE is used
		 * @return
		 */
		public long getEffectiveEndTime()
		{
			if(getEnd()!=null)
			{
				return DateUtilities.ToJavaTime(getEnd().Value);
			}
			else
			{
				return Int64.MaxValue;
			}
		}
		
		public bool isUnbounded()
		{
			return (getStart()==null) && (getEnd()==null);
		}

		/// <summary>
		/// The argument is cast to Timespan, so any other type throws InvalidCastException.
		/// </summary>
		public int CompareTo(Object value)
		{
			return compare(this, (Timespan)value);
		}
		
		public bool containsInstant(DateTime time)
		{
			//UTC value for time
			long cTime = DateUtilities.ToJavaTime(time);
			return containsInstant(cTime);
		}
		
		public bool containsInstant(long time)
		{
			// Both ends are inclusive: with start 1000 and end 2000, 2000 is contained and 2001 is
			// not.
			return ((time >= getEffectiveStartTime()) && (time <= getEffectiveEndTime()));
		}

		/**
		 * Returns true if the intervals intersect 
		 * @param interval
		 * @return
		 */
		public bool intersects(Timespan interval)
		{
			// Testing each interval's ends against the other covers partial overlap and either
			// interval lying inside the other; for example, [1000,2000] and [1500,3000] meet at
			// the first check because 1500 lies in [1000,2000].
			if(this.containsInstant(interval.getEffectiveStartTime()))
				return true;
			
			if(this.containsInstant(interval.getEffectiveEndTime()))
				return true;
			
			if(interval.containsInstant(this.getEffectiveStartTime()))
				return true;
			
			if(interval.containsInstant(this.getEffectiveEndTime()))
				return true;
			
			return false;
		}
		
		public static Timespan fromMap(Dictionary<String, Object> props)
		{
			Timespan p = new Timespan();
			// Absent keys give null, and values that are neither DateTime nor long leave the bound
			// unset.
			Object start = props.ContainsKey(START) ? props[START] : null;
			Object end = props.ContainsKey(END) ? props[END] : null;
			
			// A long here is read as the epoch milliseconds that toMap writes.
			if(start is DateTime)
			{
				p.setStart((DateTime)start);
			}
			if(start is long)
			{
				p.setStart(DateUtilities.ToDateTime((long)start));
			}

			if(end is DateTime)
			{
				p.setEnd((DateTime)end);
			}
			if(end is long)
			{
				p.setEnd(DateUtilities.ToDateTime((long)end));
			}

			
			// PERIOD is read with the indexer, so a map without it throws KeyNotFoundException;
			// fromJSON instead falls back to DEFAULT_PERIOD.
			p.setPeriod((String)props[PERIOD]);
			return p;
		}
		
		public static Timespan fromJSON(JObject props)
		{
			Timespan p = new Timespan();

			// Newtonsoft stores JSON integers as Int64, so epoch-millisecond times in the input
			// match the long branches below.
			Object start = props[START] != null ? ((JValue) props[START]).Value : null;
			Object end = props[END] != null ? ((JValue)props[END]).Value : null;
			
			if(start!=null)
			{
				if(start is DateTime)
				{
					p.setStart((DateTime)start);
				}
				if(start is long)
				{
					p.setStart(DateUtilities.ToDateTime((long)start));
				}
			}
			
			if(end!=null)
			{
				if(end is DateTime)
				{
					p.setEnd((DateTime)end);
				}
				if(end is long)
				{				
					p.setEnd(DateUtilities.ToDateTime((long)end));
				}
			}
			
			JValue period_ = (JValue) props[PERIOD];
			String period = DEFAULT_PERIOD;
			if(period_!=null)
			{
				period = period_.Value.ToString();
			}
			p.setPeriod(period);
			
			return p;
		}
		
		/// <summary>
		/// Unset bounds are left out, so fromMap reads them back as null.
		/// </summary>
		public Dictionary<String, Object> toMap()
		{
			Dictionary<String, Object> map = new Dictionary<String, Object>();
			
			if(getStart()!=null)
			{
				map.Add(START, DateUtilities.ToJavaTime(getStart().Value));
			}
			
			if(getEnd()!=null)
			{
				map.Add(END, DateUtilities.ToJavaTime(getEnd().Value));
			}
			
			map.Add(PERIOD, getPeriod());
			return map;
		}
		
		/// <summary>
		/// Returns 0 only when period, start and end are all non-null and equal in both; any
		/// difference or null gives -1 whatever the argument order, so the result marks equality,
		/// not ordering.
		/// </summary>
		public int compare(Timespan v1, Timespan v2)
		{
			if(v1.getPeriod()!=null && v2.getPeriod()!=null)
			{
				int i = v1.getPeriod().CompareTo(v2.getPeriod());
				if(i!=0)
					return -1;
			}
			else
			{
				return -1;
			}
			
			if(v1.getStart()!=null && v2.getStart()!=null)
			{
				if(v1.getStart().Value.CompareTo(v2.getStart().Value)!=0)
					return -1;
			}
			else
			{
				return -1;
			}
			
			if(v1.getEnd()!=null && v2.getEnd()!=null)
			{
				if(v1.getEnd().Value.CompareTo(v2.getEnd().Value)!=0)
					return -1;
			}
			else
			{
				return -1;
			}
			
			return 0;
		}
		
		/// <summary>
		/// Writes "start,end,period" with an empty segment for each null; an unbounded default span
		/// gives two commas followed by DEFAULT_PERIOD.
		/// </summary>
		public override String ToString()
		{
			StringBuilder buff =  new StringBuilder();
			if(_start!=null)
			{
				buff.Append(DateUtilities.formatDateTime(_start.Value));
			}
			
			buff.Append(",");
			if(_end!=null)
			{
				buff.Append(DateUtilities.formatDateTime(_end.Value));
			}
			buff.Append(",");
			if(_period!=null)
			{
				buff.Append(_period);
			}
			return buff.ToString();
		}
		
		public static Timespan fromString(String value)
		{
			Timespan p = new Timespan();
			// Exactly three comma-separated parts are required; any other count returns a default
			// unbounded span with DEFAULT_PERIOD.
			String[] parts = value.Split(",".ToCharArray());

			if(parts.Length == 3)
			{
				if(parts[0].Trim().Length > 0)
				{
					try
					{
						// A date that fails to parse leaves the start null rather than failing the
						// whole string.
						p._start = (DateUtilities.parseDateTime(parts[0]));
					}
					catch (Exception)
					{
						p._start = null;
					}
				}
				if(parts[1].Trim().Length > 0)
				{
					try
					{
						p._end = (DateUtilities.parseDateTime(parts[1]));
					}
					catch (Exception)
					{
						p._end = null;
					}
				}

				
				// A blank segment keeps DEFAULT_PERIOD; otherwise the segment is stored untrimmed.
				if(parts[2].Trim().Length > 0)
				{
					try
					{
						p._period = parts[2];
					}
					catch (Exception)
					{
						p._period = null;
					}
				}				
			}
			return p;
		}
	}
}
