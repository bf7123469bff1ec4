/*
 * Turns each account, profile, ranking, shop and board-setup action into one web API call and
 * hands the answer to the matching delegate. Each call method builds its fields with Data and goes
 * through Send. Send records the Request in _requests and tells ConnectionHandler that a call went
 * out. When the Request completes or fails, Received takes it out of the list and tells
 * ConnectionHandler it came back. Answered then unwraps a successful body into its result, or
 * routes it to OnException. KillAllRequests drops whatever is still pending.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Makes every call to the game's web API through Request and raises one delegate per answer. The
/// server answers {"&lt;Method&gt;Result": value}, which the delegates get, or {"Error": text}. A request
/// that fails raises OnException(2000, method); a refused one OnException(2002, "&lt;Method&gt;Result: text").
/// </summary>
public class Services : Singleton<Services>
{
	public delegate void ResultDelegate(JSONObject result);
	public delegate void DoneDelegate();
	public delegate void AvailableDelegate(bool available);
	public delegate void SmartfoxConfigDelegate(string serverIp, int serverPort, string zoneName);
	public delegate void LeagueDelegate(List<JSONObject> users);
	public delegate void ExceptionDelegate(int errorCode, string errorMessage);

	public ResultDelegate OnAssetsLoaded;
	public SmartfoxConfigDelegate OnSmartfoxConfigLoaded;
	public ResultDelegate OnLoginCompleted;
	public ResultDelegate OnRegisterCompleted;
	/// <summary>
	/// LoginHandler listens for a sign-in identity with no player that the server answers with the
	/// identity's profile (FirstName, LastName). The server stand-in cannot ask the sign-in service for
	/// that profile, so it refuses such a login with "No player found in database. Client should do
	/// RegisterPlayer", which LoginHandler answers with the sign-in plug-in's own name; nothing raises this.
	/// </summary>
	public ResultDelegate OnRegisterOrConnect;
	public AvailableDelegate OnEmailAvailable;
	public AvailableDelegate OnDisplayNameAvailable;
	public ResultDelegate OnLinkAuthenticationCompleted;
	public DoneDelegate OnFacebookAccountAlreadyLinked;
	public DoneDelegate OnResetPasswordEmailSend;
	public DoneDelegate OnVerifyUserTokenCompleted;
	public ResultDelegate OnPlayerDetails;
	public ResultDelegate OnDisplayNamesReceived;
	public LeagueDelegate OnLeagueLoaded;
	public DoneDelegate OnProfileUpdated;
	public DoneDelegate OnInvitationSend;
	public ResultDelegate OnItemBought;
	public ResultDelegate OnPaymentCompleted;
	public ResultDelegate OnPurchaseOptionsReceived;
	public ResultDelegate OnSetupSaved;
	public ResultDelegate OnSetupLoaded;
	public DoneDelegate OnSetupDeleted;
	public ExceptionDelegate OnException;

	/// <summary>
	/// Requests sent and not yet answered. Received removes each one when it completes or fails,
	/// and KillAllRequests destroys and clears whatever is left.
	/// </summary>
	private List<Request> _requests = new List<Request>();

	#region Requests

	/// <summary>
	/// Sends one call; onResult gets the answer's result and the whole answer.
	/// </summary>
	private void Send(string method, JSONObject data, bool postRequest, Action<JSONObject, JSONObject> onResult)
	{
		Debug.Log("Services; Send; " + method);
		// The request is listed and ConnectionHandler hears of the call before the handlers are
		// attached. Both handlers start with Received, so a finished request leaves the list
		// whether it succeeded or failed.
		Request request = Request.Make(method, data, postRequest);
		_requests.Add(request);
		Singleton<ConnectionHandler>.Instance.CallSend(method);
		// The success path passes the raw body and the method name to Answered, which builds the
		// result key from that name.
		request.OnComplete += delegate(Request r) { Received(r); Answered(method, r.www.text, onResult); };
		request.OnError += delegate(Request r)
		{
			Received(r);
			Debug.Log("Services; request failed; " + method + "; " + r.www.error);
			// A transport failure reports only the method name, with code 2000, and onResult is
			// not called.
			RaiseException(2000, method);
		};
	}

	private void Received(Request request)
	{
		_requests.Remove(request);
		Singleton<ConnectionHandler>.Instance.CallReceived(request.method);
	}

	private void Answered(string method, string text, Action<JSONObject, JSONObject> onResult)
	{
		JSONObject reply = new JSONObject(text);
		// For method "Login" the key is "LoginResult". A body {"LoginResult": {...}} passes the
		// inner object as result and the whole body as reply. {"Error": "x"} raises 2002 with
		// "LoginResult: x". A body with neither raises 2001 with just "LoginResult". Error is
		// checked first, so it wins even when the result key is also present.
		string resultKey = method + "Result";
		if (reply.HasField("Error"))
		{
			RaiseException(2002, resultKey + ": " + reply["Error"].str);
		}
		else if (!reply.HasField(resultKey))
		{
			RaiseException(2001, resultKey);
		}
		else
		{
			onResult(reply[resultKey], reply);
		}
	}

	private void RaiseException(int errorCode, string errorMessage)
	{
		if (OnException != null) OnException(errorCode, errorMessage);
	}

	private static void Raise(ResultDelegate handler, JSONObject result)
	{
		// Both Raise overloads skip a handler nobody subscribed, so an answer with no listener is
		// dropped quietly.
		if (handler != null) handler(result);
	}

	private static void Raise(DoneDelegate handler)
	{
		if (handler != null) handler();
	}

	private static JSONObject Data(params string[] keysAndValues)
	{
		// Takes alternating names and values, so the count must be even: Data("email", e,
		// "password", p) gives {"email": e, "password": p}, and an odd count throws on the last
		// index. Data() gives an empty object. Numbers are passed in as their ToString text, e.g.
		// leagueId 3 as "3".
		JSONObject data = new JSONObject();
		for (int i = 0; i < keysAndValues.Length; i += 2)
		{
			data.AddField(keysAndValues[i], keysAndValues[i + 1]);
		}
		return data;
	}

	/// <summary>
	/// Drops every call still waiting for its answer; none of them raises anything.
	/// </summary>
	public void KillAllRequests()
	{
		// Null entries are skipped. The list is cleared once afterwards rather than through
		// Received, because the loop walks it by index.
		for (int i = 0; i < _requests.Count; i++)
		{
			if (_requests[i] != null) Destroy(_requests[i].gameObject);
		}
		_requests.Clear();
	}

	#endregion

	#region Accounts

	public void GetAssets()
	{
		Send("GetAssets", Data(), false, (result, reply) => Raise(OnAssetsLoaded, result));
	}

	public void LoadSmartfoxConfig()
	{
		Send("GetSmartFoxConfig", Data(), false, delegate(JSONObject result, JSONObject reply)
		{
			// Port arrives as a JSON number and is cast to int, so 9933 stays 9933 and a
			// fractional value would be truncated.
			if (OnSmartfoxConfigLoaded != null) OnSmartfoxConfigLoaded(result["Ip"].str, (int)result["Port"].n, result["Zone"].str);
		});
	}

	public void Login(string email, string password, int authTypeId, int platformTypeId)
	{
		// Both ids travel as decimal text, e.g. authTypeId 1 as "1". Like the other calls that
		// change data, this passes true for postRequest.
		Send("Login", Data("email", email, "password", password, "authTypeId", authTypeId.ToString(), "platformTypeId", platformTypeId.ToString()), true,
			(result, reply) => Raise(OnLoginCompleted, result));
	}

	public void Register(string displayName, string email, string password, int authTypeId)
	{
		Send("RegisterPlayer", Data("displayName", displayName, "email", email, "password", password, "authTypeId", authTypeId.ToString()), true,
			(result, reply) => Raise(OnRegisterCompleted, result));
	}

	public void IsEmailAvailable(string email)
	{
		Send("IsEmailAvailable", Data("email", email), false, delegate(JSONObject result, JSONObject reply)
		{
			if (OnEmailAvailable != null) OnEmailAvailable(result.b);
		});
	}

	public void IsDisplayNameAvailable(string displayName)
	{
		Send("IsDisplayNameAvailable", Data("displayName", displayName), false, delegate(JSONObject result, JSONObject reply)
		{
			if (OnDisplayNameAvailable != null) OnDisplayNameAvailable(result.b);
		});
	}

	/// <summary>
	/// Links the Facebook identity (its id and access token) to the signed-in account.
	/// </summary>
	public void LinkAuthentication(string email, string password, string userToken)
	{
		// authTypeId is fixed here, not taken from the caller. An answer whose AlreadyLinked is
		// true raises the parameterless OnFacebookAccountAlreadyLinked instead of handing the
		// result on, so exactly one of the two delegates fires per answer.
		Send("LinkAuthentication", Data("email", email, "password", password, "authTypeId", "2", "userToken", userToken), true, delegate(JSONObject result, JSONObject reply)
		{
			if (result["AlreadyLinked"].b)
			{
				Raise(OnFacebookAccountAlreadyLinked);
			}
			else
			{
				Raise(OnLinkAuthenticationCompleted, result);
			}
		});
	}

	public void SendResetPasswordEmail(string email)
	{
		Send("SendResetPasswordEmail", Data("email", email), true, (result, reply) => Raise(OnResetPasswordEmailSend));
	}

	public void VerifyUserToken(string userToken)
	{
		// The method string is "VerifyUsertoken", so Answered only accepts an answer that carries
		// "VerifyUsertokenResult". The result itself is ignored.
		Send("VerifyUsertoken", Data("userToken", userToken), false, (result, reply) => Raise(OnVerifyUserTokenCompleted));
	}

	public void SendInvitationEmail(string userToken, string email, string message)
	{
		Send("SendInvitationEmail", Data("userToken", userToken, "email", email, "message", message), true, (result, reply) => Raise(OnInvitationSend));
	}

	#endregion

	#region Profiles and rankings

	public void GetPlayerDetails(string userToken)
	{
		Send("GetPlayerDetails", Data("userToken", userToken), false, (result, reply) => Raise(OnPlayerDetails, result));
	}

	public void GetDisplayNames(string firstPartName)
	{
		Send("GetDisplayNames", Data("displayName", firstPartName), false, (result, reply) => Raise(OnDisplayNamesReceived, result));
	}

	public void GetPlayersRankingOrder(int leagueId, int page, int pageSize)
	{
		// page and pageSize are sent as text. OnLeagueLoaded gets the result array's elements, one
		// JSONObject each.
		Send("GetPlayersRankingOrder", Data("leagueId", leagueId.ToString(), "page", page.ToString(), "pageSize", pageSize.ToString()), false, delegate(JSONObject result, JSONObject reply)
		{
			if (OnLeagueLoaded != null) OnLeagueLoaded(result.list);
		});
	}

	/// <summary>
	/// Sends each profile field (AvatarUserItemId, BoardId, UnitImageSetId) with its new item id.
	/// </summary>
	public void UpdateProfile(Dictionary<string, string> profileFields, int gameId, string userToken)
	{
		// The fixed fields go in first, and each dictionary entry is appended after them with its
		// value sent exactly as given.
		JSONObject data = Data("gameId", gameId.ToString(), "userToken", userToken);
		foreach (KeyValuePair<string, string> field in profileFields)
		{
			data.AddField(field.Key, field.Value);
		}
		Send("UpdateProfile", data, true, (result, reply) => Raise(OnProfileUpdated));
	}

	#endregion

	#region Shop

	public void BuyUserItems(int itemTypeId, int userItemId, int cost, bool isDefault, string userToken)
	{
		// bool.ToString gives "True" or "False", so isDefault reaches the server capitalised.
		Send("BuyUserItems", Data("itemTypeId", itemTypeId.ToString(), "userItemId", userItemId.ToString(), "cost", cost.ToString(), "isDefault", isDefault.ToString(), "userToken", userToken), true,
			(result, reply) => Raise(OnItemBought, result));
	}

	public void GetITunesPurchaseOptions()
	{
		Send("GetITunesPurchaseOptions", Data(), false, (result, reply) => Raise(OnPurchaseOptionsReceived, result));
	}

	public void GooglePlayPaymentRequest(string userToken, string productId, string orderId, string receipt, string signature)
	{
		// Both store payments end in OnPaymentCompleted, so the delegate alone does not tell a
		// listener which store answered.
		Send("GooglePlayPayment", Data("userToken", userToken, "productId", productId, "orderId", orderId, "receipt", receipt, "signature", signature), true,
			(result, reply) => Raise(OnPaymentCompleted, result));
	}

	public void ITunesPaymentRequest(string userToken, int purchaseOptionId, string signature, string receipt, string store)
	{
		Send("ITunesPayment", Data("userToken", userToken, "purchaseOptionId", purchaseOptionId.ToString(), "signature", signature, "receipt", receipt, "store", store), true,
			(result, reply) => Raise(OnPaymentCompleted, result));
	}

	#endregion

	#region Board setups

	/// <summary>
	/// OnSetupSaved gets the whole answer, {"SaveBoardSetupResult": {"BoardSetups": {...}}}, as BoardSetupHandler reads it.
	/// </summary>
	public void SaveBoardSetup(int boardSetupId, XElement boardContent, string name, string userToken)
	{
		// XElement.ToString serialises the element and its children as indented XML text, which is
		// sent as one string field.
		Send("SaveBoardSetup", Data("boardSetupId", boardSetupId.ToString(), "boardContent", boardContent.ToString(), "name", name, "userToken", userToken), true,
			(result, reply) => Raise(OnSetupSaved, reply));
	}

	public void GetBoardSetup(int boardSetupId, string userToken)
	{
		Send("GetBoardSetup", Data("boardSetupId", boardSetupId.ToString(), "userToken", userToken), false, (result, reply) => Raise(OnSetupLoaded, result));
	}

	public void DeleteBoardSetups(int boardSetupId, string userToken)
	{
		// The answer's result is discarded; OnSetupDeleted only signals that the call succeeded.
		Send("DeleteBoardSetups", Data("boardSetupId", boardSetupId.ToString(), "userToken", userToken), true, (result, reply) => Raise(OnSetupDeleted));
	}

	#endregion
}
