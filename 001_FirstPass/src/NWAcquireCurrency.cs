/*
 * Sends a request to buy coins or gems and applies the result locally. Send shows the network
 * loading indicator, queues the NWACQUIRECURRENCY request with OnReply as handler and logs a Bark
 * event. OnReply runs from the connection's Update, parses the generic reply, credits the currency
 * on success and records the outcome in success and isDone.
 */
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
using MongoDB.Bson;

public class NWAcquireCurrency
{
	/// <summary>
	/// Kept so OnReply knows which currency and amount to credit; a second Send before the reply
	/// overwrites it.
	/// </summary>
	NWAcquireCurrencyData itemData;
	public bool isDone;
	public bool success;

	public NWAcquireCurrency()
	{
	
	}
	
	public void Send( ObjectId accountID, PurchaseType purchaseType, int quantity )
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();

		IxnonexDebug.LogUI( "Entering NWAcquireItem.Send" );
		
		ClientConnection cc = new ClientConnection( OnReply );

		itemData = new NWAcquireCurrencyData( accountID, purchaseType, quantity );
		
		cc.Send( "NWACQUIRECURRENCY", itemData );
		
		if( purchaseType == PurchaseType.Coins )
		{
			Bark.Event( new string[]{"PLAYER", "BUYCOINS", "OUT", quantity.ToString()} );
		}
		else if( purchaseType == PurchaseType.Cash )
		{
			Bark.Event( new string[]{"PLAYER", "BUYGEMS", "OUT", quantity.ToString()} );
		}
	}

	public void OnReply( ClientConnection conn )
	{
		string rawMessage = conn.RawMessage();
		
		NWGenericReply reply = LitJson.JsonMapper.ToObject<NWGenericReply>( rawMessage );

		if( reply.errorCode == ErrorCode.SUCCESS )
		{
			// It's a gem if PurchaseType.Cash is the purchase type
			if( itemData.purchaseType == PurchaseType.Cash )
			{
				IxnonexDebug.Log( "GIVING THE PLAYER CASH : " + itemData.quantity);
				Globals.Player.UpdateGem( itemData.quantity );
			}
			// Otherwise they got coins!
			else if( itemData.purchaseType == PurchaseType.Coins )
			{
				IxnonexDebug.Log( "GIVING THE PLAYER COINS : " + itemData.quantity);
				Globals.Player.UpdateCoin( itemData.quantity );
			}

			IxnonexDebug.LogUI( "Currency acquired!" );
			success = true;
		}
		else
		{
			IxnonexDebug.LogUI( reply.message );
			success = false;
		}
		
		isDone = true;
		
		NetworkLoadingScreen.RemovePendingNetworkRequest();
	}
}
