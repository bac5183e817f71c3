/*
 * Runs the lobby on the server. It counts lobby entries and refuses new connections at maxPlayers.
 * Each lobby player it creates also gets an AddForeAI call on its AI manager. When a match starts,
 * it builds each player's chosen character at a spawn point. As players finish loading, it passes
 * the running count to the AI manager on the first lobby slot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetworkLobbyManagerEx : NetworkLobbyManager
{
  public GameObject aiButton;

  public GameObject lobbyAIPanel;

  public Transform[] lobbyPlayerPanelTransforms;

  public GameObject[] aiCharacters;

  public GameObject[] playerCharacters;

  private int lobbyPlayerCount;

  private int loadedPlayerCount;

  /// <summary>
  /// The count rises in OnLobbyServerCreateLobbyPlayer and in any outside call to
  /// AddLobbyPlayerCount.
  /// </summary>
  public int GetLobbyPlayerCount()
  {
    return lobbyPlayerCount;
  }

  public void AddLobbyPlayerCount()
  {
    ++lobbyPlayerCount;
  }

  // the robots hold their lobby slots too: a lobby of maxPlayers refuses a joining device
  public override void OnServerConnect(NetworkConnection conn)
  {
    if (lobbyPlayerCount >= maxPlayers)
    {
      conn.Disconnect();
    }
  }

  public override GameObject OnLobbyServerCreateLobbyPlayer(NetworkConnection conn, short playerControllerId)
  {
    GameObject lobbyPlayer = (GameObject)Instantiate(lobbyPlayerPrefab.gameObject, Vector3.zero, Quaternion.identity);

    lobbyPlayer.GetComponent<NetworkAIManager>().AddForeAI();

    AddLobbyPlayerCount();

    return lobbyPlayer;
  }

  public override GameObject OnLobbyServerCreateGamePlayer(NetworkConnection conn, short playerControllerId)
  {
    NetworkLobbyPlayerEx lobbyPlayer = null;
    // The lobby slot owned by this connection supplies both the chosen character and the slot
    // number.
    foreach (NetworkLobbyPlayer slot in lobbySlots)
    {
      if (slot != null && slot.connectionToClient == conn)
      {
        lobbyPlayer = (NetworkLobbyPlayerEx)slot;
      }
    }

    GameObject[] respawns = GameObject.FindGameObjectsWithTag("Respawn");
    // Spawn points are reused in turn by slot. With 4 "Respawn" objects, slot 5 uses index 1 and
    // the player is named "Player6".
    Transform respawn = respawns[lobbyPlayer.slot % respawns.Length].transform;

    GameObject gamePlayer = (GameObject)Instantiate(playerCharacters[lobbyPlayer.GetCharacterEnum()], respawn.position, respawn.rotation);
    gamePlayer.name = "Player" + (lobbyPlayer.slot + 1);

    return gamePlayer;
  }

  public override bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer)
  {
    // The count goes up once per player whose scene has loaded, and the AI manager on slot 0 gets
    // the new total each time.
    ++loadedPlayerCount;

    lobbySlots[0].GetComponent<NetworkAIManager>().CheckAndCreateGameAI(loadedPlayerCount);

    // Returning true lets the lobby carry on the hand-over to this player's game object.
    return true;
  }
}
