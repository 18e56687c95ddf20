/*
 * Tracks three unlockable movement abilities as public flags on a single persistent instance and
 * stores them in PlayerPrefs as 1 or 0. Awake either clears the flags and writes the cleared
 * values, or reads the stored ones, depending on resetOnAwake. UnlockAbility and HasAbility map a
 * case-insensitive name to a flag, and unlocking writes storage only when a flag actually changes.
 */
using UnityEngine;

public class AbilityManager : MonoBehaviour
{
    public static AbilityManager Instance { get; private set; }

    [Header("Reset Settings")]
    [Tooltip("Reset abilities on Awake if true")]
    public bool resetOnAwake = true;

    [Header("Unlocked Abilities")]
    public bool hasWallJump;
    public bool hasDash;
    public bool hasDoubleJump;

    private void Awake()
    {
        // A second copy destroys its own GameObject and returns before touching Instance or the
        // stored flags.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Сбрасываем все способности
        if (resetOnAwake)
        {
            ResetAllAbilities();
        }
        else LoadAbilities();
    }

    private void OnDestroy()
    {
        // Когда объект уничтожается, обнуляем Instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void UnlockAbility(string abilityName)
    {
        bool shouldSave = false;
        // Lowercasing makes "WallJump" match "walljump"; an unknown name changes nothing and
        // causes no save.
        switch (abilityName.ToLower())
        {
            case "walljump":
                if (!hasWallJump)
                {
                    hasWallJump = true;
                    shouldSave = true;
                }
                break;

            case "dash":
                if (!hasDash)
                {
                    hasDash = true;
                    shouldSave = true;
                }
                break;

            case "doublejump":
                if (!hasDoubleJump)
                {
                    hasDoubleJump = true;
                    shouldSave = true;
                }
                break;
        }

        if (shouldSave)
        {
            SaveAbilities();
        }
    }

    public bool HasAbility(string abilityName)
    {
        switch (abilityName.ToLower())
        {
            case "walljump":
                return hasWallJump;
            case "dash":
                return hasDash;
            case "doublejump":
                return hasDoubleJump;
            default:
                return false;
        }
    }

    private void SaveAbilities()
    {
        // These keys must match those read in LoadAbilities.
        PlayerPrefs.SetInt("HasWallJump", hasWallJump ? 1 : 0);
        PlayerPrefs.SetInt("HasDash", hasDash ? 1 : 0);
        PlayerPrefs.SetInt("HasDoubleJump", hasDoubleJump ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void LoadAbilities()
    {
        // A missing key defaults to 0, so with nothing stored every ability loads locked.
        hasWallJump = PlayerPrefs.GetInt("HasWallJump", 0) == 1;
        hasDash = PlayerPrefs.GetInt("HasDash", 0) == 1;
        hasDoubleJump = PlayerPrefs.GetInt("HasDoubleJump", 0) == 1;
    }

    public void ResetAllAbilities()
    {
        hasWallJump = false;
        hasDash = false;
        hasDoubleJump = false;
        // The zeros are written to storage as well as memory.
        SaveAbilities();
    }
}
