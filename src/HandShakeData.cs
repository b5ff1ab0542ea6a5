using GameSparks.Core;

/// <summary>
/// The data part of the handshake answer: the app versions the server asks for and the newest game
/// data versions with their download URLs. Values missing from the answer stay null.
/// </summary>
public class HandShakeData
{
	public bool valid;

	public string minForceVersion;
	public string minWarnVersion;

	public long? levelsVersionToUse;
	public long? settingsVersionToUse;

	public string levelsXmlURL;
	public string settingsXmlURL;

	public HandShakeData()
	{
	}

	public void InitWithResponse(GSTypedResponse response)
	{
		if (response.HasErrors || response.ScriptData == null)
		{
			valid = false;
			return;
		}

		GSData data = response.ScriptData;
		minForceVersion = data.GetString("minForceVersion");
		minWarnVersion = data.GetString("minWarnVersion");
		levelsVersionToUse = data.GetNumber("levelsVersion");
		settingsVersionToUse = data.GetNumber("settingsVersion");
		levelsXmlURL = data.GetString("levelsURL");
		settingsXmlURL = data.GetString("settingsURL");

		valid = true;
	}
}
