/*
 * Lets this object load cargo one unit per key press near one building and unload it near another,
 * where each unloaded unit becomes a point of score. Update polls both keys every frame, checks
 * the distance against interactionRange, and then rewrites the on-screen text. The same range is
 * drawn as wire spheres around both buildings in the editor.
 */
using UnityEngine;
using TMPro;

public class CargoController : MonoBehaviour
{
    public int cargo = 0; // Náklad kamióna
    public int score = 0; // Skóre hráča
    public GameObject loadBuilding;    // 🏠 Budova na nakladanie
    public GameObject unloadBuilding;  // 🏢 Budova na vykladanie
    public TextMeshProUGUI uiText;     
    /// <summary>
    /// Compared with the distance between this object's position and the building's position,
    /// inclusive, so a building exactly 1.0 away still counts.
    /// </summary>
    public float interactionRange = 1.0f; // Vzdialenosť pre interakciu
    public KeyCode loadKey = KeyCode.Alpha1;    // Kláves pre nakladanie
    public KeyCode unloadKey = KeyCode.Alpha2;  // Kláves pre vykladanie

    void Update()
    {
        // Kontrola vstupu len keď je hráč v blízkosti budovy
        if (Input.GetKeyDown(loadKey) && IsPlayerNearBuilding(loadBuilding))
        {
            cargo += 1;
            Debug.Log("Náklad nakladený +1");
        }

        if (Input.GetKeyDown(unloadKey) && IsPlayerNearBuilding(unloadBuilding))
        {
            // Keeps cargo from going negative; with zero cargo the key press only logs a message.
            if (cargo > 0) 
            {
                cargo -= 1;
                score += 1;
                Debug.Log("Náklad vyložený -1, Skóre +1");
            }
            else
            {
                Debug.Log("Nemáte žiadny náklad na vyloženie!");
            }
        }

        // Aktualizácia textu skóre
        UpdateUIText();
    }

    bool IsPlayerNearBuilding(GameObject building)
    {
        // An unassigned building makes that key only log a warning, instead of throwing.
        if (building == null)
        {
            Debug.LogWarning("Nastavte budovu na interakciu!");
            return false;
        }

        return Vector3.Distance(transform.position, building.transform.position) <= interactionRange;
    }

    void UpdateUIText()
    {
        if (uiText != null)
        {
            uiText.text = "Score: " + score + "    Cargo: " + cargo;
        }
    }

    // Vizuálne zobrazenie interakčného radiusu budov v editore
    void OnDrawGizmosSelected()
    {
        if (loadBuilding != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(loadBuilding.transform.position, interactionRange);
        }

        if (unloadBuilding != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(unloadBuilding.transform.position, interactionRange);
        }
    }
}
