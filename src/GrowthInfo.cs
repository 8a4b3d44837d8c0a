using System.Reflection;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace ItemRecipes;

/// <summary>
/// How close a planted crop, tree, or fed animal is to being ready, as
/// "Growth n/m days - ...", or "" when this cannot be read.
///
/// The plants' day and watering state are read from their network fields directly.
/// BlockAnimal exposes its day as a property.
/// </summary>
internal static class GrowthInfo
{
    /// <summary>
    /// If a field is not found, the lookup is null and Read returns null for it, so Describe yields
    /// "" rather than throwing.
    /// </summary>
    private static readonly FieldInfo CropSeed = AccessTools.Field(typeof(BlockDirt), "currentSeed");
    private static readonly FieldInfo CropDay = AccessTools.Field(typeof(BlockDirt), "dayCounter");
    private static readonly FieldInfo CropWater = AccessTools.Field(typeof(BlockDirt), "isWatered");
    private static readonly FieldInfo TreeDay = AccessTools.Field(typeof(BlockTree), "dayCounter");
    private static readonly FieldInfo TreeWater = AccessTools.Field(typeof(BlockTree), "isWatered");
    private static readonly FieldInfo AnimalFed = AccessTools.Field(typeof(BlockAnimal), "isFed");

    /// <summary>
    /// The Chinese text while the interface is showing it, English otherwise.
    /// </summary>
    private static string Text(string zh, string en) => RecipeBrowser.Text(zh, en);

    /// <summary>
    /// The value of a network variable field, or null when it cannot be read.
    /// </summary>
    private static T? Read<T>(FieldInfo field, object instance) where T : struct =>
        (field?.GetValue(instance) as NetworkVariable<T>)?.Value;

    /// <summary>
    /// The crop in the dirt. Anything negative or unresolved is reported as empty.
    /// </summary>
    internal static SeedSO Seed(BlockDirt dirt)
    {
        if (!dirt.IsSpawned || GameManager.Instance == null) return null;
        // An unreadable id becomes -1, so it is treated like any other negative id: empty.
        long id = Read<long>(CropSeed, dirt) ?? -1L;
        return id >= 0L ? GameManager.Instance.GetItemById(id) as SeedSO : null;
    }

    internal static string Describe(Interactable target)
    {
        if (GameManager.Instance == null) return "";

        if (target is BlockDirt dirt)
        {
            SeedSO seed = Seed(dirt);
            // All three values must be readable. Otherwise the dirt matches none of the later
            // checks and Describe returns "".
            if (seed?.productSO != null && Read<int>(CropDay, dirt) is int cropDay &&
                Read<bool>(CropWater, dirt) is bool watered)
                return Plant(cropDay, seed.daysToFullGrowth, watered,
                    dirt.greenhouse || InSeason(seed.productSO));
        }

        if (target is BlockTree tree && tree.IsSpawned &&
            tree.blockSO is TreeSO treeSO && treeSO.productSO != null &&
            Read<int>(TreeDay, tree) is int treeDay &&
            Read<bool>(TreeWater, tree) is bool treeWatered)
            return Plant(treeDay, treeSO.daysToHarvestAfterGrowth, treeWatered,
                InSeason(treeSO.productSO));

        if (target is BlockAnimal animal && animal.IsSpawned &&
            animal.blockSO is AnimalSO animalSO && animal.dayCounter != null &&
            Read<bool>(AnimalFed, animal) is bool fed)
        {
            int day = animal.dayCounter.Value;

            // This is checked before the stage split, so an animal past its harvest day reports
            // ready rather than a full bar.
            if (day >= animalSO.daysToHarvestAfterGrowth)
                return Text("产物可收取", "Produce ready");

            bool producing = day >= animalSO.daysToGrowth;
            // Produce progress counts from the end of growth. For example, with daysToGrowth 3,
            // daysToHarvestAfterGrowth 5 and day 4, this gives "Produce 1/2 days".
            int start = producing ? animalSO.daysToGrowth : 0;
            int goal = producing ? animalSO.daysToHarvestAfterGrowth : animalSO.daysToGrowth;
            string progress = (producing ? Text("产物 ", "Produce ") : Text("成长 ", "Growth ")) +
                              Progress(day - start, goal - start);
            return progress + " - " + (fed ? Text("已喂食", "Fed") : Text("未喂食", "Not fed"));
        }

        return "";
    }

    // A product without a season is always in season; otherwise it must match the current one.
    private static bool InSeason(ProductSO product) =>
        product.season == null || product.season == GameManager.Instance.GetCurrentSeason();

    private static string Plant(int day, int goal, bool watered, bool inSeason)
    {
        if (day >= goal) return Text("已成熟", "Ready to harvest");
        // Season outranks watering, so an out-of-season plant reports that even when watered.
        string work = !inSeason ? Text("非生长季", "Out of season")
            : watered ? Text("已浇水", "Watered") : Text("未浇水", "Not watered");
        return Text("生长 ", "Growth ") + Progress(day, goal) + " - " + work;
    }

    /// <summary>
    /// The shown day is clamped to 0..goal, so a negative counter shows as 0.
    /// </summary>
    private static string Progress(int day, int goal) =>
        $"{Mathf.Clamp(day, 0, goal)}/{goal}" + Text(" 天", " days");
}
