// Stands in for Prime31's StoreKitTransaction (the iOS store plugin), which StoreManager only keeps a saved list of.
public class StoreKitTransaction
{
}
