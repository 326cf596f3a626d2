/*
 * Holds one purchasable product's name, description, quantity, price and platform. Items sort by
 * quantity ascending and print as a JSON-like string.
 */
using UnityEngine;
using System;
using AGAP;

public class AppPurchaseItem : IComparable<AppPurchaseItem> {

	[AGAPData]
	public string name;
	public string description;

	public int quantity;

	[AGAPData]
	public float price;
	
	public string platform;

	/// <summary>
	/// Only quantity is compared: 5 against 10 gives -1, and equal quantities give 0 whatever the
	/// names or prices.
	/// </summary>
	public int CompareTo( AppPurchaseItem i ) {
		if ( quantity < i.quantity )
			return -1;
		if ( quantity > i.quantity )
			return 1;
		return 0;
	}

	public override string ToString () {
		return "{name: \"" + name + "\", description: \"" + description + "\", quantity: \"" + quantity + "\", price: \"" + price + "\"}";
	}
}
