using BepInEx.Configuration;
using System.Linq;
using System.Collections.Generic;
using CLSS;
using SpyraxiCore;
using System;
using UnityEngine;

namespace GameBalanceOptions
{
	internal sealed class AlertIndicatorsAndOutlineOffCommand : ModCommand<bool>
	{
		internal AlertIndicatorsAndOutlineOffCommand(ConfigFile config) : base(config)
		{
		}
		protected override string ConfigSettingKey => "AlertIndicatorsAndOutlineOff";

		protected override string ConfigSettingCategory => "Other";

		protected override string ConfigSettingDescription => "If true, prevents locational indicators and character outlines from showing when the player is spotted.";

		protected override bool DefaultValue => false;

		internal bool SettingIsOn => _entry.Value;

		public override void NotifyGameTransitionToLoading()
		{
			// Indicators are restored before loading, so the UI objects are not left disabled
			// across a scene change.
			OnSettingChanged(false);
			base.NotifyGameTransitionToLoading();
		}

		public override void NotifyUndoAndSuspendEffects()
		{
			OnSettingChanged(false);
			base.NotifyUndoAndSuspendEffects();

		}
		protected override void OnSettingChanged(bool newValue)
		{
			// Both the seen icon and the seenJuice effect are driven by the inverse of the
			// setting.
			InterfaceControls.Instance.seenIcon.gameObject.SetActive(!newValue);
			InterfaceControls.Instance.seenJuice.enabled = !newValue;
		}
	}
	internal sealed class DisableLightbulbUnscrewCommand : ModCommand<bool>
	{
		private HashSet<InteractablePreset> _affectedLights;

		internal DisableLightbulbUnscrewCommand(ConfigFile config) : base(config)
		{
		}
		protected override string ConfigSettingKey => "DisableLightbulbUnscrew";

		protected override string ConfigSettingCategory => "Interactables";

		protected override string ConfigSettingDescription => "If true, then prevents light-bulbs from being unscrewed.";

		protected override bool DefaultValue => false;


		public override void NotifyUndoAndSuspendEffects()
		{
			OnSettingChanged(false);
			base.NotifyUndoAndSuspendEffects();
		}

		protected override void OnSettingChanged(bool newValue)
		{
			// The presets changed last time are restored first, so the set is always rebuilt from
			// the current scene and no changes pile up.
			if (_affectedLights != null)
			{
				_affectedLights.AddActionToAll("Bulb");

				_affectedLights.ForEach(l => l.allowUnscrewed = true);
			}

			// When the setting is off, the previous changes have been undone and _affectedLights
			// keeps the old set. Restoring that set again later does no harm.
			if (!newValue) return;

			// A HashSet is used because many lights can share one InteractablePreset. Each preset
			// is therefore changed only once.
			_affectedLights = new();

			ModHelpers.FindAllWithCast<LightController>()
				.Where(l => l.interactable?.preset != null)
				.ForEach(l => _affectedLights.Add(l.interactable.preset));

			_affectedLights.ForEach(i =>
			{
				i.allowUnscrewed = false;
				i.RemoveAction("Bulb");
			});

		}
	}
	internal sealed class FailCasesAfterKnockedOutCommand : ModCommand<bool>
	{
		internal FailCasesAfterKnockedOutCommand(ConfigFile config) : base(config)
		{
		}
		protected override string ConfigSettingKey => "FailCasesAfterKnockedOut";

		protected override string ConfigSettingCategory => "Cases";

		protected override string ConfigSettingDescription => "If true, automatically \"fails\" (closes) all cases after being knocked out.";

		protected override bool DefaultValue => false;

		public override void NotifyGameTransitionToLoading()
		{
			OnSettingChanged(false);
			base.NotifyGameTransitionToLoading();
		}

		public override void NotifyUndoAndSuspendEffects()
		{
			OnSettingChanged(false);
			base.NotifyUndoAndSuspendEffects();
		}

		public override void NotifyCustom(string eventDesc)
		{
			if (!_entry.Value || eventDesc != Plugin.ON_PLAYER_KNOCKED_OUT) return;

			var activeCases = CasePanelController.Instance.activeCases.CastToList<Case>();
			if (activeCases.Count == 0) return;

			// State cases are never closed. ToList takes a snapshot before CloseCase, which may
			// change activeCases.
			activeCases
				.Where(c => c.caseType != Case.CaseType.state)
				.ToList()
				.ForEach(c =>
				{
					CasePanelController.Instance.CloseCase(c);
					ModHelpers.ShowCaseFailedMessage(c);
				});
		}


