// The start: the host's part as a console program. Each line of input, L or R, presses the
// secondary button of that hand; then half a second of frames runs and each hand is shown.
using System;
using UnityEngine;

MelonLoader.MelonMod mod = World.LoadMod();
World.LoadScene(mod, "MainMenuScene", false);
GameObject rig = World.LoadScene(mod, "Level", true)!;
Console.WriteLine($"Katana3 asset: {World.Triangles(World.Katana)} triangles. Type L or R, one a line.");

string? line;
while ((line = Console.ReadLine()) != null)
{
    string side = line.Trim().ToUpperInvariant();
    if (side == "L" || side == "R") World.Press(mod, World.HandOf(rig, side));
    World.Frames(mod, 25);
    foreach (string hand in new[] { "L", "R" })
    {
        GameObject blade = GameObject.Find("MahitoBlade_" + hand);
        Console.WriteLine(blade == null
            ? $"{hand}: no blade"
            : $"{hand}: {blade.name} at {blade.transform.position}, {World.Triangles(blade)} triangles kept");
    }
}
