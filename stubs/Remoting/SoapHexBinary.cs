// Stands in for System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary, a .NET Framework class that
// .NET lacks. Only what 001_AGAP calls: the bytes, and ToString() as their hex.
using System;

namespace System.Runtime.Remoting.Metadata.W3cXsd2001
{
	public sealed class SoapHexBinary
	{
		public byte[] Value { get; set; }

		public SoapHexBinary(byte[] value)
		{
			Value = value;
		}

		public override string ToString()
		{
			return Convert.ToHexString(Value);
		}
	}
}
