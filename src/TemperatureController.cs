using UnityEngine;

// Body temperature and cold damage rules of the player
public static class TemperatureController {
    public static float minTemp = 0;
    public static float maxTemp = 100;

    private static float tempChangeRate = 0.001f; // How fast the body temperature follows the surroundings, per tick

    // Change of the body temperature in one tick: the cold lowers it, an active fire raises it
    public static float CalculateDeltaTemp(float targetTemp) {
        return (targetTemp - PlayerData.basePlayerTemp) * tempChangeRate;
    }

    // Health lost in one tick (negative values heal). Below the cold threshold the player takes damage, more when wet
    public static float CalculateDamage(float temperature, bool isWet) {
        if (temperature < PlayerData.coldDamageTemp * maxTemp) {
            return PlayerData.baseColdDamageRate * (isWet ? 2 : 1);
        }

        return -PlayerData.baseHealRate;
    }
}
