/*
 * Keeps up to five robot slots in the network lobby in step across machines and spawns matching AI
 * characters for the match. A click on the AI button, handled on the server, sends an RPC so each
 * client runs AddAI, which builds a panel at the next free lobby position and advances the lobby
 * count. Each slot has a synced character index and a synced robot flag, and the index hooks keep
 * the panel's dropdown matching it. AddForeAI rebuilds panels for flagged slots, and
 * CheckAndCreateGameAI spawns the robots once the loaded player count adds up.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetworkAIManager : NetworkBehaviour
{
  /// <summary>
  /// Assigned only in InitNetworkLobbyManagerEx, which AddForeAI calls when it is null; other
  /// methods use it unchecked, so AddForeAI has to run before them. Supplies the lobby count, panel
  /// prefab and positions, AI button, maxPlayers and AI prefabs.
  /// </summary>
  private NetworkLobbyManagerEx networkLobbyManagerEx;

  /// <summary>
  /// Panel built for each slot 1–5, kept so that slot's hook can push the synced value into its
  /// dropdown.
  /// </summary>
  private GameObject lobbyAIPanel1;

  private GameObject lobbyAIPanel2;

  private GameObject lobbyAIPanel3;

  private GameObject lobbyAIPanel4;

  private GameObject lobbyAIPanel5;

  /// <summary>
  /// Chosen character per slot; CreateAI uses it as an index into aiCharacters, and a received
  /// change runs the slot hook.
  /// </summary>
  [SyncVar(hook = "OnAICharacter1Changed")]
  private int aiCharacterEnum1;

  [SyncVar(hook = "OnAICharacter2Changed")]
  private int aiCharacterEnum2;

  [SyncVar(hook = "OnAICharacter3Changed")]
  private int aiCharacterEnum3;

  [SyncVar(hook = "OnAICharacter4Changed")]
  private int aiCharacterEnum4;

  [SyncVar(hook = "OnAICharacter5Changed")]
  private int aiCharacterEnum5;

  /// <summary>
  /// True once the slot holds a robot; written only through SetAISlot, read by AddForeAI and
  /// CheckAndCreateGameAI.
  /// </summary>
  [SyncVar]
  private bool isAISlot1;

  [SyncVar]
  private bool isAISlot2;

  [SyncVar]
  private bool isAISlot3;

  [SyncVar]
  private bool isAISlot4;

  [SyncVar]
  private bool isAISlot5;

  /// <summary>
  /// Id under which RpcAddAI is registered and sent; set in the static constructor.
  /// </summary>
  private static int kRpcRpcAddAI;

  /// <summary>
  /// Click handler bound by SetAIBtnListener; CallRpcAddAI only sends while the server is active,
  /// and then every client, the host included, runs AddAI.
  /// </summary>
  private void OnAddAI()
  {
    CallRpcAddAI();
  }

  [ClientRpc]
  private void RpcAddAI()
  {
    AddAI();
  }

  /// <summary>
  /// Uses the current lobby count as both slot number and position index. With three occupants the
  /// panel goes at lobbyPlayerPanelTransforms[3], is labelled Robot4, takes colors[3] and slot 3's
  /// character, and the count becomes 4. Only where the AI button is still interactable does it
  /// also flag the slot and move the button; the count is raised first so SetAIButton sees the next
  /// free position.
  /// </summary>
  private void AddAI()
  {
    int lobbyPlayerCount = networkLobbyManagerEx.GetLobbyPlayerCount();

    GameObject lobbyAIPanel = (GameObject)Instantiate(networkLobbyManagerEx.lobbyAIPanel, networkLobbyManagerEx.lobbyPlayerPanelTransforms[lobbyPlayerCount].transform.position, Quaternion.identity);
    // Reparenting can change the panel's scale, so it is reset to one right after.
    lobbyAIPanel.transform.SetParent(GameObject.Find("Canvas").transform);
    lobbyAIPanel.transform.localScale = Vector3.one;
    lobbyAIPanel.GetComponentInChildren<Text>().text = "Robot" + (lobbyPlayerCount + 1);
    lobbyAIPanel.GetComponentInChildren<Dropdown>().value = GetAICharacterEnum(lobbyPlayerCount);
    lobbyAIPanel.GetComponent<Image>().color = GetComponent<NetworkLobbyPlayerEx>().colors[lobbyPlayerCount];

    SetLobbyAIPanel(lobbyPlayerCount, lobbyAIPanel);

    networkLobbyManagerEx.AddLobbyPlayerCount();

    if (networkLobbyManagerEx.aiButton.GetComponent<Button>().IsInteractable())
    {
      SetAISlot(lobbyPlayerCount);

      SetAIButton();
    }
  }

  /// <summary>
  /// Once the lobby count reaches maxPlayers, clears the label and disables the button; because
  /// AddAI and SetLobbyAIPanel check IsInteractable, no further slot flags or dropdown bindings
  /// happen after that. Otherwise moves the button onto the panel position at the current count,
  /// keeping its own z.
  /// </summary>
  public void SetAIButton()
  {
    int lobbyPlayerCount = networkLobbyManagerEx.GetLobbyPlayerCount();

    if (lobbyPlayerCount >= networkLobbyManagerEx.maxPlayers)
    {
      if (networkLobbyManagerEx.aiButton.GetComponent<Button>().IsInteractable())
      {
        networkLobbyManagerEx.aiButton.GetComponentInChildren<Text>().text = string.Empty;
        networkLobbyManagerEx.aiButton.GetComponent<Button>().interactable = false;
      }

      return;
    }

    RectTransform aiButtonTransform = networkLobbyManagerEx.aiButton.GetComponent<RectTransform>();
    aiButtonTransform.position = new Vector3(networkLobbyManagerEx.lobbyPlayerPanelTransforms[lobbyPlayerCount].transform.position.x, networkLobbyManagerEx.lobbyPlayerPanelTransforms[lobbyPlayerCount].transform.position.y, aiButtonTransform.position.z);
  }

  /// <summary>
  /// Slots 1–4 return their own field; any other value, including 0, returns slot 5's.
  /// </summary>
  private int GetAICharacterEnum(int slot)
  {
    if (slot == 1)
    {
      return aiCharacterEnum1;
    }

    if (slot == 2)
    {
      return aiCharacterEnum2;
    }

    if (slot == 3)
    {
      return aiCharacterEnum3;
    }

    if (slot == 4)
    {
      return aiCharacterEnum4;
    }

    return aiCharacterEnum5;
  }

  /// <summary>
  /// Stores the panel in the slot's field. Where the AI button is interactable, the dropdown is
  /// enabled and bound to that slot's hook, with earlier listeners removed so repeated calls leave
  /// a single handler. Any slot outside 1–4 lands in slot 5.
  /// </summary>
  private void SetLobbyAIPanel(int slot, GameObject lobbyAIPanel)
  {
    if (slot == 1)
    {
      lobbyAIPanel1 = lobbyAIPanel;

      if (networkLobbyManagerEx.aiButton.GetComponent<Button>().IsInteractable())
      {
        Dropdown dropdown = lobbyAIPanel1.GetComponentInChildren<Dropdown>();
        dropdown.interactable = true;
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.onValueChanged.AddListener(OnAICharacter1Changed);
      }
    }
    else if (slot == 2)
    {
      lobbyAIPanel2 = lobbyAIPanel;

      if (networkLobbyManagerEx.aiButton.GetComponent<Button>().IsInteractable())
      {
        Dropdown dropdown = lobbyAIPanel2.GetComponentInChildren<Dropdown>();
        dropdown.interactable = true;
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.onValueChanged.AddListener(OnAICharacter2Changed);
      }
    }
    else if (slot == 3)
    {
      lobbyAIPanel3 = lobbyAIPanel;

      if (networkLobbyManagerEx.aiButton.GetComponent<Button>().IsInteractable())
      {
        Dropdown dropdown = lobbyAIPanel3.GetComponentInChildren<Dropdown>();
        dropdown.interactable = true;
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.onValueChanged.AddListener(OnAICharacter3Changed);
      }
    }
    else if (slot == 4)
    {
      lobbyAIPanel4 = lobbyAIPanel;

      if (networkLobbyManagerEx.aiButton.GetComponent<Button>().IsInteractable())
      {
        Dropdown dropdown = lobbyAIPanel4.GetComponentInChildren<Dropdown>();
        dropdown.interactable = true;
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.onValueChanged.AddListener(OnAICharacter4Changed);
      }
    }
    else
    {
      lobbyAIPanel5 = lobbyAIPanel;

      if (networkLobbyManagerEx.aiButton.GetComponent<Button>().IsInteractable())
      {
        Dropdown dropdown = lobbyAIPanel5.GetComponentInChildren<Dropdown>();
        dropdown.interactable = true;
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.onValueChanged.AddListener(OnAICharacter5Changed);
      }
    }
  }

  /// <summary>
  /// Writes through the Network setters so the dirty bit is raised and the flag is sent to clients;
  /// values outside 1–4 flag slot 5.
  /// </summary>
  private void SetAISlot(int slot)
  {
    if (slot == 1)
    {
      NetworkisAISlot1 = true;
    }
    else if (slot == 2)
    {
      NetworkisAISlot2 = true;
    }
    else if (slot == 3)
    {
      NetworkisAISlot3 = true;
    }
    else if (slot == 4)
    {
      NetworkisAISlot4 = true;
    }
    else
    {
      NetworkisAISlot5 = true;
    }
  }

  /// <summary>
  /// Rebuilds panels for slots already flagged. Each pass rereads the lobby count; if the slot with
  /// that number is flagged, AddAI builds it and raises the count, so the next pass tests the next
  /// slot. Stops at the first unflagged slot or a count above 5, after at most maxPlayers − 1
  /// passes. Example: count 1, slots 1 and 2 flagged, slot 3 not: two AddAI calls, count 3, then
  /// stop.
  /// </summary>
  public void AddForeAI()
  {
    if (networkLobbyManagerEx == null)
    {
      InitNetworkLobbyManagerEx();
    }

    for (int i = 0; i < networkLobbyManagerEx.maxPlayers - 1; ++i)
    {
      int lobbyPlayerCount = networkLobbyManagerEx.GetLobbyPlayerCount();

      // With an empty lobby nothing is replayed; the AI button is wired to OnAddAI instead.
      if (lobbyPlayerCount == 0)
      {
        SetAIBtnListener();
        break;
      }
      else if (lobbyPlayerCount == 1)
      {
        if (isAISlot1)
        {
          AddAI();
        }
        else
        {
          break;
        }
      }
      else if (lobbyPlayerCount == 2)
      {
        if (isAISlot2)
        {
          AddAI();
        }
        else
        {
          break;
        }
      }
      else if (lobbyPlayerCount == 3)
      {
        if (isAISlot3)
        {
          AddAI();
        }
        else
        {
          break;
        }
      }
      else if (lobbyPlayerCount == 4)
      {
        if (isAISlot4)
        {
          AddAI();
        }
        else
        {
          break;
        }
      }
      else if (lobbyPlayerCount == 5)
      {
        if (isAISlot5)
        {
          AddAI();
        }
        else
        {
          break;
        }
      }
      else
      {
        break;
      }
    }
  }

  private void InitNetworkLobbyManagerEx()
  {
    networkLobbyManagerEx = GameObject.Find("LobbyManager").GetComponent<NetworkLobbyManagerEx>();
  }

  /// <summary>
  /// Clears earlier listeners so repeated calls leave exactly one OnAddAI handler.
  /// </summary>
  private void SetAIBtnListener()
  {
    networkLobbyManagerEx.aiButton.GetComponent<Button>().onClick.RemoveAllListeners();
    networkLobbyManagerEx.aiButton.GetComponent<Button>().onClick.AddListener(OnAddAI);
  }

  /// <summary>
  /// Serves as dropdown listener, SyncVar hook and the handler OnDeserialize calls. In every case
  /// the value passes through the Network setter, which on a host re-enters this method once under
  /// syncVarHookGuard, and the dropdown is then set to the stored field so the panel shows the
  /// synced value.
  /// </summary>
  private void OnAICharacter1Changed(int value)
  {
    NetworkaiCharacterEnum1 = value;

    lobbyAIPanel1.GetComponentInChildren<Dropdown>().value = aiCharacterEnum1;
  }

  /// <summary>
  /// Slot 2 counterpart of OnAICharacter1Changed; the hooks for slots 3 to 5 below work the same
  /// way.
  /// </summary>
  private void OnAICharacter2Changed(int value)
  {
    NetworkaiCharacterEnum2 = value;

    lobbyAIPanel2.GetComponentInChildren<Dropdown>().value = aiCharacterEnum2;
  }

  private void OnAICharacter3Changed(int value)
  {
    NetworkaiCharacterEnum3 = value;

    lobbyAIPanel3.GetComponentInChildren<Dropdown>().value = aiCharacterEnum3;
  }

  private void OnAICharacter4Changed(int value)
  {
    NetworkaiCharacterEnum4 = value;

    lobbyAIPanel4.GetComponentInChildren<Dropdown>().value = aiCharacterEnum4;
  }

  private void OnAICharacter5Changed(int value)
  {
    NetworkaiCharacterEnum5 = value;

    lobbyAIPanel5.GetComponentInChildren<Dropdown>().value = aiCharacterEnum5;
  }

  /// <summary>
  /// Spawns only when loaded players plus flagged robots equal the lobby count: 2 loaded and 2
  /// robots against a count of 4 spawns both, while 1 loaded returns without spawning. Names are
  /// slot number plus one, so slot 1 becomes Robot2, matching the lobby label Robot + (count + 1).
  /// </summary>
  public void CheckAndCreateGameAI(int loadedPlayerCount)
  {
    int aiAmount = 0;
    aiAmount += isAISlot1 ? 1 : 0;
    aiAmount += isAISlot2 ? 1 : 0;
    aiAmount += isAISlot3 ? 1 : 0;
    aiAmount += isAISlot4 ? 1 : 0;
    aiAmount += isAISlot5 ? 1 : 0;

    if (loadedPlayerCount + aiAmount != networkLobbyManagerEx.GetLobbyPlayerCount())
    {
      return;
    }

    if (isAISlot1)
    {
      CreateAI(aiCharacterEnum1, "Robot2");
    }

    if (isAISlot2)
    {
      CreateAI(aiCharacterEnum2, "Robot3");
    }

    if (isAISlot3)
    {
      CreateAI(aiCharacterEnum3, "Robot4");
    }

    if (isAISlot4)
    {
      CreateAI(aiCharacterEnum4, "Robot5");
    }

    if (isAISlot5)
    {
      CreateAI(aiCharacterEnum5, "Robot6");
    }
  }

  private void CreateAI(int aiCharacterEnum, string aiName)
  {
    // Zero doubles as the no-free-point marker: it stays zero when every Respawn point has a
    // Player-tagged collider within radius 1, and then nothing spawns.
    Vector3 position = Vector3.zero;
    Quaternion rotation = Quaternion.identity;

    GameObject[] spawnPoints = GameObject.FindGameObjectsWithTag("Respawn");
    for (int i = 0; i < spawnPoints.Length; ++i)
    {
      bool isOverlap = false;

      // Any Player-tagged collider within 1 unit marks the point taken; the first free point in
      // the returned order wins.
      foreach (Collider collider in Physics.OverlapSphere(spawnPoints[i].transform.position, 1.0f))
      {
        if (collider.CompareTag("Player"))
        {
          isOverlap = true;
        }
      }

      if (!isOverlap)
      {
        position = spawnPoints[i].transform.position;
        rotation = spawnPoints[i].transform.rotation;

        break;
      }
    }

    if (position != Vector3.zero)
    {
      GameObject aiCharacter = (GameObject)Instantiate(networkLobbyManagerEx.aiCharacters[aiCharacterEnum], position, rotation);

      // Drops the five-letter Robot prefix: Robot3 gives 3 and colors[2], the same color its lobby
      // panel got at count 2.
      int robotNumber = int.Parse(aiName.Substring(5));
      Color color = GetComponent<NetworkLobbyPlayerEx>().colors[robotNumber - 1];
      color.a = 255;
      aiCharacter.GetComponent<AISetup>().AddPreAINameAndColor(aiName, color);

      // Spawned only after AddPreAINameAndColor has been called on the new object.
      NetworkServer.Spawn(aiCharacter);
    }
  }

  private void UNetVersion()
  {
  }

  /// <summary>
  /// On a host, runs the hook first with syncVarHookGuard set, since the hook writes back through
  /// this setter and would otherwise recurse; SetSyncVar then stores the value and raises dirty bit
  /// 1. Slots 2–5 use bits 2, 4, 8 and 16.
  /// </summary>
  public int NetworkaiCharacterEnum1
  {
    get
    {
      return aiCharacterEnum1;
    }

    set
    {
      if (NetworkServer.localClientActive && !base.syncVarHookGuard)
      {
        base.syncVarHookGuard = true;
        OnAICharacter1Changed(value);
        base.syncVarHookGuard = false;
      }

      SetSyncVar(value, ref aiCharacterEnum1, 1u);
    }
  }

  public int NetworkaiCharacterEnum2
  {
    get
    {
      return aiCharacterEnum2;
    }

    set
    {
      if (NetworkServer.localClientActive && !base.syncVarHookGuard)
      {
        base.syncVarHookGuard = true;
        OnAICharacter2Changed(value);
        base.syncVarHookGuard = false;
      }

      SetSyncVar(value, ref aiCharacterEnum2, 2u);
    }
  }

  public int NetworkaiCharacterEnum3
  {
    get
    {
      return aiCharacterEnum3;
    }

    set
    {
      if (NetworkServer.localClientActive && !base.syncVarHookGuard)
      {
        base.syncVarHookGuard = true;
        OnAICharacter3Changed(value);
        base.syncVarHookGuard = false;
      }

      SetSyncVar(value, ref aiCharacterEnum3, 4u);
    }
  }

  public int NetworkaiCharacterEnum4
  {
    get
    {
      return aiCharacterEnum4;
    }

    set
    {
      if (NetworkServer.localClientActive && !base.syncVarHookGuard)
      {
        base.syncVarHookGuard = true;
        OnAICharacter4Changed(value);
        base.syncVarHookGuard = false;
      }

      SetSyncVar(value, ref aiCharacterEnum4, 8u);
    }
  }

  public int NetworkaiCharacterEnum5
  {
    get
    {
      return aiCharacterEnum5;
    }

    set
    {
      if (NetworkServer.localClientActive && !base.syncVarHookGuard)
      {
        base.syncVarHookGuard = true;
        OnAICharacter5Changed(value);
        base.syncVarHookGuard = false;
      }

      SetSyncVar(value, ref aiCharacterEnum5, 16u);
    }
  }

  /// <summary>
  /// Robot flags have no hook; slots 1–5 use dirty bits 0x20 to 0x200.
  /// </summary>
  public bool NetworkisAISlot1
  {
    get
    {
      return isAISlot1;
    }

    set
    {
      SetSyncVar(value, ref isAISlot1, 32u);
    }
  }

  public bool NetworkisAISlot2
  {
    get
    {
      return isAISlot2;
    }

    set
    {
      SetSyncVar(value, ref isAISlot2, 64u);
    }
  }

  public bool NetworkisAISlot3
  {
    get
    {
      return isAISlot3;
    }

    set
    {
      SetSyncVar(value, ref isAISlot3, 128u);
    }
  }

  public bool NetworkisAISlot4
  {
    get
    {
      return isAISlot4;
    }

    set
    {
      SetSyncVar(value, ref isAISlot4, 256u);
    }
  }

  public bool NetworkisAISlot5
  {
    get
    {
      return isAISlot5;
    }

    set
    {
      SetSyncVar(value, ref isAISlot5, 512u);
    }
  }

  /// <summary>
  /// Registered in the static constructor; runs RpcAddAI only while a client is active, otherwise
  /// logs an error.
  /// </summary>
  protected static void InvokeRpcRpcAddAI(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcAddAI called on server.");
    }
    else
    {
      ((NetworkAIManager)obj).RpcAddAI();
    }
  }

  /// <summary>
  /// Server only: writes a fixed header, the RPC id and this object's netId, then hands the message
  /// to SendRPCInternal on channel 0.
  /// </summary>
  public void CallRpcAddAI()
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcAddAI called on client.");
      return;
    }

    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)kRpcRpcAddAI);
    networkWriter.Write(GetComponent<NetworkIdentity>().netId);
    SendRPCInternal(networkWriter, 0, "RpcAddAI");
  }

  /// <summary>
  /// Registers the RPC handler under kRpcRpcAddAI before any instance can receive it.
  /// </summary>
  static NetworkAIManager()
  {
    kRpcRpcAddAI = -269973924;
    RegisterRpcDelegate(typeof(NetworkAIManager), kRpcRpcAddAI, InvokeRpcRpcAddAI);
    NetworkCRC.RegisterBehaviour("NetworkAIManager", 0);
  }

  /// <summary>
  /// With forceAll, writes all ten values in a fixed order and returns true. Otherwise writes the
  /// dirty mask once, before the first changed value, then each changed value in bit order, and
  /// returns whether anything changed; with nothing dirty the mask is still written. Example: mask
  /// 0x21 writes the mask, aiCharacterEnum1, then isAISlot1. The order must match OnDeserialize.
  /// </summary>
  public override bool OnSerialize(NetworkWriter writer, bool forceAll)
  {
    if (forceAll)
    {
      writer.WritePackedUInt32((uint)aiCharacterEnum1);
      writer.WritePackedUInt32((uint)aiCharacterEnum2);
      writer.WritePackedUInt32((uint)aiCharacterEnum3);
      writer.WritePackedUInt32((uint)aiCharacterEnum4);
      writer.WritePackedUInt32((uint)aiCharacterEnum5);
      writer.Write(isAISlot1);
      writer.Write(isAISlot2);
      writer.Write(isAISlot3);
      writer.Write(isAISlot4);
      writer.Write(isAISlot5);
      return true;
    }

    bool wroteDirtyBits = false;
    if ((base.syncVarDirtyBits & 1u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.WritePackedUInt32((uint)aiCharacterEnum1);
    }

    if ((base.syncVarDirtyBits & 2u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.WritePackedUInt32((uint)aiCharacterEnum2);
    }

    if ((base.syncVarDirtyBits & 4u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.WritePackedUInt32((uint)aiCharacterEnum3);
    }

    if ((base.syncVarDirtyBits & 8u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.WritePackedUInt32((uint)aiCharacterEnum4);
    }

    if ((base.syncVarDirtyBits & 0x10u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.WritePackedUInt32((uint)aiCharacterEnum5);
    }

    if ((base.syncVarDirtyBits & 0x20u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.Write(isAISlot1);
    }

    if ((base.syncVarDirtyBits & 0x40u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.Write(isAISlot2);
    }

    if ((base.syncVarDirtyBits & 0x80u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.Write(isAISlot3);
    }

    if ((base.syncVarDirtyBits & 0x100u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.Write(isAISlot4);
    }

    if ((base.syncVarDirtyBits & 0x200u) != 0)
    {
      if (!wroteDirtyBits)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        wroteDirtyBits = true;
      }

      writer.Write(isAISlot5);
    }

    if (!wroteDirtyBits)
    {
      writer.WritePackedUInt32(base.syncVarDirtyBits);
    }

    return wroteDirtyBits;
  }

  /// <summary>
  /// The initial state sets fields directly, without hooks, so no dropdown is touched; AddAI reads
  /// the fields when it builds panels. In updates, character changes go through the slot hooks to
  /// refresh dropdowns, while robot flags are assigned directly.
  /// </summary>
  public override void OnDeserialize(NetworkReader reader, bool initialState)
  {
    if (initialState)
    {
      aiCharacterEnum1 = (int)reader.ReadPackedUInt32();
      aiCharacterEnum2 = (int)reader.ReadPackedUInt32();
      aiCharacterEnum3 = (int)reader.ReadPackedUInt32();
      aiCharacterEnum4 = (int)reader.ReadPackedUInt32();
      aiCharacterEnum5 = (int)reader.ReadPackedUInt32();
      isAISlot1 = reader.ReadBoolean();
      isAISlot2 = reader.ReadBoolean();
      isAISlot3 = reader.ReadBoolean();
      isAISlot4 = reader.ReadBoolean();
      isAISlot5 = reader.ReadBoolean();
      return;
    }

    // Read in the same bit order OnSerialize wrote; any mismatch would shift every later value.
    int dirtyBits = (int)reader.ReadPackedUInt32();
    if ((dirtyBits & 1) != 0)
    {
      OnAICharacter1Changed((int)reader.ReadPackedUInt32());
    }

    if ((dirtyBits & 2) != 0)
    {
      OnAICharacter2Changed((int)reader.ReadPackedUInt32());
    }

    if ((dirtyBits & 4) != 0)
    {
      OnAICharacter3Changed((int)reader.ReadPackedUInt32());
    }

    if ((dirtyBits & 8) != 0)
    {
      OnAICharacter4Changed((int)reader.ReadPackedUInt32());
    }

    if ((dirtyBits & 0x10) != 0)
    {
      OnAICharacter5Changed((int)reader.ReadPackedUInt32());
    }

    if ((dirtyBits & 0x20) != 0)
    {
      isAISlot1 = reader.ReadBoolean();
    }

    if ((dirtyBits & 0x40) != 0)
    {
      isAISlot2 = reader.ReadBoolean();
    }

    if ((dirtyBits & 0x80) != 0)
    {
      isAISlot3 = reader.ReadBoolean();
    }

    if ((dirtyBits & 0x100) != 0)
    {
      isAISlot4 = reader.ReadBoolean();
    }

    if ((dirtyBits & 0x200) != 0)
    {
      isAISlot5 = reader.ReadBoolean();
    }
  }
}
