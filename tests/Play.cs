using UnityEngine;
using UnityEngine.UI;

// Runs typed commands, as a player types them into the example program
public static class Play
{
    public static GameHost Do(this GameHost host, params string[] lines)
    {
        foreach (string line in lines) host.Run(line);
        return host;
    }

    public static Player Player(this GameHost host) => host.player.GetComponent<Player>();

    public static float Bar(string name) => GameObject.Find(name).GetComponent<Slider>().value;

    // The height of the terrain (layer 3) under a point
    public static float Ground(Vector3 point)
    {
        Physics.Raycast(new Ray(point + Vector3.up * 50, Vector3.down), out RaycastHit hit, 100, 1 << 3);
        return hit.point.y;
    }
}
