/// <summary>
/// Offers to combine the local player with the account found behind a sign-in.
/// </summary>
public class PlayerCombineMenuController : MenuController {
	/// <summary>
	/// The account on this device; it is set together with RemotePlayer and Method only by SetMenu,
	/// since all three setters are private.
	/// </summary>
	public OurPlayerAccount LocalPlayer { get; private set; }
	public OurPlayerAccount RemotePlayer { get; private set; }
	public ElriNex.AuthMethod Method { get; private set; }

	/// <summary>
	/// Shared by the three public entry points below, which differ only in the AuthMethod they
	/// pass.
	/// </summary>
	void SetMenu(OurPlayerAccount localPlayer, OurPlayerAccount remotePlayer, ElriNex.AuthMethod method) {
		LocalPlayer = localPlayer;
		RemotePlayer = remotePlayer;
		Method = method;
	}

	public void SetMenuFB(OurPlayerAccount localPlayer, OurPlayerAccount remotePlayer) {
		SetMenu(localPlayer, remotePlayer, ElriNex.AuthMethod.Facebook);
	}

	public void SetMenuGC(OurPlayerAccount localPlayer, OurPlayerAccount remotePlayer) {
		SetMenu(localPlayer, remotePlayer, ElriNex.AuthMethod.GameCenter);
	}

	/// <summary>
	/// Google Play Games sign-in; remotePlayer is the account that this sign-in found.
	/// </summary>
	public void SetMenuGPG(OurPlayerAccount localPlayer, OurPlayerAccount remotePlayer) {
		SetMenu(localPlayer, remotePlayer, ElriNex.AuthMethod.GooglePlayGames);
	}
}