		protected override void OnSettingChanged(bool newValue) { }
	}
	internal sealed class GovDatabaseProhibitedInMedicalCommand : ModCommand<bool>
	{
		internal GovDatabaseProhibitedInMedicalCommand(ConfigFile config) : base(config)
		{
		}

		protected override string ConfigSettingKey => "GovDatabaseProhibitedInMedical";

		protected override string ConfigSettingCategory => "Interactables";

		protected override string ConfigSettingDescription => "If true, the Government Database App will only show up on Enforcer (i.e. City Hall reception) crunchers, instead of on both Enforcer and Hospital Ward crunchers";

		protected override bool DefaultValue => true;

		public override void NotifyUndoAndSuspendEffects()
		{
			OnSettingChanged(false);
			base.NotifyUndoAndSuspendEffects();
		}

		protected override void OnSettingChanged(bool newValue)
		{
			var govDatabaseApps = ModHelpers.FindAllWithCast<CruncherAppPreset>()
				.Where(preset => preset.name == "GovDatabase");

			// First() throws if no preset named GovDatabase is loaded.
			Plugin.Logger.LogInfo(string.Join(", ",govDatabaseApps.First().onlyInAddresses.CastToList<AddressPreset>()));
			// The list is rebuilt from scratch, with EnforcerOffice always included, so toggling
			// repeatedly never adds duplicate addresses.
			govDatabaseApps.ForEach(app => app.onlyInAddresses = new());


			var allAddresses = ModHelpers.FindAllWithCast<AddressPreset>();
			allAddresses.Where(ap => ap.name == "EnforcerOffice")
				.ForEach(preset => govDatabaseApps.ForEach(app => app.onlyInAddresses.Add(preset)));

			// Only when the setting is off is HospitalWard added back alongside EnforcerOffice.
			if (!newValue)
			{
				allAddresses.Where(ap => ap.name == "HospitalWard")
					.ForEach(preset => govDatabaseApps.ForEach(app => app.onlyInAddresses.Add(preset)));
			}

			ModHelpers.FindAllWithCast<ComputerController>()
				.Where(c => c.loggedInAs != null)
				.ForEach(c => c.SetComputerApp(c.currentApp, true));
		}
	}
	internal sealed class ItemPriceAdjustmentCommand : ModCommand<bool>
	{
		private WaitInstruction _settingChangedBuffer;
		private readonly ConfigEntry<float> _a;
		private readonly ConfigEntry<float> _b;
		private readonly ConfigEntry<float> _c;
		private readonly ConfigEntry<float> _d;
		private readonly ConfigEntry<float> _e;
		private readonly ConfigEntry<float> _f;
		private readonly Dictionary<string, Vector2> _records = new();
		public ItemPriceAdjustmentCommand(ConfigFile config) : base(config)
		{
			_a = config.Bind(ConfigSettingCategory, ConfigSettingKey + "VarA", 0.8f, "Sell price multiplier");
			_a.SettingChanged += OnSubSettingChanged;

			_b = config.Bind(ConfigSettingCategory, ConfigSettingKey + "VarB", 0.5f, "Sell price exponent");
			_b.SettingChanged += OnSubSettingChanged;

			_c = config.Bind(ConfigSettingCategory, ConfigSettingKey + "VarC", 25f, "Sell price offset");
			_c.SettingChanged += OnSubSettingChanged;

			_d = config.Bind(ConfigSettingCategory, ConfigSettingKey + "VarD", 0.2f, "Buy price multiplier");
			_d.SettingChanged += OnSubSettingChanged;

			_e = config.Bind(ConfigSettingCategory, ConfigSettingKey + "VarE", 2f, "Buy price exponent");
			_e.SettingChanged += OnSubSettingChanged;

			_f = config.Bind(ConfigSettingCategory, ConfigSettingKey + "VarF", 10f, "Buy price offset");
			_f.SettingChanged += OnSubSettingChanged;
		}

		void OnSubSettingChanged(object sender, EventArgs e)
		{
			if (!_entry.Value) return;

			// Changes to several sub-settings within half a second are folded into one recompute.
			// Only the first change schedules it.
			if (_settingChangedBuffer != null) return;

			// The buffer is cleared after OnSettingChanged runs, so another change made while the
			// recompute is running does not schedule a second one.
			_settingChangedBuffer = new(0.5f, () =>
			{
				OnSettingChanged(true);
				_settingChangedBuffer = null;

			});

		}

