// Stand-in for the game's player: inventory, right hand, stamina, and place mode with a selected
// piece and its ghost, placing with the left button and removing with the middle one.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Character
{
    public static Player m_localPlayer;

    public enum PlacementStatus { Valid, Invalid, PrivateZone, MoreSpace, NeedCultivated }

    public GameObject m_placementGhost;
    public PlacementStatus m_placementStatus;
    public PieceTable m_buildPieces;
    public float m_scrollAmountThreshold = 0.1f;
    public int m_removeRayMask = Physics.AllLayers;
    public float m_stamina = 100f;
    public float m_maxStamina = 100f;
    /// <summary>The ground point the player aims at.</summary>
    public Vector3 m_aimPoint = new Vector3(0f, 0f, 3f);
    [System.NonSerialized] public bool m_placementGhostValid;
    private readonly Inventory m_inventory = new Inventory(8, 4);
    private ItemDrop.ItemData m_rightItem;

    private void Awake() => m_localPlayer = this;

    public long GetPlayerID() => ZNet.GetUID();
    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    /// <summary>
    /// Always false in this stub; in the game this follows the player's no-placement-cost cheat
    /// flag.
    /// </summary>
    public bool NoCostCheat() => false;
    public bool InPlaceMode() => m_buildPieces;

    public void EquipItem(ItemDrop.ItemData item)
    {
        m_rightItem = item;
        m_buildPieces = item?.m_shared.m_buildPieces;
        SetupPlacementGhost();
    }

    public void SelectPiece(int index)
    {
        m_buildPieces.m_selectedPiece = index;
        SetupPlacementGhost();
    }

    /// <summary>Refreshes the build menu from the table; the menu is the table itself here.</summary>
    public void UpdateAvailablePiecesList()
    {
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool once = false)
    {
        if (MessageHud.instance) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    private void Update()
    {
        // In this stub, stamina returns at a fixed 2 per second with no pause after use. The
        // game's player regenerates at its own rate, and only after a delay since stamina was last
        // spent.
        m_stamina = Mathf.Min(m_maxStamina, m_stamina + 2f * Time.deltaTime);
        UpdatePlacement(true, Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacement(bool takeInput, float dt)
    {
        if (!InPlaceMode())
        {
            if (m_placementGhost) Destroy(m_placementGhost);
            return;
        }
        float wheel = ZInput.GetMouseScrollWheel();
        if (takeInput && wheel != 0f && m_buildPieces.m_pieces.Count > 0)
        {
            int count = m_buildPieces.m_pieces.Count;
            SelectPiece((m_buildPieces.m_selectedPiece + (wheel > 0f ? count - 1 : 1)) % count);
        }
        UpdatePlacementGhost(false);
        if (!takeInput) return;
        Piece selected = m_buildPieces.GetSelectedPiece();
        if (ZInput.GetKeyDown(KeyCode.Mouse0) && selected) TryPlacePiece(selected);
        if (ZInput.GetKeyDown(KeyCode.Mouse2)) RemovePiece();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupPlacementGhost()
    {
        if (m_placementGhost) DestroyImmediate(m_placementGhost);
        m_placementGhost = null;
        Piece piece = m_buildPieces ? m_buildPieces.GetSelectedPiece() : null;
        if (!piece) return;
        TerrainOp.m_forceDisableTerrainOps = true;
        ZNetView.m_forceDisableInit = true;
        try
        {
            m_placementGhost = Instantiate(piece.gameObject, m_aimPoint, Quaternion.identity);
        }
        finally
        {
            TerrainOp.m_forceDisableTerrainOps = false;
            ZNetView.m_forceDisableInit = false;
        }
        foreach (Collider c in m_placementGhost.GetComponentsInChildren<Collider>(true)) c.enabled = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        Piece piece = m_buildPieces.GetSelectedPiece();
        if (!m_placementGhost || !piece || Utils.GetPrefabName(m_placementGhost) != piece.gameObject.name) SetupPlacementGhost();
        if (!m_placementGhost) return;
        Vector3 point = m_aimPoint;
        if (ZoneSystem.instance && ZoneSystem.instance.GetGroundHeight(point, out float height)) point.y = height;
        m_placementGhost.transform.position = point;
        Heightmap hm = Heightmap.FindHeightmap(point);
        m_placementStatus = !hm ? PlacementStatus.Invalid
            : piece.m_cultivatedGroundOnly && !hm.IsCultivated(point) ? PlacementStatus.NeedCultivated
            : !PrivateArea.CheckAccess(point, 0f, flashGuardStone) ? PlacementStatus.PrivateZone
            : PlacementStatus.Valid;
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
    }

    public void SetPlacementGhostValid(bool valid) => m_placementGhostValid = valid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryPlacePiece(Piece piece)
    {
        if (m_placementStatus != PlacementStatus.Valid)
        {
            Message(MessageHud.MessageType.Center, m_placementStatus == PlacementStatus.NeedCultivated ? "Needs cultivated ground"
                : m_placementStatus == PlacementStatus.MoreSpace ? "Needs more space" : "Invalid placement");
            return false;
        }
        if (!HaveRequirements(piece.m_resources))
        {
            Message(MessageHud.MessageType.Center, "Missing requirements");
            return false;
        }
        ItemDrop.ItemData tool = m_rightItem;
        float stamina = tool.m_shared.m_attack.m_attackStamina;
        if (m_stamina < stamina)
        {
            Message(MessageHud.MessageType.Center, "Not enough stamina");
            return false;
        }
        PlacePiece(piece);
        ConsumeResources(piece.m_resources);
        m_stamina -= stamina;
        if (tool.m_shared.m_useDurability) tool.m_durability -= tool.m_shared.m_useDurabilityDrain;
        return true;
    }

    /// <summary>Whether the inventory holds every resource, for a piece or a recipe.</summary>
    public bool HaveRequirements(Piece.Requirement[] resources) =>
        resources.All(r => !r.m_resItem || m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) >= r.m_amount);

    public void ConsumeResources(Piece.Requirement[] resources)
    {
        foreach (Piece.Requirement r in resources.Where(r => r.m_resItem))
            m_inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.m_amount);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PlacePiece(Piece piece)
    {
        GameObject placed = Instantiate(piece.gameObject, m_placementGhost.transform.position, m_placementGhost.transform.rotation);
        Piece placedPiece = placed.GetComponent<Piece>();
        if (placedPiece) placedPiece.SetCreator(GetPlayerID());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemovePiece()
    {
        GameCamera cam = GameCamera.instance;
        if (!cam || !Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit hit, 50f, m_removeRayMask))
            return false;
        Piece piece = hit.collider.GetComponentInParent<Piece>();
        if (!piece || !piece.m_canBeRemoved || !m_buildPieces.m_canRemovePieces) return false;
        if (!PrivateArea.CheckAccess(piece.transform.position))
        {
            Message(MessageHud.MessageType.Center, "Private zone");
            return false;
        }
        foreach (Piece.Requirement r in piece.m_resources.Where(r => r.m_resItem && r.m_recover))
        {
            if (!m_inventory.AddItem(r.m_resItem.gameObject, r.m_amount))
                Instantiate(r.m_resItem.gameObject, transform.position + Vector3.up, Quaternion.identity).GetComponent<ItemDrop>().SetStack(r.m_amount);
        }
        ZNetScene.instance.Destroy(piece.gameObject);
        return true;
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
}
