/*
 * Prepare must run before QuantityLabel is read; it formats Quantity with group separators and no
 * decimals.
 */
using System;

class MunitionDisplay
{
	private string quantityLabel;

	internal String MunitionName { get; set; }

	internal int Quantity { get; set; }

	internal string QuantityLabel
	{
		get { return this.quantityLabel; }
	}

	internal void Prepare()
	{
        quantityLabel = string.Format("{0:n0}", Quantity);
	}
}
