/*
 * Collects statistics on sent payloads: the call count, total, minimum and maximum byte lengths
 * and encode times, with averages computed when read.
 */
using System;

namespace AGAP
{

	public class MetricTracker
	{
		public MetricTracker()
		{
			timesCalled = 0 ;
			bytesSent = 0 ;
			maxBytesSent = 0 ;
			// Minimums start at the type maximum and maximums at zero or the type minimum, so the
			// first Track call sets both. For example, after Track(120,5) and Track(80,9),
			// MinBytes is 80, MaxBytes is 120, AvgBytes is 100 and AvgTime is 7.
			minBytesSent = UInt32.MaxValue ;
			minEncodeTime = long.MaxValue ;
			maxEncodeTime = long.MinValue ;
		}

		public void Track( int dataLength, long encodeTime )
		{
			// dataLength is cast to uint, and the byte total accumulates in a uint.
			uint len = (uint)dataLength ;
			++timesCalled ;
			bytesSent += len ;
			totalEncodeTime += encodeTime ;

			if ( len < minBytesSent )
			{
				minBytesSent = len ;
			}

			if ( len > maxBytesSent )
			{
				maxBytesSent = len ;
			}

			if ( encodeTime < minEncodeTime )
			{
				minEncodeTime = encodeTime ;
			}

			if ( encodeTime > maxEncodeTime )
			{
				maxEncodeTime = encodeTime ;
			}
		}
		public override string ToString()
		{
			// Prints the count, then bytes as total/min/max/average, then times in the same order.
			return string.Format("c: {0} Bytes: ({1} / {2} / {3} / {4} )   Time : ( {5} / {6} / {7} / {8} )" , Count,TotalBytes,MinBytes,MaxBytes,AvgBytes,TotalTime,MinTime,MaxTime,AvgTime) ;
		}

		public float AvgBytes
		{
			get
			{
				return (float)bytesSent/timesCalled ;
			}
		}

		public long TotalTime
		{
			get
			{
				return totalEncodeTime ;
			}
		}
		public long MinTime
		{
			get
			{
				return minEncodeTime ;
			}
		}

		public long MaxTime
		{
			get
			{
				return maxEncodeTime ;
			}
		}

		public float AvgTime
		{
			get
			{
				return (float)totalEncodeTime/(float)timesCalled ;
			}
		}

		public uint MinBytes
		{
			get
			{
				return minBytesSent ;
			}
		}

		public uint MaxBytes
		{
			get
			{
				return maxBytesSent ;
			}
		}

		public int Count
		{
			get
			{
				return timesCalled ;
			}
		}

		public uint TotalBytes
		{
			get
			{
				return bytesSent ;
			}
		}

		private int timesCalled ;
		private uint bytesSent ;
		private uint maxBytesSent ;
		private uint minBytesSent ;
		private long minEncodeTime ;
		private long maxEncodeTime ;
		private long totalEncodeTime ;

	}

}
