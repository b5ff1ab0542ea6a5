/*
 * Holds a player's profile as read from the script data of a server response: identity, test flag,
 * segments, gifts, level progress, currencies, unlocks and virtual goods. InitWithResponse fills
 * the fields in one pass, parsing each section on its own, and sets valid last. Object sections
 * the server omits leave their fields untouched. The unlock lists and progress maps become null
 * when their data has an unexpected shape.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;

using XmlNode = System.Xml.XmlNode;

#region ServerData

public class ServerData
{
	/// <summary>
	/// Starts false, stays false after an error response, and becomes true only once
	/// InitWithResponse has run to its end.
	/// </summary>
	public bool valid;
	
	public bool? isTestUser;
	
	public string playerId;
	public string displayName;
	
	public string userName;
	public string password;
	public string facebookId;

	public long? hclCasual;
	public long? hclNinja;

	public Dictionary<string,object> casualProgress;
	public Dictionary<string,object> ninjaProgress;

	public List<string> roadBlocksUnlocked;
	public List<string> boostersUnlocked;
	public List<string> bonusesUnlocked;

	public long? hardCoins;
	public long? softCoins;
	public bool? didSpendMoney;

	public Dictionary<string, int> vGoods;
	
	public Dictionary<string, string> segments;
	public Dictionary<string, bool> gifts;

	public ServerData()
	{
	
	}
	
	/// <summary>
	/// Checks the strings "true" and "false" when GetBoolean finds no value. Any other string, such
	/// as "True" or "yes", still yields null, because the comparison is exact.
	/// </summary>
	private bool? ExtendedGetBoolean(GSData data, string key)
	{
		bool? result = data.GetBoolean(key);
		
		if (!result.HasValue)
		{
			// Might be because "true" / "false" values are actually strings, when serialized from XML...
			string str = data.GetString(key);

			if (str != null)
			{
				if (str == "true")
				{
					result = true;
				}
				else if (str == "false")
				{
					result = false;
				}
			}
		}
		
		return result;
	}

	public void InitWithResponse(GSTypedResponse response)
	{
		// On an error response only valid changes; every other field keeps whatever it held
		// before.
		if (response.HasErrors)
		{
			valid = false;
			return;
		}
		
		GSData data = response.ScriptData;
		// Plain values are assigned without a presence check. On a reused instance, a key missing
		// from the response replaces the old value with whatever GetString returns for it.
		this.playerId = data.GetString("playerId");
		this.facebookId = data.GetString("facebookId");
		
		this.userName = data.GetString("uname");
		this.password = data.GetString("pwd");
		this.displayName = data.GetString("displayName");

		this.isTestUser = data.GetBoolean("testUser");

		GSData segmentData = data.GetObject("segments");

		if (segmentData != null)
		{
			this.didSpendMoney = ExtendedGetBoolean(segmentData, "IAP");
			this.segments = new Dictionary<string, string>();

			var allKeys = segmentData.BaseData.Keys;
			foreach (string oneKey in allKeys)
			{
				var rawValue = segmentData.BaseData[oneKey];

				// Only string values are copied. Numbers, booleans or nested objects under
				// segments are skipped, though IAP was already read above in either string or
				// boolean form.
				if (rawValue is string)
				{
					this.segments[oneKey] = (string)rawValue;
				}
			}
		}

		GSData giftData = data.GetObject("gifts");

		if (giftData != null)
		{
			this.gifts = new Dictionary<string, bool>();
			var allKeys = giftData.BaseData.Keys;
			foreach (string oneKey in allKeys)
			{
				// Only the keys matter: every gift key maps to true, whatever its stored value.
				this.gifts[oneKey] = true;
			}
		}

		GSData hcl = data.GetObject("hcl");
		if( hcl != null )
		{
			this.hclCasual = hcl.GetNumber( "Casual" );
			this.hclNinja = hcl.GetNumber( "Ninja" );
		}
		
		// Road blocks unlocked
		try
		{
			GSData roadBlocksData = data.GetObject("RoadBlocksUnlocked");
			if (roadBlocksData != null)
			{
				roadBlocksUnlocked = new List<string>(1);

				var keys = roadBlocksData.BaseData.Keys;
				foreach (string rbKey in keys)
				{
					// The cast throws for any value that is not a bool. That discards the whole
					// list and sets it to null, rather than keeping the keys read so far. Keys set
					// to false are left out. Boosters and bonuses below follow the same rule.
					bool bVal = (bool)roadBlocksData.BaseData[rbKey];
					if (bVal)
					{
						roadBlocksUnlocked.Add(rbKey);
					}
				}
			}
		}
		catch (System.Exception e)
		{
			roadBlocksUnlocked = null;
			Debug.LogException(e);
		}
		
		// Boosters unlocked
		try
		{
			GSData boostersData = data.GetObject("BoostersUnlocked");
			if (boostersData != null)
			{
				boostersUnlocked = new List<string>(1);
				
				var keys = boostersData.BaseData.Keys;
				foreach (string boosterKey in keys)
				{
					var bVal = (bool)boostersData.BaseData[boosterKey];
					if (bVal)
					{
						boostersUnlocked.Add(boosterKey);
					}
				}
			}
		}
		catch (System.Exception e)
		{
			boostersUnlocked = null;
			Debug.LogException(e);
		}
		
		// Bonuses unlocked
		try
		{
			GSData bonusesData = data.GetObject("BonusesUnlocked");
			if (bonusesData != null)
			{
				bonusesUnlocked = new List<string>(1);
				
				var keys = bonusesData.BaseData.Keys;
				foreach (string bonusKey in keys)
				{
					var bVal = (bool)bonusesData.BaseData[bonusKey];
					if (bVal)
					{
						bonusesUnlocked.Add(bonusKey);
					}
				}
			}
		}
		catch (System.Exception e)
		{
			bonusesUnlocked = null;
			Debug.LogException(e);
		}

		this.hardCoins = data.GetNumber("hardCoins");
		this.softCoins = data.GetNumber("softCoins");

		// Each value goes through double before int, so whole and fractional numbers both convert.
		// A value beyond the int range makes Convert.ToInt32 throw, which also leaves valid unset.
		GSData vGoodsData = data.GetObject("VGoods");
		if (vGoodsData != null)
		{
			var allKeys = vGoodsData.BaseData.Keys;

			this.vGoods = new Dictionary<string, int>(allKeys.Count);

			foreach (string oneKey in allKeys)
			{
				// Convert.ToInt32 rounds to the nearest even integer, for example 2.5 -> 2 and 3.5
				// -> 4. A value that cannot be converted to a number throws here, outside any try,
				// so valid is never set.
				double val = Convert.ToDouble(vGoodsData.BaseData[oneKey]);
				vGoods[oneKey] = Convert.ToInt32(val);
			}
		}

		GSData level_progress = data.GetObject("level_progress");
		if( level_progress != null )
		{
			try
			{
				// Casual and Ninja must each be a nested GSData. A missing key gives an empty map,
				// while any other shape throws and sets both maps to null, even if Casual was
				// already read. When level_progress itself is absent, both fields keep their
				// previous values.
				Dictionary<string , object> dict = (Dictionary<string , object>)( level_progress.BaseData );
				object v;
				if( !dict.TryGetValue( "Casual" , out v ) )
					this.casualProgress = new Dictionary<string, object>(0);
				else
					this.casualProgress = (Dictionary<string , object>)( ((GSData)v).BaseData );

				if( !dict.TryGetValue( "Ninja" , out v ) )
					this.ninjaProgress = new Dictionary<string, object>(0);
				else
					this.ninjaProgress = (Dictionary<string , object>)( ((GSData)v).BaseData );
			}
			catch( Exception e )
			{
				Debug.LogException( e );
				this.casualProgress = null;
				this.ninjaProgress = null;
			}
		}

		// this must be at the end of the method
		valid = true;
	}
}

#endregion // ServerData
