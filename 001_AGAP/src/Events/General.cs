/*
 * Plain record of one general event: its name, encoded JSON value and encoding time.
 */
namespace AGAP.Events
{
	class General
	{
		public string Value ;
		public long EncodeTime ;
		public string Name ;

		public General() {}

		public General( string n, string v, long time )
		{
			Name = n ;
			Value = v ;
			EncodeTime = time ;
		}
	}
}
