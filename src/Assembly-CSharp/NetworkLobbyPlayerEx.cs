/*
 * Lobby entry for one connection that records its chosen character. Only the local player's copy
 * wires the scene's character dropdown and ready button. Each choice goes to the server by command
 * and is stored in a synced field, which the lobby manager reads to pick the game character.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetworkLobbyPlayerEx : NetworkLobbyPlayer
{
  public Color[] colors;

  [SyncVar]
  private int characterEnum;

  public override void OnClientEnterLobby()
  {
    if (!isLocalPlayer)
    {
      return;
    }

    // The scene must contain objects named "CharacterDropdown" and "ReadyButton". Old listeners
    // are removed so the controls act only for this player.
    Dropdown dropdown = GameObject.Find("CharacterDropdown").GetComponent<Dropdown>();
    dropdown.onValueChanged.RemoveAllListeners();
    dropdown.onValueChanged.AddListener(OnCharacterChanged);
    // The dropdown's current value is sent at once, so a player who never changes it still has a
    // character recorded.
    CmdSetCharacter(dropdown.value);

    Button button = GameObject.Find("ReadyButton").GetComponent<Button>();
    button.onClick.RemoveAllListeners();
    button.onClick.AddListener(SendReadyToBeginMessage);
  }

  private void OnCharacterChanged(int value)
  {
    CmdSetCharacter(value);
  }

  [Command]
  private void CmdSetCharacter(int value)
  {
    // This runs on the server, and the SyncVar carries the index to every client. The index
    // selects from the lobby manager's playerCharacters.
    characterEnum = value;
  }

  public int GetCharacterEnum()
  {
    return characterEnum;
  }
}
