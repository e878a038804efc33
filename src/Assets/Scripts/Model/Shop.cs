/*
 * Holds one string constant used for receipt validation.
 */
using ServiceMessages;
using Lanes;

namespace Model 
{
	public class Shop
	{
		public const string VALIDATE_RECEIPT = "ShopValidateReceipt";
	}
}
