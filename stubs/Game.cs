// Stand-in for the game the plug-in runs in: its types as plain data, with only the members that the
// plug-in and the host's part use. Each asked-for change is kept so it can be read back. The two
// methods the plug-in patches are never inlined, so a caller cannot run them past the patch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    public static Game Instance;
    public string buildID;

    public Game() => Instance = this;
}

public class InterfaceController : MonoBehaviour
{
    public static InterfaceController Instance;
    public int awarenessIconsShown;
    public bool notebookOpen;
    public readonly List<string> messages = new();

    public InterfaceController() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddAwarenessIcon() => awarenessIconsShown++;

    public void ToggleNotebookButton() => notebookOpen = !notebookOpen;

    public void ShowMessage(string message, InterfaceControls.Icon icon, Color colour)
    {
        messages.Add(message);
        Console.WriteLine($"[Game message, {icon}] {message}");
    }
}

public class InterfaceControls : MonoBehaviour
{
    public enum Icon { DEBUG, FLAG_CASE_SELECTED }

    public static InterfaceControls Instance;
    public Image seenIcon = new();
    public Behaviour seenJuice = new();

    public InterfaceControls() => Instance = this;
}

public class OutlineController : MonoBehaviour
{
    public bool outlineActive;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetOutlineActive(bool val) => outlineActive = val;
}

public class Human : MonoBehaviour
{
    public GameplayController.Passcode passcode;
    public InteractableController interactableController;
    public float agreeableness;
    public float emotionality;
    public NewAIController ai = new();
}

public class Player : Human
{
    public static Player Instance;
    public bool illegalActionActive;
    public Interactable computerInteractable;
    public float visibilityLag;

    public Player() => Instance = this;
}

public class NewAIController : MonoBehaviour
{
    public CitizenOutfitController.Expression expression;
    public float spooked;
    public Human persuing;

    public void SetExpression(CitizenOutfitController.Expression newExpression) => expression = newExpression;

    public void AddSpooked(float amount) => spooked += amount;

    public void SetPersue(Human target, bool publicFauxPas, int escalation, bool setHighUrgency, float responseRange) =>
        persuing = target;
}

public class CitizenOutfitController : MonoBehaviour
{
    public enum Expression { neutral, startled, angry }
}

public class GameplayController : MonoBehaviour
{
    public class Passcode
    {
        public Il2CppSystem.Collections.Generic.List<int> notes = new();
    }
}

public class NewRoom : MonoBehaviour
{
    public GameplayController.Passcode passcode;
}

public class Interactable
{
    public int id;
    public InteractablePreset preset;
    public float val;
}

public class InteractableController : MonoBehaviour
{
    public Interactable interactable;
}

public class LightController : MonoBehaviour
{
    public Interactable interactable;
}

public class InteractablePreset : ScriptableObject
{
    public string presetName;
    public bool readingEnabled = true;
    public bool allowUnscrewed = true;
    /// <summary>x is the sell price, y the buy price.</summary>
    public Vector2 value;
    public Il2CppSystem.Collections.Generic.List<InteractableActionsPreset> actionsPreset = new();
}

public class InteractableActionsPreset : ScriptableObject { }

public class ComputerController : MonoBehaviour
{
    public Human loggedInAs;
    public CruncherAppPreset currentApp;
    public Image cursorImage;
    public InteractableController ic;

    public void SetComputerApp(CruncherAppPreset app, bool playSound) => currentApp = app;
}

public class CruncherAppPreset : ScriptableObject
{
    public Il2CppSystem.Collections.Generic.List<AddressPreset> onlyInAddresses = new();
}

public class AddressPreset : ScriptableObject { }

public class CasePanelController : MonoBehaviour
{
    public static CasePanelController Instance;
    public Il2CppSystem.Collections.Generic.List<Case> activeCases = new();

    public CasePanelController() => Instance = this;

    public void CloseCase(Case closing) => activeCases.Remove(closing);
}

public class Case
{
    public enum CaseType { murder, state }

    public string name;
    public CaseType caseType;
}

public class MurderController : MonoBehaviour
{
    public class Murder
    {
        public Human murderer;
    }

    public static MurderController Instance;
    public Il2CppSystem.Collections.Generic.List<Murder> activeMurders = new();
    public Il2CppSystem.Collections.Generic.List<Human> previousMurderers = new();

    public MurderController() => Instance = this;

    /// <summary>
    /// Starts a new murder by the city's first citizen.
    /// </summary>
    public void TriggerNextMurder() =>
        activeMurders.Add(new Murder { murderer = FindObjectsOfType<Human>().First(h => h is not Player) });
}