		protected override string ConfigSettingKey => "ItemPriceAdjustmentCommand";

		protected override string ConfigSettingCategory => "Items";

		protected override string ConfigSettingDescription => "If true, applies the following formula to change all item prices (rounded up to the nearest nonzero whole number):\nnew-sell-price = a*(old-sell-price + c)^b\nnew-buy-price = d*(new-buy-price + f)^e";

		protected override bool DefaultValue => false;

		internal IOrderedEnumerable<InteractablePreset> PresetList { get; private set; }


		public override void NotifyUndoAndSuspendEffects()
		{
			ResetPrices();
			base.NotifyUndoAndSuspendEffects();
		}

		public override void NotifyGameStarted()
		{
			PresetList = ModHelpers.FindAllWithCast<InteractablePreset>()
				.OrderBy(i => i.presetName);

			// Records from a previous game refer to presets that are being rebuilt, so restoring
			// them into the new game must not happen.
			_records.Clear();

			base.NotifyGameStarted();
		}
		private void ResetPrices()
		{
			Plugin.Logger.LogDebug("ResetPrices");
			// Nothing has been changed yet, so there is nothing to restore. This also avoids
			// touching PresetList before NotifyGameStarted has set it.
			if (_records.Count == 0) return;

			var presetsByName = PresetList.ToLookup(ip => ip.presetName);

			foreach (var record in _records)
			{
				// A lookup key with no match yields an empty group, so the Contains check is
				// needed. Single throws if more than one preset shares the name.
				if (presetsByName.Contains(record.Key))
					presetsByName[record.Key].Single().value = new(record.Value.x, record.Value.y);
			}
			ModHelpers.UpdatePrices();
		}
		private void UpdatePrices()
		{
			Plugin.Logger.LogDebug("UpdatePrices");
			// Originals must be restored before recomputing, otherwise the formula would be
			// applied on top of already adjusted prices and compound with each change.
			ResetPrices();
			_records.Clear();

			foreach (var preset in PresetList)
			{
				// Sell price is value.x and buy price is value.y. With defaults a=0.8, b=0.5,
				// c=25, an old sell price of 75 becomes 0.8*(75+25)^0.5 = 8.
				float newSellPrice = preset.value.x;
				newSellPrice = _a.Value * Mathf.Pow(newSellPrice + _c.Value, _b.Value);
				newSellPrice = Mathf.Ceil(newSellPrice);
				// Mathf.Ceil can yield 0 or a negative number, so any result of 0.9 or less is
				// raised to 1, which keeps every price at least 1.
				if (newSellPrice <= .9f) newSellPrice = 1;

				float newBuyPrice = preset.value.y;
				// With defaults d=0.2, e=2, f=10, an old buy price of 20 becomes 0.2*(20+10)^2 =
				// 180.
				newBuyPrice = _d.Value * Mathf.Pow(newBuyPrice + _f.Value, _e.Value);
				newBuyPrice = Mathf.Ceil(newBuyPrice);
				if (newBuyPrice <= .9f) newBuyPrice = 1;


				// Dictionary.Add throws on a duplicate key, so two presets sharing a name would
				// abort the loop part way, leaving some prices changed and others not.
				_records.Add(preset.presetName, preset.value);
				Plugin.Logger.LogDebug($"Stored original prices for {preset.name}");

				preset.value = new(newSellPrice, newBuyPrice);
				Plugin.Logger.LogDebug($"Set prices for {preset.name}");
			}
			ModHelpers.UpdatePrices();
		}
		protected override void OnSettingChanged(bool newValue)
		{
			if (!newValue)
			{
				ResetPrices();
				return;
			}

			UpdatePrices();
		}


		private readonly struct PriceRecord
		{
			public PriceRecord(string presetName, float sellPrice, float buyPrice, float originalSellPrice, float originalBuyPrice)
			{
				PresetName = presetName;
				SellPrice = sellPrice;
				BuyPrice = buyPrice;
				OriginalSellPrice = originalSellPrice;
				OriginalBuyPrice = originalBuyPrice;
			}
			public override string ToString()
			{
				return $"{PresetName} {OriginalSellPrice}=>{SellPrice} {OriginalBuyPrice}=>{BuyPrice}";
			}

			public string PresetName { get; }
			public float SellPrice { get; }
			public float BuyPrice { get; }

			public float OriginalSellPrice { get; }
			public float OriginalBuyPrice { get; }
		}
	}
	internal sealed class MurderersAttackInCloseProximityCommand : ModCommand<bool>
	{
		private readonly ConfigEntry<float> _entryCloseProximityDistance;
		private readonly ConfigEntry<float> _entryAttackTime;
		private readonly ConfigEntry<float> _entryRecoveryTime;

