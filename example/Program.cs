// The start: does the host's part. Builds a small city from the game stand-in, loads the plug-in as
// BepInEx does, with its settings in BepInEx/config/GameBalanceOptions.cfg under the current folder,
// and plays a game, printing after each step what the plug-in's commands changed.
using BepInEx.Configuration;
using GameBalanceOptions;
using SpyraxiCore;
using System;
using System.Collections.Generic;
using System.Linq;

var city = new City();
var plugin = new Plugin();
plugin.Load();

// last holds the state after the previous step, so each Step prints only the entries that differ
// from it.
var last = State();
Console.WriteLine("City: " + string.Join("; ", last.Select(s => $"{s.Key} {s.Value}")));

Step("Main menu", HarmonyHooksV33_17.OnMainMenuStart.Invoke);
Step("Game start", HarmonyHooksV33_17.OnGameStart.Invoke);
Step("The player sits at a computer logged in as the citizen, 0.5 s", () =>
{
    // One new Interactable becomes both the player's computerInteractable and the computer's
    // ic.interactable.
    city.Player.computerInteractable = city.Computer.ic.interactable = new Interactable();
    Frames(.5f);
});
Step("The player is spotted", () =>
{
    city.Interface.AddAwarenessIcon();
    city.Outline.SetOutlineActive(true);
});
Step("A murder is reported, 1 s", () =>
{
    HarmonyHooksV33_17.OnMurderDetected.Invoke();
    Frames(1f);
});
Step("0.5 s more", () => Frames(.5f));
Step("The player is knocked out", HarmonyHooksV33_17.OnPlayerKnockedOut.Invoke);
Step("Saving", HarmonyHooksV33_17.OnPreSave.Invoke);
Step("Saved, 0.75 s", () =>
{
    HarmonyHooksV33_17.OnPostSave.Invoke();
    Frames(.75f);
});
Step("0.5 s more", () => Frames(.5f));
// Once activeMurders is empty, the proximity command's tick returns before looking at any
// murderer.
Step("The murder is solved", city.Murders.activeMurders.Clear);
Step("Paused, 10 s", () =>
{
    HarmonyHooksV33_17.OnGamePauseChange.Invoke(true);
    Frames(10f);
});
Step("Unpaused, 10 s", () =>
{
    HarmonyHooksV33_17.OnGamePauseChange.Invoke(false);
    Frames(10f);
});
Step("EnablePlugin off", () => Setting<bool>("General", "EnablePlugin").Value = false);
Step("EnablePlugin on, 1.5 s", () =>
{
    Setting<bool>("General", "EnablePlugin").Value = true;
    Frames(1.5f);
});

// The options off by default, switched on in play and back at the end.
var options = new[]
{
    ("Interactables", "NoPasscodeNotes"), ("Interactables", "DisableLightbulbUnscrew"),
    ("Other", "AlertIndicatorsAndOutlineOff"), ("Cases", "FailCasesAfterKnockedOut"),
    ("Items", "ItemPriceAdjustmentCommand"), ("Cases", "MurderersAttackInCloseProximity"),
};
// These values are read before any option is switched on, so the last steps put back what the file
// held rather than plain false.
var fromFile = options.Select(o => Setting<bool>(o.Item1, o.Item2).Value).ToArray();
Step("The player hides", () => city.Outline.SetOutlineActive(false));
Step("Options on: " + string.Join(", ", options.Select(o => o.Item2)), () =>
{
    foreach (var (section, key) in options)
        Setting<bool>(section, key).Value = true;
});
Step("The player is spotted", () =>
{
    city.Interface.AddAwarenessIcon();
    city.Outline.SetOutlineActive(true);
});
Step("ItemPriceAdjustmentCommandVarA doubled, 0.5 s", () =>
{
    // With the default 0.8, doubling gives 1.6, so coffee then sells for 1.6*(75+25)^0.5 = 16. The
    // half second covers the 0.5 s buffer that the sub-setting change starts.
    Setting<float>("Items", "ItemPriceAdjustmentCommandVarA").Value *= 2;
    Frames(.5f);
});
Step("The player is knocked out", HarmonyHooksV33_17.OnPlayerKnockedOut.Invoke);
Step("The player stands a metre from the murderer, 12 s", () => Frames(12f));
Step("ItemPriceAdjustmentCommandVarA back, 0.5 s", () =>
{
    Setting<float>("Items", "ItemPriceAdjustmentCommandVarA").Value /= 2;
    Frames(.5f);
});
Step("Options back as the settings file has them", () =>
{
    for (var i = 0; i < options.Length; i++)
        Setting<bool>(options[i].Item1, options[i].Item2).Value = fromFile[i];
});
Step("Saving, saved, then unloaded before the effects come back, 1 s", () =>
{
    HarmonyHooksV33_17.OnPreSave.Invoke();
    HarmonyHooksV33_17.OnPostSave.Invoke();
    plugin.Unload();
    Frames(1f);
});

void Step(string name, Action play)
{
    Console.WriteLine($"== {name}");
    play();
    var now = State();
    // Both dictionaries come from State and hold the same keys, so last[s.Key] always finds one.
    var changes = now.Where(s => last[s.Key] != s.Value).Select(s => $"{s.Key} {last[s.Key]} -> {s.Value}").ToList();
    Console.WriteLine("   " + (changes.Count == 0 ? "nothing changed" : string.Join("; ", changes)));
    last = now;
}

// The game's frame loop, four frames a second.
void Frames(float seconds)
{
    // The tick count rounds up: 0.5 s gives 2 ticks, 0.75 s gives 3, and 10 s gives 40.
    for (var i = 0; i < seconds * 4; i++)
        WaitInstruction.Tick(.25f);
}

// If the plug-in already bound this key, Bind hands back that entry and ignores default(T) and the
// empty description. T must match the bound type, or the cast in Bind throws.
ConfigEntry<T> Setting<T>(string section, string key) => plugin.Config.Bind(section, key, default(T), "");

Dictionary<string, string> State() => new()
{
    ["passcode note readable"] = $"{city.NotePreset.readingEnabled} ({string.Join("", city.NotePreset.actionsPreset)})",
    ["other note readable"] = $"{city.LetterPreset.readingEnabled} ({string.Join("", city.LetterPreset.actionsPreset)})",
    ["lamp unscrewable"] = $"{city.LampPreset.allowUnscrewed} ({string.Join("", city.LampPreset.actionsPreset)})",
    ["GovDatabase in"] = string.Join(" and ", city.GovDatabase.onlyInAddresses),
    ["player's act illegal"] = $"{city.Player.illegalActionActive}",
    ["active murders"] = $"{city.Murders.activeMurders.Count}",
    ["murderer's face"] = $"{city.Citizen.ai.expression}",
    ["murderer pursues"] = city.Citizen.ai.persuing?.name ?? "nobody",
    ["notebook open"] = $"{city.Interface.notebookOpen}",
    ["cases"] = string.Join(" and ", city.Cases.activeCases.Select(c => c.name)),
    ["coffee sells/buys"] = $"{city.CoffeePreset.value.x}/{city.CoffeePreset.value.y}",
    ["coffee cup's value"] = $"{city.Coffee.val}",
    ["awareness icons"] = $"{city.Interface.awarenessIconsShown}",
    ["outline shown"] = $"{city.Outline.outlineActive}",
    ["seen icon shown"] = $"{city.Controls.seenIcon.gameObject.activeSelf && city.Controls.seenJuice.enabled}",
};
