// Stand-in for the GameSparks SDK's GameSparksUnity component, which starts the connection.
// Offline: on Start it reports the connection as not available.
using GameSparks.Core;
using UnityEngine;

public class GameSparksUnity : MonoBehaviour
{
	void Start()
	{
		if (GS.GameSparksAvailable != null) GS.GameSparksAvailable(GS.Available);
	}
}
