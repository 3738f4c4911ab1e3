using UnityEngine;

// The map camera over the island: while it is open for the drop, a click on the map places the pin where the player lands
public class MapScript : MonoBehaviour
{
    // True while the map is open; the player's controls pause meanwhile
    public static bool toggleMap;

    public GameObject pin;

    private Camera mapCamera;
    private bool pinPlaced;
    private Vector3 pinPosition;

    void Awake()
    {
        toggleMap = false;
        mapCamera = GetComponent<Camera>();
        mapCamera.enabled = false;
        if (pin)
            pin.SetActive(false);
    }

    void Update()
    {
        if (!toggleMap || !Input.GetMouseButtonDown(0))
            return;

        RaycastHit hit;
        if (Physics.Raycast(mapCamera.ScreenPointToRay(Input.mousePosition), out hit))
        {
            pinPlaced = true;
            pinPosition = hit.point;
            if (pin)
            {
                pin.transform.position = hit.point;
                pin.SetActive(true);
            }
        }
    }

    public void OpenMapForPlayerToChooseLocationForDrop()
    {
        toggleMap = true;
        mapCamera.enabled = true;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    public void CloseMapForPlayerToChooseLocationForDrop()
    {
        toggleMap = false;
        mapCamera.enabled = false;
        if (pin)
            pin.SetActive(false);
    }

    public bool HasPinBeenPlaced()
    {
        return pinPlaced;
    }

    public Vector3 GetWorldPositionOfPin()
    {
        return pinPosition;
    }
}