		private const int ESCALATION = 2;
		private const bool PUBLIC_FAUX_PAS = false;
		private const float RESPONSE_RANGE = 50f;
		private const float SUSPICIOUS_ATTACK_THRESHOLD = 1;
		private const float SUSPICIOUS_RATE_PER_TICK = 0.5f;
		private WaitInstruction _waitInstruction;
		private WaitInstruction _settingChangedBuffer;
		private const float SECONDS_PER_TICK = 0.5f;
		private const float MIN_VISIBILITY = 0.5f;
		private readonly Dictionary<int, float> _suspicionDictionary = new();
		public MurderersAttackInCloseProximityCommand(ConfigFile config) : base(config)
		{
			_entryCloseProximityDistance = config.Bind(ConfigSettingCategory, ConfigSettingKey + "CloseProximityDistance", 2f, "The closest you can be before the murderer will consider attacking you. Distance in meters.");
			_entryCloseProximityDistance.SettingChanged += OnSubSettingChanged;
			_entryAttackTime = config.Bind(ConfigSettingCategory, ConfigSettingKey + "AttackWaitTime", 10f, "Approximately the amount of time in seconds that the murderer will tolerate you being in their close proximity before attacking. Varies with the murderer's suspicion level.");
			_entryAttackTime.SettingChanged += OnSubSettingChanged;
			_entryRecoveryTime = config.Bind(ConfigSettingCategory, ConfigSettingKey + "RecoveryTime", 300f, "Approximately the amount of time in seconds that it will take the murderer to become naive to the player when they are not nearby.");
			_entryRecoveryTime.SettingChanged += OnSubSettingChanged;
		}
		protected override string ConfigSettingKey => "MurderersAttackInCloseProximity";

		protected override string ConfigSettingCategory => "Cases";

		protected override string ConfigSettingDescription => "If true, murderers may attack you if you remain too close to them for too long while visible.";

		protected override bool DefaultValue => false;
		void OnSubSettingChanged(object sender, EventArgs e)
		{
			if (!_entry.Value) return;

			if (_settingChangedBuffer != null) return;

			_settingChangedBuffer = new(0.5f, () =>
			{
				OnSettingChanged(true);
				_settingChangedBuffer = null;
			});
		}
		public override void NotifyGameTransitionToLoading()
		{
			_suspicionDictionary.Clear();
			base.NotifyGameTransitionToLoading();
		}
		public override void NotifyGamePauseChange(bool isPaused)
		{
			// Ticking stops while paused and restarts on unpause, only when the config entry is
			// on.
			OnSettingChanged(!isPaused && _entry.Value);
			base.NotifyGamePauseChange(isPaused);
		}

