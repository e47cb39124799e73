/*
 * Drives the item price adjustment through the test host and checks the coffee preset and item
 * prices it leaves in several cases: the command on and off, variables that compute a zero price,
 * two quick variable edits, and around a save or a plugin switch-off. Each test starts the host
 * before reading settings or city values.
 */
using SpyraxiCore;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace GameBalanceOptions.Tests
{
    public class ItemPriceTests
    {
        private const string PRICES_ADJUSTED = "[Items]\nItemPriceAdjustmentCommand = true\n";

        /// <summary>
        /// The preset's value holds the sell price in x and the buy price in y, and the item's val
        /// must follow the sell price, so both places are checked.
        /// </summary>
        private static void AssertCoffee(float sell, float buy)
        {
            Assert.Equal((sell, buy), (Host.City.CoffeePreset.value.x, Host.City.CoffeePreset.value.y));
            Assert.Equal(sell, Host.City.Coffee.val);
        }

        [Fact]
        public void ItemPriceAdjustment_AppliesTheFormulaToPresetsAndItems_AndOffRestoresThem()
        {
            Host.Start();
            var setting = Host.Setting<bool>("Items", "ItemPriceAdjustmentCommand");

            setting.Value = true;
            // With the command on, the default variables turn the original 75 sell and 20 buy into
            // 8 and 180, and switching it off puts 75/20 back.
            AssertCoffee(8, 180);
            setting.Value = false;
            AssertCoffee(75, 20);
        }

        [Fact]
        public void APriceThatComesToZero_IsOne()
        {
            // Zeroing VarA and VarD makes both computed prices come to zero, and each is raised to
            // 1.
            Host.Start(PRICES_ADJUSTED + "ItemPriceAdjustmentCommandVarA = 0\nItemPriceAdjustmentCommandVarD = 0\n");
            AssertCoffee(1, 1);
        }

        [Fact]
        public void SubSettingChangesWithinHalfASecond_RecomputeOnceFromTheOriginalPrices()
        {
            Host.Start(PRICES_ADJUSTED);
            var log = new StringWriter();
            Console.SetOut(log);

            Host.Setting<float>("Items", "ItemPriceAdjustmentCommandVarA").Value = 1.6f;
            WaitInstruction.Tick(.25f);
            Host.Setting<float>("Items", "ItemPriceAdjustmentCommandVarC").Value = 75f;
            // A quarter second after the second edit, neither edit has applied yet. Another
            // quarter second applies both at once, and the log must hold exactly one UpdatePrices
            // entry.
            AssertCoffee(8, 180);
            WaitInstruction.Tick(.25f);
            AssertCoffee(20, 180);
            Assert.Single(Regex.Matches(log.ToString(), @"\] UpdatePrices"));
        }

        [Fact]
        public void ASaveOrThePluginSwitchedOff_RestoresPresetsAndItems()
        {
            Host.Start(PRICES_ADJUSTED);

            HarmonyHooksV33_17.OnPreSave.Invoke();
            AssertCoffee(75, 20);
            HarmonyHooksV33_17.OnPostSave.Invoke();
            // Post-save reapplies the prices only after a delay, so the clock is advanced a full
            // second before checking.
            WaitInstruction.Tick(1f);
            AssertCoffee(8, 180);

            Host.Setting<bool>("General", "EnablePlugin").Value = false;
            AssertCoffee(75, 20);
        }
    }
}
