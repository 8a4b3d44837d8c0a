/*
 * These tests check the subtitle shown while aiming at dirt, trees and animals. Each test changes
 * one thing in a fresh world, such as watering, season, feeding or day count, before aiming, then
 * compares the subtitle text. The locale test switches to zh-Hans mid-test and expects the growth
 * text, hint and recipe rows in Chinese, while the item name Flour stays untranslated.
 */
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

public class GrowthTests
{
    [Fact]
    public void WateredDirtShowsGrowthAndZhLocaleShowsChinese()
    {
        Game.Load();
        Host.Aim("Watered dirt");
        Assert.Equal("Growth 2/5 days - Watered", Host.Subtitle);
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("zh-Hans");
        Host.Aim("Watered dirt");
        Assert.Equal("生长 2/5 天 - 已浇水", Host.Subtitle);
        Host.Aim("Flour");
        Assert.Equal("配方", Host.Hint.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Host.Press(Key.C);
        Assert.Equal("Flour | 制作来源 - Mill | x1", Game.Rows[0]);
        Assert.Equal("可制作 x2", Host.CanMake);
    }

    [Theory]
    [InlineData("Watered dirt", "dry", "Growth 2/5 days - Not watered")]
    [InlineData("Watered dirt", "winter", "Growth 2/5 days - Out of season")]
    [InlineData("Greenhouse dirt", "", "Growth 1/4 days - Not watered")] // its tomato is out of season
    [InlineData("Apple tree", "winter", "Growth 2/4 days - Watered")]    // apples have no season
    [InlineData("Ready dirt", "", "Ready to harvest")]
    [InlineData("Empty dirt", "", "Empty dirt")]                          // the game's own subtitle
    [InlineData("Unspawned dirt", "", "Unspawned dirt")]
    [InlineData("Chicken", "young", "Growth 1/3 days - Not fed")]
    [InlineData("Chicken", "", "Produce 1/2 days - Fed")]
    [InlineData("Chicken", "old", "Produce ready")]
    public void GrowthTextFollowsDaysWateringSeasonAndFeeding(string thing, string change, string subtitle)
    {
        World world = Game.Load();
        // Every change is made before Aim, so the subtitle that follows is computed from the
        // changed state.
        if (change == "dry") ((BlockDirt)world.Things[thing]).isWatered.Value = false;
        if (change == "winter") world.Game.currentSeason = Season.Winter;
        if (change == "young") ((BlockAnimal)world.Things[thing]).isFed.Value = false;
        // One day leaves the chicken still growing; five days take it past growth and production,
        // to Produce ready.
        if (change is "young" or "old") ((BlockAnimal)world.Things[thing]).dayCounter.Value = change == "young" ? 1 : 5;
        if (thing == "Unspawned dirt")
            world.Place<BlockDirt>("Unspawned dirt", 30, spawned: false).currentSeed.Value = world.Items["Wheat seed"].id;
        Host.Aim(thing);
        Assert.Equal(subtitle, Host.Subtitle);
    }
}
