/// <summary>
/// Values are pinned explicitly, so each store keeps its number if members are reordered. Unknown
/// as 0 is also the default.
/// </summary>
public enum StoreType
{
	Unknown	= 0, //will break if changed
	Dravotix	= 1, //will break if changed
	Weapon	= 2, //will break if changed
	Hat		= 3, //will break if changed
	Suit	= 4, //will break if changed
	Item	= 5, //will break if changed
	SuperItem = 6, //will break if changed
	Treasury= 7, //will break if changed
	Installable= 8 //will break if changed
}
