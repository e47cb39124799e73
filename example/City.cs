using UnityEngine;

/// <summary>
/// The host's part: a small city made of the game stand-in, as the game would load it.
/// </summary>
public sealed class City
{
    public readonly Game Game = new() { buildID = "33.17" };
    public readonly InterfaceController Interface = new();
    public readonly InterfaceControls Controls = new();
    public readonly OutlineController Outline = new();
    /// <summary>
    /// A visibilityLag of 1 is above the 0.5 that MurderersAttackInCloseProximity needs before
    /// suspicion can rise.
    /// </summary>
    public readonly Player Player = new() { name = "Player", visibilityLag = 1f };
    public readonly Human Citizen;
    public readonly InteractablePreset NotePreset;
    public readonly InteractablePreset LetterPreset;
    public readonly InteractablePreset LampPreset;
    public readonly InteractablePreset CoffeePreset;
    public readonly Interactable PasscodeNote;
    public readonly Interactable Letter;
    public readonly Interactable Coffee;
    public readonly ComputerController Computer;
    public readonly CruncherAppPreset GovDatabase;
    public readonly MurderController Murders = new();
    public readonly CasePanelController Cases = new();

    public City()
    {
        var inspectable = new InteractableActionsPreset { name = "Inspectable" };
        var bulb = new InteractableActionsPreset { name = "Bulb" };
        NotePreset = Preset("Note", 1, 2, inspectable);
        LetterPreset = Preset("Letter", 1, 2, inspectable);
        LampPreset = Preset("Lamp", 30, 60, bulb);
        // Coffee's 75/20 are the sample prices in ItemPriceAdjustmentCommand. With the default
        // variables they become 8 to sell and 180 to buy. Coffee has no actions.
        CoffeePreset = Preset("Coffee", 75, 20);
        PasscodeNote = Spawn(101, NotePreset);
        Letter = Spawn(200, LetterPreset);
        Coffee = Spawn(300, CoffeePreset);
        // The controller is not kept. DisableLightbulbUnscrew reaches LampPreset through this
        // controller's interactable.
        new LightController { interactable = new Interactable { id = 400, preset = LampPreset } };

        // A citizen standing a metre from the player, who murders and keeps a passcode note; a room
        // whose passcode note has not spawned yet.
        Citizen = new Human
        {
            name = "Citizen",
            agreeableness = .3f,
            emotionality = .4f,
            passcode = new GameplayController.Passcode { notes = { PasscodeNote.id } },
            interactableController = new InteractableController(),
        };
        // At 1 m the citizen is inside the default CloseProximityDistance of 2. With agreeableness
        // .3 it looks startled when near. With emotionality .4 it pursues rather than being
        // spooked once suspicion reaches 1.
        Citizen.interactableController.transform.position = new Vector3(1f, 0f, 0f);
        new NewRoom { passcode = new GameplayController.Passcode { notes = { 102 } } };
        Murders.activeMurders.Add(new MurderController.Murder { murderer = Citizen });
        // FailCasesAfterKnockedOut closes this case but leaves the state case open.
        Cases.activeCases.Add(new Case { name = "Murder case", caseType = Case.CaseType.murder });
        Cases.activeCases.Add(new Case { name = "State case", caseType = Case.CaseType.state });

        GovDatabase = new CruncherAppPreset { name = "GovDatabase" };
        GovDatabase.onlyInAddresses.Add(new AddressPreset { name = "EnforcerOffice" });
        GovDatabase.onlyInAddresses.Add(new AddressPreset { name = "HospitalWard" });
        // GovDatabaseProhibitedInMedical refreshes only computers with loggedInAs set.
        Computer = new ComputerController { loggedInAs = Citizen, currentApp = GovDatabase, cursorImage = new(), ic = new() };
    }

    private static InteractablePreset Preset(string presetName, float sell, float buy, params InteractableActionsPreset[] actions)
    {
        var preset = new InteractablePreset { name = presetName + "Preset", presetName = presetName, value = new(sell, buy) };
        preset.actionsPreset.AddRange(actions);
        return preset;
    }

    private static Interactable Spawn(int id, InteractablePreset preset)
    {
        // An item's value starts at its preset's sell price.
        var item = new Interactable { id = id, preset = preset, val = preset.value.x };
        new InteractableController { interactable = item };
        return item;
    }
}