		public override void NotifyUndoAndSuspendEffects()
		{
			OnSettingChanged(false);
			base.NotifyUndoAndSuspendEffects();
		}
		private void ProcessMurdererSuspicion(Human murderer)
		{
			Player player = Player.Instance;
			// Entries are keyed by GetHashCode, so two murderers with equal hash codes would share
			// one suspicion level.
			float currentLevel = _suspicionDictionary.GetOrAdd(murderer.GetHashCode(), 0);
			// Suspicion decays every tick whether or not the player is near. With the defaults
			// 0.5/300, it decays by about 0.00167 per tick, so a full level of 1 needs about 600
			// ticks (300 s) to reach 0.
			currentLevel = _suspicionDictionary.AddToValueAtKey(murderer.GetHashCode(), -Mathf.Clamp01(SUSPICIOUS_RATE_PER_TICK / _entryRecoveryTime.Value));
			if (currentLevel < 0)
			{
				currentLevel = 0;
				_suspicionDictionary[murderer.GetHashCode()] = currentLevel;
			}

			// Decay has already been applied, so a player who is hard to see still lets suspicion
			// fall but never raises it.
			if (player.visibilityLag < MIN_VISIBILITY)
			{
				return;
			}
			var playerPos = player.transform.position;
			var murdererPos = murderer.interactableController.transform.position;
			if ((playerPos - murdererPos).magnitude <= _entryCloseProximityDistance.Value)
			{
				if (murderer.agreeableness < .5f)
				{
					murderer.ai.SetExpression(CitizenOutfitController.Expression.startled);
				}
				else if (murderer.emotionality > .5f)
				{
					murderer.ai.SetExpression(CitizenOutfitController.Expression.angry);
				}
				// Once the threshold is reached, suspicion is no longer increased. Emotional
				// murderers get spooked instead of pursuing.
				if (currentLevel >= SUSPICIOUS_ATTACK_THRESHOLD)
				{
					if (murderer.emotionality > .5f)
					{
						murderer.ai.AddSpooked(.1f);
					}
					else
					{
						murderer.ai.SetPersue(player, PUBLIC_FAUX_PAS, ESCALATION, true, RESPONSE_RANGE);

					}
				}

				else
				{
					// Each close, visible tick adds 0.5/AttackWaitTime. With the default of 10,
					// that is 0.05 per tick, so the threshold of 1 is reached after 20 ticks
					// (about 10 s). Clamp01 caps a single step at 1 when the wait time is set
					// below 0.5.
					_suspicionDictionary.AddToValueAtKey(murderer.GetHashCode(), Mathf.Clamp01(SUSPICIOUS_RATE_PER_TICK / _entryAttackTime.Value));

				}
			}

			// if not near player, do nothing
		}
		protected override void OnSettingChanged(bool newValue)
		{
			// Any previous repeating tick is cancelled first, so turning the setting on twice
			// never leaves two loops running.
			_waitInstruction?.Cancel();

			if (!newValue)
			{
				return;
			}

			// This runs every 0.5 s with an effectively unlimited repeat count until it is
			// cancelled by a pause, an undo, or the setting being turned off.
			_waitInstruction = new(SECONDS_PER_TICK, () =>
			{
				//clear out murderers
				MurderController.Instance.previousMurderers.CastToList<Human>().ForEach(pm => _suspicionDictionary.Remove(pm.GetHashCode()));

				Il2CppSystem.Collections.Generic.List<MurderController.Murder> murderList = MurderController.Instance.activeMurders;
				if (murderList == null || murderList.Count == 0)
					return;

				murderList.CastToList<MurderController.Murder>()
					.Select(ml => ml.murderer).Where(c => c.interactableController?.transform != null)
					.ForEach(m => ProcessMurdererSuspicion(m));

			}, ulong.MaxValue);
		}


	}
	internal sealed class NoDowntimeBetweenMurdersCommand : ModCommand<bool>
	{
		private const float SECONDS_PER_TICK = 10f;
		private WaitInstruction _waitInstruction;
		public NoDowntimeBetweenMurdersCommand(ConfigFile config) : base(config)
		{
		}

		protected override string ConfigSettingKey => "NoDowntimeBetweenMurders";

		protected override string ConfigSettingCategory => "Cases";

		protected override string ConfigSettingDescription => "If true, will trigger the murder process immediately after solving a murder case. There will still be a wait time associated with setup and discovery. Has no effect if Procedural Murders are turned off in Sandbox mode.";

		protected override bool DefaultValue => true;

		public override void NotifyGamePauseChange(bool isPaused)
		{
			OnSettingChanged(!isPaused && _entry.Value);
			base.NotifyGamePauseChange(isPaused);
		}

		public override void NotifyUndoAndSuspendEffects()
		{
			// This pauses the loop rather than cancelling it. Only OnSettingChanged, through a
			// pause change or the setting itself, starts a fresh one.
			if (_waitInstruction != null)
			{
				_waitInstruction.IsPaused = true;
			}
			base.NotifyUndoAndSuspendEffects();
		}

		protected override void OnSettingChanged(bool newValue)
		{
			_waitInstruction?.Cancel();


			if (!newValue)
			{
				return;
			}

			_waitInstruction = new(SECONDS_PER_TICK, () =>
			{
				foreach (var murderController in ModHelpers.FindAllWithCast<MurderController>())
				{
					// The next murder is triggered only when no murder is active, checked every 10
					// s.
					if (murderController.activeMurders.Count == 0)
					{
						murderController.TriggerNextMurder();
					}
				}
			}, ulong.MaxValue);
		}
	}
}
