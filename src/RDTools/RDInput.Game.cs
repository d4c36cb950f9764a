// The parts of the input layer that follow the player's settings and the running level.
public static partial class RDInput
{
	public static bool persistenceSwapped => Persistence.GetSwapP1AndP2Controls();

	// Exchanges the two players' schemes (and so their hands and sides); save keeps the choice in the settings.
	public static void SwapP1AndP2Controls(bool save = false)
	{
		int scheme = p1.schemeIndex;
		p1.schemeIndex = p2.schemeIndex;
		p2.schemeIndex = scheme;
		if (save) Persistence.SetSwapP1AndP2Controls(actuallySwapped);
		SetPlayerSoundPanning();
		if (scnGame.instance != null) scnGame.instance.SwitchPlayers();
	}

	static float[] playerSoundPan;

	public static float GetPlayerSoundPan(RDPlayer player)
	{
		if (playerSoundPan == null) SetPlayerSoundPanning();
		return playerSoundPan[(int)player];
	}

	// In two-player mode each player's sounds lean to the side of their hand, by the panning strength set for 2P.
	public static void SetPlayerSoundPanning()
	{
		playerSoundPan = new float[2];
		float strength = Persistence.GetPanningStrength2P() / 100f;
		float p1Side = p1.schemeIndex == 0 ? 1f : -1f;
		playerSoundPan[(int)RDPlayer.P1] = p1Side * strength;
		playerSoundPan[(int)RDPlayer.P2] = -p1Side * strength;
	}
}
