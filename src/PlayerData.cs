/*
 * Holds the shared starting values, caps and per-tick rates that Player reads for health, warmth,
 * wetness, food, interaction range and inventory sizes. The fields are static and mutable, so a
 * change affects every player in the process.
 */
using UnityEngine;

public static class PlayerData {
    public static float playerHeight = 1;

    public static float maxHealth = 100;
    public static float baseSpeed = 1;
    public static float basePlayerTemp = 80;
    public static float coldDamageTemp = 0.2f;
    public static float baseHealRate = 0.05f;
    public static float baseColdDamageRate = 0.05f;
    /// <summary>
    /// Multiplies only the damage part of a tick's health change.
    /// </summary>
    public static float coldDamageReductionNearFire = 0.5f;
    public static float dryRate = 1;
    public static float dryRateFire = 5;
    public static float addWetRate = 2;
    /// <summary>
    /// With dryRate 1 per tick, a fully soaked player needs 4800 ticks to dry.
    /// </summary>
    public static float maxWetTimer = 4800;

    public static float startingHealth = 100;
    public static float startingTemperature = 80;
    public static float startingFood = 100;
    public static float startingWater = 100;

    public static float respawnHealth = 80;
    public static float respawnTemperature = 80;
    public static float respawnFood = 60;
    public static float respawnWater = 60;

    public static float maxFood = 100;
    public static float maxWater = 100;
    public static float maxStamina = 100;

    public static float foodDrainRate = 0.008f;
    public static float staminaDrainRate = 0.05f;

    public static float interactRange = 3;

    public static int defaultInventorySize = 5;
    public static int defaultHotbarSize = 5;
}
